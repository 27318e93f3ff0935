/*
 * Binds a list of tournament documents to Android's built-in two-line row, with the file name on
 * the first line and the size in kilobytes on the second.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using TournamentDocument = PELTAFEN.Shared.DataObjects.DocDb.TournamentDocument;

namespace PELTAFEN.Android
{
    public class TournamentDocumentsAdapter : BaseAdapter<TournamentDocument>
    {
        List<TournamentDocument> items;
        Context context;

        public TournamentDocumentsAdapter(Context ctx, List<TournamentDocument> items)
        {
            this.context = ctx;
            this.items = items;
        }

        public override long GetItemId(int position) { return position; }

        public override TournamentDocument this[int position] { get { return items[position]; } }

        /// <summary>
        /// A null list counts as empty, so the ListView shows no rows.
        /// </summary>
        public override int Count { get { return items == null ? 0 : items.Count; } }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];
            // A recycled row is reused when offered, and a new row is inflated only otherwise.
            View view = convertView ?? LayoutInflater.From(context).Inflate(global::Android.Resource.Layout.SimpleListItem2, null);
            view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = item.FileName;
            // The size in bytes is divided by 1024 and shown with one to two decimals. For
            // example, 1536 gives "1.5 KB", 2048 gives "2.0 KB" and 1100 gives "1.07 KB".
            view.FindViewById<TextView>(global::Android.Resource.Id.Text2).Text = string.Format("{0:0.0#} KB", item.FileSize / 1024d);
            return view;
        }
    }
}

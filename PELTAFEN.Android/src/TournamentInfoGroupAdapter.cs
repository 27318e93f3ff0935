/*
 * Binds a list of tournament groups to Android's built-in one-line row, showing each group's name.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using TournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;

namespace PELTAFEN.Android
{
    public class TournamentInfoGroupAdapter : BaseAdapter<TournamentGroup>
    {
        List<TournamentGroup> items;
        Context context;

        public TournamentInfoGroupAdapter(Context ctx, List<TournamentGroup> items)
        {
            this.context = ctx;
            this.items = items;
        }

        public override long GetItemId(int position) { return position; }

        public override TournamentGroup this[int position] { get { return items[position]; } }

        /// <summary>
        /// A null list counts as empty, so the ListView shows no rows.
        /// </summary>
        public override int Count { get { return items == null ? 0 : items.Count; } }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused when the ListView offers one, and a new row is inflated
            // only when it does not.
            View view = convertView ?? LayoutInflater.From(context).Inflate(global::Android.Resource.Layout.SimpleListItem1, null);
            view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = items[position].Name;
            return view;
        }
    }
}

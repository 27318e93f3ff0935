/*
 * Binds a list of tournament venues to Android's built-in two-line row. The venue name is on the
 * first line, and the street, locality and region are joined by commas on the second.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using TournamentVenue = PELTAFEN.Shared.DataObjects.DocDb.TournamentVenue;

namespace PELTAFEN.Android
{
    public class TournamentVenuesAdapter : BaseAdapter<TournamentVenue>
    {
        List<TournamentVenue> items;
        Context context;

        public TournamentVenuesAdapter(Context ctx, List<TournamentVenue> items)
        {
            this.context = ctx;
            this.items = items;
        }

        public override long GetItemId(int position) { return position; }

        public override TournamentVenue this[int position] { get { return items[position]; } }

        /// <summary>
        /// A null list counts as empty, so the ListView shows no rows.
        /// </summary>
        public override int Count { get { return items == null ? 0 : items.Count; } }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];
            // A recycled row is reused when offered, and a new row is inflated only otherwise.
            View view = convertView ?? LayoutInflater.From(context).Inflate(global::Android.Resource.Layout.SimpleListItem2, null);
            view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = item.Name;
            // string.Format renders a null part as empty text, so a venue with no locality shows
            // its street, then two commas, then its region.
            view.FindViewById<TextView>(global::Android.Resource.Id.Text2).Text = string.Format("{0}, {1}, {2}", item.StreetAddress, item.AddressLocality, item.AddressRegion);
            return view;
        }
    }
}

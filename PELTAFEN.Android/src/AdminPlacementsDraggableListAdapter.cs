/*
 * Backs the draggable list of a placement's teams and reorders them when a drag moves a row.
 * GetView shows the teams sorted by their Placement number. SwapItems moves one team to a new
 * index, renumbers every team from 1 in list order, and records the new index as the cell to hide
 * while it is dragged.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using PELTAFEN.Shared.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;


namespace PELTAFEN.Android
{
    public class AdminPlacementsDraggableListAdapter : BaseAdapter<PlacementTeam>, IDraggableListAdapter
    {
        Activity context;

        public List<PlacementTeam> Items { get; set; }
        /// <summary>
        /// Row index of the cell being dragged, which GetView hides; int.MinValue matches no
        /// position, so at first every row is visible.
        /// </summary>
        public int mMobileCellPosition { get; set; }

        public AdminPlacementsDraggableListAdapter(Activity context, List<PlacementTeam> items)
        {
            Items = items;
            this.context = context;
            this.mMobileCellPosition = int.MinValue;
        }

        public override PlacementTeam this[int position]
        {
            get {
                return Items[position];
            }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Rows are shown in Placement order, not list order. After SwapItems renumbers 1 to n,
            // both orders match, and teams with equal numbers keep list order because OrderBy is
            // stable.
            PlacementTeam placementTeam = Items.OrderBy(o => o.Placement).ToList()[position];

            System.Console.WriteLine(String.Format("GetView > position: {0}", position));
            View view = convertView;
            if (view == null) // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.custom_cell_override, parent, false);
            
            TextView toptext = view.FindViewById<TextView>(Resource.Id.toptext);
            TextView bottomtext = view.FindViewById<TextView>(Resource.Id.bottomText);

            toptext.Text = String.Format("{0}: {1}", placementTeam.Placement, placementTeam.Name);

            bottomtext.Text = String.Format("{0}  {1}", placementTeam.Record, placementTeam.TieBreakerValues);

            // Teams flagged as duplicate placements get red record text.
            if(placementTeam.IsDuplicatePlacement)
            {
                bottomtext.SetTextColor(Color.Red);
            }
            else
            {
                bottomtext.SetTextColor(Color.Gray);
            }


            // TranslationY is reset because views are recycled, and a reused view must sit at its
            // normal position.
            view.Visibility = (mMobileCellPosition == position) ? ViewStates.Invisible : ViewStates.Visible;
            view.TranslationY = 0;

            return view;
        }

        public override int Count
        {
            get { return Items.Count; }
        }

        /// <summary>
        /// Moves the team at indexOne to indexTwo by inserting it again and removing the original.
        /// For [A, B, C, D] moving 0 to 2, inserting at 3 gives [A, B, C, A, D] and removing index
        /// 0 gives [B, C, A, D]. Moving 2 to 0 inserts at 0 and removes index 3, giving [C, A, B,
        /// D].
        /// </summary>
        public void SwapItems(int indexOne, int indexTwo)
        {
            PlacementTeam mover = Items[indexOne];

            int tempIndexOne = indexOne;
            int tempIndexTwo = indexTwo;

            if (indexTwo < indexOne)
            {
                tempIndexOne += 1;
            }
            else
            {
                tempIndexTwo += 1;
            }

            Items.Insert(tempIndexTwo, mover);
            Items.RemoveAt(tempIndexOne);

            // Renumbering makes Placement follow the new order and marks each team's placement as
            // found; the override screen posts these values on save.
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].Placement = i + 1;
                Items[i].PlacementFound = true;
            }

            mMobileCellPosition = indexTwo;
            NotifyDataSetChanged();
        }
    }
}

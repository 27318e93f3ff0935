using Android.Content;
using Android.Util;
using Android.Widget;

namespace PELTAFEN.Android
{
    // drag-to-reorder list: the dragged row passes its neighbours one by one through the adapter's SwapItems
    public class AdminPlacementsOverrideListView : ListView
    {
        public AdminPlacementsOverrideListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override void MoveRow(int from, int to)
        {
            var adapter = (IDraggableListAdapter)Adapter;
            adapter.mMobileCellPosition = from;
            while (from != to)
            {
                int next = from < to ? from + 1 : from - 1;
                adapter.SwapItems(from, next);
                from = next;
            }
            adapter.mMobileCellPosition = int.MinValue;
            ((BaseAdapter)Adapter).NotifyDataSetChanged();
        }
    }
}

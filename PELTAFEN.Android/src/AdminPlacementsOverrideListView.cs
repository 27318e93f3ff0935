/*
 * Hands every touch on this list to the adapter's drag state and consumes it. The adapter must
 * implement IDraggableListAdapter, or the cast throws.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace PELTAFEN.Android
{
    // drag-to-reorder list: the dragged row passes its neighbours one by one through the adapter's SwapItems
    public class AdminPlacementsOverrideListView : ListView
    {
        public AdminPlacementsOverrideListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            var adapter = (IDraggableListAdapter)Adapter;
            // PointToPosition gives -1 when the touch is not over a row. The >= 0 tests below
            // ignore such moves.
            int position = PointToPosition((int)e.GetX(), (int)e.GetY());
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    adapter.mMobileCellPosition = position;
                    break;
                case MotionEventActions.Move:
                    // The loop steps one row per swap and stops only when mMobileCellPosition
                    // reaches the row under the finger. For example, dragging from row 2 to row 5
                    // swaps 2↔3, 3↔4 and 4↔5.
                    while (adapter.mMobileCellPosition >= 0 && position >= 0 && position != adapter.mMobileCellPosition)
                        adapter.SwapItems(adapter.mMobileCellPosition, adapter.mMobileCellPosition + (position > adapter.mMobileCellPosition ? 1 : -1));
                    break;
                default:
                    // Up, Cancel and any other action end the drag. int.MinValue fails the >= 0
                    // test, so moves do nothing until the next Down.
                    adapter.mMobileCellPosition = int.MinValue;
                    ((BaseAdapter)Adapter).NotifyDataSetChanged();
                    break;
            }
            // Always consuming the event keeps ListView's own scrolling and item clicks from
            // running.
            return true;
        }
    }
}

/*
 * Contract for list adapters that swap two items by position and expose a read-write
 * mMobileCellPosition.
 */
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Util;
using Android.Graphics;

namespace PELTAFEN.Android
{
	public interface IDraggableListAdapter
	{
		void SwapItems (int from, int to);
		int mMobileCellPosition{ get; set; }
	}
}

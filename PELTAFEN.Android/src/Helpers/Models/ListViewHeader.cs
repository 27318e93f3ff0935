/*
 * Plain model for a list section header, holding a display name and a section index.
 */
namespace PELTAFEN.Android.Helpers.Models
{
	public class ListViewHeader
	{
		public string Name;
		public int SectionIndex;

		public  ListViewHeader() {
		}		
	}
}

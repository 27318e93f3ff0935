/*
 * Holds URLs, a title and JavaScript/PDF flags; ServerUrl starts as an empty string while the
 * other strings start null.
 */
namespace PELTAFEN.Android.Helpers.Models
{
	public class WebPush
	{
		public string ServerUrl { get; set; }
		public string Url { get; set; }
		public string Title { get; set; }
		public bool EnableJS { get; set; }
		public bool IsPdf { get; set; }

		public WebPush()
		{
			ServerUrl = "";
		}
	}
}

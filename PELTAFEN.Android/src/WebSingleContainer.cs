/*
 * Shows one tournament section's bracket or placements page in a WebView, choosing the URL from
 * the section's type and its placements. The section arrives as JSON in the intent extra "Section"
 * on first creation and is restored from the same key in saved state, which OnSaveInstanceState
 * writes. A progress overlay is shown before loading, and the nested WebWebViewClient dismisses it
 * when the page finishes. Up navigation returns to Scores, copying this activity's extras onto the
 * parent intent and setting ClearTop.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Android.Support.V4.Widget;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Runtime;
using Android.Content;
using PELTAFEN.Android;
using AndroidHUD;
using PELTAFEN.Shared.DataObjects;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace PELTAFEN.Android
{
	[Activity(Label = "WebSingleContainer", Theme = "@style/SubTheme", ParentActivity=typeof(Scores))]
	public class WebSingleContainer : global::Android.Support.V7.App.AppCompatActivity
	{
		private TournamentGroup selectedTournamentGroup { get; set; }
		private TournamentSection selectedSection {get;set;}
		private global::Android.Support.V7.Widget.Toolbar mToolbar;
		/// <summary>
		/// Holds the most recently created instance and is handed to the web client in OnCreate.
		/// </summary>
		public static WebSingleContainer instance;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			instance = this;
			SetContentView(Resource.Layout.webViewLayout);
			mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(mToolbar);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetDisplayShowHomeEnabled(true);

			// On re-creation, saved state wins over the intent extra, so the section survives
			// rotation.
			if (savedInstanceState != null)
			{
				this.selectedSection = JsonConvert.DeserializeObject<TournamentSection>(savedInstanceState.GetString("Section"));
			}
			else
			{
				this.selectedSection = JsonConvert.DeserializeObject<TournamentSection>(this.Intent.GetStringExtra("Section"));
			}

			AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Black);

			// targetUrl stays empty unless a "b" section or a matching placement below sets it.
			string targetUrl = "";
			bool jstate = true;
			if (selectedSection.SectionType == "b")
			{
				SupportActionBar.Title = "Bracket";
				targetUrl = string.Format("https://www.peltafen.com/tournament/bracket/{0}", selectedSection.Id);
				// Only bracket pages have JavaScript disabled; placements and other types keep it
				// on.
				jstate = false;
			}

			if (selectedSection.SectionType == "p")
			{
				SupportActionBar.Title = "Placements";
				// A URL is set only when there is exactly one placement, and it uses the
				// placement's Id rather than the section's: type "i" picks pool placements, type
				// "g" picks section group placements, and any other type leaves the URL empty.
				if (selectedSection.Placements != null &&
					selectedSection.Placements.Count == 1)
				{
					foreach (Placement p in selectedSection.Placements) {
						if (p.Type == "i") {
                            targetUrl = string.Format("https://www.peltafen.com/tournament/mobilepoolplacements/{0}", p.Id);
                        }
                        if (p.Type == "g")
                        {
                            targetUrl = string.Format("https://www.peltafen.com/tournament/mobilesectiongroupplacements/{0}", p.Id);
                        }
					}
				}
			}

			WebView browser = FindViewById<WebView>(Resource.Id.webView);
			browser.Settings.JavaScriptEnabled = jstate;
			// Pinch zoom works, but the on-screen zoom buttons are hidden.
			browser.Settings.BuiltInZoomControls = true;
			browser.Settings.DisplayZoomControls = false;

			browser.SetWebViewClient(new WebWebViewClient(instance));
			browser.LoadUrl(targetUrl);

		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			// Written under the same "Section" key that OnCreate reads back.
			outState.PutString("Section", JsonConvert.SerializeObject(this.selectedSection));
			base.OnSaveInstanceState(outState);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == global::Android.Resource.Id.Home)
			{
				var upIntent = this.ParentActivityIntent;
				// The parent intent gets the same extras this activity was started with.
				upIntent.PutExtras(this.Intent);
				// ClearTop makes Android reuse an existing Scores instance in the task and close
				// the activities above it.
				upIntent.SetFlags(ActivityFlags.ClearTop);
				this.NavigateUpTo(upIntent);
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}

		public class WebWebViewClient : WebViewClient
		{
			WebSingleContainer ctx;

			public WebWebViewClient(WebSingleContainer context)
			{
				ctx = context;
			}

			public override void OnPageFinished(WebView view, string url)
			{
				// Closes the overlay that OnCreate showed before LoadUrl.
				AndHUD.Shared.Dismiss(ctx);
				base.OnPageFinished(view, url);
			}
		}
	}
}

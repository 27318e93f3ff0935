/*
 * Shows one tournament as a four-page swipeable view (Info, Scores, Venues, Docs) with a sliding
 * tab strip, and loads each page's data only when needed. When the view is created, it first loads
 * the device's notification settings for the tournament and then loads only what the current page
 * needs; other pages load their data when they are selected. Each loader checks the network,
 * offers a retry dialog when offline, and otherwise passes a callback to the application's shared
 * logic layer that stores results in this fragment's fields. The nested pager adapter builds every
 * page from those fields. An empty or failed result is shown as a full-size TextView tagged
 * "nores" in the fragment's container. The page index and the tournament are kept across
 * recreation through the saved-instance bundle.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using PELTAFEN.Android.Helpers;
using PELTAFEN.Android.Helpers.Models;
using PELTAFEN.Service.Interfaces;
using PELTAFEN.Shared.DataObjects;
using PELTAFEN.Shared.DataObjects.DocDb;
using TournamentVenue = PELTAFEN.Shared.DataObjects.DocDb.TournamentVenue;
using TournamentDocument = PELTAFEN.Shared.DataObjects.DocDb.TournamentDocument;
using ModernHttpClient;
using Newtonsoft.Json;
using SQLite;
using PELTAFEN.Service.EventArgs;
using Microsoft.AppCenter.Crashes;
using Plugin.DeviceInfo;
using Console = System.Console;
using Environment = System.Environment;
using EventArgs = System.EventArgs;
using File = System.IO.File;
using TimeoutException = Java.Util.Concurrent.TimeoutException;

namespace PELTAFEN.Android
{
    public class TournamentTabsFragment : global::Android.App.Fragment
    {
        /// <summary>
        /// Tab strip bound to the pager as the last step of OnViewCreated.
        /// </summary>
        SlidingTabScrollView mSlidingTabScrollView;
        ViewPager mViewPager;
        /// <summary>
        /// Cached venues for the Venues page; an empty list means "not loaded yet" and triggers a
        /// load, while null means the load returned null and is shown as no connection.
        /// </summary>
        private List<TournamentVenue> venues { get; set; }
        /// <summary>
        /// Cached documents for the Docs page; same empty/null rules as the venues list.
        /// </summary>
        private List<TournamentDocument> documents { get; set; }
		/// <summary>
		/// Tournament being shown; restored from the bundle as JSON, and read by every loader and
		/// by the Info page.
		/// </summary>
		public global::PELTAFEN.Shared.DataObjects.Tournament Tourney { get; set; }
        /// <summary>
        /// Document-store view of the tournament; stays null until the info load's callback
        /// delivers non-null data, and the venue load and the group click both use it.
        /// </summary>
        private global::PELTAFEN.Shared.DataObjects.DocDb.Tournament tourneyDocDb { get; set; }
        /// <summary>
        /// Groups for the Scores page; empty means not loaded, null is shown as no connection.
        /// </summary>
        private List<global::PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup> tourneyGroups { get; set; }
		/// <summary>
		/// Alerts for the tournament; their count picks which Info layout the adapter inflates.
		/// </summary>
		private List<global::PELTAFEN.Shared.DataObjects.TournamentAlert> tourneyAlerts { get; set; }
        /// <summary>
        /// Inflater kept from OnCreateView; its Context is used for dialogs, placeholder views and
        /// network checks throughout.
        /// </summary>
        private LayoutInflater inflate;
        /// <summary>
        /// Parent passed to OnCreateView; "nores" placeholders are added to and removed from this
        /// view.
        /// </summary>
        private ViewGroup viewContainer;
        /// <summary>
        /// Device notification settings for the tournament; null until the settings callback runs,
        /// and the Info page disables its switches while it is null.
        /// </summary>
        private MobileDeviceTournament settings;
        /// <summary>
        /// Null until the notification prompt is answered; true tells the next Info page build to
        /// push the settings once, after which it is set to false.
        /// </summary>
        public bool? HasSettingsAlert { get; set; }
        /// <summary>
        /// Host activity, which must be a TournamentTabsContainer; it receives page changes and
        /// runs download progress updates on its UI thread.
        /// </summary>
        public TournamentTabsContainer TabsContainer;
        /// <summary>
        /// Current page, 0 to 3, in the same order as the adapter's titles.
        /// </summary>
        public int PageIndex { get; set; }

		/// <summary>
		/// Restores state, resets the cached lists and inflates the layout; all data loading
		/// happens later in OnViewCreated.
		/// </summary>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
            inflate = inflater;
            if (savedInstanceState != null)
            {
                // The keys match the ones written by OnSaveInstanceState.
                PageIndex = savedInstanceState.GetInt("infoPageIndex");
                // The default of "" leaves Tourney as the host set it when the bundle holds no
                // tournament.
                var tourneyJson = savedInstanceState.GetString("Tourney", "");
                if (!string.IsNullOrEmpty(tourneyJson))
                {
					Tourney = JsonConvert.DeserializeObject<global::PELTAFEN.Shared.DataObjects.Tournament>(tourneyJson);
                }
            }
            // The lists are reset to empty on every view creation, so the "null or empty" checks
            // in OnViewCreated treat them as not loaded; tourneyDocDb is not reset here.
            venues = new List<TournamentVenue>();
            documents = new List<TournamentDocument>();
            tourneyGroups = new List<global::PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>();
            tourneyAlerts = new List<TournamentAlert>();

            // A host activity of any other type makes this cast throw InvalidCastException.
            TabsContainer = (TournamentTabsContainer)Activity;
            viewContainer = container;
            // attachToRoot is false because the framework attaches the returned view itself.
            return inflater.Inflate(Resource.Layout.tabs_fragment, container, false);
		}

		/// <summary>
		/// Data for the starting page is loaded before the adapter is created, so the first pages
		/// built already see the loaded fields. The method is async void because it overrides a
		/// framework callback.
		/// </summary>
		public override async void OnViewCreated(View view, Bundle savedInstanceState)
		{
            // Settings are awaited first so that the Info page, when built, finds settings set and
            // can enable its switches.
            await ExecutePushAsync();
            switch (PageIndex)
            {
				case 0:
					// The Info page needs the tournament load, which also fills tourneyAlerts and
					// decides the Info layout.
					if (tourneyDocDb == null)
					{
						await ExecuteLoadTournamentFullSync();
					}
					break;
				case 1:
					// The Scores page loads the tournament too, because a group click puts
					// tourneyDocDb into the intent it starts.
					if (tourneyDocDb == null)
					{
						await ExecuteLoadTournamentFullSync();
					}
                    if (tourneyGroups == null || tourneyGroups.Count == 0)
                    {
						await ExecuteLoadTournamentGroupsSync(view);
                    }
					break;
				case 2:
                    // Venues are requested with tourneyDocDb, and ExecuteLoadVenuesSync loads it
                    // first when it is missing.
                    if (venues == null || venues.Count == 0)
                    {
						await ExecuteLoadVenuesSync(view);
                    }
					break;
				case 3:
                    if (documents == null || documents.Count == 0)
                    {
						await ExecuteDocumentSync(view);
                    }
					break;
            }

			mSlidingTabScrollView = view.FindViewById<SlidingTabScrollView>(Resource.Id.sliding_tabs);
			mViewPager = view.FindViewById<ViewPager>(Resource.Id.viewpager);

			// The adapter reads this fragment's fields whenever it instantiates a page.
			var pagerAdapter = new TournamentPagerAdapter(inflate, this);
			mViewPager.Adapter = pagerAdapter;
            // false selects the start page without a scroll animation.
            mViewPager.SetCurrentItem(PageIndex, false);

            // On each page change, the handler records the index on the fragment and on the host,
            // removes any leftover placeholder, loads missing data for the new page, and then
            // rebuilds the pages.
            mViewPager.PageSelected += async (sender, e) => {
                PageIndex = e.Position;
                TabsContainer.PageIndex = e.Position;

                // The placeholder belongs to whichever page last reported no data, so it is
                // cleared before the new page decides whether it needs one.
                var backgroundTextView = (TextView)viewContainer?.FindViewWithTag("nores");
                if (viewContainer != null) {
                    if (backgroundTextView != null) {
                        viewContainer.RemoveView(backgroundTextView);
                    }
                }
                
                if (e.Position == 0) {
                    if (tourneyDocDb == null)
					{
						await ExecuteLoadTournamentFullSync();
                    }
				} 
                if (e.Position == 1) {
                    if (tourneyDocDb == null) {
						await ExecuteLoadTournamentFullSync();
                    }
					if (tourneyGroups == null || tourneyGroups.Count == 0)
					{
						await ExecuteLoadTournamentGroupsSync(view);
					}
				}
                if (e.Position == 2) {
                    if (venues == null || venues.Count == 0)
                    {
						await ExecuteLoadVenuesSync(view);
                    }
				}
                if (e.Position == 3) {
                    if (documents == null || documents.Count == 0)
                    {
                        await ExecuteDocumentSync(view);
                    }
				}
                    
                // GetItemPosition returns PositionNone, so this call destroys and re-creates the
                // live pages from the updated fields.
                mViewPager.Adapter.NotifyDataSetChanged();
            };

           // The strip is bound last, after the pager has its adapter and starting page.
           mSlidingTabScrollView.ViewPager = mViewPager;
		}

		/// <summary>
		/// Loads the Docs page's documents. When offline, it shows a retry dialog. Try Again waits
		/// 1.5 s and calls this method again, which checks the network again and shows a new dialog
		/// if still offline. When online, the callback stores the list and then, on the UI thread,
		/// either adds a placeholder or removes it and rebinds the live Docs list. Nothing happens
		/// when Tourney is null.
		/// </summary>
		private async Task ExecuteDocumentSync(View view)
		{
            if (!Util.IsNetworkAvailable(inflate.Context))
            {
                // The dialog is shown only while the activity is alive and not finishing, since it
                // needs a live window.
                if (Activity != null && !Activity.IsFinishing)
                {
                    var builder = new global::Android.App.AlertDialog.Builder(inflate.Context);
                    var alert = builder.Create();
                    alert.SetTitle("Network Unavailable");

                    alert.SetButton2("Try Again", async(s, e) =>
                    {
                        alert.Dismiss();
                        await Task.Delay(TimeSpan.FromMilliseconds(1500));
                        await ExecuteDocumentSync(view);
                    });

					alert.SetButton("Close", (s, e) =>
					{
						alert.Dismiss();
					});

					alert.SetMessage("The PELTAFEN app requires a connection to the internet.");
                    alert.Show();
                }
            }
            else
			{
                if (Tourney != null) {
					await MainApplication.Current.Manager.Logic.LoadTournamentDocumentsDataAsync(Tourney.Id.ToString(), Tourney.StartDate, Tourney.EndDate, (obj) =>
                    {
                        // The field is set before any view work, so a later page rebuild shows the
                        // documents even if the view lookup below finds nothing.
                        documents = obj.data;
                        try
                        {
                            if (Activity != null && !Activity.IsFinishing) {
                                Activity.RunOnUiThread(() =>
                                {
                                    var tv = (TextView)viewContainer.FindViewWithTag("nores");
                                    // A null result gets "(No Connection)" and an empty one gets a
                                    // plain "No Documents". When a placeholder is added, the
                                    // return skips the list binding; if one is already present,
                                    // the code goes on below.
                                    if (documents == null || documents.Count == 0)
                                    {
                                        if (tv == null)
                                        {
                                            tv = new TextView(inflate.Context);
                                            tv.Gravity = GravityFlags.Center;
                                            tv.SetTextSize(ComplexUnitType.Dip, 30f);
                                            tv.Text = documents == null ? "No Documents\r\n(No Connection)" : "No Documents";
                                            tv.Tag = "nores";
											tv.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                                            viewContainer.AddView(tv);
                                            return;
                                        }
                                    }

                                    if (tv != null)
                                    {
                                        viewContainer.RemoveView(tv);
                                    }

                                    // The tag is set by InstantiateItem for position 3; the lookup
                                    // finds nothing when that page is not currently instantiated.
                                    View documentsPage = view.FindViewWithTag("documentsTag");
                                    if (documentsPage != null) {
                                        var documentsList = documentsPage.FindViewById<ListView>(Resource.Id.listView);
                                        documentsList.Adapter = new TournamentDocumentsAdapter(inflate.Context, documents);
                                    }
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    }).ConfigureAwait(false);
                }
            }
		}

        /// <summary>
        /// Loads the tournament's document-store record and its alerts. A null callback result
        /// leaves any earlier tourneyDocDb in place, while the alerts list is always replaced. No
        /// views are touched; callers rely on the adapter's rebuild to show the results.
        /// </summary>
        private async Task ExecuteLoadTournamentFullSync()
		{
			if (!Util.IsNetworkAvailable(inflate.Context))
			{
				if (Activity != null && !Activity.IsFinishing)
				{
					var builder = new global::Android.App.AlertDialog.Builder(inflate.Context);
					var alert = builder.Create();
					alert.SetTitle("Network Unavailable");

					alert.SetButton2("Try Again", async (s, e) =>
					{
						alert.Dismiss();
						await Task.Delay(TimeSpan.FromMilliseconds(1500));
						await ExecuteLoadTournamentFullSync();
					});

					alert.SetButton("Close", (s, e) =>
					{
						alert.Dismiss();
					});

					alert.SetMessage("The PELTAFEN app requires a connection to the internet.");
					alert.Show();
				}
			}
			else
			{
                // Tourney is passed without a null check here.
                await MainApplication.Current.Manager.Logic.LoadTournamentInfoDataAsync(Tourney, (obj) =>
				{
                    if (obj.data != null) {
                        tourneyDocDb = obj.data;
                    }
                });

                tourneyAlerts = await MainApplication.Current.Manager.Logic.LoadTournamentAlertsAsync(Tourney);
                
            }
		}

		/// <summary>
		/// Loads the Scores page's groups into tourneyGroups and updates views on the UI thread.
		/// With IsTableRefresh set, it shows a 30 dip placeholder whose text depends on null versus
		/// empty, or rebinds the live list when there are groups. Without it, it only handles a
		/// null or empty result, always worded as no connection at 20 dip. An existing placeholder
		/// has its text updated rather than a second one being added.
		/// </summary>
		private async Task ExecuteLoadTournamentGroupsSync(View view)
		{
			if (!Util.IsNetworkAvailable(inflate.Context))
			{
				if (Activity != null && !Activity.IsFinishing)
				{
					var builder = new global::Android.App.AlertDialog.Builder(inflate.Context);
					var alert = builder.Create();
					alert.SetTitle("Network Unavailable");

					alert.SetButton2("Try Again", async (s, e) =>
					{
						alert.Dismiss();
						await Task.Delay(TimeSpan.FromMilliseconds(1500));
						await ExecuteLoadTournamentGroupsSync(view);
					});

					alert.SetButton("Close", (s, e) =>
					{
						alert.Dismiss();
					});

					alert.SetMessage("The PELTAFEN app requires a connection to the internet.");
					alert.Show();
				}
			}
			else
			{
                if (Tourney != null) {
                    await MainApplication.Current.Manager.Logic.LoadTournamentGroupsDataAsync(Tourney, (obj) =>
					{
                        tourneyGroups = obj.data;

						if (Activity != null && !Activity.IsFinishing) {
							Activity.RunOnUiThread(() =>
							{
                                if (obj.IsTableRefresh && viewContainer != null)
                                {
									var tv = (TextView)viewContainer.FindViewWithTag("nores");
									if (tourneyGroups == null || tourneyGroups.Count == 0)
									{
                                        if (tv == null)
                                        {
											tv = new TextView(inflate.Context);
											tv.Gravity = GravityFlags.Center;
											tv.SetTextSize(ComplexUnitType.Dip, 30f);
                                            tv.Text = tourneyGroups == null ? ("No Groups\r\n(No Connection)") : "No Groups";
											tv.Tag = "nores";
											tv.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
											viewContainer.AddView(tv);
                                        }
                                        else
                                        {
                                            tv.Text = tourneyGroups == null ? ("No Groups\r\n(No Connection)") : "No Groups";
                                        }
									}
									else
									{
                                        // The tournament id is attached to every crash report from
                                        // this branch.
                                        Dictionary<string, string> errorProperties = new Dictionary<string, string>();
                                        errorProperties.Add("tourneyId", Tourney.Id.ToString());
										try
                                        {
											if (tv != null)
											{
                                                if (viewContainer != null)
                                                {
													viewContainer.RemoveView(tv);
                                                }
											}

                                            // A missing page view is reported as an error; a
                                            // missing groupsTag page is simply skipped.
                                            if (view != null) {
                                                View groupsPage = view.FindViewWithTag("groupsTag");
                                                if (groupsPage != null) {
                                                    var groupsList = groupsPage.FindViewById<ListView>(Resource.Id.listView);
                                                    if (tourneyGroups != null && tourneyGroups.Count > 0) {
														groupsList.Adapter = new TournamentInfoGroupAdapter(inflate.Context, tourneyGroups);
                                                    }
                                                }
                                            } else {
                                                Crashes.TrackError(new Exception("groupsTag view is null"), errorProperties);
                                            }
										}
										catch (Exception ex)
										{
											Crashes.TrackError(ex, errorProperties);
										}
									}
								} else {
                                    if (viewContainer != null) {
										var tv = (TextView)viewContainer.FindViewWithTag("nores");
										if (tourneyGroups == null || tourneyGroups.Count == 0)
										{
											if (tv == null)
											{
												tv = new TextView(inflate.Context);
												tv.Gravity = GravityFlags.Center;
												tv.SetTextSize(ComplexUnitType.Dip, 20f);
												tv.Text = "No Groups\r\n(No Connection)";
												tv.Tag = "nores";
												tv.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
												viewContainer.AddView(tv);
											}
											else
											{
												tv.Text = "No Groups\r\n(No Connection)";
											}
										}
                                    }
								}
							});
						}
                        
                    }).ConfigureAwait(false);
                }
            }
		}

		/// <summary>
		/// Loads venues for the Venues page. If tourneyDocDb is still null after the load attempt,
		/// it is passed as is. The callback stores the list, then either adds a placeholder and
		/// returns, or removes the placeholder and binds the live Venues list.
		/// </summary>
		private async Task ExecuteLoadVenuesSync(View view)
		{
			if (!Util.IsNetworkAvailable(inflate.Context))
			{
				if (Activity != null && !Activity.IsFinishing)
				{
					var builder = new global::Android.App.AlertDialog.Builder(inflate.Context);
					var alert = builder.Create();
					alert.SetTitle("Network Unavailable");

					alert.SetButton2("Try Again", async (s, e) =>
					{
						alert.Dismiss();
						await Task.Delay(TimeSpan.FromMilliseconds(1500));
						await ExecuteLoadVenuesSync(view);
					});

					alert.SetButton("Close", (s, e) =>
					{
						alert.Dismiss();
					});

					alert.SetMessage("The PELTAFEN app requires a connection to the internet.");
					alert.Show();
				}
			}
			else
			{
                // The venue load is keyed on the document-store tournament, so that record is
                // fetched first when missing.
                if (tourneyDocDb == null)
                {
                    await ExecuteLoadTournamentFullSync();
                }
                await MainApplication.Current.Manager.Logic.LoadTournamentVenuesDataAsync(tourneyDocDb, (obj) =>
				{
                    venues = obj.data;
					try
					{
						var tv = (TextView)viewContainer.FindViewWithTag("nores");
						// If the Venues page is not instantiated, this is null and the
						// FindViewById below throws; the catch reports the exception to crash
						// tracking.
						View venuesPage = view.FindViewWithTag("venuesTag");
						if (venues == null || venues.Count == 0)
						{
							if (tv == null)
							{
								tv = new TextView(inflate.Context) { Gravity = GravityFlags.Center };
								tv.SetTextSize(ComplexUnitType.Dip, 30f);
								tv.Text = venues == null ? "No Venues\r\n(No Connection)" : "No Venues";
								tv.Tag = "nores";
								tv.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
								viewContainer.AddView(tv);
								return;
							}
						}

						if (tv != null)
						{
							viewContainer.RemoveView(tv);
						}

						var venuesList = venuesPage.FindViewById<ListView>(Resource.Id.listView);
						venuesList.Adapter = new TournamentVenuesAdapter(inflate.Context, venues);
					}
					catch (Exception ex)
					{
						Crashes.TrackError(ex);
					}
                }).ConfigureAwait(false);
            }
		}

        /// <summary>
        /// Loads the device's notification settings for the tournament into settings. When the
        /// callback's BoolOption is set, it asks the user for notification permission. Offline
        /// handling matches the other loaders.
        /// </summary>
        private async Task ExecutePushAsync()
        {
            if (!Util.IsNetworkAvailable(inflate.Context))
            {
                if (Activity != null && !Activity.IsFinishing)
                {
                    var builder = new global::Android.App.AlertDialog.Builder(inflate.Context);
                    var alert = builder.Create();
                    alert.SetTitle("Network Unavailable");
                    alert.SetButton2("Try Again", async (s, e) =>
                    {
                        alert.Dismiss();
                        await Task.Delay(TimeSpan.FromMilliseconds(1500));
                        await ExecutePushAsync();
                    });

                    alert.SetButton("Close", (s, e) =>
                    {
                        alert.Dismiss();
                    });

                    alert.SetMessage("The PELTAFEN app requires a connection to the internet.");
                    alert.Show();
                }
            }
            else
            {
                if (Tourney != null) {
                    await MainApplication.Current.Manager.Logic.LoadTournamentSettingsAsync(Tourney, (obj) =>
                    {
                        settings = obj.data;
                        if (obj.BoolOption)
                        {
                            InitPushNotification();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Sends the current settings to the logic layer; the Info page calls it after every switch
        /// change and once after the permission prompt.
        /// </summary>
        public async Task BindPushSwitchData()
        {
           await MainApplication.Current.Manager.Logic.BindAlertSettingsAsync(settings);
        }

        /// <summary>
        /// Asks whether to allow notifications for this tournament. Either answer sets
        /// AllowAdminPN, raises HasSettingsAlert and installs a new adapter, so the rebuilt Info
        /// page shows the choice and pushes it with BindPushSwitchData. Any exception in a button
        /// handler is caught and ignored, and the dialog simply closes.
        /// </summary>
        void InitPushNotification() {
            if (Activity != null && !Activity.IsFinishing) {
				var builder = new AlertDialog.Builder(inflate.Context);
				builder.SetTitle("\"Tournament\" would like to send you Notifications");
				builder.SetMessage("Notifications are exclusively for this tournament and may include important alerts and schedule changes.  These can be configured on this tournament Info screen.");
				builder.SetNegativeButton("Don't Allow", (s, e) =>
				{
					try
					{
						settings.AllowAdminPN = false;
						HasSettingsAlert = true;
						mViewPager.Adapter = new TournamentPagerAdapter(inflate, this);
					}
					catch
					{
					}
				});

				builder.SetPositiveButton("OK", (s, e) =>
				{
					try
					{
						settings.AllowAdminPN = true;
						HasSettingsAlert = true;
                        mViewPager.Adapter = new TournamentPagerAdapter(inflate, this);
					}
					catch
					{
					}
				});
				var dialog = builder.Create();
				dialog.Show();
            }
        }

		public override void OnSaveInstanceState(Bundle outState)
		{
			// These keys are read back by OnCreateView; the tournament is stored as JSON only when
			// present.
			outState.PutInt("infoPageIndex", PageIndex);
			if (Tourney != null)
			{
				outState.PutString("Tourney", JsonConvert.SerializeObject(Tourney));
			}
			base.OnSaveInstanceState(outState);
		}

		/// <summary>
		/// Builds the four pages from the owning fragment's fields. The fixed titles list matches
		/// page positions 0 to 3 and the PageIndex switch in the fragment. It also runs the
		/// document download for the Docs page.
		/// </summary>
		public class TournamentPagerAdapter : PagerAdapter
		{
			TournamentTabsFragment fragment;
            /// <summary>
            /// Progress dialog for the document download in progress;
            /// HandleDocumentDownloadProgress updates it.
            /// </summary>
            ProgressDialog dialog;
			/// <summary>
			/// A new source is made for each download, and its token is passed to both the request
			/// and the file save.
			/// </summary>
			private CancellationTokenSource currentToken;
			public TournamentPagerAdapter(LayoutInflater inflate, TournamentTabsFragment frag)
			{
				fragment = frag;
                items.Add("Info");
                items.Add("Scores");
                items.Add("Venues");
                items.Add("Docs");
			}

			List<string> items = new List<string>();

			/// <summary>
			/// Always 4 here, since the constructor adds four titles and nothing removes them.
			/// </summary>
			public override int Count
			{
				get
				{
					if (items != null)
					{
						return items.Count;
					}
					return 0;
				}
			}

			/// <summary>
			/// InstantiateItem returns the page view itself as the key object, so reference
			/// equality identifies it.
			/// </summary>
			public override bool IsViewFromObject(View view, Java.Lang.Object objectValue)
			{
				return view == (objectValue);
			}

		   /// <summary>
		   /// Inflates the page for the given position, wires its controls, adds it to the
		   /// container and returns it as the key. Any exception is reported to crash tracking, and
		   /// whatever view was assigned so far is returned, possibly null.
		   /// </summary>
		   public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		   {
			   View view = null;
			   try
			   {
				   // The layout depends on the alert count: 0 uses the plain layout, 1 the
				   // single-alert layout, and 2 or more the many-alerts layout, whose controls use
				   // ids ending in "_two".
				   if (position == 0) {
						if (fragment.tourneyAlerts.Count == 0)
						{
							view = LayoutInflater.From(container.Context).Inflate(Resource.Layout.fragment_tournament_info_page, container, false);
						}
						else if (fragment.tourneyAlerts.Count == 1)
						{
							view = LayoutInflater.From(container.Context).Inflate(Resource.Layout.fragment_tournament_info_page_with_alerts_single, container, false);
						}
						else
						{
							view = LayoutInflater.From(container.Context).Inflate(Resource.Layout.fragment_tournament_info_page_with_alerts_many, container, false);
						}

						TextView tnName, tnSport;
						global::Android.Widget.Button tnPushButton;
						ToggleButton tnPushSwitch, tnSilentSwitch;
                        
						if (fragment.tourneyAlerts.Count > 0)
						{
							// Only the first alert is shown. Importance 2 sets the warning icon
							// and 3 the error icon; any other value keeps the layout's default
							// icon.
							var alert = fragment.tourneyAlerts[0];

							if (fragment.tourneyAlerts.Count == 1) {
								var alertIcon = view.FindViewById<ImageView>(Resource.Id.tournament_alert_icon);
								var alertText = view.FindViewById<TextView>(Resource.Id.tournament_alert_text);
                                if (alert.AlertImportance == 2)
                                {
                                    alertIcon.SetImageResource(Resource.Drawable.alert_warning);
                                }
                                if (alert.AlertImportance == 3)
                                {
                                    alertIcon.SetImageResource(Resource.Drawable.alert_error);
                                }
								alertText.Text = alert.AlertMessage;
                                tnName = view.FindViewById<TextView>(Resource.Id.tournament_info_page_tournament_name);
                                tnSport = view.FindViewById<TextView>(Resource.Id.tournament_info_page_tournament_sport);
								tnPushSwitch = view.FindViewById<ToggleButton>(Resource.Id.tournament_info_page_push_switch);
                                tnSilentSwitch = view.FindViewById<ToggleButton>(Resource.Id.tournament_info_page_silent_push_switch);
								tnPushButton = view.FindViewById<global::Android.Widget.Button>(Resource.Id.tournament_info_page_push_button);
							}
							else
							{
                                var alertIcon = view.FindViewById<ImageView>(Resource.Id.tournament_alert_icon_two);
								var alertText = view.FindViewById<TextView>(Resource.Id.tournament_alert_text_two);
                                if (alert.AlertImportance == 2)
                                {
									alertIcon.SetImageResource(Resource.Drawable.alert_warning);
                                }
                                if (alert.AlertImportance == 3)
                                {
									alertIcon.SetImageResource(Resource.Drawable.alert_error);
                                }
                                alertText.Text = alert.AlertMessage;

                                tnName = view.FindViewById<TextView>(Resource.Id.tournament_info_page_tournament_name_two);
                                tnSport = view.FindViewById<TextView>(Resource.Id.tournament_info_page_tournament_sport_two);
								tnPushSwitch = view.FindViewById<ToggleButton>(Resource.Id.tournament_info_page_push_switch_two);
								tnSilentSwitch = view.FindViewById<ToggleButton>(Resource.Id.tournament_info_page_silent_push_switch_two);
                                tnPushButton = view.FindViewById<global::Android.Widget.Button>(Resource.Id.tournament_info_page_push_button_two);
								var layoutAlert = view.FindViewById<LinearLayout>(Resource.Id.tournament_info_page_layout_alerts);
								// In the many-alerts layout, tapping the alert area opens the
								// TournamentAlerts screen with the whole list and the tournament
								// as JSON extras.
								layoutAlert.Click += (sender, e ) => {
									var intentAlerts = new Intent(fragment.Activity, typeof(TournamentAlerts));
									intentAlerts.PutExtra("Alerts", JsonConvert.SerializeObject(fragment.tourneyAlerts));
									intentAlerts.PutExtra("Tourney", JsonConvert.SerializeObject(fragment.Tourney));
									fragment.StartActivity(intentAlerts);
								};
							}
						}
						else
						{
                            tnName = view.FindViewById<TextView>(Resource.Id.tournament_info_page_tournament_name);
                            tnSport = view.FindViewById<TextView>(Resource.Id.tournament_info_page_tournament_sport);
							tnPushSwitch = view.FindViewById<ToggleButton>(Resource.Id.tournament_info_page_push_switch);
							tnSilentSwitch = view.FindViewById<ToggleButton>(Resource.Id.tournament_info_page_silent_push_switch);
							tnPushButton = view.FindViewById<global::Android.Widget.Button>(Resource.Id.tournament_info_page_push_button);
						}

						// Tourney is dereferenced here, and a null tournament lands in the catch
						// and leaves the page unattached. "M" formats the start date with the
						// culture's month-and-day pattern.
						tnName.Text = fragment.Tourney.Name;
						tnSport.Text = string.Format("{0} - {1}", fragment.Tourney.SportName, fragment.Tourney.StartDate.ToString("M"));
						// Both switches stay disabled until the settings load has filled settings.
						tnPushSwitch.Enabled = tnSilentSwitch.Enabled = fragment.settings != null;
						if (fragment.settings != null)
						{
							// Checked is set before the CheckedChange handlers are attached, so
							// the initial values do not trigger a save.
							tnPushSwitch.Checked = fragment.settings.AllowAdminPN;
							tnSilentSwitch.Checked = fragment.settings.AllowSilentPN;
						}
						// Both switches are disabled while the save is awaited, so a second change
						// can't start another save on top of it.
						tnSilentSwitch.CheckedChange += async(sender, e) => {
							fragment.settings.AllowSilentPN = e.IsChecked;
                            tnPushSwitch.Enabled = false;
                            tnSilentSwitch.Enabled = false;
							await fragment.BindPushSwitchData();
                            tnSilentSwitch.Enabled = true;
							tnPushSwitch.Enabled = true;
						};
						tnPushSwitch.CheckedChange += async(sender, e) => {
							fragment.settings.AllowAdminPN = e.IsChecked;
                            tnPushSwitch.Enabled = false;
                            tnSilentSwitch.Enabled = false;
							await fragment.BindPushSwitchData();
                            tnSilentSwitch.Enabled = true;
							tnPushSwitch.Enabled = true;
						};
						tnPushButton.Click += (object sender, EventArgs e) =>
						{
							var intentWebContainer = new Intent(container.Context, typeof(WebContainer));
							var webPush = new WebPush();
							webPush.EnableJS = false;
							// The query carries the device platform and version from
							// CrossDeviceInfo.
							webPush.Url = string.Format("{0}/{1}?p={2}&v={3}", "https://www.tournaments.example/Mobile/Instructions", "DeviceSettingsAdminAlert", CrossDeviceInfo.Current.Platform.ToString(), CrossDeviceInfo.Current.Version);
							webPush.Title = "Administrator Notifications";
							intentWebContainer.PutExtra("WebPush", JsonConvert.SerializeObject(webPush));
							fragment.StartActivity(intentWebContainer);
						};

                        // The flag is cleared first, so later rebuilds of the Info page don't push
                        // the same settings again.
                        if (fragment.HasSettingsAlert.HasValue) {
                            if (fragment.HasSettingsAlert.Value) {
                                fragment.HasSettingsAlert = false;
								tnPushSwitch.Enabled = false;
								tnSilentSwitch.Enabled = false;
								fragment.BindPushSwitchData();
								tnSilentSwitch.Enabled = true;
								tnPushSwitch.Enabled = true;
                            }
                        }

						container.AddView(view);
				   }

					// Scores page. The "groupsTag" tag lets ExecuteLoadTournamentGroupsSync find
					// this page later. The adapter and the click handler are attached only when
					// there are groups.
					if (position == 1)
					{
						var page = LayoutInflater.From(container.Context).Inflate(Resource.Layout.generic_listview, container, false);
						page.Tag = "groupsTag";
						view = page;
						var listGroups = page.FindViewById<ListView>(Resource.Id.listView);
                        if (fragment.tourneyGroups != null && fragment.tourneyGroups.Count > 0) {
                            listGroups.Adapter = new TournamentInfoGroupAdapter(container.Context, fragment.tourneyGroups);
							listGroups.ItemClick += (sender, e) => {
								var intentScores = new Intent(container.Context, typeof(TournamentGroupTabsContainer));
                                // The tapped group comes from the adapter's indexer. The intent
                                // also carries the page index and both tournament forms as JSON.
                                var item = ((TournamentInfoGroupAdapter)listGroups.Adapter)[e.Position];
								intentScores.PutExtra("TourneyGroup", JsonConvert.SerializeObject(item));
								intentScores.PutExtra("InfoPageIndex", fragment.PageIndex);
                                intentScores.PutExtra("TourneyDocDb", JsonConvert.SerializeObject(fragment.tourneyDocDb));
                                intentScores.PutExtra("Tourney", JsonConvert.SerializeObject(fragment.Tourney));
								fragment.StartActivity(intentScores);
							};
                        }
						container.AddView(page);
					}

					// Venues page, tagged "venuesTag" for ExecuteLoadVenuesSync.
					if (position == 2)
					{
						var page = LayoutInflater.From(container.Context).Inflate(Resource.Layout.generic_listview, container, false);
						page.Tag = "venuesTag";
						view = page;

						var listVenues = page.FindViewById<ListView>(Resource.Id.listView);
						listVenues.Adapter = new TournamentVenuesAdapter(container.Context, fragment.venues);
						listVenues.ItemClick += (sender, e) =>
						{
							try
							{
								// With latitude 40.1 and longitude -75.2, the URI starts
								// "geo:40.1,-75.2?q=" and is followed by the street, locality and
								// region joined by commas.
								var addressUri = global::Android.Net.Uri.Parse(string.Format("geo:{0},{1}?q={2},{3},{4}", 
									fragment.venues[e.Position].AddressLatitude, 
										fragment.venues[e.Position].AddressLongitude,
									                                         fragment.venues[e.Position].StreetAddress,
                                                                         fragment.venues[e.Position].AddressLocality,
                                                                         fragment.venues[e.Position].AddressRegion));
								var intent = new Intent(Intent.ActionView, addressUri);
								// NewTask lets the map handler start as a separate task.
								intent.AddFlags(ActivityFlags.NewTask);
								fragment.StartActivity(intent);
							}
                            catch (Exception ex)
                            {
                                // A failure to build or start the map intent shows this alert and
                                // reports the exception.
                                UI.ShowAlert("Map Error", "There was a problem loading the map, please try again.  If the problem continues please restart the app.", fragment.Context);
                                Crashes.TrackError(ex);
                            }
						};
						container.AddView(page);
					}

					// Docs page, tagged "documentsTag" for ExecuteDocumentSync.
					if (position == 3) {
                        var page = LayoutInflater.From(container.Context).Inflate(Resource.Layout.fragment_tournament_date, container, false);
                        page.Tag = "documentsTag";
                        view = page;
                    
                        var listDocuments = page.FindViewById<ListView>(Resource.Id.listView);
						listDocuments.Adapter = new TournamentDocumentsAdapter(container.Context, fragment.documents);
						
						// Opens a tapped document. If the directory service has a local path, the
						// saved file opens in WebContainer as a PDF. Otherwise, a non-PDF opens in
						// WebContainer by server URL, and a PDF is downloaded with progress,
						// saved, recorded in the local database and then opened from its saved
						// path.
						listDocuments.ItemClick += async(sender, e) => {
                            try
                            {
                                var doc = fragment.documents[e.Position];
                                // The stored record for this document is looked up by DocumentId;
                                // the result is held in docDownloaded.
                                MobileTournamentDocument docDownloaded = await MainApplication.Current.Manager.Connection.Table<MobileTournamentDocument>().Where(w => w.DocumentId == doc.Id).FirstOrDefaultAsync();

                                var path = MainApplication.Current.Manager.Directory.GetFilePath(fragment.Tourney.Id.ToString(), doc.FullFileName);
                                if (!string.IsNullOrEmpty(path)) {
									var intentWebContainer = new Intent(container.Context, typeof(WebContainer));
									var webPush = new WebPush();
									webPush.EnableJS = true;
									webPush.Url = path;
									webPush.IsPdf = true;
									webPush.Title = doc.FileName;
									intentWebContainer.PutExtra("WebPush", JsonConvert.SerializeObject(webPush));
									fragment.StartActivity(intentWebContainer);
                                } else {
                                    path = string.Empty;
                                }

                                if (string.IsNullOrEmpty(path)) {
									dialog = new ProgressDialog(container.Context);
									dialog.Show();

									var handler = new NativeMessageHandler();

									var client = new HttpClient(handler);
                                    currentToken = new CancellationTokenSource();
									handler.DisableCaching = true;

									var url = string.Format("{0}/tournamentfiles/{1}/{2}", global::PELTAFEN.Shared.Settings.AppSettings.FilesUrl, fragment.Tourney.Id, doc.FullFileName);

                                    // The extension is matched case-insensitively with or without
                                    // the dot: "PDF" and ".pdf" take the download branch, and
                                    // "docx" goes to the server-URL branch.
                                    if (doc.FileExt.ToLower() != "pdf" && doc.FileExt.ToLower() != ".pdf") {
                                        dialog.Dismiss();
                                        try
                                        {
											var intentWebContainer = new Intent(container.Context, typeof(WebContainer));
											var webPush = new WebPush();
											webPush.EnableJS = true;
											webPush.Url = "";
											webPush.IsPdf = true;
											webPush.Title = doc.FileName;
                                            // Url stays empty and ServerUrl carries the remote
                                            // address for the web container to load.
                                            webPush.ServerUrl = url;
											intentWebContainer.PutExtra("WebPush", JsonConvert.SerializeObject(webPush));
											fragment.StartActivity(intentWebContainer);
                                        } catch(Exception ex) {
                                            UI.ShowAlert("Document Error", "There was a problem showing the document, you may not have the correct program to show the document.", fragment.inflate.Context);
                                            Crashes.TrackError(ex);
                                        }
                                    } else {
										var request = new HttpRequestMessage(HttpMethod.Get, url);
										// Progress callbacks for this request go to
										// HandleDocumentDownloadProgress, which drives the dialog.
										handler.RegisterForProgress(request, HandleDocumentDownloadProgress);
                                        try
                                        {
                                            if (Util.IsNetworkAvailable(container.Context))
                                            {
                                                // ResponseHeadersRead returns as soon as the headers
                                                // arrive, so the body streams into SaveFileAsync
                                                // while progress is reported.
                                                var result = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, currentToken.Token);
                                                if (result.IsSuccessStatusCode)
                                                {
                                                    // SaveFileAsync returns an error message; null or
                                                    // empty means the file was saved.
                                                    var saveError = await MainApplication.Current.Manager.Directory.SaveFileAsync(result.Content, fragment.Tourney.Id.ToString(), doc.FullFileName, currentToken.Token);
                                                    if (string.IsNullOrEmpty(saveError))
                                                    {
                                                        var tournamentDoc = new MobileTournamentDocument();
                                                        tournamentDoc.DocumentId = doc.Id;
                                                        tournamentDoc.FileName = doc.FileName;
                                                        tournamentDoc.FileExt = doc.FileExt;
                                                        tournamentDoc.DownloadDate = DateTime.UtcNow;
                                                        tournamentDoc.TournamentId = fragment.Tourney.Id;
                                                        // Records the download in the local database with
                                                        // its UTC time, keyed by document and tournament
                                                        // ids.
                                                        await MainApplication.Current.Manager.Data.SaveAsync(tournamentDoc);
                                                        // The path is fetched again now that the file
                                                        // exists, and this is the path the viewer opens.
                                                        var filePath = MainApplication.Current.Manager.Directory.GetFilePath(fragment.Tourney.Id.ToString(), doc.FullFileName);
                                                        dialog.Dismiss();
                                                        try
                                                        {
                                                            var intentWebContainer = new Intent(container.Context, typeof(WebContainer));
                                                            var webPush = new WebPush();
                                                            webPush.EnableJS = true;
                                                            webPush.Url = filePath;
                                                            webPush.IsPdf = true;
                                                            webPush.Title = doc.FileName;
                                                            intentWebContainer.PutExtra("WebPush", JsonConvert.SerializeObject(webPush));
                                                            fragment.StartActivity(intentWebContainer);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            UI.ShowAlert("Document Error", "There was a problem showing the document, you may not have the correct program to show the document.", fragment.inflate.Context);
                                                            Crashes.TrackError(ex);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        UI.ShowAlert("Document Error", saveError, container.Context);
                                                    }
                                                }
                                                else
                                                {
                                                    UI.ShowAlert("Download Error", "There was a problem downloading the file, try again later.", fragment.inflate.Context);
                                                }
                                            }
                                            else
                                            {
                                                UI.ShowAlert("Network Unavailable", "The PELTAFEN app requires a connection to the internet.", fragment.inflate.Context);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            UI.ShowAlert("Download Error", "There was a problem downloading the file, you may not have enough space.  Try again later.", fragment.inflate.Context);
                                            Crashes.TrackError(ex);
                                        }
                                        finally
                                        {
                                            // The finally block closes the dialog on every path of
                                            // the download branch, including errors and
                                            // cancellations.
                                            dialog.Dismiss();
                                        }
                                    }
								}
                            }
							catch (Exception ex)
							{
								Crashes.TrackError(ex);
							}
						};
						container.AddView(page);
					}
			   }
				catch (Exception ex)
				{
					Crashes.TrackError(ex);
				}

				return view;
		   }

			/// <summary>
			/// Maps download progress onto a 0 to 10000 scale on the host's UI thread. For example,
			/// 250000 of 1000000 bytes gives 0.25 × 10000 = 2500. If totalBytesExpected is 0, the
			/// float division yields NaN or infinity, and Convert.ToInt32 throws OverflowException.
			/// </summary>
			void HandleDocumentDownloadProgress(long bytes, 
			                                    long totalBytes, 
			                                    long totalBytesExpected) {
				fragment.TabsContainer.RunOnUiThread(() =>
				{
					dialog.Max = 10000;
					var progress = Convert.ToInt32(((float)totalBytes / (float)totalBytesExpected) * 10000);
					dialog.Progress = progress;
				});
			}

			/// <summary>
			/// Valid positions are 0 to 3; any other index throws ArgumentOutOfRangeException.
			/// </summary>
			public string GetHeaderTitle(int position)
			{
                return items[position];
			}

			/// <summary>
			/// Returning PositionNone marks every page as changed, so each NotifyDataSetChanged or
			/// new adapter rebuilds all live pages from current data.
			/// </summary>
			public override int GetItemPosition(Java.Lang.Object @object)
			{
				return PositionNone;
			}

			/// <summary>
			/// Removes the view that InstantiateItem added and returned as this page's key.
			/// </summary>
			public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object obj)
			{
				container.RemoveView((View)obj);
			}
		}
    }
}

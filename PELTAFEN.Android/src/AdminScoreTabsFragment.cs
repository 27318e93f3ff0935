/*
 * Shows a two-page tabbed editor for one tournament matchup. The first page records the score, the
 * period and, for two sport ids, the inning half. The second page edits the title, start and end
 * times and location. Both pages post to the "AdminScores" API with the bearer token read in
 * OnViewCreated, then navigate up to the parent activity with the updated objects serialized as
 * intent extras. The nested pager adapter reads and writes the outer fragment's public properties
 * directly, so the host must set Tourney, Matchup and MatchupMetadata before the pages are built.
 * The page index survives recreation through the saved-instance bundle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Support.V4.View;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidHUD;
using PELTAFEN.Android.Helpers;
using PELTAFEN.Service;
using PELTAFEN.Shared.DataObjects;
using PELTAFEN.Shared.DataObjects.DocDb;
using Matchup = PELTAFEN.Shared.DataObjects.Matchup;
using TournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;
using TournamentSection = PELTAFEN.Shared.DataObjects.DocDb.TournamentSection;
using TournamentGroupTeam = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam;
using Microsoft.AppCenter.Crashes;
using Xamarin.Auth;
using Newtonsoft.Json;

namespace PELTAFEN.Android {
    public class AdminScoreTabsFragment : Fragment {
        SlidingTabScrollView mSlidingTabScrollView;
        ViewPager mViewPager;
		public TournamentFull Tourney { get ; set ; }
		public Matchup Matchup { get; set; }
		public MatchupAdmin MatchupMetadata { get ; set ; }
		public TournamentGroup selectedTournamentGroup { get; set; }
		public TournamentSection selectedTournamentSection { get; set; }
		public TournamentGroupTeam selectedTournamentGroupTeam { get; set; }
		/// <summary>
		/// Optional venue location id; it is passed on to child activities as a string, or as ""
		/// when it has no value.
		/// </summary>
		public Guid? selectedTournamentVenueLocId;
		public int PageIndex { get; set; }
	    /// <summary>
	    /// Inflater kept from OnCreateView so that OnViewCreated can hand it to the pager adapter.
	    /// </summary>
	    LayoutInflater inflate = null;
	    /// <summary>
	    /// Token sent with every API post; it stays null when no stored account or token property
	    /// exists.
	    /// </summary>
	    string authToken;
	    /// <summary>
	    /// Final-type period id the user last tried to save before a required tie-breaker period;
	    /// after those are saved it is restored as the selected period.
	    /// </summary>
	    string requiredPeriodAttemptFinal;
	    /// <summary>
	    /// Duration between the matchup's start and end, held so that moving the start shifts the
	    /// end by the same amount.
	    /// </summary>
	    TimeSpan MatchupTimeSpan { get; set; }

		/// <summary>
		/// Restores the tab index before OnViewCreated uses it, so a recreated fragment reopens on
		/// the same page.
		/// </summary>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
			inflate = inflater;
	        if (savedInstanceState != null)
		        PageIndex = savedInstanceState.GetInt("pageIndex");
	        return inflater.Inflate(Resource.Layout.AdminScoreTabsLayout, container, false);
        }

        /// <summary>
        /// Wires the pager to its adapter and the tab strip, then loads the auth token; the adapter
        /// must exist before SetCurrentItem can move to the restored page.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState) {
            mSlidingTabScrollView = view.FindViewById<SlidingTabScrollView>(Resource.Id.sliding_tabs);
            mViewPager = view.FindViewById<ViewPager>(Resource.Id.viewpager);
            mViewPager.Adapter = new AdminScorePagerAdapter(inflate, this);
            // The false argument jumps straight to the restored page without a scroll animation.
            mViewPager.SetCurrentItem(PageIndex, false);
            // Keeps PageIndex current so that OnSaveInstanceState stores the page that is visible.
            mViewPager.PageSelected += (sender, e) => {
                PageIndex = e.Position;
            };

            mSlidingTabScrollView.ViewPager = mViewPager;

            // Only the first account stored for the "PELTAFEN" service is used.
            var accounts = AccountStore.Create(view.Context).FindAccountsForService("PELTAFEN");
            var account = accounts.FirstOrDefault();
            if (account != null) {
                var authProp = account.Properties.SingleOrDefault(x => x.Key == "EBAToken");
                // SingleOrDefault on the properties dictionary returns a default pair (null key
                // and value) when "EBAToken" is missing, so comparing with default detects
                // absence; dictionary keys are unique, so it cannot throw for duplicates.
                if (!authProp.Equals(default(KeyValuePair<string, string>))) {
                    authToken = authProp.Value;
                }
	        }
        }

		/// <summary>
		/// Pairs with OnCreateView: the same "pageIndex" key is written here and read back there.
		/// </summary>
		public override void OnSaveInstanceState(Bundle outState) {
			outState.PutInt("pageIndex", PageIndex);
			base.OnSaveInstanceState(outState);
		}

		public override void OnViewStateRestored(Bundle savedInstanceState) {
			base.OnViewStateRestored(savedInstanceState);
		}
		/// <summary>
		/// Builds the two pages from layouts and binds every control straight to the outer
		/// fragment's Matchup and metadata, so edits on either page change the objects later
		/// serialized and posted.
		/// </summary>
		public class AdminScorePagerAdapter : PagerAdapter {
            AdminScoreTabsFragment fragment;
		    /// <summary>
		    /// Tab titles by position; Count comes from this list, so the pager has exactly two
		    /// pages.
		    /// </summary>
		    List<string> items = new List<string>();
		    public AdminScorePagerAdapter(LayoutInflater inflate, AdminScoreTabsFragment frag) {
		        fragment = frag;
                items.Add("Scores");
                items.Add("Location & Time");
		    }
            public override int Count {
                get { return items.Count; }
            }

		    /// <summary>
		    /// Pages are keyed by their own view, which InstantiateItem returns, so identity
		    /// comparison is enough.
		    /// </summary>
		    public override bool IsViewFromObject(View view, Java.Lang.Object objectValue) {
				return view == objectValue;
			}

			/// <summary>
			/// Position 0 builds the score page and position 1 the location and time page; any
			/// other position returns null without adding a view.
			/// </summary>
			public override Java.Lang.Object InstantiateItem(ViewGroup container, int position) {
				View view = null;
				if (position == 0) {
				    view = LayoutInflater.From(container.Context).Inflate(Resource.Layout.AdminScoreTab0Layout, container, false);
					var tvTeamA = view.FindViewById<TextView>(Resource.Id.adminScoreTeamA);
					var tvTeamB = view.FindViewById<TextView>(Resource.Id.adminScoreTeamB);
					var etTeamA = view.FindViewById<EditText>(Resource.Id.adminScoreTeamAET);
					var etTeamB = view.FindViewById<EditText>(Resource.Id.adminScoreTeamBET);
					var btnQuarterPeriod = view.FindViewById<LinearLayout>(Resource.Id.adminScoreQuarterPeriodButton);
					var tvQuarterPeriodLabel = view.FindViewById<TextView>(Resource.Id.adminScoreQuarterPeriodLabel);
					var tvQuarterPeriodSelected = view.FindViewById<TextView>(Resource.Id.adminScoreQuarterPeriodSelected);
					tvQuarterPeriodLabel.Text = fragment.MatchupMetadata.QuarterPeriodLabel;
					tvQuarterPeriodSelected.Text = fragment.Matchup.LastQuarterPeriodName;
					// Opens the period picker activity, passing the current state as JSON;
					// optional selections that are null are sent as empty strings so each extra is
					// present.
					btnQuarterPeriod.Click += (sender, e) => {
						var intent = new Intent(fragment.Activity, typeof(AdminScoreQuarterPeriod));
						intent.PutExtra("MatchupAdmin", JsonConvert.SerializeObject(fragment.MatchupMetadata));
						intent.PutExtra("Matchup", JsonConvert.SerializeObject(fragment.Matchup));
						intent.PutExtra("Tourney", JsonConvert.SerializeObject(fragment.Tourney));
						intent.PutExtra("TourneyGroup", fragment.selectedTournamentGroup != null ? JsonConvert.SerializeObject(fragment.selectedTournamentGroup) : "");
						intent.PutExtra("TourneySection", fragment.selectedTournamentSection != null ? JsonConvert.SerializeObject(fragment.selectedTournamentSection) : "");
						intent.PutExtra("TourneyGroupTeam", fragment.selectedTournamentGroupTeam != null ? JsonConvert.SerializeObject(fragment.selectedTournamentGroupTeam) : "");
						intent.PutExtra("TourneyVenueLocId", fragment.selectedTournamentVenueLocId.HasValue ? fragment.selectedTournamentVenueLocId.Value.ToString() : "");
						fragment.StartActivity(intent);
					};

					var btnInnings = view.FindViewById<LinearLayout>(Resource.Id.adminScoreInningsButton);
                    var vInnings = view.FindViewById<View>(Resource.Id.adminScoreInningsView);
					var tvInningHalfSelected = view.FindViewById<TextView>(Resource.Id.adminScoreInningsSelected);
					// The innings control is shown only for sport ids 19 and 22; otherwise it is
					// made Invisible, which keeps its layout space.
					if (fragment.Tourney.SportId == 19 || fragment.Tourney.SportId == 22) {
						btnInnings.Visibility = ViewStates.Visible;
						vInnings.Visibility = ViewStates.Visible;
						// Stored value "T" shows as top and any other non-empty value as bottom;
						// empty or null shows "Unselected".
						tvInningHalfSelected.Text = string.IsNullOrEmpty(fragment.Matchup.LastInningTopBottom) ? "Unselected" : fragment.Matchup.LastInningTopBottom == "T" ? "TOP" : "BOTTOM";
						var items = new string[] { "Unselected", "Top", "Bottom" };
						btnInnings.Click += (sender, e) => {
							AlertDialog alert = null;
							var builder = new AlertDialog.Builder(container.Context);
							builder.SetTitle("Select Inning Half");
							// The checked row follows the same mapping: empty gives 0, "T" gives
							// 1, anything else 2. The alert variable is still null here but is
							// assigned before Show, and the callback only runs after a tap, so
							// Cancel reaches the created dialog.
							builder.SetSingleChoiceItems(items, string.IsNullOrEmpty(fragment.Matchup.LastInningTopBottom) ? 0 : fragment.Matchup.LastInningTopBottom == "T" ? 1 : 2, (sndr, edc) => {
								tvInningHalfSelected.Text = edc.Which == 0 ? "Unselected" : (edc.Which == 1 ? "Top" : "Bottom");
								// Choices are written back as "", "T" or "B", the codes the submit
								// handler sends as "litb".
								fragment.Matchup.LastInningTopBottom = edc.Which == 0 ? "" : (edc.Which == 1 ? "T" : "B");
								alert.Cancel();
							});
							alert = builder.Create();
							alert.Show();
						};
					}
					else {
						btnInnings.Visibility = ViewStates.Invisible;
						vInnings.Visibility = ViewStates.Invisible;
					}
					tvTeamA.Text = fragment.Matchup.ATeamName;
					tvTeamB.Text = fragment.Matchup.BTeamName;
					// A null score shows as an empty box rather than "0".
					etTeamA.Text = fragment.Matchup.LastATeamPoints.HasValue ? fragment.Matchup.LastATeamPoints.ToString() : "";
					etTeamB.Text = fragment.Matchup.LastBTeamPoints.HasValue ? fragment.Matchup.LastBTeamPoints.ToString() : "";

                    // Every edit stores the parsed value; a failed parse, such as an empty box or
                    // "abc", stores 0 because TryParse sets the out value to zero, so after any
                    // edit the score is no longer null.
                    etTeamA.AfterTextChanged += (sender, args) => {
                        short result;
                        short.TryParse(etTeamA.Text, out result);
                        fragment.Matchup.LastATeamPoints = result;
                    };
				    etTeamB.AfterTextChanged += (sender, args) => {
				        short result;
                        short.TryParse(etTeamB.Text, out result);
				        fragment.Matchup.LastBTeamPoints = result;
                    };
					var btnOverride = view.FindViewById<Button>(Resource.Id.adminScoreOverride);
                    // Opens the override activity with the same extras the period picker receives.
                    btnOverride.Click += (sender, e) => {
						var intent = new Intent(fragment.Activity, typeof( AdminScoreOverride ) );
						intent.PutExtra("MatchupAdmin", JsonConvert.SerializeObject(fragment.MatchupMetadata));
						intent.PutExtra("Matchup", JsonConvert.SerializeObject(fragment.Matchup));
						intent.PutExtra("Tourney", JsonConvert.SerializeObject(fragment.Tourney));
						intent.PutExtra("TourneyGroup", fragment.selectedTournamentGroup != null ? JsonConvert.SerializeObject(fragment.selectedTournamentGroup) : "");
						intent.PutExtra("TourneySection", fragment.selectedTournamentSection != null ? JsonConvert.SerializeObject(fragment.selectedTournamentSection) : "");
						intent.PutExtra("TourneyGroupTeam", fragment.selectedTournamentGroupTeam != null ? JsonConvert.SerializeObject(fragment.selectedTournamentGroupTeam) : "");
						intent.PutExtra("TourneyVenueLocId", fragment.selectedTournamentVenueLocId.HasValue ? fragment.selectedTournamentVenueLocId.Value.ToString() : "");
						fragment.StartActivity(intent);
                    };
                    var btnSubmit = view.FindViewById<Button>(Resource.Id.adminScoreSubmit);
					// Validates in a fixed order and stops at the first failure with an alert;
					// only when every check passes does it post the score and then either prompt
					// for an override, prompt for the next tie-breaker period, or navigate up.
					btnSubmit.Click += async (sender, e) => {
				        var inputManager = view.Context.GetSystemService(Context.InputMethodService) as InputMethodManager;
				        // Hides the soft keyboard through team B's box window token before any
				        // alert or progress overlay is shown.
				        inputManager?.HideSoftInputFromWindow(etTeamB.WindowToken, HideSoftInputFlags.None);
					    if (fragment.Matchup.ASectionTeamId == null || fragment.Matchup.BSectionTeamId == null) { Helpers.UI.ShowAlert("Invalid", "Not all of the teams have been assigned to the matchup yet.", view.Context); return; }
					    // Null only when a score was never set and its box never edited, since the
					    // text-change handlers always store a value.
					    if (fragment.Matchup.LastATeamPoints == null || fragment.Matchup.LastBTeamPoints == null) { Helpers.UI.ShowAlert("Invalid", "You must enter a score for both teams.", view.Context); return; }
					    // Equal scores are refused only when ties are disabled and the period id
					    // starts with "F" in either case; equal scores in any other period pass.
					    if (!fragment.MatchupMetadata.IsTiesEnabled && fragment.Matchup.LastATeamPoints == fragment.Matchup.LastBTeamPoints && !string.IsNullOrEmpty(fragment.Matchup.LastQuarterPeriodId) && fragment.Matchup.LastQuarterPeriodId.StartsWith("F", StringComparison.OrdinalIgnoreCase)) { Helpers.UI.ShowAlert("Invalid", "This tournament does not allow tie games.  If there is a conflict, you may select a winner with the Override option and enter a reason.", view.Context); return; }
						// The article depends on the label: "Inning" gives "You must select an
						// inning.", while any other label gets "a".
						if ( string.IsNullOrEmpty(fragment.Matchup.LastQuarterPeriodId)) { Helpers.UI.ShowAlert("Invalid", string.Format("You must select {0} {1}.", fragment.MatchupMetadata.QuarterPeriodLabel == "Inning" ? "an" : "a", fragment.MatchupMetadata.QuarterPeriodLabel.ToLower()), view.Context); return; }
						// A final-type period is blocked while required tie-breaker periods remain
						// and it is not one of them; the attempted id is kept so it can be
						// restored once those are saved.
						if (fragment.Matchup.LastQuarterPeriodId.Contains("F") && fragment.MatchupMetadata.RequiredPeriods.Count > 0 && !fragment.MatchupMetadata.RequiredPeriods.Contains(fragment.Matchup.LastQuarterPeriodId)) {
						    fragment.requiredPeriodAttemptFinal = fragment.Matchup.LastQuarterPeriodId;
						    // Sentinel key meaning "no display name found" for the first required
						    // period.
						    var requiredId = new KeyValuePair<string, string>("XXXXX", "");
							foreach (var qp in fragment.MatchupMetadata.QuarterPeriods) {
						        if (qp.Key == fragment.MatchupMetadata.RequiredPeriods[0]) {
						            requiredId = qp;
						        }
						    }
						    // Key "H" is worded as halftime with no period label; other keys use
						    // their display name plus the lowercased label. If no name was found,
						    // the raw required id is shown instead.
						    if (requiredId.Key != "XXXXX")
						        Helpers.UI.ShowAlert("Invalid", string.Format("This tournament has tie breaker validation that requires you to first enter a {0}{1} score.", requiredId.Key == "H" ? "halftime" : requiredId.Value.ToLower(), requiredId.Key == "H" ? "" : " " + fragment.MatchupMetadata.QuarterPeriodLabel.ToLower()), view.Context); 
						    else
						        Helpers.UI.ShowAlert("Invalid", string.Format("This tournament has tie breaker validation that requires you to first enter a {0} {1} score.", fragment.MatchupMetadata.RequiredPeriods[0], fragment.MatchupMetadata.QuarterPeriodLabel.ToLower()), view.Context); 
                            return;
                        }

                        // Team A
                        short aPoints = fragment.Matchup.LastATeamPoints ?? 0;
                        // The regex rejects text that short.TryParse would accept: "-5" and " 7"
                        // parse but fail the digits-only pattern, and "40000" matches the pattern
                        // but overflows a short, so both checks are needed.
                        Regex regex = new Regex(@"^[0-9]+$");
                        if (!short.TryParse(etTeamA.Text, out aPoints) || !regex.IsMatch(etTeamA.Text)) {
                            Helpers.UI.ShowAlert("Invalid", string.Format("The score you entered for {0} is invalid. Numbers only.", fragment.Matchup.ATeamName), view.Context);
                            return;
                        }
					    fragment.Matchup.LastATeamPoints = aPoints;

                        // Team B
                        short bPoints = fragment.Matchup.LastBTeamPoints ?? 0;
                        if (!short.TryParse(etTeamB.Text, out bPoints) || !regex.IsMatch(etTeamB.Text)) {
                            Helpers.UI.ShowAlert("Invalid", string.Format("The score you entered for {0} is invalid. Numbers only.", fragment.Matchup.BTeamName), view.Context);
                            return;
                        }
                        fragment.Matchup.LastBTeamPoints = bPoints;

                        AndHUD.Shared.Show(view.Context, "Saving...", -1, MaskType.Clear);

                        // Short keys name the fields sent; the points fall back to "0", though
                        // both were validated as non-null above.
                        var parm = new Dictionary<string, string>();
					    parm.Add("id", fragment.Matchup.Id);
					    parm.Add("litb", string.IsNullOrEmpty(fragment.Matchup.LastInningTopBottom) ? "" : fragment.Matchup.LastInningTopBottom);
					    parm.Add("lqpid", fragment.Matchup.LastQuarterPeriodId);
					    parm.Add("latp", fragment.Matchup.LastATeamPoints == null ? "0" : fragment.Matchup.LastATeamPoints.ToString());
					    parm.Add("lbtp", fragment.Matchup.LastBTeamPoints == null ? "0" : fragment.Matchup.LastBTeamPoints.ToString());
                        try {
                            // The response body is read before the status check because the
                            // success branch looks for markers in it.
                            HttpResponseMessage resp = await MainApplication.Current.Manager.Api.PostApiAsync("AdminScores", parm, null, fragment.authToken);
                            string result = await resp.Content.ReadAsStringAsync();
                            if (!resp.IsSuccessStatusCode) {
                                AndHUD.Shared.Dismiss(view.Context);
                                // Unauthorized maps to a credentials message and Forbidden to the
                                // already-in-play message; any other failure is shown as a busy
                                // server.
                                if (resp.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                                    Helpers.UI.ShowAlert("Unauthorized", "Invalid UserId or Password", view.Context);
                                } else if (resp.StatusCode == System.Net.HttpStatusCode.Forbidden) {
                                    Helpers.UI.ShowAlert("Error", "We are unable to save the score. One of the teams is already playing in a game resulting from this matchup.", view.Context);
                                } else {
                                    Helpers.UI.ShowAlert("Error", "The server is busy, please try again.", view.Context);
                                }
                            } else {
                                AndHUD.Shared.Dismiss(view.Context);
                            
								// Check if we need to override winner
								if (result.Contains("Placements")) {
									AlertDialog.Builder dlg = new AlertDialog.Builder(view.Context);
									AlertDialog alert = dlg.Create();
									alert.SetTitle("Override Required");
									alert.SetButton("OK", (s, ev) => {
										var tournamentIntent = new Intent(view.Context, typeof(AdminTournament));
										tournamentIntent.PutExtra("Tourney", JsonConvert.SerializeObject(fragment.Tourney));
										view.Context.StartActivity(tournamentIntent);
									});
									alert.SetButton2("Skip", (s, ev) => {
										alert.Dismiss();
										var upIntent = fragment.Activity.ParentActivityIntent;
										upIntent.PutExtra("Matchup", JsonConvert.SerializeObject(fragment.Matchup));
										upIntent.PutExtra("MatchupAdmin", JsonConvert.SerializeObject(fragment.MatchupMetadata));
										upIntent.PutExtra("Tourney", JsonConvert.SerializeObject(fragment.Tourney));
										upIntent.PutExtra("TourneyGroup", fragment.selectedTournamentGroup != null ? JsonConvert.SerializeObject(fragment.selectedTournamentGroup) : "");
										upIntent.PutExtra("TourneySection", fragment.selectedTournamentSection != null ? JsonConvert.SerializeObject(fragment.selectedTournamentSection) : "");
										upIntent.PutExtra("TourneyGroupTeam", fragment.selectedTournamentGroupTeam != null ? JsonConvert.SerializeObject(fragment.selectedTournamentGroupTeam) : "");
										upIntent.PutExtra("TourneyVenueLocId", fragment.selectedTournamentVenueLocId.HasValue ? fragment.selectedTournamentVenueLocId.Value.ToString() : "");
										fragment.Activity.NavigateUpTo(upIntent);
									});
									alert.SetMessage("Based on the tie breaker rules, the placements are undetermined.  We're going to take you to the override menu.");
									alert.Show();
									return;
								}

								// A success status can still carry "AlreadyInPlay" in its body,
								// which gets the same message as a Forbidden status.
								if (result.Contains("AlreadyInPlay")) {
									Helpers.UI.ShowAlert("Error", "We are unable to save the score. One of the teams is already playing in a game resulting from this matchup.", view.Context);
									return;
								}

								// Tie-breaker follow-up runs only when the saved period was
								// required and a final was attempted earlier. Example: required
								// periods ["H"], the user tries "F" and is blocked, then saves
								// "H"; "H" is removed, none remain, and "F" is selected again for
								// entry.
								if (fragment.MatchupMetadata.RequiredPeriods.Contains(fragment.Matchup.LastQuarterPeriodId) && !string.IsNullOrEmpty(fragment.requiredPeriodAttemptFinal)) {
									fragment.MatchupMetadata.RequiredPeriods.Remove(fragment.Matchup.LastQuarterPeriodId);
									// With more required periods left, the first one becomes the
									// selected period so the next save targets it.
									if (fragment.MatchupMetadata.RequiredPeriods.Count > 0) {
										foreach (var pd in fragment.MatchupMetadata.QuarterPeriods) {
											if (pd.Key == fragment.MatchupMetadata.RequiredPeriods[0]) {
												fragment.Matchup.LastQuarterPeriodId = pd.Key;
												fragment.Matchup.LastQuarterPeriodName = pd.Value;
												tvQuarterPeriodSelected.Text = pd.Value;
											}
										}
										Helpers.UI.ShowAlert("Success", string.Format("Your score has been saved, you have another tie breaker validated score to enter. ({0}{1} Score)", fragment.Matchup.LastQuarterPeriodId == "H" ? "Halftime" : fragment.Matchup.LastQuarterPeriodName, fragment.Matchup.LastQuarterPeriodId == "H" ? "" : " " + fragment.MatchupMetadata.QuarterPeriodLabel), view.Context);
									} else {
										// All required periods are done, so the remembered final
										// attempt becomes the selected period again and its
										// display name is looked up.
										fragment.Matchup.LastQuarterPeriodId = fragment.requiredPeriodAttemptFinal;
										foreach (var pd in fragment.MatchupMetadata.QuarterPeriods) {
											if (pd.Key == fragment.requiredPeriodAttemptFinal) {
												fragment.Matchup.LastQuarterPeriodName = pd.Value;
												tvQuarterPeriodSelected.Text = pd.Value;
											}
										}

										// Says "final" when the restored period's name is "Final";
										// otherwise it uses the period label text.
										Helpers.UI.ShowAlert("Success", string.Format("Your score has been saved.  Now you may finish entering your {0} score.", tvQuarterPeriodSelected.Text == "Final" ? "final" : tvQuarterPeriodLabel.Text), view.Context);
									}
								}
								else {
									// Without a tie-breaker follow-up, a successful save returns
									// to the parent activity carrying the updated objects.
									var upIntent = fragment.Activity.ParentActivityIntent;
									upIntent.PutExtra("Matchup", JsonConvert.SerializeObject(fragment.Matchup));
									upIntent.PutExtra("MatchupAdmin", JsonConvert.SerializeObject(fragment.MatchupMetadata));
									upIntent.PutExtra("Tourney", JsonConvert.SerializeObject(fragment.Tourney));
									upIntent.PutExtra("TourneyGroup", fragment.selectedTournamentGroup != null ? JsonConvert.SerializeObject(fragment.selectedTournamentGroup) : "");
									upIntent.PutExtra("TourneySection", fragment.selectedTournamentSection != null ? JsonConvert.SerializeObject(fragment.selectedTournamentSection) : "");
									upIntent.PutExtra("TourneyGroupTeam", fragment.selectedTournamentGroupTeam != null ? JsonConvert.SerializeObject(fragment.selectedTournamentGroupTeam) : "");
									upIntent.PutExtra("TourneyVenueLocId", fragment.selectedTournamentVenueLocId.HasValue ? fragment.selectedTournamentVenueLocId.Value.ToString() : "");
									fragment.Activity.NavigateUpTo(upIntent);
								}
							}
						} catch (MobileServiceInvalidOperationException ex) {
						    Crashes.TrackError(ex);
						    AndHUD.Shared.Dismiss(view.Context);
						    if (!ex.Response.IsSuccessStatusCode) {
								if (ex.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
									Helpers.UI.ShowAlert("Unauthorized", "Invalid UserId or Password", view.Context);
								}
                                else if (ex.Response.StatusCode == System.Net.HttpStatusCode.Forbidden) {
                                    Helpers.UI.ShowAlert("Error", "We are unable to save the score. One of the teams is already playing in a game resulting from this matchup.", view.Context);
                                }
                                else {
									Helpers.UI.ShowAlert("Error", "The server is busy, please try again.", view.Context);
								}
							}
						} catch (Exception ex) {
						    AndHUD.Shared.Dismiss(view.Context);
						    Crashes.TrackError(ex);
						    Helpers.UI.ShowAlert("Error", "The server is busy, please try again.", view.Context);
						}
                    };
					container.AddView(view);
				} else if (position == 1) {
						view = LayoutInflater.From(container.Context).Inflate(Resource.Layout.AdminScoreTab1Layout, container, false);
						var etTitle = view.FindViewById<EditText>(Resource.Id.title);
                        var etStartsDate = view.FindViewById<TextView>(Resource.Id.startsdate);
                        var etStartsTime = view.FindViewById<TextView>(Resource.Id.startstime);
                        var etEndsDate = view.FindViewById<TextView>(Resource.Id.endsdate);
                        var etEndsTime = view.FindViewById<TextView>(Resource.Id.endstime);

				        // The duration is taken once when the page is built and changes only when
				        // the end date or time is edited.
				        fragment.MatchupTimeSpan = fragment.Matchup.EndDateTimeUTC - fragment.Matchup.StartDateTimeUTC;
				        // The end date text gets one of two colours, depending on whether the
				        // matchup ends on a different calendar day from its start.
				        if (fragment.Matchup.StartDateTimeUTC.Date != fragment.Matchup.EndDateTimeUTC.Date) {
				            etEndsDate.SetTextColor(global::Android.Graphics.Color.Rgb(115,115,115));
				        }
				        else {
				            etEndsDate.SetTextColor(global::Android.Graphics.Color.Rgb(195, 195, 195));
				        }

						etStartsDate.Text = fragment.Matchup.StartDateTimeUTC.ToString("MMM d, yyyy");
                        etStartsTime.Text = fragment.Matchup.StartDateTimeUTC.ToString("h:mm tt");
                        etStartsDate.Click += (sender, e) => {
                            // Android's date picker takes a zero-based month, hence Month - 1
                            // below; the picked date keeps the old hour and minute, with seconds
                            // set to zero.
                            new DatePickerDialog(container.Context, (picker, dateArgs) => {
					            fragment.Matchup.StartDateTimeUTC = new DateTime(dateArgs.Date.Year, dateArgs.Date.Month, dateArgs.Date.Day, fragment.Matchup.StartDateTimeUTC.Hour, fragment.Matchup.StartDateTimeUTC.Minute, 0);
                                etStartsDate.Text = fragment.Matchup.StartDateTimeUTC.ToString("MMM d, yyyy");
                                // The end moves with the start to keep the duration: start 10:00
                                // and end 11:30 give 1:30, so moving the start to 14:00 sets the
                                // end to 15:30.
                                fragment.Matchup.EndDateTimeUTC = fragment.Matchup.StartDateTimeUTC + fragment.MatchupTimeSpan;
					            etEndsDate.Text = fragment.Matchup.EndDateTimeUTC.ToString("MMM d, yyyy");
					            etEndsTime.Text = fragment.Matchup.EndDateTimeUTC.ToString("h:mm tt");
                            }, fragment.Matchup.StartDateTimeUTC.Year, fragment.Matchup.StartDateTimeUTC.Month - 1, fragment.Matchup.StartDateTimeUTC.Day).Show();
                        };
                        etStartsTime.Click += (sender, e) => {
                            // The picked time keeps the start's date and resets seconds to zero;
                            // the end again shifts by the stored duration.
                            new TimePickerDialog(container.Context, (picker, timeArgs) => {
                                fragment.Matchup.StartDateTimeUTC = new DateTime(fragment.Matchup.StartDateTimeUTC.Year, fragment.Matchup.StartDateTimeUTC.Month, fragment.Matchup.StartDateTimeUTC.Day, timeArgs.HourOfDay, timeArgs.Minute, 0);
                                etStartsTime.Text = fragment.Matchup.StartDateTimeUTC.ToString("h:mm tt");
					            fragment.Matchup.EndDateTimeUTC = fragment.Matchup.StartDateTimeUTC + fragment.MatchupTimeSpan;
					            etEndsDate.Text = fragment.Matchup.EndDateTimeUTC.ToString("MMM d, yyyy");
					            etEndsTime.Text = fragment.Matchup.EndDateTimeUTC.ToString("h:mm tt");
                            }, fragment.Matchup.StartDateTimeUTC.Hour, fragment.Matchup.StartDateTimeUTC.Minute, false).Show();
                        };

                        etEndsDate.Text = fragment.Matchup.EndDateTimeUTC.ToString("MMM d, yyyy");
                        etEndsTime.Text = fragment.Matchup.EndDateTimeUTC.ToString("h:mm tt");
                        etEndsDate.Click += (sender, e) => {
                            // Changing the end date keeps its time, recomputes the duration from
                            // the new end, and recolours the end date text for the same-day test.
                            new DatePickerDialog(container.Context, (picker, dateArgs) => {
                                fragment.Matchup.EndDateTimeUTC = new DateTime(dateArgs.Date.Year, dateArgs.Date.Month, dateArgs.Date.Day, fragment.Matchup.EndDateTimeUTC.Hour, fragment.Matchup.EndDateTimeUTC.Minute, 0);
                                etEndsDate.Text = fragment.Matchup.EndDateTimeUTC.ToString("MMM d, yyyy");
					            fragment.MatchupTimeSpan = fragment.Matchup.EndDateTimeUTC - fragment.Matchup.StartDateTimeUTC;
                                if (fragment.Matchup.StartDateTimeUTC.Date != fragment.Matchup.EndDateTimeUTC.Date) {
                                    etEndsDate.SetTextColor(global::Android.Graphics.Color.Rgb(115,115,115));
                                }
                                else {
                                    etEndsDate.SetTextColor(global::Android.Graphics.Color.Rgb(195, 195, 195));
                                }
                            }, fragment.Matchup.EndDateTimeUTC.Year, fragment.Matchup.EndDateTimeUTC.Month - 1, fragment.Matchup.EndDateTimeUTC.Day).Show();
                        };
                        // Changing the end time also recomputes the duration, so later start edits
                        // carry the new length.
                        etEndsTime.Click += (sender, e) => {
                            new TimePickerDialog(container.Context, (picker, timeArgs) => {
                                fragment.Matchup.EndDateTimeUTC = new DateTime(fragment.Matchup.EndDateTimeUTC.Year, fragment.Matchup.EndDateTimeUTC.Month, fragment.Matchup.EndDateTimeUTC.Day, timeArgs.HourOfDay, timeArgs.Minute, 0);
                                etEndsTime.Text = fragment.Matchup.EndDateTimeUTC.ToString("h:mm tt");
					            fragment.MatchupTimeSpan = fragment.Matchup.EndDateTimeUTC - fragment.Matchup.StartDateTimeUTC;
                            }, fragment.Matchup.EndDateTimeUTC.Hour, fragment.Matchup.EndDateTimeUTC.Minute, false).Show();
                        };
                        var btnLocation = view.FindViewById<LinearLayout>(Resource.Id.adminScoreLocationButton);
                        var tvLocationLabel = view.FindViewById<TextView>(Resource.Id.adminScoreLocationLabel);
                        var tvLocationSelected = view.FindViewById<TextView>(Resource.Id.adminScoreLocationSelected);
                        tvLocationLabel.Text = fragment.MatchupMetadata.LocationLabel;
                        etTitle.Text = fragment.Matchup.MatchupLabel;
                        tvLocationSelected.Text = fragment.Matchup.TeamMatchupLocationVenueShortName;
                        // Opens the location picker activity with the same set of extras used by
                        // the score page buttons.
                        btnLocation.Click += (sender, e) => {
                            var intent = new Intent(fragment.Activity, typeof(AdminLocationField));
                            intent.PutExtra("MatchupAdmin", JsonConvert.SerializeObject(fragment.MatchupMetadata));
                            intent.PutExtra("Matchup", JsonConvert.SerializeObject(fragment.Matchup));
                            intent.PutExtra("Tourney", JsonConvert.SerializeObject(fragment.Tourney));
                            intent.PutExtra("TourneyGroup", fragment.selectedTournamentGroup != null ? JsonConvert.SerializeObject(fragment.selectedTournamentGroup) : "");
                            intent.PutExtra("TourneySection", fragment.selectedTournamentSection != null ? JsonConvert.SerializeObject(fragment.selectedTournamentSection) : "");
                            intent.PutExtra("TourneyGroupTeam", fragment.selectedTournamentGroupTeam != null ? JsonConvert.SerializeObject(fragment.selectedTournamentGroupTeam) : "");
                            intent.PutExtra("TourneyVenueLocId", fragment.selectedTournamentVenueLocId.HasValue ? fragment.selectedTournamentVenueLocId.Value.ToString() : "");
                            fragment.StartActivity(intent);
                        };
					    // When the matchup's location id is found among the venue locations, the
					    // text becomes "venue short name - location name"; otherwise the venue
					    // short name set above stays.
					    foreach (var locVenue in fragment.MatchupMetadata.VenueLocations) {
					        foreach (var locKV in locVenue.Locations) {
					            var locId = locKV.Key;
					            if (locId == fragment.Matchup.TeamMatchupLocationId) {
					                tvLocationSelected.Text = $"{locVenue.ShortName} - {locKV.Value}";
					            }
					        }
					    }
                        var btnSubmitLocTime = view.FindViewById<Button>(Resource.Id.adminScoreLocTimeSubmit);
					    btnSubmitLocTime.Click += async (sender, e) => {
                            // Titles of up to 50 characters pass; 51 or more are refused.
                            if (etTitle.Text.Length > 50) { Helpers.UI.ShowAlert("Invalid", "The title is too long, shorten it down to less than 50 characters." , view.Context); return; }

                            AndHUD.Shared.Show(view.Context, "Saving...", -1, MaskType.Clear, null, null, true, null);

                            var parm = new Dictionary<string, string>();
							parm.Add("id", fragment.Matchup.Id);
							parm.Add("mlbl", etTitle.Text);
							// SpecifyKind only marks the value as UTC without converting it, so
							// the "O" round-trip format ends with a "Z" suffix.
							parm.Add("ed", DateTime.SpecifyKind(fragment.Matchup.EndDateTimeUTC, DateTimeKind.Utc).ToString("O"));
							parm.Add("sd", DateTime.SpecifyKind(fragment.Matchup.StartDateTimeUTC, DateTimeKind.Utc).ToString("O"));
							// An empty string is sent when the matchup has no location.
							parm.Add("tmli", fragment.Matchup.TeamMatchupLocationId.HasValue ? fragment.Matchup.TeamMatchupLocationId.ToString() : "");
							try {
								// Posts to the same endpoint as the score page, with title, date
								// and location fields instead of score fields; on success it
								// navigates up with the updated objects.
								var response = await MainApplication.Current.Manager.Api.PostApiAsync("AdminScores", parm, null, fragment.authToken);
								if (!response.IsSuccessStatusCode) {
								    AndHUD.Shared.Dismiss(view.Context);
								    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                                        Helpers.UI.ShowAlert("Unauthorized", "Invalid UserId or Password", view.Context);
                                    }
                                    else {
                                        Helpers.UI.ShowAlert("Error", "The server is busy, please try again.", view.Context);
                                    }
								}
                                else {
                                    AndHUD.Shared.Dismiss(view.Context);
                                    var upIntent = fragment.Activity.ParentActivityIntent;
                                    upIntent.PutExtra("Matchup", JsonConvert.SerializeObject(fragment.Matchup));
                                    upIntent.PutExtra("MatchupAdmin", JsonConvert.SerializeObject(fragment.MatchupMetadata));
                                    upIntent.PutExtra("Tourney", JsonConvert.SerializeObject(fragment.Tourney));
                                    upIntent.PutExtra("TourneyGroup", fragment.selectedTournamentGroup != null ? JsonConvert.SerializeObject(fragment.selectedTournamentGroup) : "");
                                    upIntent.PutExtra("TourneySection", fragment.selectedTournamentSection != null ? JsonConvert.SerializeObject(fragment.selectedTournamentSection) : "");
                                    upIntent.PutExtra("TourneyGroupTeam", fragment.selectedTournamentGroupTeam != null ? JsonConvert.SerializeObject(fragment.selectedTournamentGroupTeam) : "");
                                    upIntent.PutExtra("TourneyVenueLocId", fragment.selectedTournamentVenueLocId.HasValue ? fragment.selectedTournamentVenueLocId.Value.ToString() : "");
                                    fragment.Activity.NavigateUpTo(upIntent);
                                }
							} catch (MobileServiceInvalidOperationException ex) {
							    Crashes.TrackError(ex);
							    AndHUD.Shared.Dismiss(view.Context);
							    if (!ex.Response.IsSuccessStatusCode) {
                                    if (ex.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                                        Helpers.UI.ShowAlert("Unauthorized", "Invalid UserId or Password", view.Context);
                                    }
                                    else {
                                        Helpers.UI.ShowAlert("Error", "The server is busy, please try again.", view.Context);
                                    }
                                }
						    } catch (Exception ex) {
						        AndHUD.Shared.Dismiss(view.Context);
						        Crashes.TrackError(ex);
						        Helpers.UI.ShowAlert("Error", "The server is busy, please try again.", view.Context);
						    }
						};
					    // The page is added to the container before it is returned, as
					    // PagerAdapter requires for views returned from InstantiateItem.
					    container.AddView(view);
				}
				return view;
            }
			/// <summary>
			/// Returns the tab title for a position from items; an index outside 0 or 1 throws.
			/// </summary>
			public string GetHeaderTitle(int position) {
				return items[position];
			}
			/// <summary>
			/// Removes the view that InstantiateItem returned, since that view is also the page
			/// key.
			/// </summary>
			public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object obj) {
				container.RemoveView((View)obj);
			}
		}
    }
}

/*
 * Builds a scorekeeper screen for one matchup as swipeable tabs. A Scores tab validates and posts
 * team points, the period and the inning half. A Location & Time tab posts the title, start and
 * end times and the location. The fragment's public properties hold the matchup, its metadata, the
 * tournament selections and the access flags. The nested adapter reads and changes them through a
 * back-reference, so they must be assigned before OnViewCreated runs. Access.IsScores and
 * Access.IsLocations decide which tabs exist. Picker screens and the parent screen receive that
 * shared state as JSON intent extras, and the selected tab index is kept across recreation through
 * the saved-instance bundle.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using PELTAFEN.Android.Helpers;
using PELTAFEN.Shared.DataObjects;
using PELTAFEN.Shared.DataObjects.DocDb;
using Matchup = PELTAFEN.Shared.DataObjects.Matchup;
using TournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;
using TournamentSection = PELTAFEN.Shared.DataObjects.DocDb.TournamentSection;
using TournamentGroupTeam = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam;
using PELTAFEN.Service;
using Android.Support.V4.View;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PELTAFEN.Android
{
	/// <summary>
	/// Tourney, Matchup, MatchupMetadata and Access must all be non-null before the view is
	/// created. The adapter constructor dereferences Access, and InstantiateItem dereferences the
	/// other three.
	/// </summary>
	public class SKAdminScoreTabsFragment : Fragment
	{
		public TournamentFull Tourney { get; set; }
		public Matchup Matchup { get; set; }
		public MatchupAdmin MatchupMetadata { get; set; }
		public TournamentGroup selectedTournamentGroup { get; set; }
		public TournamentSection selectedTournamentSection { get; set; }
		public TournamentGroupTeam selectedTournamentGroupTeam { get; set; }
		public ScoreKeeperAccess Access { get; set; }
		/// <summary>
		/// Tab shown when the pager is attached. OnCreateView restores it from the "pageIndex"
		/// bundle key, and each PageSelected event overwrites it.
		/// </summary>
		public int PageIndex { get; set; }
		/// <summary>
		/// Sent to other screens as its Guid string, or as an empty string when it has no value.
		/// </summary>
		public Guid? selectedTournamentVenueLocId;
		SlidingTabScrollView mSlidingTabScrollView;
		ViewPager mViewPager;
		/// <summary>
		/// Inflater captured in OnCreateView. OnViewCreated passes it to the adapter, and the
		/// location-save error path reads its Context.
		/// </summary>
		global::Android.Views.LayoutInflater inflate;
		/// <summary>
		/// Gap between the matchup's end and start, kept so that editing the start moves the end by
		/// the same amount. For example, start 10:00 and end 11:30 give 1:30, so moving the start
		/// to 14:00 sets the end to 15:30.
		/// </summary>
		TimeSpan MatchupTimeSpan { get; set; }
		/// <summary>
		/// Period id of the "F" period the user tried to save while tie-breaker periods were still
		/// required. It is restored as the selected period once the last required period is saved.
		/// </summary>
		string requiredPeriodAttemptFinal;
		#region nested-adapter
		/// <summary>
		/// Pager adapter whose pages are plain views. The tab list is built once, in the
		/// constructor, from the access flags, so later access changes do not add or remove tabs.
		/// </summary>
		public class SKAdminScorePagerAdapter : PagerAdapter
		{
			SKAdminScoreTabsFragment fragment;

			/// <summary>
			/// Tab titles in page order. Count and GetHeaderTitle read from it, and InstantiateItem
			/// relies on Scores coming before Location &amp; Time when both are present.
			/// </summary>
			List<string> items = new List<string>();

			public SKAdminScorePagerAdapter(global::Android.Views.LayoutInflater inflate, SKAdminScoreTabsFragment frag)
			{
				this.fragment = frag;
				// With both flags the tabs are ["Scores", "Location & Time"]. With one flag there
				// is a single tab at position 0. With neither flag the list is empty, Count is 0
				// and no page is ever instantiated.
				if (fragment.Access.IsScores && fragment.Access.IsLocations)
				{
					this.items.Add("Scores");
					this.items.Add("Location & Time");
				}
				else if (fragment.Access.IsScores)
				{
					this.items.Add("Scores");
				}
				else if (fragment.Access.IsLocations)
				{
					this.items.Add("Location & Time");
				}
			}

			public override int Count
			{
				get
				{
					return this.items.Count;
				}
			}

			public override bool IsViewFromObject(global::Android.Views.View view, Java.Lang.Object objectValue)
			{
				// InstantiateItem returns the page view itself as the key object, so a reference
				// comparison is enough to match a view to its page.
				return view == objectValue;
			}

			/// <summary>
			/// Position 0 becomes the scores page when IsScores is set. Position 1, or position 0
			/// when only IsLocations is set, becomes the location page. For example, with only
			/// IsLocations the single page at position 0 is the location layout.
			/// </summary>
			public override Java.Lang.Object InstantiateItem(global::Android.Views.ViewGroup container, int position)
			{
				global::Android.Views.View view = null;
				if (position == 0 && fragment.Access.IsScores)
				{
					view = global::Android.Views.LayoutInflater.From(container.Context).Inflate(Resource.Layout.ScoreAdmin, container, false);
					TextView atv = view.FindViewById<TextView>(Resource.Id.skTeamAname);
					TextView btv = view.FindViewById<TextView>(Resource.Id.skTeamBname);
					EditText etTeamA = view.FindViewById<EditText>(Resource.Id.skTeamAScoreET);
					EditText etTeamB = view.FindViewById<EditText>(Resource.Id.skTeamBScoreET);
					LinearLayout llQuarterPeriodLayout = view.FindViewById<LinearLayout>(Resource.Id.skAdminScoreQPLayout);
					TextView tvQuarterPeriodSelected = view.FindViewById<TextView>(Resource.Id.skAdminScoreQPSelectedTV);
					TextView tvQuarterPeriodLabel = view.FindViewById<TextView>(Resource.Id.skAdminScoreQPLabelTV);
					// The period row shows the metadata's label and the matchup's last period
					// name. Both can change on the picker screen that this row opens.
					tvQuarterPeriodLabel.Text = fragment.MatchupMetadata.QuarterPeriodLabel;
					tvQuarterPeriodSelected.Text = fragment.Matchup.LastQuarterPeriodName;
					// Opens the period picker with the whole shared state as JSON. A null section,
					// null group team or missing venue location id is sent as an empty string.
					llQuarterPeriodLayout.Click += (sender, e) =>
					{
						Intent nextScreen = new Intent(fragment.Activity, typeof(SKAdminScoreQuarterPeriod));
						nextScreen.PutExtra("MatchupAdmin", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.MatchupMetadata));
						nextScreen.PutExtra("Matchup", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.Matchup));
						nextScreen.PutExtra("Tourney", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.Tourney));
						nextScreen.PutExtra("TourneyGroup", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.selectedTournamentGroup));
						nextScreen.PutExtra("TourneySection", fragment.selectedTournamentSection != null ? Newtonsoft.Json.JsonConvert.SerializeObject(fragment.selectedTournamentSection) : "");
						nextScreen.PutExtra("TourneyGroupTeam", fragment.selectedTournamentGroupTeam != null ? Newtonsoft.Json.JsonConvert.SerializeObject(fragment.selectedTournamentGroupTeam) : "");
						nextScreen.PutExtra("Access", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.Access));
						nextScreen.PutExtra("TourneyVenueLocId", fragment.selectedTournamentVenueLocId.HasValue ? fragment.selectedTournamentVenueLocId.Value.ToString() : "");

						fragment.StartActivity(nextScreen);
					};
					LinearLayout llHalfLayout = view.FindViewById<LinearLayout>(Resource.Id.skAdminScoreHalfLayout);
					View divider = view.FindViewById<View>(Resource.Id.vGray1);
					TextView tvInningHalfSelected = view.FindViewById<TextView>(Resource.Id.skAdminScoreHalfSelectedTV);
					// The inning-half row is shown only for tournaments whose SportId is 19 or 22.
					// Otherwise it is made Invisible rather than Gone, so it still takes its
					// layout space.
					if (fragment.Tourney.SportId == 19 || fragment.Tourney.SportId == 22)
					{
						llHalfLayout.Visibility = ViewStates.Visible;
						divider.Visibility = ViewStates.Visible;
						// An empty LastInningTopBottom shows "Unselected", "T" shows "TOP", and
						// any other non-empty value shows "BOTTOM".
						tvInningHalfSelected.Text = string.IsNullOrEmpty(fragment.Matchup.LastInningTopBottom) ? "Unselected" : fragment.Matchup.LastInningTopBottom == "T" ? "TOP" : "BOTTOM";
						string[] items = { "Unselected", "Top", "Bottom" };
						llHalfLayout.Click += (sender, e) =>
						{
							// The dialog variable is declared before the builder so the choice
							// callback can capture it and cancel the dialog. The variable is
							// assigned at Create, before the dialog is shown.
							AlertDialog alert = null;
							AlertDialog.Builder builder = new AlertDialog.Builder(container.Context);
							builder.SetTitle("Select Inning Half");
							// The checked item is 0 for an empty code, 1 for "T" and 2 for any
							// other code, matching the order of the items array.
							builder.SetSingleChoiceItems(items, string.IsNullOrEmpty(fragment.Matchup.LastInningTopBottom) ? 0 : 
							                             fragment.Matchup.LastInningTopBottom == "T" ? 1 : 2, (sndr, edc) =>
							{
								tvInningHalfSelected.Text = edc.Which == 0 ? "Unselected" : edc.Which == 1 ? "Top" : "Bottom";
								// Maps the chosen index back to the stored code: 0 to "", 1 to
								// "T", 2 to "B". The value is only sent to the server when Save is
								// pressed.
								fragment.Matchup.LastInningTopBottom = edc.Which == 0 ? "" : edc.Which == 1 ? "T" : "B";
								alert.Cancel();
							});
							alert = builder.Create();
							alert.Show();
						};
					}
					else
					{
						llHalfLayout.Visibility = ViewStates.Invisible;
						divider.Visibility = ViewStates.Invisible;
					}

					atv.Text = fragment.Matchup.ATeamName;
					btv.Text = fragment.Matchup.BTeamName;
					// The points are nullable shorts, so a matchup with no score yet shows an
					// empty field.
					etTeamA.Text = fragment.Matchup.LastATeamPoints.ToString();
					etTeamB.Text = fragment.Matchup.LastBTeamPoints.ToString();
					// Every edit writes the parsed value into the matchup. A failed parse yields
					// 0, so empty text, "abc" or "40000" (above short's 32767 maximum) all store 0
					// until Save validates the raw text again.
					etTeamA.AfterTextChanged += (sender, args) =>
					{
						short iTeamAScore;
						short.TryParse(etTeamA.Text, out iTeamAScore);
						fragment.Matchup.LastATeamPoints = iTeamAScore;
					};
					etTeamB.AfterTextChanged += (sender, args) =>
					{
						short iTeamBScore;
						short.TryParse(etTeamB.Text, out iTeamBScore);
						fragment.Matchup.LastBTeamPoints = iTeamBScore;
					};
					// Opens the override screen with the same JSON extras as the period picker.
					view.FindViewById<Button>(Resource.Id.skOverrideButton).Click += (sender, e) =>
					{
						Intent nextScreen = new Intent(fragment.Activity, typeof(SKAdminScoreOverride));
						nextScreen.PutExtra("MatchupAdmin", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.MatchupMetadata));
						nextScreen.PutExtra("Matchup", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.Matchup));
						nextScreen.PutExtra("Tourney", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.Tourney));
						nextScreen.PutExtra("TourneyGroup", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.selectedTournamentGroup));
						nextScreen.PutExtra("TourneySection", fragment.selectedTournamentSection != null ? Newtonsoft.Json.JsonConvert.SerializeObject(fragment.selectedTournamentSection) : "");
						nextScreen.PutExtra("TourneyGroupTeam", fragment.selectedTournamentGroupTeam != null ? Newtonsoft.Json.JsonConvert.SerializeObject(fragment.selectedTournamentGroupTeam) : "");
						nextScreen.PutExtra("Access", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.Access));
						nextScreen.PutExtra("TourneyVenueLocId", fragment.selectedTournamentVenueLocId.HasValue ? fragment.selectedTournamentVenueLocId.Value.ToString() : "");
						fragment.StartActivity(nextScreen);
					};

					// Save checks run in a fixed order: teams assigned, both scores present, ties,
					// a period chosen, tie-breaker required periods, then the text of both score
					// fields. The first failing check shows an alert and stops the save.
					view.FindViewById<Button>(Resource.Id.skScoreButton).Click += async (sender, e) =>
					{
						(view.Context.GetSystemService(global::Android.Content.Context.InputMethodService) as global::Android.Views.InputMethods.InputMethodManager).HideSoftInputFromWindow(etTeamB.WindowToken, 0);

						if (!fragment.Access.IsScores)
						{
							UI.ShowAlert("Invalid Access", "This code does not allow access to change the scores.", view.Context);
						}

						// Both section team ids must be set, because a score cannot be saved for a
						// matchup that is missing a team.
						if (!fragment.Matchup.ASectionTeamId.HasValue || !fragment.Matchup.BSectionTeamId.HasValue)
						{
							UI.ShowAlert("Invalid", "Not all of the teams have been assigned to the matchup yet.", view.Context);
							return;
						}

						// Once either score field has been edited its value is non-null, so this
						// check mainly catches a matchup that arrived with no points and was never
						// edited.
						if (!fragment.Matchup.LastATeamPoints.HasValue || !fragment.Matchup.LastBTeamPoints.HasValue)
						{
							UI.ShowAlert("Invalid", "You must enter a score for both teams.", view.Context);
							return;
						}

						// A tie is refused only when ties are disabled, the points are equal, and
						// the period id starts with "F", ignoring case. For example, 3-3 with
						// period "F" is refused, while 3-3 in any other period passes. The empty
						// check keeps StartsWith from running on a null id.
						if (!fragment.MatchupMetadata.IsTiesEnabled && fragment.Matchup.LastATeamPoints.Value == fragment.Matchup.LastBTeamPoints.Value && !string.IsNullOrEmpty(fragment.Matchup.LastQuarterPeriodId) && fragment.Matchup.LastQuarterPeriodId.StartsWith("F", StringComparison.OrdinalIgnoreCase))
						{
							UI.ShowAlert("Invalid", "This tournament does not allow tie games.  If there is a conflict, you may select a winner with the Override option and enter a reason.", view.Context);
							return;
						}

						if (string.IsNullOrEmpty(fragment.Matchup.LastQuarterPeriodId))
						{
							// Uses "an" only when the label is exactly "Inning", giving "You must
							// select an inning."; any other label takes "a".
							UI.ShowAlert("Invalid", string.Format("You must select {0} {1}.", fragment.MatchupMetadata.QuarterPeriodLabel == "Inning" ? "an" : "a", fragment.MatchupMetadata.QuarterPeriodLabel.ToLower()), view.Context);
							return;
						}

						// Fires when the period id contains an uppercase "F" and some required
						// periods are listed but the current period is not one of them. For
						// example, with RequiredPeriods ["H", "Q3"] and period "F", "F" is
						// remembered and the user is told to enter the halftime score first.
						if ((fragment.Matchup.LastQuarterPeriodId.Contains("F")) && (fragment.MatchupMetadata.RequiredPeriods.Count > 0) && !fragment.MatchupMetadata.RequiredPeriods.Contains(fragment.Matchup.LastQuarterPeriodId))
						{
							fragment.requiredPeriodAttemptFinal = fragment.Matchup.LastQuarterPeriodId;

							// "XXXXX" marks that no QuarterPeriods key matched the first required
							// period. In that case the message falls back to the raw required id.
							KeyValuePair<string, string> validatePeriod = new KeyValuePair<string, string>("XXXXX", "");
							// Scans every period without breaking, so if keys repeat, the last
							// match wins.
							foreach (KeyValuePair<string, string> period in fragment.MatchupMetadata.QuarterPeriods)
							{
								if (period.Key == fragment.MatchupMetadata.RequiredPeriods[0])
								{
									validatePeriod = period;
								}
							}

							if (validatePeriod.Key != "XXXXX")
							{
								// "H" is worded as "halftime" with no label appended. Other
								// periods use their lowercased display value plus the lowercased
								// label, for example "3rd quarter score".
								UI.ShowAlert("Invalid", string.Format("This tournament has tie breaker validation that requires you to first enter a {0}{1} score.", (validatePeriod.Key == "H" ? "halftime" : validatePeriod.Value.ToLower()), (validatePeriod.Key == "H" ? "" : " " + fragment.MatchupMetadata.QuarterPeriodLabel.ToLower())), view.Context);
							}
							else
							{
								UI.ShowAlert("Invalid", string.Format("This tournament has tie breaker validation that requires you to first enter a {0} {1} score.", fragment.MatchupMetadata.RequiredPeriods[0], fragment.MatchupMetadata.QuarterPeriodLabel.ToLower()), view.Context);
							}

							return;
						}

						// Validates the raw field text, not the stored value. short.TryParse alone
						// would accept text such as "-3" or " 5". The regex requires ASCII digits
						// only, and TryParse rejects anything above 32767.
						short iTempTeamScore = fragment.Matchup.LastATeamPoints.HasValue ? fragment.Matchup.LastATeamPoints.Value : (short)0;
						Regex regex = new Regex("^[0-9]+$");
						if (!short.TryParse(etTeamA.Text, out iTempTeamScore) || !regex.IsMatch(etTeamA.Text))
						{
							UI.ShowAlert("Invalid", string.Format("The score you entered for {0} is invalid. Numbers only.", fragment.Matchup.ATeamName), view.Context);
							return;
						}
						fragment.Matchup.LastATeamPoints = iTempTeamScore;

						iTempTeamScore = fragment.Matchup.LastBTeamPoints.HasValue ? fragment.Matchup.LastBTeamPoints.Value : (short)0;
						if (!short.TryParse(etTeamB.Text, out iTempTeamScore) || !regex.IsMatch(etTeamB.Text))
						{
							UI.ShowAlert("Invalid", string.Format("The score you entered for {0} is invalid. Numbers only.", fragment.Matchup.BTeamName), view.Context);
							return;
						}
						fragment.Matchup.LastBTeamPoints = iTempTeamScore;

						// The HUD stays up until the request finishes. Every path out of the try
						// block below dismisses it.
						AndroidHUD.AndHUD.Shared.Show(view.Context, "Saving...", -1, AndroidHUD.MaskType.Clear);
						// The stored device id is sent as "d", or "0" when none is stored.
						string deviceId = RegistryUtil.GetSet("DeviceStoreId");

						// The inning half is sent as an empty string when unset. The points fall
						// back to "0", although both have already been validated and set above.
						IDictionary<string, string> parameters = new Dictionary<string, string>
						{
							{ "id", fragment.Matchup.Id },
							{ "litb", string.IsNullOrEmpty(fragment.Matchup.LastInningTopBottom) ? "" : fragment.Matchup.LastInningTopBottom },
							{ "lqpid", fragment.Matchup.LastQuarterPeriodId },
							{ "latp", fragment.Matchup.LastATeamPoints.HasValue ? fragment.Matchup.LastATeamPoints.Value.ToString() : "0" },
							{ "lbtp", fragment.Matchup.LastBTeamPoints.HasValue ? fragment.Matchup.LastBTeamPoints.Value.ToString() : "0" },
							{ "skid", fragment.Access.ScoringAccessId.ToString() },
							{ "d", string.IsNullOrEmpty(deviceId) ? "0" : deviceId }
						};

						try
						{
							// The body is read before the status check, because the success path
							// below looks for markers in the response text.
							var resp = await MainApplication.Current.Manager.Api.PostApiAsync("SKScores", parameters);
							var respContent = await resp.Content.ReadAsStringAsync();

							// The status codes map to fixed messages: 401 invalid credentials, 400
							// expired or deleted access code, 403 team already playing, and
							// anything else a busy message. The same mapping appears in the
							// exception handler and in the location save.
							if (!resp.IsSuccessStatusCode)
							{
								AndroidHUD.AndHUD.Shared.Dismiss(view.Context);
								switch (resp.StatusCode)
								{
									case System.Net.HttpStatusCode.Unauthorized:
										UI.ShowAlert("Unauthorized", "Invalid UserId or Password", view.Context);
										break;
									case System.Net.HttpStatusCode.BadRequest:
										UI.ShowAlert("Invalid Access", "The access code used is expired or deleted.", view.Context);
										break;
									case System.Net.HttpStatusCode.Forbidden:
										UI.ShowAlert("Error", "We are unable to save the score. One of the teams is already playing in a game resulting from this matchup.", view.Context);
										break;
									default:
										UI.ShowAlert("Error", "The server is busy, please try again.", view.Context);
										break;
								}
								return;
							}

							AndroidHUD.AndHUD.Shared.Dismiss(view.Context);

							// A response containing "Placements" means the tie-breaker placements
							// are still undetermined. Users with override rights get a dialog: OK
							// opens the tournament admin screen, and Skip navigates up with the
							// current state. The return skips all the result handling below.
							if (respContent.Contains("Placements"))
							{
								if (fragment.Access.IsPlacementOverride)
								{
									AlertDialog.Builder builder = new AlertDialog.Builder(view.Context);
									// The dialog is created from the builder before its title and
									// buttons are set, so the Skip callback can capture it and
									// dismiss it.
									AlertDialog alert = builder.Create();
									alert.SetTitle("Override Required");
									alert.SetButton("OK", (sender2, o) =>
									{
										Intent nextScreenInner = new Intent(view.Context, typeof(SKAdminTournament));
										nextScreenInner.PutExtra("Tourney", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.Tourney));
										view.Context.StartActivity(nextScreenInner);
									});
									alert.SetButton2("Skip", (sender2, o) =>
									{
										alert.Dismiss();

										Intent nextScreenInner = fragment.Activity.ParentActivityIntent;
										nextScreenInner.PutExtra("Matchup", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.Matchup));
										nextScreenInner.PutExtra("MatchupAdmin", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.MatchupMetadata));
										nextScreenInner.PutExtra("Tourney", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.Tourney));
										nextScreenInner.PutExtra("TourneyGroup", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.selectedTournamentGroup));
										nextScreenInner.PutExtra("TourneySection", fragment.selectedTournamentSection != null ? Newtonsoft.Json.JsonConvert.SerializeObject(fragment.selectedTournamentSection) : "");
										nextScreenInner.PutExtra("TourneyGroupTeam", fragment.selectedTournamentGroupTeam != null ? Newtonsoft.Json.JsonConvert.SerializeObject(fragment.selectedTournamentGroupTeam) : "");
										nextScreenInner.PutExtra("Access", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.Access));
										nextScreenInner.PutExtra("TourneyVenueLocId", fragment.selectedTournamentVenueLocId.HasValue ? fragment.selectedTournamentVenueLocId.Value.ToString() : "");
										fragment.Activity.NavigateUpTo(nextScreenInner);
									});
									alert.SetMessage("Based on the tie breaker rules, the placements are undetermined.  We're going to take you to the override menu.");
									alert.Show();
									return;
								}
								else
								{
									// Without override rights, the user is told and a second post
									// notifies the server through "SKPlacementAlert". Any failure
									// there is only logged, and control falls through to the
									// checks below.
									UI.ShowAlert("Override Required", "Based on the tie breaker rules, the placements are undetermined.  We are notifying the tournament administrator.", view.Context);
									try
									{
										IDictionary<string, string> placementAlertParams = new Dictionary<string, string>
										{
											{ "skid", fragment.Access.ScoringAccessId.ToString() },
											{ "d", string.IsNullOrEmpty(deviceId) ? "0" : deviceId },
											{ "id", fragment.Matchup.Id }
										};

										await MainApplication.Current.Manager.Api.PostApiAsync("SKPlacementAlert", placementAlertParams);
									}
									catch (Exception ex) {
										Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
									}
								}
							}

							// "AlreadyInPlay" in a successful response gets the same message as a
							// 403. The user stays on this screen.
							if (respContent.Contains("AlreadyInPlay"))
							{
								UI.ShowAlert("Error", "We are unable to save the score. One of the teams is already playing in a game resulting from this matchup.", view.Context);
							}
							else if (fragment.MatchupMetadata.RequiredPeriods.Contains(fragment.Matchup.LastQuarterPeriodId) && !string.IsNullOrEmpty(fragment.requiredPeriodAttemptFinal))
							{
								// Taken when the saved period was a required one and an "F" period
								// was attempted earlier. Each such save removes one id. For
								// example, ["H", "Q3"] becomes ["Q3"] after saving H, and becomes
								// empty after saving Q3.
								fragment.MatchupMetadata.RequiredPeriods.Remove(fragment.Matchup.LastQuarterPeriodId);

								if (fragment.MatchupMetadata.RequiredPeriods.Count > 0)
								{
									// Moves the selection to the next required period, so the next
									// Save posts that period without the user having to pick it.
									foreach (KeyValuePair<string, string> period in fragment.MatchupMetadata.QuarterPeriods)
									{
										if (period.Key == fragment.MatchupMetadata.RequiredPeriods[0])
										{
											fragment.Matchup.LastQuarterPeriodId = period.Key;
											fragment.Matchup.LastQuarterPeriodName = period.Value;
											tvQuarterPeriodSelected.Text = period.Value;
										}
									}

									UI.ShowAlert("Success", string.Format("Your score has been saved, you have another tie breaker validated score to enter. ({0}{1} Score)", (fragment.Matchup.LastQuarterPeriodId == "H" ? "Halftime" : fragment.Matchup.LastQuarterPeriodName), (fragment.Matchup.LastQuarterPeriodId == "H" ? "" : " " + fragment.MatchupMetadata.QuarterPeriodLabel)), view.Context);
								}
								else
								{
									// All required periods are saved, so the attempted "F" period
									// and its name are restored. The user can now enter and save
									// the final score.
									fragment.Matchup.LastQuarterPeriodId = fragment.requiredPeriodAttemptFinal;

									foreach (KeyValuePair<string, string> period in fragment.MatchupMetadata.QuarterPeriods)
									{
										if (period.Key == fragment.requiredPeriodAttemptFinal)
										{
											fragment.Matchup.LastQuarterPeriodName = period.Value;
											tvQuarterPeriodSelected.Text = period.Value;
										}
									}

									// Says "final" when the restored period's display name is
									// "Final". Otherwise it uses the period label text.
									UI.ShowAlert("Success", string.Format("Your score has been saved.  Now you may finish entering your {0} score.", (tvQuarterPeriodSelected.Text == "Final" ? "final" : tvQuarterPeriodLabel.Text)), view.Context);
								}
							}
							else
							{
								// Ordinary success: navigate up to the parent screen, passing the
								// updated matchup and the selections back as JSON.
								Intent nextScreen = fragment.Activity.ParentActivityIntent;
								nextScreen.PutExtra("Matchup", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.Matchup));
								nextScreen.PutExtra("MatchupAdmin", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.MatchupMetadata));
								nextScreen.PutExtra("Tourney", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.Tourney));
								nextScreen.PutExtra("TourneyGroup", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.selectedTournamentGroup));
								nextScreen.PutExtra("TourneySection", fragment.selectedTournamentSection != null ? Newtonsoft.Json.JsonConvert.SerializeObject(fragment.selectedTournamentSection) : "");
								nextScreen.PutExtra("TourneyGroupTeam", fragment.selectedTournamentGroupTeam != null ? Newtonsoft.Json.JsonConvert.SerializeObject(fragment.selectedTournamentGroupTeam) : "");
								nextScreen.PutExtra("Access", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.Access));
								nextScreen.PutExtra("TourneyVenueLocId", fragment.selectedTournamentVenueLocId.HasValue ? fragment.selectedTournamentVenueLocId.Value.ToString() : "");
								fragment.Activity.NavigateUpTo(nextScreen);
							}
						}
						catch (PELTAFEN.Service.MobileServiceInvalidOperationException mex)
						{
							// The error is logged and the HUD dismissed. An alert appears only
							// when the attached response is a failure, using the same status
							// mapping as above.
							Microsoft.AppCenter.Crashes.Crashes.TrackError(mex);
							AndroidHUD.AndHUD.Shared.Dismiss(view.Context);
							if (!mex.Response.IsSuccessStatusCode)
							{
								switch (mex.Response.StatusCode)
								{
									case System.Net.HttpStatusCode.Unauthorized:
										UI.ShowAlert("Unauthorized", "Invalid UserId or Password", view.Context);
										break;
									case System.Net.HttpStatusCode.BadRequest:
										UI.ShowAlert("Invalid Access", "The access code used is expired or deleted.", view.Context);
										break;
									case System.Net.HttpStatusCode.Forbidden:
										UI.ShowAlert("Error", "We are unable to save the score. One of the teams is already playing in a game resulting from this matchup.", view.Context);
										break;
									default:
										UI.ShowAlert("Error", "The server is busy, please try again.", view.Context);
										break;
								}
							}
						}
						catch (Exception ee)
						{
							// Any other error is logged and reported with the generic busy
							// message.
							AndroidHUD.AndHUD.Shared.Dismiss(view.Context);
							Microsoft.AppCenter.Crashes.Crashes.TrackError(ee);
							UI.ShowAlert("Error", "The server is busy, please try again.", view.Context);
						}
					};

					// The PagerAdapter contract requires each returned view to be added to the
					// container. DestroyItem later removes it.
					container.AddView(view);
				}
				else if (position == 1 || (fragment.Access.IsLocations && position == 0))
				{
					// The location page edits the title, the start and end date and time, and the
					// venue location. All of these are sent together by its Save button.
					view = global::Android.Views.LayoutInflater.From(container.Context).Inflate(Resource.Layout.LocationAdmin, container, false);

					var etTitle = view.FindViewById<EditText>(Resource.Id.sklocationTitleET);
					SetUpDateTimeFields(view, etTitle);

					LinearLayout llLocationLayout = view.FindViewById<LinearLayout>(Resource.Id.skAdminLocationLayout);
					TextView tvTitleLocationLabel = view.FindViewById<TextView>(Resource.Id.skLocationTitleLocationLabelTV);
					TextView tvLocationSelected = view.FindViewById<TextView>(Resource.Id.skLocationLocationSelectedTV);


					tvTitleLocationLabel.Text = fragment.MatchupMetadata.LocationLabel;
					etTitle.Text = fragment.Matchup.MatchupLabel;
					// Starts with the venue short name. If any venue's Locations contains a key
					// equal to TeamMatchupLocationId, the text becomes "Venue - Location"; the
					// last match wins.
					tvLocationSelected.Text = fragment.Matchup.TeamMatchupLocationVenueShortName;

					foreach (var x in fragment.MatchupMetadata.VenueLocations)
					{
						foreach (var y in x.Locations)
						{
							if (y.Key == fragment.Matchup.TeamMatchupLocationId)
							{
								tvLocationSelected.Text = string.Format("{0} - {1}", x.ShortName, y.Value);
							}
						}
					}

					// Opens the location picker with the same JSON extras as the other picker
					// screens.
					llLocationLayout.Click += (sender, e) =>
					{
						Intent nextScreen = new Intent(fragment.Activity, typeof(SKAdminLocationField));
						nextScreen.PutExtra("MatchupAdmin", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.MatchupMetadata));
						nextScreen.PutExtra("Matchup", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.Matchup));
						nextScreen.PutExtra("Tourney", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.Tourney));
						nextScreen.PutExtra("TourneyGroup", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.selectedTournamentGroup));
						nextScreen.PutExtra("TourneySection", fragment.selectedTournamentSection != null ? Newtonsoft.Json.JsonConvert.SerializeObject(fragment.selectedTournamentSection) : "");
						nextScreen.PutExtra("TourneyGroupTeam", fragment.selectedTournamentGroupTeam != null ? Newtonsoft.Json.JsonConvert.SerializeObject(fragment.selectedTournamentGroupTeam) : "");
						nextScreen.PutExtra("Access", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.Access));
						nextScreen.PutExtra("TourneyVenueLocId", fragment.selectedTournamentVenueLocId.HasValue ? fragment.selectedTournamentVenueLocId.Value.ToString() : "");

						fragment.StartActivity(nextScreen);
					};

					// Location save checks the access flag and the title length, then posts the
					// title, times and location to the same "SKScores" endpoint as the score save,
					// using different keys.
					view.FindViewById<Button>(Resource.Id.skLocationButton).Click += async (sender, e) =>
					{
						string deviceId = RegistryUtil.GetSet("DeviceStoreId");

						if (!fragment.Access.IsLocations)
						{
							UI.ShowAlert("Invalid Access", "This code does not allow access to change the matchup location.", view.Context);
							return;
						}

						// Titles longer than 50 characters are refused. Exactly 50 is accepted.
						if (etTitle.Text.Length > 50)
						{
							UI.ShowAlert("Invalid", "The title is too long, shorten it down to less than 50 characters.", view.Context);
							return;
						}

						AndroidHUD.AndHUD.Shared.Show(view.Context, "Saving...", -1, AndroidHUD.MaskType.Clear);


						// SpecifyKind only relabels the stored values as UTC and does not convert
						// them. The "O" format then writes round-trip ISO 8601 text ending in Z.
						IDictionary<string, string> parameters = new Dictionary<string, string>
						{
							{ "id", fragment.Matchup.Id },
							{ "mlbl", etTitle.Text },
							{ "ed", DateTime.SpecifyKind(fragment.Matchup.EndDateTimeUTC, DateTimeKind.Utc).ToString("O") },
							{ "sd", DateTime.SpecifyKind(fragment.Matchup.StartDateTimeUTC, DateTimeKind.Utc).ToString("O") },
							{ "tmli", fragment.Matchup.TeamMatchupLocationId.ToString() },
							{ "skid", fragment.Access.ScoringAccessId.ToString() },
							{ "d", string.IsNullOrEmpty(deviceId) ? "0" : deviceId }
						};

						try
						{
							var resp = await MainApplication.Current.Manager.Api.PostApiAsync("SKScores", parameters);

							if (!resp.IsSuccessStatusCode)
							{
								AndroidHUD.AndHUD.Shared.Dismiss(fragment.inflate.Context);
								switch (resp.StatusCode)
								{
									case System.Net.HttpStatusCode.Unauthorized:
										UI.ShowAlert("Unauthorized", "Invalid UserId or Password", view.Context);
										break;
									case System.Net.HttpStatusCode.BadRequest:
										UI.ShowAlert("Invalid Access", "The access code used is expired or deleted.", view.Context);
										break;
									case System.Net.HttpStatusCode.Forbidden:
										UI.ShowAlert("Error", "We are unable to save the score. One of the teams is already playing in a game resulting from this matchup.", view.Context);
										break;
									default:
										UI.ShowAlert("Error", "The server is busy, please try again.", view.Context);
										break;
								}
								return;
							}

							AndroidHUD.AndHUD.Shared.Dismiss(view.Context);

							// On success, navigate up to the parent with the edited matchup, so
							// the parent receives the new title and times.
							Intent nextScreen = fragment.Activity.ParentActivityIntent;
							nextScreen.PutExtra("Matchup", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.Matchup));
							nextScreen.PutExtra("MatchupAdmin", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.MatchupMetadata));
							nextScreen.PutExtra("Tourney", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.Tourney));
							nextScreen.PutExtra("TourneyGroup", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.selectedTournamentGroup));
							nextScreen.PutExtra("TourneySection", fragment.selectedTournamentSection != null ? Newtonsoft.Json.JsonConvert.SerializeObject(fragment.selectedTournamentSection) : "");
							nextScreen.PutExtra("TourneyGroupTeam", fragment.selectedTournamentGroupTeam != null ? Newtonsoft.Json.JsonConvert.SerializeObject(fragment.selectedTournamentGroupTeam) : "");
							nextScreen.PutExtra("Access", Newtonsoft.Json.JsonConvert.SerializeObject(fragment.Access));
							nextScreen.PutExtra("TourneyVenueLocId", fragment.selectedTournamentVenueLocId.HasValue ? fragment.selectedTournamentVenueLocId.Value.ToString() : "");
							fragment.Activity.NavigateUpTo(nextScreen);
						}
						catch (PELTAFEN.Service.MobileServiceInvalidOperationException mex)
						{
							// Dismisses the HUD, then shows an alert only for a failed attached
							// response, using the same status mapping as the score save.
							AndroidHUD.AndHUD.Shared.Dismiss(view.Context);
							if (!mex.Response.IsSuccessStatusCode)
							{
								switch (mex.Response.StatusCode)
								{
									case System.Net.HttpStatusCode.Unauthorized:
										UI.ShowAlert("Unauthorized", "Invalid UserId or Password", view.Context);
										break;
									case System.Net.HttpStatusCode.BadRequest:
										UI.ShowAlert("Invalid Access", "The access code used is expired or deleted.", view.Context);
										break;
									case System.Net.HttpStatusCode.Forbidden:
										UI.ShowAlert("Error", "We are unable to save the score. One of the teams is already playing in a game resulting from this matchup.", view.Context);
										break;
									default:
										UI.ShowAlert("Error", "The server is busy, please try again.", view.Context);
										break;
								}
							}
						}
						catch (Exception ee)
						{
							// Any other error is logged and reported with the generic busy
							// message.
							AndroidHUD.AndHUD.Shared.Dismiss(view.Context);
							Microsoft.AppCenter.Crashes.Crashes.TrackError(ee);
							UI.ShowAlert("Error", "The server is busy, please try again.", view.Context);
						}
					};

					container.AddView(view);
				}
				return view;
			}

			/// <summary>
			/// Returns the tab title at a position. A position outside the items list throws
			/// ArgumentOutOfRangeException.
			/// </summary>
			public string GetHeaderTitle(int position)
			{
				return items[position];
			}

			/// <summary>
			/// Fills the four date and time fields and wires their pickers. Start edits shift the
			/// end to keep MatchupTimeSpan, and end edits recompute MatchupTimeSpan. The values are
			/// shown as stored, with no time-zone conversion.
			/// </summary>
			private void SetUpDateTimeFields(View view, EditText etTitle)
			{
				TextView etStartsDate = view.FindViewById<TextView>(Resource.Id.skAdminLocationStartsDateET);
				TextView etStartsTime = view.FindViewById<TextView>(Resource.Id.skAdminLocationStartsTimeET);
				TextView etEndsDate = view.FindViewById<TextView>(Resource.Id.skAdminLocationEndsDateET);
				TextView etEndsTime = view.FindViewById<TextView>(Resource.Id.skAdminLocationEndsTimeET);

				// The span is taken from the loaded values before any picker runs. It is the
				// amount that later start edits preserve.
				fragment.MatchupTimeSpan = fragment.Matchup.EndDateTimeUTC - fragment.Matchup.StartDateTimeUTC;
				// The end date text uses the darker shade only when the end falls on a different
				// calendar day than the start.
				if (fragment.Matchup.StartDateTimeUTC.Date != fragment.Matchup.EndDateTimeUTC.Date)
				{
					etEndsDate.SetTextColor(global::Android.Graphics.Color.Rgb(115, 115, 115));
				}
				else
				{
					etEndsDate.SetTextColor(global::Android.Graphics.Color.Rgb(195, 195, 195));
				}

				etStartsDate.Text = fragment.Matchup.StartDateTimeUTC.ToString("MMM d, yyyy");
				etStartsTime.Text = fragment.Matchup.StartDateTimeUTC.ToString("h:mm tt");
				etStartsDate.Click += (sender, e) =>
				{
					// The picker's month is zero-based, which is why the current month is passed
					// minus one. The result keeps the start's hour and minute and sets the seconds
					// to 0.
					new DatePickerDialog(view.Context, (picker, dateArgs) =>
					{
						fragment.Matchup.StartDateTimeUTC = new DateTime(dateArgs.Date.Year, dateArgs.Date.Month, dateArgs.Date.Day, fragment.Matchup.StartDateTimeUTC.Hour, fragment.Matchup.StartDateTimeUTC.Minute, 0);
						etStartsDate.Text = fragment.Matchup.StartDateTimeUTC.ToString("MMM d, yyyy");
						// Shifts the end by the stored span. For example, with a 1:30 span, a
						// start of 20:00 on one day gives an end of 21:30 that day, and a start of
						// 23:00 gives an end of 00:30 on the next day.
						fragment.Matchup.EndDateTimeUTC = fragment.Matchup.StartDateTimeUTC + fragment.MatchupTimeSpan;
						etEndsDate.Text = fragment.Matchup.EndDateTimeUTC.ToString("MMM d, yyyy");
						etEndsTime.Text = fragment.Matchup.EndDateTimeUTC.ToString("h:mm tt");
					}, fragment.Matchup.StartDateTimeUTC.Year, fragment.Matchup.StartDateTimeUTC.Month - 1, fragment.Matchup.StartDateTimeUTC.Day).Show();
				};
				etStartsTime.Click += (sender, e) =>
				{
					// The final argument, false, selects a 12-hour clock. The date is kept and the
					// seconds are set to 0.
					new TimePickerDialog(view.Context, (picker, timeArgs) =>
					{
						fragment.Matchup.StartDateTimeUTC = new DateTime(fragment.Matchup.StartDateTimeUTC.Year, fragment.Matchup.StartDateTimeUTC.Month, fragment.Matchup.StartDateTimeUTC.Day, timeArgs.HourOfDay, timeArgs.Minute, 0);
						etStartsTime.Text = fragment.Matchup.StartDateTimeUTC.ToString("h:mm tt");
						fragment.Matchup.EndDateTimeUTC = fragment.Matchup.StartDateTimeUTC + fragment.MatchupTimeSpan;
						etEndsDate.Text = fragment.Matchup.EndDateTimeUTC.ToString("MMM d, yyyy");
						etEndsTime.Text = fragment.Matchup.EndDateTimeUTC.ToString("h:mm tt");
					}, fragment.Matchup.StartDateTimeUTC.Hour, fragment.Matchup.StartDateTimeUTC.Minute, false).Show();
				};

				etEndsDate.Text = fragment.Matchup.EndDateTimeUTC.ToString("MMM d, yyyy");
				etEndsTime.Text = fragment.Matchup.EndDateTimeUTC.ToString("h:mm tt");
				// Editing the end date moves only the end. The span is recomputed, so later start
				// edits preserve the new gap, and the date colour is refreshed.
				etEndsDate.Click += (sender, e) =>
				{
					new DatePickerDialog(view.Context, (picker, dateArgs) =>
					{
						fragment.Matchup.EndDateTimeUTC = new DateTime(dateArgs.Date.Year, dateArgs.Date.Month, dateArgs.Date.Day, fragment.Matchup.EndDateTimeUTC.Hour, fragment.Matchup.EndDateTimeUTC.Minute, 0);
						etEndsDate.Text = fragment.Matchup.EndDateTimeUTC.ToString("MMM d, yyyy");
						fragment.MatchupTimeSpan = fragment.Matchup.EndDateTimeUTC - fragment.Matchup.StartDateTimeUTC;
						if (fragment.Matchup.StartDateTimeUTC.Date != fragment.Matchup.EndDateTimeUTC.Date)
						{
							etEndsDate.SetTextColor(global::Android.Graphics.Color.Rgb(115, 115, 115));
						}
						else
						{
							etEndsDate.SetTextColor(global::Android.Graphics.Color.Rgb(195, 195, 195));
						}
					}, fragment.Matchup.EndDateTimeUTC.Year, fragment.Matchup.EndDateTimeUTC.Month - 1, fragment.Matchup.EndDateTimeUTC.Day).Show();
				};
				etEndsTime.Click += (sender, e) =>
				{
					new TimePickerDialog(view.Context, (picker, timeArgs) =>
					{
						// Editing the end time keeps the end date and recomputes the span from the
						// new end.
						fragment.Matchup.EndDateTimeUTC = new DateTime(fragment.Matchup.EndDateTimeUTC.Year, fragment.Matchup.EndDateTimeUTC.Month, fragment.Matchup.EndDateTimeUTC.Day, timeArgs.HourOfDay, timeArgs.Minute, 0);
						etEndsTime.Text = fragment.Matchup.EndDateTimeUTC.ToString("h:mm tt");
						fragment.MatchupTimeSpan = fragment.Matchup.EndDateTimeUTC - fragment.Matchup.StartDateTimeUTC;
					}, fragment.Matchup.EndDateTimeUTC.Hour, fragment.Matchup.EndDateTimeUTC.Minute, false).Show();
				};
			}

			/// <summary>
			/// Removes the view that InstantiateItem added, since that view is the page's key
			/// object.
			/// </summary>
			public override void DestroyItem(global::Android.Views.ViewGroup container, int position, Java.Lang.Object objectValue)
			{
				container.RemoveView((global::Android.Views.View)objectValue);
			}
		}
		#endregion
		#region override-methods
		/// <summary>
		/// Keeps the inflater for OnViewCreated. Restores PageIndex only when a saved bundle
		/// exists; otherwise the value assigned beforehand, or 0, stays.
		/// </summary>
		public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState)
		{
			inflate = inflater;
			if (savedInstanceState != null)
			{
				PageIndex = savedInstanceState.GetInt("pageIndex");
			}
			return inflater.Inflate(Resource.Layout.SlidingTabScroll, container, false);
		}
		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			mSlidingTabScrollView = view.FindViewById<SlidingTabScrollView>(Resource.Id.sliding_tabs);
			mViewPager = view.FindViewById<ViewPager>(Resource.Id.viewpager);
			// Creating the adapter here reads Access, so Access must be set before this point or a
			// NullReferenceException follows.
			mViewPager.Adapter = new SKAdminScorePagerAdapter(inflate, this);
			// Jumps to the saved tab without animation, before the page listener and tab strip are
			// attached.
			mViewPager.SetCurrentItem(PageIndex, false);
			mViewPager.PageSelected += (sender, e) =>
			{
				this.PageIndex = e.Position;
			};
			// The tab strip is given the pager after the adapter is set, so the strip can read the
			// adapter's pages.
			mSlidingTabScrollView.ViewPager = mViewPager;
		}
		public override void OnSaveInstanceState(Bundle outState)
		{
			// Saves the current tab index under "pageIndex", the key that OnCreateView reads back.
			outState.PutInt("pageIndex", PageIndex);
			base.OnSaveInstanceState(outState);
		}
		public override void OnViewStateRestored(Bundle savedInstanceState)
		{
			base.OnViewStateRestored(savedInstanceState);
		}
		#endregion
	}
}

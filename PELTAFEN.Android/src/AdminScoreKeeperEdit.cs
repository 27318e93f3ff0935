/*
 * Lets an admin create, edit or delete a tournament's score keeper code. The screen reads the
 * tournament and the code's settings from JSON intent extras and binds the pin and the three
 * toggles to them. It awaits a server fetch of the tournament's groups and sections to fill the
 * summary labels, then works out which expiry span to offer. Only after that does it attach the
 * Save and Delete handlers, which post to or delete from "SKAdmin" and then navigate up. The
 * toggle handlers change ScoringAccess directly, so the copies serialized for the group, section
 * and expiry screens carry the current toggle states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;

using AndroidHUD;

using PELTAFEN.Android.Helpers;
using PELTAFEN.Shared.DataObjects;

using Microsoft.AppCenter.Crashes;

using Newtonsoft.Json;

using Xamarin.Auth;

using Console = System.Console;
using Exception = System.Exception;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace PELTAFEN.Android
{
	/// <summary>
	/// ParentActivity makes ParentActivityIntent target AdminScoreKeepers, which every
	/// up-navigation below relies on.
	/// </summary>
	[Activity(Label = "PELTAFEN", Theme = "@style/SubTheme", ParentActivity = typeof(AdminScoreKeepers), ScreenOrientation = ScreenOrientation.Portrait)]
	public class AdminScoreKeeperEdit : AppCompatActivity
	{
		/// <summary>
		/// Both fields are filled from intent JSON in OnCreate and re-serialized into every child
		/// screen and up-navigation intent.
		/// </summary>
		public Tournament SelectedTournament;
		public ScoringAccess ScoringAccess;

		private Toolbar mToolbar;

		/// <summary>
		/// Holds the raw tick count from the "SelectedExp" extra; when it is empty, the expiry span
		/// is computed from dates instead.
		/// </summary>
		private string selectedExpireDate;
		private string selectedExpireLabel;
		/// <summary>
		/// Pairs a display label with a span measured from now; Save sends Value.Ticks as "ed", and
		/// Key is handed to the expiry picker.
		/// </summary>
		private KeyValuePair<string, TimeSpan> selectedExpire { get; set; }

		/// <summary>
		/// Stays null when no stored account or "EBAToken" property exists; it is passed as-is to
		/// the delete and save calls.
		/// </summary>
		private string authToken;

		private ToggleButton changeScores;
		private ToggleButton changeLocation;
		private ToggleButton changePlacements;
		private TextView tvskeExpirationDetail;
		private TextView tvskeGroupsTitle;
		private TextView tvskeGroupsDesc;
		private TextView tvskeSectionsTitle;
		private TextView tvskeSectionsDesc;
		private EditText skeKeyPin;

		/// <summary>
		/// Null until ExecuteSync succeeds, so the group and section screens can receive a
		/// serialized null.
		/// </summary>
		private List<TournamentSectionsGroup> groups { get; set; }
		/// <summary>
		/// If this is false at Save time and no tracked field has changed, Save navigates up
		/// without posting anything.
		/// </summary>
		private bool readyToSave = false;

		/// <summary>
		/// Static handle set in OnCreate, used as the context for the HUD overlays and the account
		/// store.
		/// </summary>
		public static AdminScoreKeeperEdit instance;
		/// <summary>
		/// Async void: everything after the awaited ExecuteSync, including the button wiring, runs
		/// only once the fetch has finished or bailed out.
		/// </summary>
		protected override async void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			instance = this;

			// Create your application here
			SetContentView(Resource.Layout.AdminScoreKeeperEdit);
			mToolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(mToolbar);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetDisplayShowHomeEnabled(true);
			SupportActionBar.Title = "Score Keeper Code";

			tvskeExpirationDetail = FindViewById<TextView>(Resource.Id.tvskeExpirationDetail);
			tvskeGroupsTitle = FindViewById<TextView>(Resource.Id.tvskeGroupsTitle);
			tvskeGroupsDesc = FindViewById<TextView>(Resource.Id.tvskeGroupsDesc);
			tvskeSectionsTitle = FindViewById<TextView>(Resource.Id.tvskeSectionsTitle);
			tvskeSectionsDesc = FindViewById<TextView>(Resource.Id.tvskeSectionsDesc);
			skeKeyPin = FindViewById<EditText>(Resource.Id.skeKeyPin);

			changeScores = FindViewById<ToggleButton>(Resource.Id.skSwitchScores);
			changeLocation = FindViewById<ToggleButton>(Resource.Id.skSwitchLocations);
			changePlacements = FindViewById<ToggleButton>(Resource.Id.skSwitchPlacements);

			SelectedTournament = JsonConvert.DeserializeObject<Tournament>(Intent.GetStringExtra("Tourney"));
			ScoringAccess = JsonConvert.DeserializeObject<ScoringAccess>(Intent.GetStringExtra("ScoringAccess"));

			skeKeyPin.Text = ScoringAccess.KeyPin;
			changeScores.Checked = ScoringAccess.IsScores;
			changeLocation.Checked = ScoringAccess.IsLocations;
			changePlacements.Checked = ScoringAccess.IsPlacementOverride;

			// Placeholders that stay visible until setGroupSectionLabels replaces them after a
			// successful fetch.
			tvskeGroupsTitle.Text = "Loading...";
			tvskeGroupsDesc.Text = "";
			tvskeSectionsTitle.Text = "Loading...";
			tvskeSectionsDesc.Text = "";

			// An empty id means the code has not been saved yet, so there is nothing on the server
			// to delete.
			if (ScoringAccess.ScoringAccessId == Guid.Empty)
			{
				FindViewById<Button>(Resource.Id.skeBtnDelete).Visibility = ViewStates.Invisible;
			}

			// Writing straight into ScoringAccess keeps the serialized copies sent to the child
			// screens in step with the toggles.
			changeScores.CheckedChange += (sender, e) =>
			{
				ScoringAccess.IsScores = e.IsChecked;
			};

			changeLocation.CheckedChange += (sender, e) =>
			{
				ScoringAccess.IsLocations = e.IsChecked;
			};

			changePlacements.CheckedChange += (sender, e) =>
			{
				ScoringAccess.IsPlacementOverride = e.IsChecked;
			};

			FindViewById<LinearLayout>(Resource.Id.skeGroups).Click += (sender, e) =>
			{
				var intent = new Intent(this, typeof(AdminSKGroups));
				intent.PutExtra("Tourney", JsonConvert.SerializeObject(SelectedTournament));
				intent.PutExtra("ScoringAccess", JsonConvert.SerializeObject(ScoringAccess));
				intent.PutExtra("GroupSections", JsonConvert.SerializeObject(groups));
				StartActivity(intent);
			};

			FindViewById<LinearLayout>(Resource.Id.skeSections).Click += (sender, e) =>
			{
				var intent = new Intent(this, typeof(AdminSKSections));
				intent.PutExtra("Tourney", JsonConvert.SerializeObject(SelectedTournament));
				intent.PutExtra("ScoringAccess", JsonConvert.SerializeObject(ScoringAccess));
				intent.PutExtra("GroupSections", JsonConvert.SerializeObject(groups));
				StartActivity(intent);
			};

			// The picker receives the current label so it can mark the matching option.
			FindViewById<LinearLayout>(Resource.Id.skeExpires).Click += (sender, e) =>
			{
				var intent = new Intent(this, typeof(AdminSKCodeExpire));
				intent.PutExtra("Tourney", JsonConvert.SerializeObject(SelectedTournament));
				intent.PutExtra("ScoringAccess", JsonConvert.SerializeObject(ScoringAccess));
				intent.PutExtra("SelectedExpireLabel", selectedExpire.Key);
				StartActivity(intent);
			};

			// Caps the pin at four characters: once four are present, printing keys are swallowed,
			// while keys such as backspace still pass through. For example, typing after "1234"
			// adds nothing, but backspace leaves "123".
			skeKeyPin.KeyPress += (sender, e) =>
			{
				e.Handled = false;
				if (!string.IsNullOrEmpty(skeKeyPin.Text))
				{
					e.Handled = skeKeyPin.Text.Length == 4 && e.Event.IsPrintingKey;
				}
			};

			await ExecuteSync();

			//set the expired date to that of the ScoreKeepers
			var difference = ScoringAccess.ExpireDate.ToUniversalTime() - DateTime.UtcNow;
			selectedExpire = new KeyValuePair<string, TimeSpan>("Selected", difference);

			// When the expiry extras are missing, long.Parse throws on null and the catch keeps
			// the "Selected" pair built above.
			try
			{
				selectedExpireDate = Intent.GetStringExtra("SelectedExp");
				selectedExpireLabel = Intent.GetStringExtra("SelectedExpLabel");
				readyToSave = true;
				selectedExpire = new KeyValuePair<string, TimeSpan>(selectedExpireLabel, TimeSpan.FromTicks(long.Parse(selectedExpireDate)));
			}
			catch { }

			if (string.IsNullOrEmpty(selectedExpireDate))
			{
				// An expiry equal to the tournament end is treated as "expire with the
				// tournament".
				if (SelectedTournament.EndDate == ScoringAccess.ExpireDate)
				{
					//we're looking at expiring with the tournament
					//if the tournament is already expired, force 8 hours
					if (SelectedTournament.EndDate <= DateTime.UtcNow)
					{
						tvskeExpirationDetail.Text = "8 Hours";
						selectedExpire = new KeyValuePair<string, TimeSpan>("8 Hours", TimeSpan.FromHours(8));
					}
					else
					{
						tvskeExpirationDetail.Text = "End of Tournament";
						// A non-UTC end date is converted first so that both sides of the
						// subtraction are in UTC.
						if (SelectedTournament.EndDate.Kind != DateTimeKind.Utc)
						{
							selectedExpire = new KeyValuePair<string, TimeSpan>("End of Tournament", (SelectedTournament.EndDate.ToUniversalTime() - DateTime.UtcNow));
						}
						else
						{
							selectedExpire = new KeyValuePair<string, TimeSpan>("End of Tournament", (SelectedTournament.EndDate - DateTime.UtcNow));
						}
					}
				}
				else if (ScoringAccess.ExpireDate.ToUniversalTime() < DateTime.UtcNow)
				{
					//the expire date is in the past
					selectedExpire = new KeyValuePair<string, TimeSpan>("1 Hour", TimeSpan.FromHours(1));
					// Days is used when at least a whole day has passed. For example, -1.5 days
					// shows "Expired 1 days ago", and -3 hours shows "Expired 3 hours ago".
					if (difference.Days != 0)
					{
						tvskeExpirationDetail.Text = (string.Format("Expired {0} days ago", difference.Days * -1));
					}
					else
					{
						tvskeExpirationDetail.Text = (string.Format("Expired {0} hours ago", difference.Hours * -1));
					}
				}
				else
				{
					// Each later test overwrites the earlier one, so the largest threshold the
					// tournament end still reaches wins. For example, an end three days out passes
					// up to the two-day test and yields "7 Days". An end under one hour away
					// matches none, leaving the "Selected" pair.
					if (SelectedTournament.EndDate >= DateTime.UtcNow.AddHours(1))
					{
						selectedExpire = new KeyValuePair<string, TimeSpan>("2 Hours", TimeSpan.FromHours(2));
					}
					if (SelectedTournament.EndDate >= DateTime.UtcNow.AddHours(2))
					{
						selectedExpire = new KeyValuePair<string, TimeSpan>("4 Hours", TimeSpan.FromHours(4));
					}
					if (SelectedTournament.EndDate >= DateTime.UtcNow.AddHours(4))
					{
						selectedExpire = new KeyValuePair<string, TimeSpan>("8 Hours", TimeSpan.FromHours(8));
					}
					if (SelectedTournament.EndDate >= DateTime.UtcNow.AddHours(8))
					{
						selectedExpire = new KeyValuePair<string, TimeSpan>("1 Day", TimeSpan.FromDays(1));
					}
					if (SelectedTournament.EndDate >= DateTime.UtcNow.AddDays(1))
					{
						selectedExpire = new KeyValuePair<string, TimeSpan>("2 Days", TimeSpan.FromDays(2));
					}
					if (SelectedTournament.EndDate >= DateTime.UtcNow.AddDays(2))
					{
						selectedExpire = new KeyValuePair<string, TimeSpan>("7 Days", TimeSpan.FromDays(7));
					}
					if (SelectedTournament.EndDate > DateTime.UtcNow.AddDays(7))
					{
						selectedExpire = new KeyValuePair<string, TimeSpan>("14 Days", TimeSpan.FromDays(14));
					}
					if (SelectedTournament.EndDate > DateTime.UtcNow.AddDays(14))
					{
						selectedExpire = new KeyValuePair<string, TimeSpan>("30 Days", TimeSpan.FromDays(30));
					}
					if (SelectedTournament.EndDate > DateTime.UtcNow.AddDays(30))
					{
						selectedExpire = new KeyValuePair<string, TimeSpan>("30 Days", TimeSpan.FromDays(30));
					}

					// The label shows the existing code's remaining time, not the suggested span.
					// For example, 2 days 5 hours shows "2 days".
					if (difference.Days != 0)
					{
						tvskeExpirationDetail.Text = (string.Format("{0} days", difference.Days));
					}
					else
					{
						tvskeExpirationDetail.Text = (string.Format("{0} hours", difference.Hours));
					}
				}
			}
			else
			{
				tvskeExpirationDetail.Text = selectedExpireLabel;
			}

			// Uses the first account stored for the service; comparing against the default pair
			// detects a missing "EBAToken" property.
			var account = AccountStore.Create(instance).FindAccountsForService("PELTAFEN").FirstOrDefault();
			if (account != null)
			{
				var eBTok = account.Properties.SingleOrDefault(w => w.Key == "EBAToken");
				if (!eBTok.Equals(default(KeyValuePair<string, string>)))
				{
					authToken = eBTok.Value;
				}
			}

			#region Delete button

			FindViewById<Button>(Resource.Id.skeBtnDelete).Click += async (sender, e) =>
			{
				// The HUD blocks input until one of the paths below dismisses it.
				AndHUD.Shared.Show(instance, "Deleting...", -1, MaskType.Clear);

				try
				{
					var data = new Dictionary<string, string>
					{
						{ "id", SelectedTournament.Id.ToString() },
						{ "skid", ScoringAccess.ScoringAccessId.ToString() }
					};

					var result = await MainApplication.Current.Manager.Api.DeleteApiAsync("SKAdmin", data, authToken);
					AndHUD.Shared.Dismiss(instance);

					// On a failed status the user stays on this screen with an alert.
					if (!result.IsSuccessStatusCode)
					{
						UI.ShowAlert("Invalid", "We are unable to delete the score keeper code.  Administrators have been notified.", this);
						return;
					}

					// The tournament JSON travels back so the parent list can reload that
					// tournament's codes.
					var upIntent = ParentActivityIntent;
					upIntent.PutExtra("Tourney", JsonConvert.SerializeObject(SelectedTournament));
					NavigateUpTo(upIntent);
				}
				catch (Service.MobileServiceInvalidOperationException ex)
				{
					AndHUD.Shared.Dismiss(instance);
					Crashes.TrackError(ex);
					// Maps the status carried by the service exception: 401 means bad credentials,
					// 403 means the delete was refused, and anything else is treated as a busy
					// server.
					if (!ex.Response.IsSuccessStatusCode)
					{
						if (ex.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
						{
							UI.ShowAlert("Unauthorized", "Invalid UserId or Password", this);
						}
						else if (ex.Response.StatusCode == System.Net.HttpStatusCode.Forbidden)
						{
							UI.ShowAlert("Invalid", "We are unable to delete the score keeper code.  Administrators have been notified.", this);
						}
						else
						{
							UI.ShowAlert("Error", "The server is busy, please try again.", this);
						}
					}
				}
				catch (Exception ex)
				{
					// Other exceptions are only reported; no alert is shown.
					AndHUD.Shared.Dismiss(instance);
					Crashes.TrackError(ex);
				}
			};
			#endregion

			#region save score keeper settings
			FindViewById<Button>(Resource.Id.skeBtnSave).Click += async (sender, e) =>
			{
				// Forces a post for a new code or for a changed pin or toggle, on top of any
				// earlier readyToSave value.
				readyToSave |= ScoringAccess.ScoringAccessId == Guid.Empty;
				readyToSave |= ScoringAccess.KeyPin != skeKeyPin.Text;
				readyToSave |= ScoringAccess.IsScores != changeScores.Checked;
				readyToSave |= ScoringAccess.IsLocations != changeLocation.Checked;

				if (readyToSave)
				{
					//validate
					if (!changeScores.Checked && !changeLocation.Checked && !changePlacements.Checked)
					{
						UI.ShowAlert("Invalid Settings", "You must checkmark at least one of the change options, scores, locations or placement override.", this);
						return;
					}

					AndHUD.Shared.Show(instance, "Saving...", -1, MaskType.Clear);
					try
					{
						// "ed" is a span in ticks from now, not an absolute date. "g" and "s" are
						// comma-separated id lists, where an empty string means all, matching how
						// setGroupSectionLabels reads them.
						var data = new Dictionary<string, string>
						{
							{ "tid", SelectedTournament.Id.ToString() },
							{ "id", ScoringAccess.ScoringAccessId.ToString() },
							{ "c", ScoringAccess.Code },
							{ "p", skeKeyPin.Text },
							{ "ed", selectedExpire.Value.Ticks.ToString() },
							{ "bs", changeScores.Checked.ToString() },
							{ "bl", changeLocation.Checked.ToString() },
							{ "bp", changePlacements.Checked.ToString() },
							{ "g", string.IsNullOrEmpty(ScoringAccess.GroupIds) ? "" : ScoringAccess.GroupIds },
							{ "s", string.IsNullOrEmpty(ScoringAccess.SectionIds) ? "" : ScoringAccess.SectionIds }
						};

						var result = await MainApplication.Current.Manager.Api.PostApiAsync("SKAdmin", data, null, authToken);

						AndHUD.Shared.Dismiss(instance);
						if (!result.IsSuccessStatusCode)
						{
							AndHUD.Shared.Dismiss(instance);
							// The server signals an unusable pin with 403.
							if (result.StatusCode == System.Net.HttpStatusCode.Forbidden)
							{
								UI.ShowAlert("Invalid Pin", "The pin entered will not work, please enter a new Key Pin.", this);
							}
							else
							{
								UI.ShowAlert("Error", "The server is busy, please try again.", this);
							}
							return;
						}

						//close back up to the Score Keeper List view
						var upIntent = ParentActivityIntent;
						upIntent.PutExtra("Tourney", JsonConvert.SerializeObject(SelectedTournament));
						NavigateUpTo(upIntent);
					}
					catch (Service.MobileServiceInvalidOperationException ex)
					{
						Crashes.TrackError(ex);
						AndHUD.Shared.Dismiss(instance);
						if (!ex.Response.IsSuccessStatusCode)
						{
							if (ex.Response.StatusCode == System.Net.HttpStatusCode.Forbidden)
							{
								UI.ShowAlert("Invalid Pin", "The pin entered will not work, please enter a new Key Pin.", this);
							}
							else
							{
								UI.ShowAlert("Error", "The server is busy, please try again.", this);
							}
						}
					}
					catch (Exception ex)
					{
						AndHUD.Shared.Dismiss(instance);
						Crashes.TrackError(ex);
						UI.ShowAlert("Error", "There was a problem saving your Score Keeper Code, administrators have been notified.", this);
					}
				}
				else
				{
					// Nothing needed saving, so Save acts like the up button.
					var upIntent = ParentActivityIntent;
					upIntent.PutExtra("Tourney", JsonConvert.SerializeObject(SelectedTournament));
					NavigateUpTo(upIntent);
				}
			};
			#endregion
		}

		/// <summary>
		/// At the end of an animation, flips a layout and its divider line together: Gone becomes
		/// Visible, and any other state becomes Gone.
		/// </summary>
		public class SwitchAnimatorListenerAdapter : AnimatorListenerAdapter
		{
			private readonly LinearLayout layout;
			private readonly View line;

			public SwitchAnimatorListenerAdapter(LinearLayout layout, View line)
			{
				this.layout = layout;
				this.line = line;
			}

			public override void OnAnimationEnd(Animator animation)
			{
				base.OnAnimationEnd(animation);

				if (this.layout.Visibility == ViewStates.Gone)
				{
					this.layout.Visibility = ViewStates.Visible;
					line.Visibility = ViewStates.Visible;
				}
				else
				{
					this.layout.Visibility = ViewStates.Gone;
					line.Visibility = ViewStates.Gone;
				}
			}
		}

		/// <summary>
		/// Fills groups and refreshes the labels. Without a network it shows a dialog and returns
		/// at once, leaving groups null. "Try Again" waits 1.5 seconds and re-runs this method; a
		/// successful retry then updates the labels. A cancelled request is ignored, and other
		/// failures are only reported.
		/// </summary>
		private async Task ExecuteSync()
		{
			if (!Util.IsNetworkAvailable(this))
			{
				var alert = new global::Android.App.AlertDialog.Builder(this);
				var alertDialog = alert.Create();
				alertDialog.SetTitle("Network Unavailable");
				alertDialog.SetButton2("Try Again", async (e, o) =>
				{
					alertDialog.Dismiss();
					await Task.Delay(TimeSpan.FromMilliseconds(1500));
					await ExecuteSync();
				});
				alertDialog.SetButton("Close", (e, o) => { alertDialog.Dismiss(); });
				alertDialog.SetMessage("The PELTAFEN app requires a connection to the internet.");
				alertDialog.Show();
				return;
			}

			var updateParameters = new Dictionary<string, string>
			{
				{ "id", SelectedTournament.Id.ToString() }
			};

			var deviceStoreId = RegistryUtil.GetSet("DeviceStoreId");
			// Sends "0" when no device store id has been saved.
			updateParameters.Add("d", string.IsNullOrEmpty(deviceStoreId) ? "0" : deviceStoreId);

			try
			{
				groups = await MainApplication.Current.Manager.Api.GetApiAsync<List<TournamentSectionsGroup>>("SKAdminSectionsGroup", updateParameters);
				setGroupSectionLabels();
			}
			catch (TaskCanceledException)
			{
				// Request Canceled
			}
			catch (Service.MobileServiceInvalidOperationException ex)
			{
				Crashes.TrackError(ex);
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
		}

		/// <summary>
		/// Builds both summaries from the fetched groups; an empty id list means "All". Ids are
		/// split on ',' without trimming and must match s.Id exactly.
		/// </summary>
		private void setGroupSectionLabels()
		{
			var groupIds = string.IsNullOrEmpty(ScoringAccess.GroupIds) ? new string[] { } : ScoringAccess.GroupIds.Split(',');
			if (groupIds.Length == 0)
			{
				tvskeGroupsTitle.Text = "All";
				tvskeGroupsDesc.Text = $"{groups.Count} of {groups.Count}";
			}
			else
			{
				var labels = groups.Where(s => groupIds.Contains(s.Id)).Select(s => s.Name).ToArray();
				tvskeGroupsTitle.Text = string.Join(", ", labels);
				tvskeGroupsDesc.Text = $"{labels.Length} of {groups.Count}";
			}

			// The section pool is all sections of the chosen groups, or of every group. For
			// example, if groups a (3 sections) and b (2) are chosen out of a, b and c, the group
			// text reads "2 of 3". With no section ids set, the sections then show "All" and "5 of
			// 5".
			var sectionIds = string.IsNullOrEmpty(ScoringAccess.SectionIds) ? new string[] { } : ScoringAccess.SectionIds.Split(',');
			List<TournamentSection> sections = new List<TournamentSection>();
			if (groupIds.Length == 0)
			{
				foreach (var groupSections in groups.Select(s => s.Sections))
				{
					sections.AddRange(groupSections.ToList());
				}
			}
			else
			{
				foreach (var groupSections in groups.Where(s => groupIds.Contains(s.Id)).Select(s => s.Sections))
				{
					sections.AddRange(groupSections.ToList());
				}
			}

			if (sectionIds.Length == 0)
			{
				tvskeSectionsTitle.Text = "All";
				tvskeSectionsDesc.Text = $"{sections.Count} of {sections.Count}";
				return;
			}

			// Sections whose ids are not in the pool are left out of both the names and the count.
			var sectionTitles = sections.Where(s => sectionIds.Contains(s.Id)).Select(s => s.Name).ToArray();
			tvskeSectionsTitle.Text = string.Join(", ", sectionTitles);
			tvskeSectionsDesc.Text = $"{sectionTitles.Length} of {sections.Count}";
		}

		/// <summary>
		/// The toolbar home button returns to the parent with the tournament JSON, the same way
		/// Save and Delete do.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == global::Android.Resource.Id.Home)
			{
				var upIntent = ParentActivityIntent;
				upIntent.PutExtra("Tourney", JsonConvert.SerializeObject(SelectedTournament));
				NavigateUpTo(upIntent);
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}
	}
}

/*
 * Builds the admin screen for composing a tournament alert, plus the child screen that picks how
 * long the alert lasts. The two activities pass state to each other as intent extras: the
 * tournament serialized to JSON, the message text, the toggle states and the expiry and importance
 * choices. Each screen rebuilds its form from those extras when up-navigation recreates it. Expiry
 * travels both as a label for display and as a TimeSpan tick count for the server. After the user
 * accepts the terms dialog, the fields are posted as a string dictionary with the stored account
 * token, and on success the screen returns to the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Content;
using PELTAFEN.Shared.DataObjects;
using Newtonsoft.Json;
using Android.Animation;
using Android.Views;
using Android.Views.InputMethods;
using PELTAFEN.Android.Helpers;
using AndroidHUD;
using PELTAFEN.Service;
using Microsoft.AppCenter.Crashes;
using Xamarin.Auth;
using PELTAFEN.Android.Helpers.Models;

namespace PELTAFEN.Android
{
    [Activity(Label = "PELTAFEN", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/SubTheme", ParentActivity = typeof(AdminTournament))]
    public class CreateTournamentAlert : global::Android.Support.V7.App.AppCompatActivity
    {
        /// <summary>
        /// Runs when a fade finishes and flips a section and its divider line together between Gone
        /// and Visible, so the space collapses only after the fade completes.
        /// </summary>
        public class SwitchAnimatorListenerAdapter : AnimatorListenerAdapter
        {
            readonly LinearLayout layout;
            readonly View line;
            public SwitchAnimatorListenerAdapter(LinearLayout layout, View line)
            {
                this.layout = layout;
                this.line = line;
            }

            public override void OnAnimationEnd(Animator animation)
            {
                base.OnAnimationEnd(animation);
                if (layout.Visibility == ViewStates.Gone)
                {
                    layout.Visibility = ViewStates.Visible; line.Visibility = ViewStates.Visible;
                }
                else { layout.Visibility = ViewStates.Gone; line.Visibility = ViewStates.Gone; }
            }
        }

        /// <summary>
        /// Deserialized from the Tourney extra and re-serialized into every outgoing intent,
        /// because the activities pass it as JSON rather than by reference.
        /// </summary>
        public Tournament SelectedTournament;
        global::Android.Support.V7.Widget.Toolbar mToolbar;

        /// <summary>
        /// Expiry duration as TimeSpan ticks in string form, which the send step posts as is. The
        /// label beside it is used for display and for matching the option on the picker screen.
        /// </summary>
        string selectedAlertExpire;
        string selectedAlertExpireLabel;
        string selectedAlertImportance;
        string authToken;
        /// <summary>
        /// Set in OnCreate and used inside the event handlers as the context for the account
        /// lookup, dialogs and progress overlay. It refers to the most recently created instance.
        /// </summary>
        public static CreateTournamentAlert instance;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            instance = this;
            // Create your application here
            SetContentView(Resource.Layout.CreateAlertContainer);
            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.Title = "Create Alert";

            TextView tvAlertExpires = FindViewById<TextView>(Resource.Id.tvAlertExpires);
            TextView tvAlertImportance = FindViewById<TextView>(Resource.Id.tvMessageImportance);
            // The Tourney extra must be present, because the expiry default below reads EndDate
            // from the result.
            SelectedTournament = JsonConvert.DeserializeObject<Tournament>(Intent.GetStringExtra("Tourney"));

            try { selectedAlertExpire = Intent.GetStringExtra("SelectedAE"); selectedAlertExpireLabel = Intent.GetStringExtra("SelectedAELabel"); } catch { }
            // No label means the picker has not been used yet, so a default is chosen. For
            // example, a tournament ending in 3 hours gives 3 × 3600 × 10,000,000 =
            // 108,000,000,000 ticks with the label End of Tournament, while one that has already
            // ended gets 1 Hour. The remaining time is fixed here and is not recomputed at send
            // time.
            if (string.IsNullOrEmpty(selectedAlertExpireLabel))
            {
                if (SelectedTournament.EndDate > DateTime.UtcNow)
                {
                    selectedAlertExpire = (SelectedTournament.EndDate - DateTime.UtcNow).Ticks.ToString();
                    selectedAlertExpireLabel = "End of Tournament";
                }
                else { selectedAlertExpire = TimeSpan.FromHours(1).Ticks.ToString(); selectedAlertExpireLabel = "1 Hour"; }
            }
            // Importance comes back from the picker round trip under this key. When it is missing,
            // it falls back to Normal, which is index 0 of the importance dialog.
            try { selectedAlertImportance = Intent.GetStringExtra("SelectedAILabel"); } catch { }
            if (string.IsNullOrEmpty(selectedAlertImportance))
            {
                selectedAlertImportance = "Normal";
            }

            // Takes the EBAToken property of the first account stored for the PELTAFEN service.
            // With no account or no such property, authToken stays null when it is passed to the
            // post.
            var accountStore = AccountStore.Create(CreateTournamentAlert.instance);
            var account = accountStore.FindAccountsForService("PELTAFEN").FirstOrDefault();
            if (account != null) { var t = account.Properties.SingleOrDefault(w => w.Key == "EBAToken"); if (!t.Equals(default(KeyValuePair<string, string>))) authToken = t.Value; }

            tvAlertExpires.Text = selectedAlertExpireLabel;
            tvAlertImportance.Text = selectedAlertImportance;

            var containerAlertExpires = FindViewById<LinearLayout>(Resource.Id.ContainerAlertExpires);
            var containerMessageImportance = FindViewById<LinearLayout>(Resource.Id.ContainerMessageImportance);
            var lineAlertExpires = FindViewById<View>(Resource.Id.viewLineAlertExpires);
            var lineMsgImp = FindViewById<View>(Resource.Id.viewLineMsgImp);
            var messageText = FindViewById<EditText>(Resource.Id.EditMessageText);
            messageText.Text = Intent.GetStringExtra("Message");

            // Keeps the message on one line: a typed or pasted platform newline is removed, the
            // keyboard is hidden and the cursor moves to the end. Setting Text raises this event
            // again, but that second pass finds no newline and does nothing.
            messageText.AfterTextChanged += (sender, e) =>
            {
                if (messageText.Text.Contains(System.Environment.NewLine))
                {
                    messageText.Text = messageText.Text.Replace(System.Environment.NewLine, "");
                    var imm = (InputMethodManager)GetSystemService(InputMethodService);
                    imm.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.NotAlways);
                    messageText.SetSelection(messageText.Text.Length);
                }
            };

            // Carries the current form state to the expiry picker, which copies these extras back
            // on return. This is how the message, toggles and importance survive the round trip.
            containerAlertExpires.Click += (sender, e) =>
            {
                Intent i = new Intent(this, typeof(AdminEditAlertExpire));
                i.PutExtra("Tourney", JsonConvert.SerializeObject(SelectedTournament));
                i.PutExtra("Message", messageText.Text);
                i.PutExtra("ShowTablet", FindViewById<ToggleButton>(Resource.Id.toggleTablet).Checked);
                i.PutExtra("ShowWebApp", FindViewById<ToggleButton>(Resource.Id.toggleWebApp).Checked);
                // OnCreate always assigns a label, so in practice both extras are always added.
                if (!string.IsNullOrEmpty(selectedAlertExpireLabel))
                {
                    i.PutExtra("SelectedExpireLabel", selectedAlertExpireLabel);
                    i.PutExtra("SelectedAILabel", selectedAlertImportance);
                }

                StartActivity(i);
            };

            string[] items = { "Normal", "High" };
            containerMessageImportance.Click += (sender, e) =>
            {
                AlertDialog alert = null;
                var builder = new AlertDialog.Builder(this);
                builder.SetTitle("Select Importance");
                // Preselects index 0 for Normal and 1 for anything else. The choice handler maps
                // the tapped index back to a label, treating any index other than 0 or 1 as
                // Normal, and closes the dialog. The alert variable is assigned before the dialog
                // is shown, so the closure sees it.
                builder.SetSingleChoiceItems(items, selectedAlertImportance == "Normal" ? 0 : 1, (sndr, edc) =>
                {
                    tvAlertImportance.Text = selectedAlertImportance = edc.Which == 0 ? "Normal" : edc.Which == 1 ? "High" : "Normal";
                    alert.Cancel();
                });
                alert = builder.Create();
                alert.Show();
            };

            // The tablet toggle only feeds the send payload; unlike the web toggle, it has no
            // animation handler.
            var switchDeviceTablet = FindViewById<ToggleButton>(Resource.Id.toggleTablet);
            switchDeviceTablet.Checked = Intent.GetBooleanExtra("ShowTablet", false);

            var switchWebApp = FindViewById<ToggleButton>(Resource.Id.toggleWebApp);
            switchWebApp.Checked = Intent.GetBooleanExtra("ShowWebApp", false);
            // The handler is attached after Checked has been restored from the extras, so
            // restoring state does not start an animation.
            switchWebApp.CheckedChange += (sender, e) =>
            {
                if (!e.IsChecked)
                {
                    // Fading out attaches the adapter, which hides each section and its line when
                    // the fade ends.
                    containerAlertExpires.Animate().TranslationY(0).Alpha(0).SetListener(new SwitchAnimatorListenerAdapter(containerAlertExpires, lineAlertExpires));
                    containerMessageImportance.Animate().TranslationY(0).Alpha(0).SetListener(new SwitchAnimatorListenerAdapter(containerMessageImportance, lineMsgImp));
                }
                else
                {
                    // No listener is set here. A view's Animate returns the same animator each
                    // time, so an adapter attached by an earlier fade-out fires again and makes
                    // the Gone section visible when this fade-in ends.
                    containerAlertExpires.Animate().TranslationY(0).Alpha(1);
                    containerMessageImportance.Animate().TranslationY(0).Alpha(1);
                }
            };

            // Each info button opens the in-app web container with a serialized WebPush that
            // describes the page, with JavaScript disabled.
            FindViewById<Button>(Resource.Id.btnTOC).Click += (sender, e) =>
            {
                Intent i = new Intent(this, typeof(WebContainer));
                WebPush w = new WebPush
                {
                    EnableJS = false,
                    Url = "https://www.tourneyhost.example/Mobile/Terms#addenduma",
                    Title = "Messaging Terms"
                };
                i.PutExtra("WebPush", JsonConvert.SerializeObject(w));
                StartActivity(i);
            };
            FindViewById<Button>(Resource.Id.btnMoreInfoPhone).Click += (sender, e) =>
            {
                Intent i = new Intent(this, typeof(WebContainer));
                WebPush w = new WebPush
                {
                    EnableJS = false,
                    Url = "https://www.tourneyhost.example/Mobile/Instructions/InfoPhoneTablets",
                    Title = "Phone & Tablet Alerts"
                };
                i.PutExtra("WebPush", JsonConvert.SerializeObject(w));
                StartActivity(i);
            };
            FindViewById<Button>(Resource.Id.btnInfoWebApp).Click += (sender, e) =>
            {
                Intent i = new Intent(this, typeof(WebContainer));
                WebPush w = new WebPush
                {
                    EnableJS = false,
                    Url = "https://www.tourneyhost.example/Mobile/Instructions/InfoWebApp",
                    Title = "Web/App Info Page Alerts"
                };
                i.PutExtra("WebPush", JsonConvert.SerializeObject(w));
                StartActivity(i);
            };

            // Validation runs before the terms dialog: an empty message, or both toggles off,
            // shows an alert and stops.
            FindViewById<Button>(Resource.Id.btnCreateAlert).Click += (sender, e) =>
            {
                if (string.IsNullOrEmpty(messageText.Text)) { UI.ShowAlert("Missing Alert", "The message is required.", instance); return; }
                if (!switchDeviceTablet.Checked && !switchWebApp.Checked) { UI.ShowAlert("No Visibility Selection", "You must select how you want to show the message.", instance); return; }
                // The dialog is created first and configured afterwards; SetButton2 sets the
                // negative button and SetButton the positive one.
                var builder = new AlertDialog.Builder(this);
                var alert = builder.Create();
                alert.SetTitle("Terms & Conditions");
                alert.SetButton2("Cancel", (s, o) =>
                {
                    alert.Dismiss();
                });
                // Async handler that dismisses the dialog and shows a progress overlay first.
                // Every exit path below dismisses the overlay again.
                alert.SetButton("Agree", async (t, o) =>
                {
                    alert.Dismiss();
                    AndHUD.Shared.Show(instance, "Sending...", -1, MaskType.Clear);
                    try
                    {
                        // All payload values are strings: the toggles become True or False through
                        // bool.ToString, expiry is the tick string and importance is the label.
                        IDictionary<string, string> alertItems = new Dictionary<string, string>();
                        alertItems.Add("tid", SelectedTournament.Id.ToString());
                        alertItems.Add("m", messageText.Text);
                        alertItems.Add("spt", switchDeviceTablet.Checked.ToString());
                        alertItems.Add("swa", switchWebApp.Checked.ToString());
                        alertItems.Add("swae", selectedAlertExpire);
                        alertItems.Add("swai", selectedAlertImportance);

                        var response = await MainApplication.Current.Manager.Api.PostApiAsync("AdminAlert", alertItems, null, authToken);
                        if (!response.IsSuccessStatusCode) { AndHUD.Shared.Dismiss(instance); UI.ShowAlert("Error", "The server is busy, please try again.", instance); return; }
                        AndHUD.Shared.Dismiss(instance);
                        // A confirmation appears only when phones and tablets were targeted. In
                        // either case the screen then navigates up to the parent with the
                        // tournament.
                        if (switchDeviceTablet.Checked)
                        {
                            UI.ShowAlert("Alert Sent", "Your alert has been sent to phones and tablets registered with this tournament.", instance);
                        }
                        var parentIntent = ParentActivityIntent;
                        parentIntent.PutExtra("Tourney", JsonConvert.SerializeObject(SelectedTournament));
                        NavigateUpTo(parentIntent);
                    }
                    catch (MobileServiceInvalidOperationException ex)
                    {
                        Crashes.TrackError(ex);
                        AndHUD.Shared.Dismiss(instance);
                        // This exception produces a user message only when its response is
                        // unsuccessful; otherwise it is reported and the overlay closes without a
                        // message.
                        if (!ex.Response.IsSuccessStatusCode)
                            UI.ShowAlert("Error", "The server is busy, please try again.", instance);
                    }
                    catch (Exception ex)
                    {
                        AndHUD.Shared.Dismiss(instance);
                        Crashes.TrackError(ex);
                        UI.ShowAlert("Error", "The server is busy, please try again.", instance);
                    }
                });
                alert.SetMessage("I agree to the PELTAFEN administrator notifications and alerts Terms and Conditions and Privacy policy.");
                alert.Show();
            };
        }

        /// <summary>
        /// Up navigation passes the tournament back as JSON on the parent intent, in the same way
        /// as the send path.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int id = item.ItemId;
            if (id == global::Android.Resource.Id.Home)
            {
                var parentIntent = ParentActivityIntent;
                parentIntent.PutExtra("Tourney", JsonConvert.SerializeObject(SelectedTournament));
                NavigateUpTo(parentIntent);
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }

    [Activity(Label = "Select", Theme = "@style/SubTheme", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, ParentActivity = typeof(CreateTournamentAlert))]
    public class AdminEditAlertExpire : global::Android.Support.V7.App.AppCompatActivity
    {
        /// <summary>
        /// Expiry options in display order. Each label is unique, which the lookup below relies on,
        /// and each TimeSpan becomes the tick string sent back.
        /// </summary>
        List<KeyValuePair<string, TimeSpan>> TimeSpans { get; set; }
        public KeyValuePair<string, TimeSpan> SelectedExpireName { get; set; }
        public Tournament model { get; set; }
        string selectedAI { get; set; }
        global::Android.Support.V7.Widget.Toolbar mToolbar;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.AdminEditAlertExpire);
            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            mToolbar.Title = "Select Expire Option";
            model = JsonConvert.DeserializeObject<Tournament>(Intent.GetStringExtra("Tourney"));
            selectedAI = Intent.GetStringExtra("SelectedAILabel");

            TimeSpans = new List<KeyValuePair<string, TimeSpan>>();
            // Which options appear depends on the time left. For example, a tournament ending in
            // 10 days gives End of Tournament, 1, 2, 4 and 8 Hours, 1 Day, 2 Days and 7 Days,
            // while an ended tournament gets only the four hour options. The 1 and 2 day checks
            // are inclusive; the others are strict.
            if (model.EndDate > DateTime.UtcNow)
            {
                TimeSpans.Add(new KeyValuePair<string, TimeSpan>("End of Tournament", model.EndDate - DateTime.UtcNow));
            }
            TimeSpans.Add(new KeyValuePair<string, TimeSpan>("1 Hour", TimeSpan.FromHours(1)));
            TimeSpans.Add(new KeyValuePair<string, TimeSpan>("2 Hours", TimeSpan.FromHours(2)));
            TimeSpans.Add(new KeyValuePair<string, TimeSpan>("4 Hours", TimeSpan.FromHours(4)));
            TimeSpans.Add(new KeyValuePair<string, TimeSpan>("8 Hours", TimeSpan.FromHours(8)));
            if (model.EndDate >= DateTime.UtcNow.AddDays(1)) { TimeSpans.Add(new KeyValuePair<string, TimeSpan>("1 Day", TimeSpan.FromDays(1))); }
            if (model.EndDate >= DateTime.UtcNow.AddDays(2)) { TimeSpans.Add(new KeyValuePair<string, TimeSpan>("2 Days", TimeSpan.FromDays(2))); }
            if (model.EndDate > DateTime.UtcNow.AddDays(7)) { TimeSpans.Add(new KeyValuePair<string, TimeSpan>("7 Days", TimeSpan.FromDays(7))); }
            if (model.EndDate > DateTime.UtcNow.AddDays(14)) { TimeSpans.Add(new KeyValuePair<string, TimeSpan>("14 Days", TimeSpan.FromDays(14))); }
            if (model.EndDate > DateTime.UtcNow.AddDays(30)) { TimeSpans.Add(new KeyValuePair<string, TimeSpan>("30 Days", TimeSpan.FromDays(30))); }

            // The first option is the default: End of Tournament while the tournament is still
            // running, otherwise 1 Hour. A label passed in by the caller overrides it only if that
            // option exists in this list.
            SelectedExpireName = TimeSpans[0];
            try
            {
                var selectedExpireAlert = Intent.GetStringExtra("SelectedExpireLabel");
                if (TimeSpans.Where(w => w.Key == selectedExpireAlert).ToList().Count > 0)
                    SelectedExpireName = TimeSpans.Where(w => w.Key == selectedExpireAlert).First();
            }
            catch { }

            var gr = FindViewById<RadioGroup>(Resource.Id.AE_RadioGroup);
            foreach (var t in TimeSpans)
            {
                var rb = new RadioButton(this);
                rb.Text = t.Key;
                // The tag holds the tick string that the parent sends as the expiry, and the
                // button text becomes its label.
                rb.Tag = t.Value.Ticks.ToString();
                // Preselection happens before the handler is attached, so it does not navigate
                // straight back.
                if (t.Key == SelectedExpireName.Key) { rb.Checked = true; }
                rb.CheckedChange += (sender, e) =>
                {
                    RadioButton rbSender = (RadioButton)sender;
                    // Checking a button returns to the parent at once. PutExtras copies every
                    // extra that arrived (message, toggles, tournament) and the new choice is
                    // added on top, so the parent form is restored with the new expiry. Tapping
                    // the button that is already checked raises no change and stays on this
                    // screen.
                    if (e.IsChecked)
                    {
                        var parentIntent = ParentActivityIntent;
                        parentIntent.PutExtras(Intent);
                        parentIntent.PutExtra("SelectedAE", rbSender.Tag.ToString());
                        parentIntent.PutExtra("SelectedAELabel", rbSender.Text);
                        parentIntent.PutExtra("SelectedAILabel", selectedAI);
                        parentIntent.PutExtra("Tourney", JsonConvert.SerializeObject(model));
                        NavigateUpTo(parentIntent);
                    }
                };
                gr.AddView(rb);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int id = item.ItemId;
            if (id == global::Android.Resource.Id.Home)
            {
                // Going back through Up sends only the tournament, with ClearTop, and none of the
                // form extras that a radio choice passes back.
                var parentIntent = ParentActivityIntent;
                parentIntent.PutExtra("Tourney", JsonConvert.SerializeObject(model));
                parentIntent.SetFlags(ActivityFlags.ClearTop);
                NavigateUpTo(parentIntent);
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}

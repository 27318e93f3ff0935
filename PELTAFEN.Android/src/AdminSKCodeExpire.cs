/*
 * Offers a list of expiry durations for a scoring access and returns the chosen one to the parent
 * screen. The activity needs the "Tourney" and "ScoringAccess" extras, and may get a
 * "SelectedExpireLabel" extra. OnCreate builds the options from the tournament end date compared
 * with the current UTC time and shows them as radio buttons. Checking a button sets
 * ScoringAccess.ExpireDate and sends the tournament, the access and the chosen option back up as
 * extras.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using PELTAFEN.Shared.DataObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELTAFEN.Android
{
    [Activity(Label = "Select", ParentActivity = typeof(AdminScoreKeeperEdit), Theme = "@style/SubTheme", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class AdminSKCodeExpire : AppCompatActivity
    {
        global::Android.Support.V7.Widget.Toolbar mToolbar;
        /// <summary>
        /// Pairs of label and duration, in display order. The first entry is the default selection.
        /// </summary>
        List<KeyValuePair<string, TimeSpan>> TimeSpans { get; set; }
        public KeyValuePair<string, TimeSpan> SelectedExpireName { get; set; }
        public Tournament model { get; set; }
        public ScoringAccess ScoringAccess { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SourceSelectArenaLayout);
            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            mToolbar.Title = "Select Expire Option";
            // Both extras must be present. These deserialized objects are serialized again and
            // sent back when an option is picked.
            model = JsonConvert.DeserializeObject<Tournament>(Intent.GetStringExtra("Tourney"));
            ScoringAccess = JsonConvert.DeserializeObject<ScoringAccess>(Intent.GetStringExtra("ScoringAccess"));
            TimeSpans = new List<KeyValuePair<string, TimeSpan>>();
            // "End of Tournament" appears only while the end date is still ahead. Its span is
            // measured once, here: an end 3 hours away gives a 3-hour span.
            if(model.EndDate > DateTime.UtcNow)
            {
                TimeSpans.Add(new KeyValuePair<string, TimeSpan>("End of Tournament", model.EndDate - DateTime.UtcNow));
            }
            TimeSpans.Add(new KeyValuePair<string, TimeSpan>("1 Hour", TimeSpan.FromHours(1)));
            TimeSpans.Add(new KeyValuePair<string, TimeSpan>("2 Hours", TimeSpan.FromHours(2)));
            TimeSpans.Add(new KeyValuePair<string, TimeSpan>("4 Hours", TimeSpan.FromHours(4)));
            TimeSpans.Add(new KeyValuePair<string, TimeSpan>("8 Hours", TimeSpan.FromHours(8)));
            TimeSpans.Add(new KeyValuePair<string, TimeSpan>("1 Day", TimeSpan.FromDays(1)));
            TimeSpans.Add(new KeyValuePair<string, TimeSpan>("2 Days", TimeSpan.FromDays(2)));
            // Each longer span is offered only if the tournament ends after it would run out. An
            // end 10 days away adds "7 Days" but not "14 Days" or "30 Days".
            if (model.EndDate > DateTime.UtcNow.AddDays(7))
            {
                TimeSpans.Add(new KeyValuePair<string, TimeSpan>("7 Days", TimeSpan.FromDays(7)));
            }
            if (model.EndDate > DateTime.UtcNow.AddDays(14))
            {
                TimeSpans.Add(new KeyValuePair<string, TimeSpan>("14 Days", TimeSpan.FromDays(14)));
            }
            if (model.EndDate > DateTime.UtcNow.AddDays(30))
            {
                TimeSpans.Add(new KeyValuePair<string, TimeSpan>("30 Days", TimeSpan.FromDays(30)));
            }
            // The list is never empty, because "1 Hour" is always added.
            SelectedExpireName = TimeSpans[0];
            // Preselects the option whose label the parent passed. If that label is no longer
            // offered, for example "7 Days" near the end of the tournament, the default stays and
            // any exception is ignored.
            try
            {
                var selectedExpireLabel = Intent.GetStringExtra("SelectedExpireLabel");
                if (TimeSpans.Where(w => w.Key == selectedExpireLabel).ToList().Count > 0)
                {
                    SelectedExpireName = TimeSpans.Where(w => w.Key == selectedExpireLabel).First();
                }
            }
            catch { }
            var expireOptions = FindViewById<RadioGroup>(Resource.Id.sourceList);
            foreach (var c in TimeSpans)
            {
                var expireButton = new RadioButton(this);
                expireButton.Text = c.Key;
                // The duration is kept as a tick string and parsed again when the button is
                // checked. "1 Hour" becomes "36000000000".
                expireButton.Tag = c.Value.Ticks.ToString();
                // Checked is set before the handler below is attached, so preselecting a button
                // does not navigate away.
                if (c.Key == SelectedExpireName.Key)
                {
                    expireButton.Checked = true;
                }
                expireButton.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs e)
                {
                    var rb = (RadioButton)sender;
                    // Unchecking the previous button also raises this event. Only the newly
                    // checked button acts.
                    if (e.IsChecked)
                    {
                        var ret = ParentActivityIntent;
                        // The expiry is counted from the moment of selection, not from when the
                        // screen opened.
                        ScoringAccess.ExpireDate = DateTime.UtcNow.AddTicks(Int64.Parse(rb.Tag.ToString()));
                        ret.PutExtra("SelectedExp", rb.Tag.ToString());
                        ret.PutExtra("SelectedExpLabel", rb.Text);
                        ret.PutExtra("Tourney", JsonConvert.SerializeObject(model));
                        ret.PutExtra("ScoringAccess", JsonConvert.SerializeObject(ScoringAccess));
                        NavigateUpTo(ret);
                    }
                };
                expireOptions.AddView(expireButton);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Going up through the home button passes no selection extras back.
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                var upIntent = ParentActivityIntent;
                upIntent.SetFlags(global::Android.Content.ActivityFlags.ClearTop);
                NavigateUpTo(upIntent);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}

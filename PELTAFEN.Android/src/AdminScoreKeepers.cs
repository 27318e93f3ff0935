/*
 * Shows an admin the scorer access codes for one tournament, grouped into active and expired, and
 * opens an edit screen to view an existing code or start a new one. OnCreate reads the tournament
 * from the intent's JSON extra and a token from the stored account, then ExecuteSync checks the
 * network and calls SyncAsync. SyncAsync fetches the codes, splits them by expiry and rebuilds the
 * sectioned adapter. The adapter keeps one flat row list in which each header's index is recorded
 * in sectionHeader, so view type, enabled state and item lookup all depend on that list. Both the
 * add action and a row tap pass the tournament and a serialized ScoringAccess to
 * AdminScoreKeeperEdit.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Security.Cryptography;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Content;
using Android.Views;
using PELTAFEN.Service;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Newtonsoft.Json;
using Android.Runtime;
using Android.Content.PM;
using AndroidHUD;
using PELTAFEN.Shared.DataObjects;
using PELTAFEN.Android.Helpers;
using PELTAFEN.Android.Helpers.Converters;
using PELTAFEN.Android.Helpers.Models;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using AlertDialog = Android.App.AlertDialog;

namespace PELTAFEN.Android
{
    [Activity (Label = "Admin Score Keepers", Theme = "@style/SubTheme", ScreenOrientation=ScreenOrientation.Portrait, ParentActivity=typeof(AdminTournament))]			
    public class AdminScoreKeepers : AppCompatActivity
    {
        /// <summary>
        /// Deserialized from the launching intent's "Tourney" extra; when that extra is absent it
        /// stays null and OnCreate never starts a sync.
        /// </summary>
        Tournament Tourney;
        Toolbar mToolbar;
        /// <summary>
        /// Set only when the stored account has an "EBAToken" property, and passed with every API
        /// request in SyncAsync.
        /// </summary>
        string authToken;
        ListView scoreKeeperList;
        AdminScoreKeepersAdapter adapter;
        TextView mNoResults;
        /// <summary>
        /// Holds the last server result; SyncAsync splits it by expiry into the two lists below,
        /// which become the adapter's "Active" and "Expired" sections.
        /// </summary>
        List<ScoringAccess> accesses = new List<ScoringAccess>();
        List<ScoringAccess> activeAccesses = new List<ScoringAccess>();
        List<ScoringAccess> expiredAccesses = new List<ScoringAccess>();

        /// <summary>
        /// Assigned in OnCreate and used as the context for the loading overlay in ExecuteSync and
        /// SyncAsync.
        /// </summary>
        public static AdminScoreKeepers instance;

        /// <summary>
        /// Being async void, OnCreate returns to the lifecycle at the first await, so the list
        /// fills in after the activity is already showing.
        /// </summary>
        protected async override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);
            instance = this;

            this.SetContentView (Resource.Layout.AdminScoreKeepers);

            // Toolbar
            mToolbar = FindViewById<Toolbar> (Resource.Id.toolbar);
            this.SetSupportActionBar (mToolbar);
            this.SupportActionBar.SetDisplayHomeAsUpEnabled (true);
            this.SupportActionBar.SetDisplayShowHomeEnabled (true);
            this.SupportActionBar.Title = "Score Keeper Codes";

            adapter = new AdminScoreKeepersAdapter(this);

            // Get Tournament
            if(this.Intent.GetStringExtra("Tourney") != null)
            {
                Tourney = JsonConvert.DeserializeObject<Tournament>(this.Intent.GetStringExtra ("Tourney"));
            }
                
            // Setup ListView
            scoreKeeperList = FindViewById<ListView>(Resource.Id.score_keepers_list);
            scoreKeeperList.Adapter = adapter;

            // Get no results
            mNoResults = FindViewById<TextView> (Resource.Id.score_keepers_noresult);

            //Get Auth Account
            var store = Xamarin.Auth.AccountStore.Create (this);
            // Takes the first account stored under the service name; with none, or without a
            // tournament, no sync runs and the list stays empty.
            var account = store.FindAccountsForService ("PELTAFEN").FirstOrDefault ();
            if (account != null && Tourney != null) 
            {
                // A missing key makes SingleOrDefault return the default pair, with null key and
                // value, which the next line tests for to detect absence.
                var eba_token = account.Properties.SingleOrDefault (w => w.Key == "EBAToken");
                if (!eba_token.Equals(default(System.Collections.Generic.KeyValuePair<string, string>)))
                {
                    authToken = eba_token.Value;
                    await ExecuteSync ();
                }
            }
        }

        public override bool OnCreateOptionsMenu (IMenu menu)
        {
            // Adds the menu whose action_add item is handled in OnOptionsItemSelected.
            this.MenuInflater.Inflate (Resource.Menu.add, menu);
            return base.OnCreateOptionsMenu (menu);
        }

        public override bool OnOptionsItemSelected (IMenuItem item)
        {
            switch (item.ItemId) {
            case global::Android.Resource.Id.Home:
                Intent upIntent = ParentActivityIntent;
                // ClearTop returns to the existing parent activity rather than stacking a new copy
                // of it.
                upIntent.SetFlags(ActivityFlags.ClearTop);
                NavigateUpTo(upIntent);
                return true;
            case Resource.Id.action_add:
                Intent intent = new Intent (this, typeof(AdminScoreKeeperEdit));
                intent.PutExtra ("Tourney", JsonConvert.SerializeObject(Tourney));
                ScoringAccess Access = new ScoringAccess ();
                // Four random bytes read as an unsigned 32-bit integer and reduced modulo 9999
                // give a PIN from 0 to 9998, padded to four digits: a value of 12345 gives 12345 %
                // 9999 = 2346, and 7 gives "0007".
                byte[] pinBytes = new byte[4];
                using (var rng = RandomNumberGenerator.Create ())
                {
                    rng.GetBytes (pinBytes);
                }
                Access.KeyPin = String.Format ("{0:0000}", BitConverter.ToUInt32 (pinBytes, 0) % 9999);
                // The new record starts with all three permissions enabled, expires at the
                // tournament's end date and has an empty id and code; here it is only serialized
                // into the intent, not sent to the server.
                Access.ExpireDate = Tourney.EndDate;
                Access.IsLocations = true;
                Access.IsScores = true;
                Access.IsPlacementOverride = true;
                Access.ScoringAccessId = Guid.Empty;
                Access.TournamentId = Tourney.Id;
                Access.CreateDate = DateTime.UtcNow;
                Access.Code = "";
                intent.PutExtra ("ScoringAccess", JsonConvert.SerializeObject(Access));
                StartActivity (intent);
                return true;
            default:
                return base.OnOptionsItemSelected (item);
            }
        }

        /// <summary>
        /// When offline, "Try Again" dismisses the dialog, waits 1.5 seconds and calls ExecuteSync
        /// again, so the check repeats until the network returns or the user picks Close.
        /// </summary>
        async Task ExecuteSync()
        {
            if(!Util.IsNetworkAvailable(this))
            {
                AlertDialog.Builder alert = new AlertDialog.Builder (this);
                var dialog = alert.Create ();
                dialog.SetTitle ("Network Unavailable");
                dialog.SetButton2 ("Try Again", async (o, e) => 
                {
                    dialog.Dismiss();
                    await Task.Delay(TimeSpan.FromMilliseconds(1500));
                    await ExecuteSync();
                });

                dialog.SetButton ("Close", (o, e) => 
                {
                    dialog.Dismiss();
                });
                dialog.SetMessage("The PELTAFEN app requires a connection to the internet.");
                dialog.Show();
            }
            else
            {
                // Hidden before reloading so an earlier empty-list message does not linger;
                // SyncAsync shows it again only when both groups come back empty.
                mNoResults.Visibility = ViewStates.Invisible;
                // A timeout of -1 leaves the overlay up until SyncAsync dismisses it on success or
                // in any catch block.
                AndHUD.Shared.Show (instance, "Loading...", -1, MaskType.Clear);
                await SyncAsync();
            }
        }
        public async Task SyncAsync()
        {
            try
            {
                // Clearing first keeps repeated syncs from adding the same codes twice.
                accesses.Clear();
                activeAccesses.Clear();
                expiredAccesses.Clear();

                IDictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add ("id", Tourney.Id.ToString());
                accesses = await MainApplication.Current.Manager.Api.GetApiAsync<List<ScoringAccess>>("SKAdmin", parameters, authToken);

                foreach(var access in accesses)
                {
                    // Compared in UTC; a code counts as expired only when its expiry is strictly
                    // earlier than now, so one that expires this instant is still listed as
                    // active.
                    if (access.ExpireDate.ToUniversalTime() < DateTime.UtcNow) 
                    {
                        expiredAccesses.Add (access);
                    } 
                    else 
                    {
                        activeAccesses.Add (access);
                    }

                }

                // Empty groups get no header. For example, 2 active and 1 expired code give rows
                // [Active header, a, a, Expired header, e] and sectionHeader = [0, 3].
                adapter.Clear();
                if(activeAccesses.Count > 0)
                {
                    adapter.AddSection("Active", activeAccesses);
                }
                if(expiredAccesses.Count > 0)
                {
                    adapter.AddSection("Expired", expiredAccesses);
                }

                AndHUD.Shared.Dismiss (instance);

                // The adapter refresh and the visibility change touch views, so they run on the UI
                // thread.
                this.RunOnUiThread (() => {
                    adapter.NotifyDataSetChanged ();
                    if (activeAccesses.Count == 0 && expiredAccesses.Count == 0) {
                        mNoResults.Visibility = ViewStates.Visible;
                    }
                });
            }
            catch (MobileServiceInvalidOperationException e)
            {
                // For an error response the cached list is reset and the error reported; a 401
                // shows an "Unauthorized" alert and any other failing status a generic busy
                // message.
                AndHUD.Shared.Dismiss (instance);
                accesses = new List<ScoringAccess>();
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                if (!e.Response.IsSuccessStatusCode) {
                    if (e.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                        UI.ShowAlert ("Unauthorized", "Invalid UserId or Password", this);
                    } else {
                        UI.ShowAlert ("Error", "The server is busy, please try again.", this);
                    }
                }
            }
            catch(TaskCanceledException)
            {
                // A cancelled request only removes the overlay and shows no alert.
                AndHUD.Shared.Dismiss (instance);
            }
            catch (Exception e)
            {
                // Any other failure removes the overlay, shows a connection alert, resets the
                // cached list and reports the exception.
                AndHUD.Shared.Dismiss (instance);
                UI.ShowAlert ("Connection Error", "The app was unable to connect to the server, please try again.", this);
                accesses = new List<ScoringAccess>();
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }


            scoreKeeperList.ItemClick += (sender, e) => 
            {
                Intent intent = new Intent (this, typeof(AdminScoreKeeperEdit));

                // Only access rows (view type 0) open the editor; headers are also disabled
                // through IsEnabled. The item is unwrapped from the JavaObjectWrapper that GetItem
                // returns.
                if (adapter.GetItemViewType (e.Position) == 0)
                {
                    var access = ((JavaObjectWrapper<ScoringAccess>)scoreKeeperList.GetItemAtPosition(e.Position)).Obj;
                    intent.PutExtra ("Tourney", JsonConvert.SerializeObject (Tourney));
                    intent.PutExtra ("ScoringAccess", JsonConvert.SerializeObject (access));
                    StartActivity (intent);
                }
            };
        }
        /// <summary>
        /// Flattens titled sections into one row list for the ListView, with a non-clickable header
        /// row in front of each section's codes.
        /// </summary>
        public class AdminScoreKeepersAdapter : BaseAdapter
        {
            LayoutInflater mInflater;

            const int TypeSectionHeader = 1;
            /// <summary>
            /// Access rows use 0 and headers 1, so both types fall within the range 0 to
            /// ViewTypeCount - 1 that the ListView requires.
            /// </summary>
            const int TypeSectionAccess = 0;

            /// <summary>
            /// Mixes ListViewHeader and ScoringAccess objects; GetView and GetItem tell them apart
            /// by type or by sectionHeader.
            /// </summary>
            readonly IList<object> rows = new List<object>();

            /// <summary>
            /// Row indexes of the header rows, searched linearly by GetItemViewType and IsEnabled.
            /// </summary>
            List<int> sectionHeader = new List<int> ();

            public AdminScoreKeepersAdapter(Context ctx)
            {
                mInflater = (LayoutInflater)ctx.GetSystemService (Context.LayoutInflaterService);
            }

            public void Clear()
            {
                rows.Clear ();
                sectionHeader.Clear ();
            }

            public void AddSection(string section, List<ScoringAccess> accesses)
            {
                // rows.Count is read before Add, so SectionIndex is the header's own row index,
                // the same value recorded in sectionHeader on the next line.
                rows.Add(new ListViewHeader() { Name = section, SectionIndex = rows.Count});
                sectionHeader.Add (rows.Count - 1);

                foreach(var c in accesses)
                {
                    rows.Add(c);
                }
            }

            public override int ViewTypeCount
            {
                get 
                { 
                    // Two view types make the ListView recycle header and access views separately,
                    // which lets GetView trust the holder kept in a reused view's Tag.
                    return 2;
                }
            }
            public override int GetItemViewType (int position)
            {
                if (sectionHeader.Contains (position)) {
                    return TypeSectionHeader;
                } else {
                    return TypeSectionAccess;
                }
            }
            public override long GetItemId(int position)
            {
                return position;
            }
            public override int Count
            {
                get
                {
                    return rows.Count;
                }
            }
            public override bool AreAllItemsEnabled ()
            {
                // False tells the ListView to ask IsEnabled per row, which turns header rows off.
                return false;
            }
            public override bool IsEnabled (int position)
            {
                if (sectionHeader.Contains (position)) {
                    return false;
                } else {
                    return true;
                }
            }

            /// <summary>
            /// The base adapter must return a Java object, so each row is wrapped in a
            /// JavaObjectWrapper of its own type; the default branch is never reached because
            /// GetItemViewType returns only 0 or 1.
            /// </summary>
            public override Java.Lang.Object GetItem (int position)
            {
                switch (GetItemViewType (position)) {
                case TypeSectionAccess:
                    return new JavaObjectWrapper<ScoringAccess> { Obj = (ScoringAccess)rows [position] };
                case TypeSectionHeader:
                    return new JavaObjectWrapper<ListViewHeader> { Obj = (ListViewHeader)rows [position] };
                default:
                    return null;
                }
            }
            public override View GetView (int position, View convertView, ViewGroup parent)
            {
                ViewHolder holder = null;
                var type = GetItemViewType (position);

                // A new view is inflated only when there is none to reuse; a header holder has no
                // categories field, which the access branch below never needs because recycled
                // views match the row's type.
                if (convertView == null) {
                    holder = new ViewHolder ();
                    switch (type) {
                    case TypeSectionAccess:
                        convertView = mInflater.Inflate (global::Android.Resource.Layout.SimpleListItem2, null);
                        holder.code = convertView.FindViewById<TextView> (global::Android.Resource.Id.Text1);
                        holder.categories = convertView.FindViewById<TextView> (global::Android.Resource.Id.Text2);
                        break;
                    case TypeSectionHeader:
                        convertView = mInflater.Inflate (Resource.Layout.accounts_header, null);
                        holder.code = convertView.FindViewById<TextView> (Resource.Id.accounts_name);
                        break;
                    }
                    convertView.Tag = holder;
                } else {
                    holder = (ViewHolder)convertView.Tag;
                }

                var o = rows [position];
                if (o is ListViewHeader) {
                    holder.code.Text = ((ListViewHeader)o).Name;
                } else {
                    var access = ((ScoringAccess)o);
                    // The code and the PIN are joined with no separator: Code "AB" and KeyPin
                    // "0042" show "Code: AB0042".
                    holder.code.Text = "Code: " + access.Code + access.KeyPin;

                    // Enabled permissions are joined in a fixed order, with a comma only between
                    // entries; Scores off and the other two on give "Locations, Placement
                    // Override", and all off leave the line blank.
                    string cats = "";
                    if(access.IsScores)
                    {
                        cats += "Scores";
                    }
                    if(access.IsLocations)
                    {
                        if(cats != "")
                        {
                            cats += ", ";
                        }
                        cats += "Locations";
                    }
                    if(access.IsPlacementOverride)
                    {
                        if(cats != "")
                        {
                            cats += ", ";
                        }
                        cats += "Placement Override";
                    }
                    holder.categories.Text = cats;
                }
                return convertView;
            }
            /// <summary>
            /// Derives from Java.Lang.Object so it can be stored in a view's Tag and found again
            /// when that view is reused.
            /// </summary>
            class ViewHolder : Java.Lang.Object
            {
                public TextView code { get; set; } 
                public TextView categories { get; set; } 
            }

        }


    }
}

/*
 * Shows the groups of one tournament and opens a group's detail screen when a row is tapped.
 * OnCreate reads the tournament from the "TourneyFull" intent extra as JSON and awaits the
 * "Groups" API call with the tournament id. Only after that call finishes does it bind the list to
 * the ListView through the nested adapter. A failed call leaves an empty list, so the screen still
 * renders, just with no rows. A tapped row serializes the chosen group and the tournament into
 * extras for AdminGroupTabsContainer, and the toolbar's up arrow returns to the parent tournament
 * screen.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using PELTAFEN.Shared.DataObjects;
using Newtonsoft.Json;
using Android.Support.V7.Widget;
using PELTAFEN.Android.Helpers;
using Android.Views;
using Android.Widget;
using PELTAFEN.Service;

namespace PELTAFEN.Android
{
    [Activity(
    Label = "Groups",
    Theme = "@style/SubTheme",
    ScreenOrientation = ScreenOrientation.Portrait,
    ParentActivity = typeof(AdminTournament))
    ]
    public class AdminGroups : AppCompatActivity
    {
        TournamentFull TourneyFull;
        global::Android.Support.V7.Widget.Toolbar mToolbar;
        ListView groupsList;

        List<TournamentGroup> groups;


        /// <summary>
        /// Set to the most recently created instance in OnCreate.
        /// </summary>
        public static AdminGroups instance;

        /// <summary>
        /// Declared async void so the API call can be awaited inside the lifecycle method.
        /// Everything after the await, including the adapter binding and the click handler, runs
        /// only once the call has finished or failed.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            
            // Create your application here
            instance = this;
            SetContentView(Resource.Layout.ListMain);

            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.myToolbar);
            SetSupportActionBar(mToolbar);

            // Function sets whether the toolbar should show the home
            // affordance as "enabled" or "disabled."
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // Function sets whether the toolbar should show the home
            // caret as "hidden" or "shown."
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            SupportActionBar.Title = "Tournament Groups";

            // The caller must supply this extra; its Id becomes the "id" parameter of the request
            // below.
            TourneyFull = JsonConvert.DeserializeObject<TournamentFull>(Intent.GetStringExtra("TourneyFull"));

            groupsList = FindViewById<ListView>(Resource.Id.listMain);
            try
            {
                IDictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("id", TourneyFull.Id.ToString());
                // Assigned to the field rather than a local so the item-click handler, which reads
                // groups at click time, indexes the same list the adapter shows.
                groups = await MainApplication.Current.Manager.Api.GetApiAsync<List<TournamentGroup>>("Groups", parameters);
            }
            catch (MobileServiceInvalidOperationException msioe)
            {
                // Each catch branch resets groups to an empty list, so the adapter below never
                // gets the field's initial null after a failed call.
                groups = new List<TournamentGroup>();
                Microsoft.AppCenter.Crashes.Crashes.TrackError(msioe);
                // Alerts appear only for an unsuccessful HTTP status. A 401 gets the credentials
                // message and any other failing status gets the generic busy message.
                if (!msioe.Response.IsSuccessStatusCode)
                {
                    if (msioe.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        UI.ShowAlert("Unauthorized", "Invalid UserId or Password", this);
                    }
                    else
                    {
                        UI.ShowAlert("Error", "The server is busy, please try again.", this);
                    }
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                //ignore
                groups = new List<TournamentGroup>();
            }
            catch (Exception ex)
            {
                // Any other exception is reported to App Center crash tracking and shows the
                // generic alert. A canceled request, caught just above, only empties the list,
                // with no alert and no tracking.
                groups = new List<TournamentGroup>();
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                UI.ShowAlert("Error", "The server is busy, please try again.", this);
            }
                       
            //Groups
            groupsList.Adapter = new TournamentGroupsAdapter(this, groups);
            // The tapped position is used directly as an index into groups, which works because
            // the adapter's positions are the list's indexes.
            groupsList.ItemClick += (sender, e) =>
            {
                Intent intent = new Intent(this, typeof(AdminGroupTabsContainer));
                var grp = groups[e.Position];
                intent.PutExtra("TourneyGroup", JsonConvert.SerializeObject(grp));
                intent.PutExtra("Tourney", JsonConvert.SerializeObject(TourneyFull));
                StartActivity(intent);
            };
        }

        //This Method Handles Clicks On The Back Button To Make Sure We Go Back To The List View
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                var upIntent = this.ParentActivityIntent;
                // ClearTop returns to an existing parent instance in the back stack instead of
                // stacking a new one on top.
                upIntent.SetFlags(ActivityFlags.ClearTop);

                NavigateUpTo(upIntent);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// A read-only adapter that keeps a reference to the list it is given, so its rows show
        /// that list's current contents.
        /// </summary>
        public class TournamentGroupsAdapter : BaseAdapter<TournamentGroup>
        {
            private List<TournamentGroup> items;
            private Context context;

            public TournamentGroupsAdapter(Context ctx, List<TournamentGroup> items) : base()
            {
                this.context = ctx;
                this.items = items;
            }

            /// <summary>
            /// Row ids are just positions, so they are not stable if the list changes.
            /// </summary>
            public override long GetItemId(int position) { return position; }

            public override TournamentGroup this[int position] { get { return items[position]; } }

            public override int Count { get { return items.Count; } }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var item = items[position];

                View view = convertView; // re-use an existing view, if one is available
                if (view == null) {
                    // Inflates the platform's two-line layout only when no recycled row is
                    // supplied.
                    view = LayoutInflater.From(context).Inflate(global::Android.Resource.Layout.SimpleListItem2, null);
                }

                view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = item.Name;
                // Both text fields are overwritten on every call, so a recycled row never keeps
                // the previous group's values. The singular form is used only for exactly one
                // team, e.g. 1 gives "1 Team" while 0 or 3 give "0 Teams" or "3 Teams".
                view.FindViewById<TextView>(global::Android.Resource.Id.Text2).Text = string.Format("{0} {1}", item.GroupTeams.Count, item.GroupTeams.Count == 1 ? "Team" : "Teams");
                return view;
            }
        }
    }
}

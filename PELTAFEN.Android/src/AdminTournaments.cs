/*
 * Lists the tournaments the signed-in admin can manage. The admin's stored token is used for the
 * "AdminTournaments" API call. Each row shows the name and date range, and tapping it opens
 * AdminTournament with that tournament as JSON. A failed load shows an alert and leaves an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

using AndroidHUD;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Auth;

using PELTAFEN.Android.Helpers;
using PELTAFEN.Service;
using PELTAFEN.Shared.DataObjects;

namespace PELTAFEN.Android
{
    [Activity(Label = "Tournaments", Theme = "@style/SubTheme", ScreenOrientation = ScreenOrientation.Portrait, ParentActivity = typeof(AdminLogin))]
    public class AdminTournaments : AppCompatActivity
    {
        global::Android.Support.V7.Widget.Toolbar mToolbar;
        List<TournamentFull> tournaments = new List<TournamentFull>();
        string authToken;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ListMain);

            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.myToolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.Title = "My Tournaments";

            // The token is read the same way as in AdminTournament.OpenPlacementGroupsAsync. It
            // stays null when no account or "EBAToken" property exists.
            var account = AccountStore.Create(this).FindAccountsForService("PELTAFEN").FirstOrDefault();
            if (account != null)
            {
                var eBTok = account.Properties.SingleOrDefault(w => w.Key == "EBAToken");
                if (!eBTok.Equals(default(KeyValuePair<string, string>)))
                {
                    authToken = eBTok.Value;
                }
            }

            AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);
            try
            {
                // The generic overload returns the deserialized list. If it throws, `tournaments`
                // keeps its initial empty list.
                tournaments = await MainApplication.Current.Manager.Api.GetApiAsync<List<TournamentFull>>("AdminTournaments", new Dictionary<string, string>(), authToken);
            }
            catch (MobileServiceInvalidOperationException ex)
            {
                Crashes.TrackError(ex);
                // This exception exposes the HTTP response. A 401 means bad credentials and any
                // other failure status means a busy server. A success status here shows no alert.
                if (!ex.Response.IsSuccessStatusCode)
                {
                    if (ex.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        UI.ShowAlert("Unauthorized", "Invalid UserId or Password", this);
                    }
                    else
                    {
                        UI.ShowAlert("Error", "The server is busy, please try again.", this);
                    }
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException ex)
            {
                Crashes.TrackError(ex);
                UI.ShowAlert("Error", "The server is busy, please try again.", this);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                UI.ShowAlert("Error", "The server is busy, please try again.", this);
            }
            // The overlay is dismissed on every path, after whichever catch ran.
            AndHUD.Shared.Dismiss(this);

            var list = FindViewById<ListView>(Resource.Id.listMain);
            // A null result is shown as an empty list, so no rows exist to be clicked.
            list.Adapter = new TournamentsAdapter(this, tournaments ?? new List<TournamentFull>());
            list.ItemClick += (sender, e) =>
            {
                var intent = new Intent(this, typeof(AdminTournament));
                // The click indexes the field, which is the same list the adapter shows.
                intent.PutExtra("Tourney", JsonConvert.SerializeObject(tournaments[e.Position]));
                StartActivity(intent);
            };
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                // Up finishes this screen and returns to whichever activity started it.
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public class TournamentsAdapter : BaseAdapter<TournamentFull>
        {
            List<TournamentFull> items;
            Context context;

            public TournamentsAdapter(Context ctx, List<TournamentFull> items) : base()
            {
                this.context = ctx;
                this.items = items;
            }

            public override long GetItemId(int position) { return position; }

            public override TournamentFull this[int position] { get { return items[position]; } }

            public override int Count { get { return items.Count; } }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var item = items[position];
                View view = convertView ?? LayoutInflater.From(context).Inflate(global::Android.Resource.Layout.SimpleListItem2, null);
                view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = item.Name;
                // Start and end dates use the current culture's short date pattern.
                view.FindViewById<TextView>(global::Android.Resource.Id.Text2).Text = string.Format("{0:d} - {1:d}", item.StartDate, item.EndDate);
                return view;
            }
        }
    }
}

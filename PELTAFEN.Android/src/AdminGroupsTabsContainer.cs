/*
 * Hosts AdminGroupsTabsFragment for one tournament under the title "Edit Scores By:". The
 * tournament comes from the saved state on recreation, or from the "Tourney" extra on a fresh
 * start. Up navigation returns to AdminTournament and hands the tournament back.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Support.V7.App;
using PELTAFEN.Shared.DataObjects;
using Newtonsoft.Json;

namespace PELTAFEN.Android
{
    [Activity(Label = "AdminGroupsTabsContainer"
        , ScreenOrientation = ScreenOrientation.Portrait
        , Theme = "@style/SubTheme"
        , ParentActivity = typeof(AdminTournament)
    )]
    public class AdminGroupsTabsContainer : AppCompatActivity
    {
        global::Android.Support.V7.Widget.Toolbar mToolbar;
        private TournamentFull selectedTournament;
        public int PageIndex;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SKAdminGroupsTabsLayout);

            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar_sk_admin_group_tabs);
            SetSupportActionBar(mToolbar);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.Title = "Edit Scores By:";

            if (savedInstanceState != null)
            {
                selectedTournament = JsonConvert.DeserializeObject<TournamentFull>(savedInstanceState.GetString("Tourney"));
            }
            else
            {
                selectedTournament = JsonConvert.DeserializeObject<TournamentFull>(this.Intent.GetStringExtra("Tourney"));
            }

            // A new fragment replaces the container's content on every creation, including
            // recreation. Its Tourney is set directly rather than through arguments.
            var tx = this.FragmentManager.BeginTransaction();
            var fragment = new AdminGroupsTabsFragment();

            fragment.Tourney = selectedTournament;
            tx.Replace(Resource.Id.admin_group_tabs_container, fragment);
            if (savedInstanceState == null)
            {
                tx.Commit();
            }
            else
            {
                // On recreation the commit allows state loss. Android then does not throw if the
                // activity's state has already been saved.
                tx.CommitAllowingStateLoss();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case global::Android.Resource.Id.Home:
                    var upIntent = this.ParentActivityIntent;
                    // The tournament is passed back under "Tourney", the key AdminTournament
                    // reads. ClearTop returns to an existing AdminTournament instance instead of
                    // stacking a new one.
                    upIntent.PutExtra("Tourney", JsonConvert.SerializeObject(selectedTournament));
                    upIntent.SetFlags(ActivityFlags.ClearTop);
                    this.NavigateUpTo(upIntent);
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}

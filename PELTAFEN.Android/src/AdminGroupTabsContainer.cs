/*
 * Shows one tournament group's sections and teams as two tabs and opens the score list for the
 * tapped section or team. The tournament and the group arrive as JSON extras. The group is then
 * refreshed through the logic layer while a loading overlay is shown. Only after that does the
 * nested pager adapter get built. The adapter reads the public Tourney and Group fields when each
 * page is created and when a row is tapped, so those fields must be settled before the adapter
 * exists.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

using AndroidHUD;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;

using PELTAFEN.Shared.DataObjects;
using TournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;

namespace PELTAFEN.Android
{
    [Activity(Label = "AdminGroupTabsContainer", Theme = "@style/SubTheme", ScreenOrientation = ScreenOrientation.Portrait, ParentActivity = typeof(AdminGroups))]
    public class AdminGroupTabsContainer : AppCompatActivity
    {
        global::Android.Support.V7.Widget.Toolbar mToolbar;
        ViewPager mViewPager;
        /// <summary>
        /// Public so the nested AdminGroupPagerAdapter can read the tournament and group when it
        /// builds pages and intents.
        /// </summary>
        public TournamentFull Tourney;
        public TournamentGroup Group;

        /// <summary>
        /// Because this is async void, OnCreate returns at the first await. The pager has no
        /// adapter until the group lookup finishes or throws.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.AdminGroupTabsContainer);

            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            Tourney = JsonConvert.DeserializeObject<TournamentFull>(Intent.GetStringExtra("Tourney"));
            Group = JsonConvert.DeserializeObject<TournamentGroup>(Intent.GetStringExtra("TourneyGroup"));
            // The group is stamped with the tournament's id before it is passed to
            // GetTournamentGroupAsync.
            Group.TournamentId = Tourney.Id.ToString();
            SupportActionBar.Title = Group.Name;

            mViewPager = FindViewById<ViewPager>(Resource.Id.viewpager);

            AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);
            try
            {
                // The callback replaces Group only when the result carries data. Otherwise the
                // copy deserialized from the intent stays in use.
                await MainApplication.Current.Manager.Logic.GetTournamentGroupAsync(Group, (obj) =>
                {
                    if (obj.data != null)
                    {
                        Group = obj.data;
                    }
                }, Tourney.StartDate, Tourney.EndDate, false);
            }
            catch (Exception ex)
            {
                // A failed lookup is logged and the screen carries on with the group from the
                // intent.
                Crashes.TrackError(ex);
            }
            // The overlay is dismissed on both the success and failure paths. The adapter is
            // created after it, so it sees the refreshed Group.
            AndHUD.Shared.Dismiss(this);
            mViewPager.Adapter = new AdminGroupPagerAdapter(this);
            FindViewById<SlidingTabScrollView>(Resource.Id.sliding_tabs).ViewPager = mViewPager;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                // Up just finishes, returning to whichever activity started this one, rather than
                // rebuilding the declared parent.
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Builds one list page per tab. Each tap becomes an AdminScores launch for the chosen
        /// section or team.
        /// </summary>
        public class AdminGroupPagerAdapter : PagerAdapter
        {
            AdminGroupTabsContainer activity;
            /// <summary>
            /// The order fixes the page positions that InstantiateItem tests: position 0 lists
            /// sections, position 1 lists teams.
            /// </summary>
            List<string> items = new List<string> { "Sections", "Teams" };

            public AdminGroupPagerAdapter(AdminGroupTabsContainer activity)
            {
                this.activity = activity;
            }

            public override int Count { get { return items.Count; } }

            public override bool IsViewFromObject(View view, Java.Lang.Object objectValue)
            {
                // InstantiateItem returns the page view itself as its key object, so identity
                // comparison is enough.
                return view == objectValue;
            }

            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                var view = LayoutInflater.From(container.Context).Inflate(Resource.Layout.AdminGroupsTabsGroupContentLayout, container, false);
                var listView = view.FindViewById<ListView>(Resource.Id.list_view);
                var names = new List<string>();
                if (position == 0)
                {
                    // A null section or team list becomes an empty one, giving a page with no rows
                    // instead of an exception.
                    foreach (var s in activity.Group.GroupSections ?? new List<PELTAFEN.Shared.DataObjects.DocDb.TournamentSection>()) names.Add(s.Name);
                }
                else
                {
                    foreach (var t in activity.Group.GroupTeams ?? new List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam>()) names.Add(t.Name);
                }
                listView.Adapter = new TournamentGroupTabsContainer.NamesAdapter(container.Context, names);
                // `position` is the tab index captured from InstantiateItem, while e.Position is
                // the row index. Rows were built in list order, so e.Position indexes the same
                // GroupSections or GroupTeams entry.
                listView.ItemClick += (sender, e) =>
                {
                    var intent = new Intent(activity, typeof(AdminScores));
                    intent.PutExtra("Tourney", JsonConvert.SerializeObject(activity.Tourney));
                    intent.PutExtra("TourneyGroup", JsonConvert.SerializeObject(activity.Group));
                    // Exactly one of TourneySection and TourneyGroupTeam carries JSON. The other
                    // is an empty string, which AdminScores treats as absent.
                    intent.PutExtra("TourneySection", position == 0 ? JsonConvert.SerializeObject(activity.Group.GroupSections[e.Position]) : "");
                    intent.PutExtra("TourneyGroupTeam", position == 1 ? JsonConvert.SerializeObject(activity.Group.GroupTeams[e.Position]) : "");
                    // An empty venue id keeps AdminScores on its per-group, section or team query
                    // instead of the venue scan.
                    intent.PutExtra("TourneyVenueLocId", "");
                    activity.StartActivity(intent);
                };
                // The page must be attached to the container before it is returned. DestroyItem
                // later removes this same view.
                container.AddView(view);
                return view;
            }

            public string GetHeaderTitle(int position)
            {
                // Only positions 0 and 1 are valid; any other index throws.
                return items[position];
            }

            public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
            {
                container.RemoveView((View)objectValue);
            }
        }
    }
}

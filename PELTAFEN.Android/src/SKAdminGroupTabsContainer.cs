/*
 * Shows one tournament group to a score keeper as two swipeable tabs, Sections and Teams, each a
 * list of names, and opens SKAdminScores for the tapped entry. OnCreate reads the tournament,
 * group and access from JSON intent extras, reloads the group through the Manager, then narrows
 * the sections to those the access allows. The nested adapter reads Sections, Teams, Tourney,
 * Group and Access straight from the activity, so those fields must be set before it is created,
 * which is why it is attached last.
 */
using System;
using System.Collections.Generic;
using System.Linq;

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
using TournamentSection = PELTAFEN.Shared.DataObjects.DocDb.TournamentSection;
using TournamentGroupTeam = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam;

namespace PELTAFEN.Android
{
    [Activity(Label = "SKAdminGroupTabsContainer", Theme = "@style/SubTheme", ScreenOrientation = ScreenOrientation.Portrait, ParentActivity = typeof(SKAdminGroupsTabsContainer))]
    public class SKAdminGroupTabsContainer : AppCompatActivity
    {
        global::Android.Support.V7.Widget.Toolbar mToolbar;
        ViewPager mViewPager;
        public TournamentFull Tourney;
        public TournamentGroup Group;
        public ScoreKeeperAccess Access;
        /// <summary>
        /// Start empty; OnCreate replaces them after the reload, and the adapter and click handler
        /// index them by list position.
        /// </summary>
        public List<TournamentSection> Sections = new List<TournamentSection>();
        public List<TournamentGroupTeam> Teams = new List<TournamentGroupTeam>();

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
            Access = JsonConvert.DeserializeObject<ScoreKeeperAccess>(Intent.GetStringExtra("Access"));
            // The group gets the tournament's id before it is handed to the reload call below.
            Group.TournamentId = Tourney.Id.ToString();
            SupportActionBar.Title = Group.Name;

            mViewPager = FindViewById<ViewPager>(Resource.Id.viewpager);

            AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);
            try
            {
                // The callback replaces Group only when data came back; on a null result or an
                // exception the group from the intent is kept, with its own GroupSections and
                // GroupTeams.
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
                Crashes.TrackError(ex);
            }
            AndHUD.Shared.Dismiss(this);

            // Null lists become empty, so a tab shows no rows instead of failing.
            Sections = Group.GroupSections ?? new List<TournamentSection>();
            Teams = Group.GroupTeams ?? new List<TournamentGroupTeam>();
            //only the sections this code allows
            if (!string.IsNullOrEmpty(Access.SectionIds))
            {
                // SectionIds is a comma-separated list of Guids; only sections whose Id appears in
                // it stay, and an entry that is not a Guid makes Guid.Parse throw here.
                var sectionIds = Access.SectionIds.Split(',').Select(s => Guid.Parse(s));
                Sections = Sections.Where(x => sectionIds.Contains(x.Id)).ToList();
            }

            mViewPager.Adapter = new SKAdminGroupPagerAdapter(this);
            FindViewById<SlidingTabScrollView>(Resource.Id.sliding_tabs).ViewPager = mViewPager;
        }

        /// <summary>
        /// Home closes this screen with Finish, returning to whatever started it rather than
        /// rebuilding the declared parent.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Two fixed pages: position 0 lists section names and position 1 lists team names. The
        /// inflated view itself is the key object, so IsViewFromObject compares by reference and
        /// DestroyItem removes that same view.
        /// </summary>
        public class SKAdminGroupPagerAdapter : PagerAdapter
        {
            SKAdminGroupTabsContainer activity;
            List<string> items = new List<string> { "Sections", "Teams" };

            public SKAdminGroupPagerAdapter(SKAdminGroupTabsContainer activity)
            {
                this.activity = activity;
            }

            public override int Count { get { return items.Count; } }

            public override bool IsViewFromObject(View view, Java.Lang.Object objectValue)
            {
                return view == objectValue;
            }

            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                var view = LayoutInflater.From(container.Context).Inflate(Resource.Layout.AdminGroupsTabsGroupContentLayout, container, false);
                var listView = view.FindViewById<ListView>(Resource.Id.list_view);
                // Names keep list order, so e.Position in the click handler indexes the same
                // Sections or Teams list.
                var names = position == 0 ? activity.Sections.Select(s => s.Name).ToList() : activity.Teams.Select(t => t.Name).ToList();
                listView.Adapter = new TournamentGroupTabsContainer.NamesAdapter(container.Context, names);
                listView.ItemClick += (sender, e) =>
                {
                    var intent = new Intent(activity, typeof(SKAdminScores));
                    intent.PutExtra("Tourney", JsonConvert.SerializeObject(activity.Tourney));
                    intent.PutExtra("TourneyGroup", JsonConvert.SerializeObject(activity.Group));
                    // Only the tapped kind is sent and the other extra is an empty string, which
                    // SKAdminScores treats as not selected; the empty TourneyVenueLocId means no
                    // location filter there.
                    intent.PutExtra("TourneySection", position == 0 ? JsonConvert.SerializeObject(activity.Sections[e.Position]) : "");
                    intent.PutExtra("TourneyGroupTeam", position == 1 ? JsonConvert.SerializeObject(activity.Teams[e.Position]) : "");
                    intent.PutExtra("Access", JsonConvert.SerializeObject(activity.Access));
                    intent.PutExtra("TourneyVenueLocId", "");
                    activity.StartActivity(intent);
                };
                container.AddView(view);
                return view;
            }

            public string GetHeaderTitle(int position)
            {
                return items[position];
            }

            public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
            {
                container.RemoveView((View)objectValue);
            }
        }
    }
}

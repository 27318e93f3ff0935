/*
 * Shows one tournament group as two swipeable pages, listing its sections and its teams. OnCreate
 * deserializes the tournament and group from the intent extras and stamps the tournament id on the
 * group. It then awaits GetTournamentGroupAsync, which may replace the group. Only after that
 * await does it build the pager, so every page reads the refreshed group. Tapping a section or a
 * team calls OpenScores, which starts Scores with exactly one of the two set. Up returns to
 * TournamentTabsContainer with the tournament and the info page index.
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
using Tournament = PELTAFEN.Shared.DataObjects.Tournament;
using TournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;
using TournamentGroupTeam = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam;
using TournamentSection = PELTAFEN.Shared.DataObjects.DocDb.TournamentSection;

namespace PELTAFEN.Android
{
    [Activity(Label = "TournamentGroupTabsContainer", Theme = "@style/SubTheme", ScreenOrientation = ScreenOrientation.Portrait, ParentActivity = typeof(TournamentTabsContainer))]
    public class TournamentGroupTabsContainer : AppCompatActivity
    {
        global::Android.Support.V7.Widget.Toolbar mToolbar;
        ViewPager mViewPager;
        /// <summary>
        /// The Shared tournament. Its start and end dates bound the group request, and it is
        /// re-serialized for Scores and for Up.
        /// </summary>
        Tournament tourney;
        /// <summary>
        /// Kept as the raw JSON string and passed on unparsed, because Scores deserializes it as
        /// the DocDb tournament.
        /// </summary>
        string tourneyDocDb;
        /// <summary>
        /// Starts as the group from the extras and may be replaced by the loaded one. The pager
        /// adapter reads it when each page is created.
        /// </summary>
        TournamentGroup group;
        /// <summary>
        /// Passed on to Scores and back up to TournamentTabsContainer, which reads it as its
        /// PageIndex.
        /// </summary>
        int infoPageIndex;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.TournamentGroupTabsContainer);

            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            tourney = JsonConvert.DeserializeObject<Tournament>(Intent.GetStringExtra("Tourney"));
            tourneyDocDb = Intent.GetStringExtra("TourneyDocDb");
            group = JsonConvert.DeserializeObject<TournamentGroup>(Intent.GetStringExtra("TourneyGroup"));
            infoPageIndex = Intent.GetIntExtra("InfoPageIndex", 0);
            // The tournament's id is written onto the group before the group is handed to
            // GetTournamentGroupAsync.
            group.TournamentId = tourney.Id.ToString();
            SupportActionBar.Title = group.Name;

            AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Black);
            try
            {
                // The group is replaced only when data comes back. Otherwise the group from the
                // extras stays in use. The false argument is pulled, and realtime keeps its
                // default of false.
                await MainApplication.Current.Manager.Logic.GetTournamentGroupAsync(group, (obj) =>
                {
                    if (obj.data != null)
                    {
                        group = obj.data;
                    }
                }, tourney.StartDate, tourney.EndDate, false);
            }
            catch (Exception ex)
            {
                // A failure is only reported to App Center, with no alert. The pages are still
                // built from the group taken from the extras.
                Crashes.TrackError(ex);
            }
            AndHUD.Shared.Dismiss(this);

            // The pager is built after the load so InstantiateItem sees the final group.
            mViewPager = FindViewById<ViewPager>(Resource.Id.viewpager);
            mViewPager.Adapter = new TournamentGroupPagerAdapter(this);
            // Giving the tab view its pager builds the tab strip, with titles from
            // TournamentGroupPagerAdapter.GetHeaderTitle.
            FindViewById<SlidingTabScrollView>(Resource.Id.sliding_tabs).ViewPager = mViewPager;
        }

        /// <summary>
        /// Callers pass exactly one of section or groupTeam. The other is sent as an empty string.
        /// TourneyGroup is always included, so Scores uses this intent rather than its stored one.
        /// </summary>
        void OpenScores(TournamentSection section, TournamentGroupTeam groupTeam)
        {
            var intent = new Intent(this, typeof(Scores));
            intent.PutExtra("Tourney", JsonConvert.SerializeObject(tourney));
            intent.PutExtra("TourneyDocDb", tourneyDocDb);
            intent.PutExtra("TourneyGroup", JsonConvert.SerializeObject(group));
            intent.PutExtra("TourneySection", section == null ? "" : JsonConvert.SerializeObject(section));
            intent.PutExtra("TourneyGroupTeam", groupTeam == null ? "" : JsonConvert.SerializeObject(groupTeam));
            intent.PutExtra("InfoPageIndex", infoPageIndex);
            StartActivity(intent);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                // Up sends only the tournament and the page index, which TournamentTabsContainer
                // reads as its Tourney and InfoPageIndex extras. ClearTop returns to an existing
                // instance of it.
                var upIntent = ParentActivityIntent;
                upIntent.PutExtra("Tourney", JsonConvert.SerializeObject(tourney));
                upIntent.PutExtra("InfoPageIndex", infoPageIndex);
                upIntent.SetFlags(ActivityFlags.ClearTop);
                NavigateUpTo(upIntent);
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Supplies the two pages. Position 0 is the sections list, and any other position is the
        /// teams list. Each page is a plain View that also serves as its own page key.
        /// </summary>
        public class TournamentGroupPagerAdapter : PagerAdapter
        {
            TournamentGroupTabsContainer activity;
            /// <summary>
            /// The page titles. Their count sets the number of pages, and their order matches the
            /// positions tested in InstantiateItem.
            /// </summary>
            List<string> items = new List<string> { "Sections", "Teams" };

            public TournamentGroupPagerAdapter(TournamentGroupTabsContainer activity)
            {
                this.activity = activity;
            }

            public override int Count { get { return items.Count; } }

            public override bool IsViewFromObject(View view, Java.Lang.Object objectValue)
            {
                // InstantiateItem returns the view itself as the page key, so a view matches its
                // key only by identity.
                return view == objectValue;
            }

            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                // The group is read when the page is created, so pages built after OnCreate's load
                // see the loaded group.
                var group = activity.group;
                View view;
                ListView listView;
                if (position == 0)
                {
                    view = LayoutInflater.From(container.Context).Inflate(Resource.Layout.TournamentGroupSections, container, false);
                    listView = view.FindViewById<ListView>(Resource.Id.sectionsList);
                    // A null GroupSections gives a null names list, which NamesAdapter shows as
                    // empty. The names keep the list's order, so a tapped row's position indexes
                    // GroupSections directly.
                    listView.Adapter = new NamesAdapter(container.Context, group.GroupSections?.Select(s => s.Name).ToList());
                    listView.ItemClick += (sender, e) => activity.OpenScores(group.GroupSections[e.Position], null);
                }
                else
                {
                    view = LayoutInflater.From(container.Context).Inflate(Resource.Layout.TournamentGroupTeams, container, false);
                    listView = view.FindViewById<ListView>(Resource.Id.teamsList);
                    // As on the sections page, a row's position indexes GroupTeams because Select
                    // keeps the order of the list.
                    listView.Adapter = new NamesAdapter(container.Context, group.GroupTeams?.Select(t => t.Name).ToList());
                    listView.ItemClick += (sender, e) => activity.OpenScores(null, group.GroupTeams[e.Position]);
                }
                // The page must be added to the container here; the pager displays only views
                // added to it.
                container.AddView(view);
                return view;
            }

            /// <summary>
            /// Has no override; SlidingTabScrollView finds it by name through reflection. Positions
            /// past the last title throw.
            /// </summary>
            public string GetHeaderTitle(int position)
            {
                return items[position];
            }

            public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
            {
                // Removes the page view that InstantiateItem added, using the view it returned as
                // the key.
                container.RemoveView((View)objectValue);
            }
        }

        /// <summary>
        /// Shows plain strings in Android's built-in one-line row. It is used for the section and
        /// team names.
        /// </summary>
        public class NamesAdapter : BaseAdapter<string>
        {
            List<string> items;
            Context context;

            public NamesAdapter(Context ctx, List<string> items)
            {
                this.context = ctx;
                this.items = items;
            }

            public override long GetItemId(int position) { return position; }

            public override string this[int position] { get { return items[position]; } }

            /// <summary>
            /// A null list, as produced from a missing GroupSections or GroupTeams, counts as
            /// empty.
            /// </summary>
            public override int Count { get { return items == null ? 0 : items.Count; } }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // A recycled row is reused when offered, and a new row is inflated only otherwise.
                View view = convertView ?? LayoutInflater.From(context).Inflate(global::Android.Resource.Layout.SimpleListItem1, null);
                view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = items[position];
                return view;
            }
        }
    }
}

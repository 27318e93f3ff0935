/*
 * Lets an admin choose which sections a score keeper may score. It reads the tournament, the
 * keeper's ScoringAccess and the group list from extras. It then lists the sections of the
 * keeper's permitted groups under an "All Sections" row. The AdminSKGroups adapter is reused by
 * handing it a second ScoringAccess whose GroupIds holds section ids. The select-all menu item
 * copies that choice into ScoringAccess.SectionIds and navigates up to AdminScoreKeeperEdit with
 * both objects as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json;
using PELTAFEN.Shared.DataObjects;

namespace PELTAFEN.Android
{
    [Activity(Label = "Select", ParentActivity = typeof(AdminScoreKeeperEdit), Theme = "@style/SubTheme", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class AdminSKSections : AppCompatActivity
    {
        global::Android.Support.V7.Widget.Toolbar mToolbar;
        public Tournament model { get; set; }
        public ScoringAccess ScoringAccess { get; set; }
        public List<TournamentSectionsGroup> GroupSections { get; set; }
        // the sections as rows of the groups' adapter; its GroupIds holds the chosen section ids
        List<TournamentSectionsGroup> sections;
        ScoringAccess sectionAccess;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.AdminGroupsListLayout);
            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            mToolbar.Title = "Select Sections";
            model = JsonConvert.DeserializeObject<Tournament>(Intent.GetStringExtra("Tourney"));
            ScoringAccess = JsonConvert.DeserializeObject<ScoringAccess>(Intent.GetStringExtra("ScoringAccess"));
            GroupSections = JsonConvert.DeserializeObject<List<TournamentSectionsGroup>>(Intent.GetStringExtra("GroupSections"));

            // GroupIds is comma-separated. When it is null or empty, every group's sections are
            // listed; "a,b" limits the list to groups a and b.
            var groupIds = string.IsNullOrEmpty(ScoringAccess.GroupIds) ? new string[0] : ScoringAccess.GroupIds.Split(',');
            // Each section is wrapped as a TournamentSectionsGroup carrying only its id and name,
            // because the reused adapter takes rows of that type.
            sections = GroupSections.Where(g => groupIds.Length == 0 || groupIds.Contains(g.Id))
                .SelectMany(g => g.Sections)
                .Select(s => new TournamentSectionsGroup { Id = s.Id, Name = s.Name })
                .ToList();
            // The extra row at index 0 makes sections.Count one more than the number of real
            // sections. The select handler relies on this.
            sections.Insert(0, new TournamentSectionsGroup { Name = "All Sections", Id = Guid.Empty.ToString() });
            // Edits made through the adapter go into this copy. ScoringAccess itself changes only
            // when the select item is pressed.
            sectionAccess = new ScoringAccess { GroupIds = ScoringAccess.SectionIds };

            var list = FindViewById<ListView>(Resource.Id.tournamentsList);
            list.Adapter = new AdminSKGroups.AdminSKGroupsAdapter(this, Resource.Layout.AdminSectionsListRowLayout, sections, sectionAccess);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.selectAllMenu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case global::Android.Resource.Id.Home:
                    var upIntent = ParentActivityIntent;
                    // Going Up here sends no extras, so the section choice is not passed back.
                    upIntent.SetFlags(global::Android.Content.ActivityFlags.ClearTop);
                    NavigateUpTo(upIntent);
                    return true;
                case Resource.Id.yoverlaySelectAll:
                    //All sections
                    if (!string.IsNullOrEmpty(sectionAccess.GroupIds) && sectionAccess.GroupIds.Split(',').Length == sections.Count - 1)
                    {
                        // When every real section is chosen, the list collapses to an empty
                        // string. For example, 3 sections give 4 rows, and "x,y,z" splits into 3 =
                        // 4 − 1. Empty is the same form this screen reads as "no restriction" for
                        // GroupIds.
                        sectionAccess.GroupIds = string.Empty;
                    }
                    ScoringAccess.SectionIds = sectionAccess.GroupIds;

                    var ret = ParentActivityIntent;
                    ret.PutExtra("Tourney", JsonConvert.SerializeObject(model));
                    ret.PutExtra("ScoringAccess", JsonConvert.SerializeObject(ScoringAccess));
                    NavigateUpTo(ret);
                    // Navigation has already started. The base result is returned only to finish
                    // handling the item.
                    return base.OnOptionsItemSelected(item);
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
    }
}

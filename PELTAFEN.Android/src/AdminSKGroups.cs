/*
 * Lets the user pick which tournament groups a scoring access covers and returns the edited access
 * to the parent screen. ScoringAccess.GroupIds is a comma-separated id string, and an empty value
 * stands for "All Groups", shown as an extra first row with the Guid.Empty id. The adapter writes
 * checkbox clicks straight into the same ScoringAccess instance the activity holds. The
 * yoverlaySelectAll menu item then saves: it collapses a full selection to empty, clears
 * SectionIds if the group set changed since the screen opened, and navigates up with "Tourney" and
 * "ScoringAccess". Going up through the home button sends neither back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json;
using PELTAFEN.Shared.DataObjects;
using PELTAFEN.Android.Helpers.Converters;

namespace PELTAFEN.Android
{
    [Activity(Label = "Select", ParentActivity = typeof(AdminScoreKeeperEdit), Theme = "@style/SubTheme", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class AdminSKGroups : AppCompatActivity
    {
        global::Android.Support.V7.Widget.Toolbar mToolbar;
        public Tournament model { get; set; }
        public ScoringAccess ScoringAccess { get; set; }
        /// <summary>
        /// After OnCreate, index 0 holds the "All Groups" row and the real groups follow.
        /// </summary>
        public List<TournamentSectionsGroup> GroupSections { get; set; }
        AdminSKGroups.AdminSKGroupsAdapter adapter;
        /// <summary>
        /// Snapshot of the group ids on entry, compared on save to decide whether SectionIds must
        /// be cleared.
        /// </summary>
        string[] origGroupIds { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.AdminGroupsListLayout);
            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            mToolbar.Title = "Select Groups";
            model = JsonConvert.DeserializeObject<Tournament>(Intent.GetStringExtra("Tourney"));
            ScoringAccess = JsonConvert.DeserializeObject<ScoringAccess>(Intent.GetStringExtra("ScoringAccess"));
            // The "Tourney", "ScoringAccess" and "GroupSections" extras must all be present.
            GroupSections = JsonConvert.DeserializeObject<List<TournamentSectionsGroup>>(Intent.GetStringExtra("GroupSections"));

            //Save orig values
            if (!string.IsNullOrEmpty(ScoringAccess.GroupIds))
            {
                origGroupIds = ScoringAccess.GroupIds.Split(',');
            }
            else
            {
                origGroupIds = new string[0];
            }

            var list = FindViewById<ListView>(Resource.Id.tournamentsList);
            // This extra row makes Count one more than the number of real groups, which the
            // full-selection check on save relies on.
            GroupSections.Insert(0, new TournamentSectionsGroup { Name = "All Groups", Id = Guid.Empty.ToString() });
            // The adapter gets the same ScoringAccess object, so its edits are what gets saved.
            adapter = new AdminSKGroups.AdminSKGroupsAdapter(this, Resource.Layout.AdminSectionsListRowLayout, GroupSections, ScoringAccess);
            list.Adapter = adapter;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.selectAllMenu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            return base.OnPrepareOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case global::Android.Resource.Id.Home:
                    var upIntent = ParentActivityIntent;
                    upIntent.SetFlags(global::Android.Content.ActivityFlags.ClearTop);
                    NavigateUpTo(upIntent);
                    return true;
                case Resource.Id.yoverlaySelectAll:
                    //All sections
                    if (ScoringAccess.GroupIds?.Split(',').Length == GroupSections.Count - 1)
                    {
                        ScoringAccess.GroupIds = string.Empty;
                    }

                    // Section choices are dropped if the group count differs or any new id is
                    // missing from the original set. "a,b" changed to "a,c" clears them, while
                    // "b,a" keeps them, because order does not matter.
                    if (!string.IsNullOrEmpty(ScoringAccess.GroupIds))
                    {
                        string[] newGroupIds = ScoringAccess.GroupIds.Split(',');
                        if (origGroupIds.Length != newGroupIds.Length)
                        {
                            ScoringAccess.SectionIds = string.Empty;
                        }
                        else
                        {
                            foreach(string groupId in newGroupIds)
                            {
                                bool found = false;
                                foreach(string origId in origGroupIds)
                                {
                                    if(groupId == origId)
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                if(!found)
                                {
                                    ScoringAccess.SectionIds = string.Empty;
                                    break;
                                }
                            }
                        }
                    }
                    else if(origGroupIds.Length != 0)
                    {
                        ScoringAccess.SectionIds = string.Empty;
                    }

                    // Sends the edited objects back up to the parent screen.
                    var ret = ParentActivityIntent;
                    ret.PutExtra("Tourney", JsonConvert.SerializeObject(model));
                    ret.PutExtra("ScoringAccess", JsonConvert.SerializeObject(ScoringAccess));
                    NavigateUpTo(ret);
                    return base.OnOptionsItemSelected(item);
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// Binds one checkbox row per group. A checkbox's state comes only from
        /// scoringAccess.GroupIds, and a click edits that string.
        /// </summary>
        public class AdminSKGroupsAdapter : ArrayAdapter<TournamentSectionsGroup>
        {
            List<TournamentSectionsGroup> groups;
            ScoringAccess scoringAccess;
            private LayoutInflater mInflater;
            /// <summary>
            /// Kept in the row's Tag so recycled rows skip the view lookups.
            /// </summary>
            private class ViewHolder : Java.Lang.Object
            {
                public TextView code;
                public CheckBox name;
            }

            public AdminSKGroupsAdapter(Context context, int textViewResourceId, List<TournamentSectionsGroup> groupsList, ScoringAccess access)
                : base(context, textViewResourceId, groupsList)
            {
                mInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
                groups = groupsList;
                scoringAccess = access;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var holder = default(AdminSKGroups.AdminSKGroupsAdapter.ViewHolder);


                if (convertView == null)
                {
                    // inflate the list row layout
                    convertView = mInflater.Inflate(Resource.Layout.AdminSectionsListRowLayout, null);

                    // initialize the view holder
                    holder = new AdminSKGroupsAdapter.ViewHolder();
                    holder.code = convertView.FindViewById<TextView>(Resource.Id.sectionCode);
                    holder.name = convertView.FindViewById<CheckBox>(Resource.Id.sectionName);
                    convertView.Tag = holder;

                    // The handler is attached once per inflated row. It reads the group from the
                    // checkbox Tag, which is reset on every bind, so a recycled row acts on its
                    // current group.
                    holder.name.Click += delegate (object sender, EventArgs e)
                    {
                        var clickBox = (CheckBox)sender;
                        TournamentSectionsGroup sec = ((JavaObjectWrapper<TournamentSectionsGroup>)clickBox.Tag).Obj;
                        if (clickBox.Checked)
                        {
                            // Checking "All Groups" empties the list. Checking a group appends it,
                            // so "a" becomes "a,b".
                            if (sec.Id == Guid.Empty.ToString())
                            {
                                scoringAccess.GroupIds = string.Empty;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(scoringAccess.GroupIds))
                                    scoringAccess.GroupIds += ",";
                                scoringAccess.GroupIds += sec.Id;
                            }
                        }
                        else
                        {
                            // Unchecking removes every copy of the id. Unchecking "All Groups"
                            // removes nothing, since its id is never stored, and the redraw shows
                            // it checked again if the list is empty.
                            if (!string.IsNullOrEmpty(scoringAccess.GroupIds))
                            {
                                var currIds = scoringAccess.GroupIds.Split(',').ToList();
                                var newIds = new List<string>();
                                foreach (var c in currIds)
                                {
                                    if (c != sec.Id)
                                    {
                                        newIds.Add(c);
                                    }
                                }
                                scoringAccess.GroupIds = string.Join(",", newIds);
                            }
                        }
                        // Redraws all rows so the "All Groups" row and the group rows match the
                        // new GroupIds. Unchecking the last group leaves it empty, and "All
                        // Groups" shows as checked.
                        this.NotifyDataSetChanged();
                    };
                }
                else
                {
                    holder = (AdminSKGroupsAdapter.ViewHolder)convertView.Tag;
                }

                var item = groups[position];
                holder.code.Text = string.Empty;
                holder.name.Text = item.Name;
                // Checked is set from GroupIds on every bind. Setting Checked in code does not
                // raise Click, so binding never changes the selection.
                if(string.IsNullOrEmpty(scoringAccess.GroupIds))
                {
                    if (item.Id != Guid.Empty.ToString())
                    {
                        holder.name.Checked = false;
                    }
                    else
                    {
                        holder.name.Checked = true;
                    }
                }
                else
                {
                    if (item.Id == Guid.Empty.ToString())
                    {
                        holder.name.Checked = false;
                    }
                    else
                    {
                        holder.name.Checked = scoringAccess.GroupIds.Split(',').Contains(item.Id);
                    }
                }
                
                // The Tag is refreshed on every bind, so the click handler sees the group now
                // shown in this row.
                holder.name.Tag = new JavaObjectWrapper<TournamentSectionsGroup> { Obj = item };

                return convertView;
            }
        }
    }
}

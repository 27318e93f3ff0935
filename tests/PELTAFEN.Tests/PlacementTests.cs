/*
 * Drives the admin's placement screens on the device: opening a placement group, then a placement,
 * dragging a team, saving with and without a reason, and recovering from a failed load. Each UI
 * test feeds command strings to Run and checks the rendered screen text with Shows and
 * DoesNotShow. Canned and Server.Answer change the server's reply only inside their using block,
 * so later calls reach the fixture again. The last test builds the reorder adapter and list view
 * directly and sends touch events to them, checking the renumbering without going through the
 * screen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.StandIn;
using Android.Views;
using PELTAFEN.Android;
using PELTAFEN.Shared.DataObjects;
using Xunit;

namespace PELTAFEN.Tests
{
    // On the device: placement groups, placements and the drag-to-reorder override.
    public class PlacementTests : AppTest
    {
        public PlacementTests(ServerFixture server) : base(server) { }

        // The menu starts the save without awaiting it (as written), out of sight of the device's idle wait: wait for its outcome.
        void WaitFor(string text)
        {
            // Polls up to 100 times, 100 ms apart (about 10 seconds), waiting for idle and
            // re-reading the screen each round. If the text never appears, the loop just ends and
            // Shows reports the missing text.
            for (int i = 0; i < 100 && !Screen.Contains(text); i++) { Thread.Sleep(100); Device.WaitIdle(); Screen = Device.Screen(); }
            Shows(text);
        }

        [Fact]
        public void DragATeam_SaveWithAReason_AndReopeningShowsTheSavedOrder()
        {
            Run(AdminScoringTests.SignIn);
            Run("tap btnPlacements");
            Shows("AdminPlacementGroups", "[0] U12 Boys placements | Alert: 1 of 2 total override sections");
            Run("pick listMain 0");
            Shows("Individual Pool Placements  (header)", "[1] Pool A standings", "Group Placements  (header)", "[3] Bracket seeding");
            Run("pick groupList 1");
            Shows("AdminPlacementOverride", "[0] 1: Red Hawks", "[3] 4: Gold Bears");
            // Saving right after the drag, with no reason typed, must be stopped by the
            // missing-reason dialog.
            Run("drag placements_list 3 0", "menu save_group_placements");
            Shows("Missing Override Reason");
            Run("dialog Ok", "type newOrder Gold Bears won the appeal");
            // The reply has status 200, but its body names AlreadyInPlay, and the app must show
            // the already-playing message. So a success status alone does not mean the save went
            // through.
            using (Canned(200, "{\"r\":\"AlreadyInPlay\"}"))
            {
                Run("menu save_group_placements");
                WaitFor("One of the teams is already playing");
            }
            // Outside the using block the same save reaches the fixture, and the app returns to
            // the tournament screen.
            Run("dialog Ok", "menu save_group_placements");
            WaitFor("AdminTournament \"Peltafen Spring Cup\"");
            Run("tap btnPlacements", "pick listMain 0", "pick groupList 1");
            // Reopening keeps the typed reason and the dragged order. Gold Bears moved from row 3
            // to row 0, the other three shifted down one, and all are numbered 1 to 4.
            Shows("newOrder  EditText  \"Gold Bears won the appeal\"", "[0] 1: Gold Bears", "[1] 2: Red Hawks", "[2] 3: Blue Jays", "[3] 4: Green Wolves");
            // Each Up steps back one screen: first to the placements of the group, then to the
            // group list.
            Run("up");
            Shows("AdminPlacements", "[1] Pool A standings");
            Run("up");
            Shows("AdminPlacementGroups", "[0] U12 Boys placements");
        }

        [Fact]
        public void APlacementThatFailsToLoad_ShowsTheError_AndStaysOpen()
        {
            Run(AdminScoringTests.SignIn);
            Run("tap btnPlacements", "pick listMain 0");
            // A 500 with an empty body while the placement loads must leave the override screen
            // open with the busy message.
            using (Canned(500, "")) Run("pick groupList 1");
            Shows("AdminPlacementOverride", "The server is busy, please try again.");
            Run("dialog Ok");
            // After Ok, no dialog is left on screen.
            DoesNotShow("dialog \"");
            // An aborted connection is the second failure path. It must give the same busy message
            // and no crash.
            using (Server.Answer((ctx, server) => { ctx.Abort(); return System.Threading.Tasks.Task.CompletedTask; })) Run("back", "pick groupList 1");
            Shows("AdminPlacementOverride", "The server is busy, please try again.");
            DoesNotShow("! crash");
        }

        [Fact]
        public void Reorder_MovesOneTeamPastTheOthers_AndRenumbersAllFromOne()
        {
            // Red Hawks and Blue Jays tied for 1st: the override gives every team its own place.
            var teams = new[] { "Red Hawks", "Blue Jays", "Green Wolves", "Gold Bears" }
                .Select((n, i) => new PlacementTeam { Name = n, Placement = i < 2 ? 1 : i + 1, IsDuplicatePlacement = i < 2 }).ToList();
            var adapter = new AdminPlacementsDraggableListAdapter(Device.Current, teams);
            var list = new AdminPlacementsOverrideListView(Device.Current, null) { Adapter = adapter };

            // Row 0 (Red Hawks) dropped on row 2: Blue Jays and Green Wolves move up one, and the
            // shared 1st place becomes 1 to 4.
            Drag(list, 0, 2);
            Assert.Equal(new[] { "1 Blue Jays", "2 Green Wolves", "3 Red Hawks", "4 Gold Bears" }, adapter.Items.Select(t => t.Placement + " " + t.Name));
            // Row 3 (Gold Bears) dropped on row 0 pushes the other three down one and renumbers
            // them 2 to 4.
            Drag(list, 3, 0);
            Assert.Equal(new[] { "1 Gold Bears", "2 Blue Jays", "3 Green Wolves", "4 Red Hawks" }, adapter.Items.Select(t => t.Placement + " " + t.Name));
            Assert.All(adapter.Items, t => Assert.True(t.PlacementFound));
            // After the finger lifts, no cell is being moved, which the adapter marks with
            // int.MinValue.
            Assert.Equal(int.MinValue, adapter.mMobileCellPosition);
        }

        // A finger down on row FROM, moved to row TO and lifted; the stand-in lays rows out 100 pixels high.
        static void Drag(AdminPlacementsOverrideListView list, int from, int to)
        {
            // The y value row*100+50 is the middle of a row, so row 2 is at 250. The Up sits on
            // the same row as the last Move, which drops the team there.
            foreach (var (action, row) in new[] { (MotionEventActions.Down, from), (MotionEventActions.Move, to), (MotionEventActions.Up, to) })
                list.OnTouchEvent(MotionEvent.Obtain(0, 0, action, 0, row * 100 + 50, 0));
        }
    }
}

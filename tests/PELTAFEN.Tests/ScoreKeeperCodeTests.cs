/*
 * Checks the admin screens for score-keeper codes. These include the code list split into Active
 * and Expired, and the editor's choices of groups, sections, expiry and permissions. The tests
 * also cover saving, editing and deleting codes, and the refusals for no permission and for a PIN
 * already in use. OpenCodes signs in and goes to the code list, and each test then drives the
 * editor by view ids. Results are checked on the list and through Server.Seen.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace PELTAFEN.Tests
{
    // The admin's score-keeper codes (AdminScoreKeepers, AdminScoreKeeperEdit, AdminSKGroups, AdminSKSections, AdminSKCodeExpire).
    public class ScoreKeeperCodeTests : AppTest
    {
        public ScoreKeeperCodeTests(ServerFixture server) : base(server) { }

        /// <summary>
        /// Signs in, picks the first tournament and opens its score-keeper codes.
        /// </summary>
        void OpenCodes() => Run("tap btnAdmin", "type txtEmail admin@peltafen.test", "type txtPassword peltafen1", "tap testButton", "pick listMain 0", "tap btnScoreKeepers");

        [Fact]
        public void CreateEditAndDeleteACode_TheListFollows()
        {
            // Changing the sample code's ed value from @3 to @-1 lists that code under Expired, so
            // the new code is the only active one.
            Server.Reset(Server.SampleJson.Replace("\"ed\": \"@3\"", "\"ed\": \"@-1\""));
            OpenCodes();
            Shows("[0] Expired", "[1] Code: PLTF1234 | Scores, Locations");

            // U12 Boys only, its Championship section only, 2 hours, PIN 4321, no placement override
            Run("menu action_add", "tap skeGroups", "tap sectionName 1", "menu yoverlaySelectAll", "tap skeSections", "tap sectionName 2", "menu yoverlaySelectAll",
                "tap skeExpires", "pick sourceList 2", "type skeKeyPin 4321", "tap skSwitchPlacements", "tap skeBtnSave");
            // A new code is four capital letters followed by its PIN. The regex captures the
            // letters so that later steps can find the same code again.
            var code = Regex.Match(Screen, @"(?m)\[1\] Code: ([A-Z]{4})4321 \| Scores, Locations$").Groups[1].Value;
            // If no code matched, the assert fails with the whole screen as its message.
            Assert.True(code.Length == 4, Screen);
            // The list now reads: Active header, the new code, Expired header, the sample code.
            Shows("[0] Active", "[2] Expired", "[3] Code: PLTF1234");

            // the editor shows what was saved (the expiry as whole hours left); then all groups and 4 hours
            Run("pick score_keepers_list 1");
            // The placement switch shows off, matching the tap that turned it off before saving.
            Shows("tvskeGroupsTitle  TextView  \"U12 Boys\"", "tvskeSectionsTitle  TextView  \"Championship\"", "tvskeExpirationDetail  TextView  \"1 hours\"", "skSwitchPlacements  ToggleButton  \"\"  [ ]");
            Run("tap skeGroups", "tap sectionName 2", "menu yoverlaySelectAll", "tap skeExpires", "pick sourceList 3", "tap skeBtnSave");
            // Editing keeps the code and its PIN.
            Shows("[1] Code: " + code + "4321");
            Run("pick score_keepers_list 1");
            Shows("tvskeGroupsTitle  TextView  \"All\"", "tvskeSectionsTitle  TextView  \"All\"", "tvskeExpirationDetail  TextView  \"3 hours\"");

            Run("tap skeBtnDelete");
            // Deleting sends one DELETE, and the code and its Active header leave the list.
            Assert.Single(Server.Seen("DELETE /api/SKAdmin"));
            DoesNotShow(code, "Active");
            Shows("[0] Expired", "[1] Code: PLTF1234");
            Run("pick score_keepers_list 1", "tap skeBtnDelete");
            // Deleting the last code leaves the list empty, and the empty text is shown instead.
            Shows("score_keepers_noresult  TextView  \"No score keeper codes\"");
            DoesNotShow("PLTF1234");
        }

        [Fact]
        public void Editor_LabelsGroupsAndSections_RefusesNoPermissionAndATakenPin()
        {
            OpenCodes();
            Run("menu action_add");
            // A new code starts with All for both: 2 of 2 groups and 3 of 3 sections across them.
            Shows("tvskeGroupsTitle  TextView  \"All\"", "tvskeGroupsDesc  TextView  \"2 of 2\"", "tvskeSectionsTitle  TextView  \"All\"", "tvskeSectionsDesc  TextView  \"3 of 3\"");
            // a new code has no group ids yet: choosing without a change keeps All
            Run("tap skeGroups", "menu yoverlaySelectAll");
            Shows("== AdminScoreKeeperEdit", "tvskeGroupsTitle  TextView  \"All\"");
            DoesNotShow("! crash");
            Run("tap skeGroups", "tap sectionName 1", "menu yoverlaySelectAll");
            // Choosing one group narrows the section count to that group's two sections, still
            // shown as All.
            Shows("tvskeGroupsTitle  TextView  \"U12 Boys\"", "tvskeGroupsDesc  TextView  \"1 of 2\"", "tvskeSectionsTitle  TextView  \"All\"", "tvskeSectionsDesc  TextView  \"2 of 2\"");

            // only the chosen group's sections; ticking every one of them is All
            Run("tap skeSections");
            Shows("[0] All Sections  [x]", "[1] Pool A  [ ]", "[2] Championship  [ ]");
            DoesNotShow("Pool B");
            Run("tap sectionName 1", "tap sectionName 2", "menu yoverlaySelectAll");
            // Ticking every section of the group one by one counts as All, the same as the All
            // Sections row.
            Shows("tvskeSectionsTitle  TextView  \"All\"", "tvskeSectionsDesc  TextView  \"2 of 2\"");
            Run("tap skeSections", "tap sectionName 2", "menu yoverlaySelectAll");
            Shows("tvskeSectionsTitle  TextView  \"Championship\"", "tvskeSectionsDesc  TextView  \"1 of 2\"");

            // Turning off all three permissions is refused on the device, and no POST reaches the
            // server.
            Run("tap skSwitchScores", "tap skSwitchLocations", "tap skSwitchPlacements", "tap skeBtnSave");
            Shows("dialog \"Invalid Settings\"");
            Assert.Empty(Server.Seen("POST /api/SKAdmin"));

            // 1234 is the sample code's PIN
            Run("dialog Ok", "tap skSwitchScores", "type skeKeyPin 1234", "tap skeBtnSave");
            Shows("== AdminScoreKeeperEdit", "dialog \"Invalid Pin\"");
            // The taken PIN is refused by the server: one POST is sent, and the editor stays open.
            Assert.Single(Server.Seen("POST /api/SKAdmin"));
            Run("dialog Ok", "up");
            Shows("[1] Code: PLTF1234");
            // After Up the list has no row 2, so the refused code was not added.
            DoesNotShow("[2]");
        }
    }
}

/*
 * Signs in from the launcher's Admin entry and checks, from the screen text, the requests the
 * server recorded and the files written under the device's data folder, that the token is stored
 * only after a good password. The tests also cover the input checks made before any auth request,
 * the forgot-password dialog, and moving from the tournament list into a tournament's menu and
 * back up.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace PELTAFEN.Tests
{
    // Admin sign-in, the admin's tournaments and the tournament menu, from the launcher's Admin entry.
    public class AdminSignInTests : AppTest
    {
        public AdminSignInTests(ServerFixture server) : base(server) { }

        /// <summary>
        /// Joins the text of every file under the data folder whose path contains "account". With
        /// no such file the result is empty, so DoesNotContain then passes.
        /// </summary>
        string StoredAccounts() => string.Concat(Directory.EnumerateFiles(DataDir, "*", SearchOption.AllDirectories)
            .Where(f => f.Contains("account")).Select(File.ReadAllText));

        /// <summary>
        /// Stops on the tournament list and returns that screen, one step short of
        /// AdminScoringTests.SignIn, which also picks a row.
        /// </summary>
        string SignIn(string password) => Run("tap btnAdmin", "type txtEmail admin@peltafen.test", "type txtPassword " + password, "tap testButton");

        [Fact]
        public void SignIn_StoresTheToken_AndOpensTheAdminsTournaments()
        {
            SignIn("peltafen1");
            Shows("AdminTournaments", "[0] Peltafen Spring Cup");
            // The stored account text holds the token field after a good sign-in.
            Assert.Contains("\"EBAToken\"", StoredAccounts());
            Assert.Contains("PELTAFEN", StoredAccounts());
            // Exactly one tournaments request follows the sign-in.
            Assert.Single(Server.Seen("/api/AdminTournaments"));
        }

        [Fact]
        public void Errors_MissingEmailOrPassword_WrongPassword_ForgotPassword()
        {
            Run("tap btnAdmin", "tap testButton");
            Shows("Missing or Invalid Email");
            Run("dialog Ok", "type txtEmail admin@peltafen.test", "tap testButton");
            Shows("Missing Password");
            // Neither empty-field error sends an auth request. Only the wrong password reaches the
            // server, once, and no token is stored for it.
            Assert.Empty(Server.Seen("/api/Auth"));
            Run("dialog Ok", "type txtPassword wrong", "tap testButton");
            Shows("dialog \"Unauthorized\"", "Invalid UserId or Password");
            Assert.Single(Server.Seen("/api/Auth"));
            Assert.DoesNotContain("EBAToken", StoredAccounts());
            Run("dialog Ok", "tap forgotPassword");
            Shows("dialog \"Forgot Password\"", "We have reset your password.");
        }

        [Fact]
        public void ARowOpensTheTournamentMenu_UpFromAChildKeepsTheTournament()
        {
            SignIn("peltafen1");
            Run("pick listMain 0");
            Shows("AdminTournament \"Peltafen Spring Cup\"", "btnGroups", "btnEditScores", "btnPlacements", "btnScoreKeepers", "btnCreateAlert", "btnAlerts");
            Run("tap btnGroups");
            Shows("AdminGroups", "[0] U12 Boys");
            // Going up from Groups returns to the same tournament's menu without a crash.
            Run("up");
            Shows("AdminTournament \"Peltafen Spring Cup\"", "btnGroups");
            DoesNotShow("! crash");
        }
    }
}

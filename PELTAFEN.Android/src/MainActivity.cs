/*
 * Start screen with three entry buttons: admin login, score-keeper sign-in, and a tournament view
 * that receives the typed tournament id. The id is trimmed and sent as the TourneyId extra, so an
 * empty box still opens the tournament view, just with an empty id.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;

namespace PELTAFEN.Android
{
    /// <summary>
    /// MainLauncher makes this the activity started from the launcher icon.
    /// </summary>
    [Activity(Label = "PELTAFEN", MainLauncher = true, Theme = "@style/SubTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Main);
            SetSupportActionBar(FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar));
            SupportActionBar.Title = "PELTAFEN";

            FindViewById<Button>(Resource.Id.btnAdmin).Click += (sender, e) => StartActivity(typeof(AdminLogin));
            FindViewById<Button>(Resource.Id.btnScoreKeeper).Click += (sender, e) => StartActivity(typeof(SKAdminTournament));
            var txtTourneyId = FindViewById<EditText>(Resource.Id.txtTourneyId);
            FindViewById<Button>(Resource.Id.btnTournament).Click += (sender, e) =>
            {
                var intent = new Intent(this, typeof(TournamentTabsContainer));
                intent.PutExtra("TourneyId", txtTourneyId.Text.Trim());
                StartActivity(intent);
            };
        }
    }
}

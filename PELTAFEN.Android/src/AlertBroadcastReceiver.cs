/*
 * Handles the tournament push broadcast by reading title, message and tournament id from the
 * intent and opening the tournament tabs when an id is present. It then raises the admin
 * notification, and any exception is reported to App Center rather than thrown.
 */
using System;
using Android.Content;
using Microsoft.AppCenter.Crashes;
using PELTAFEN.Android.Helpers;

namespace PELTAFEN.Android
{
    public class AlertBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                if (intent.Action == "PELTAFEN_TOURNEY_GCM")
                {
                    var alertMessage = intent.GetStringExtra("message");
                    var alertTitle = intent.GetStringExtra("title");
                    var tourneyId = intent.GetStringExtra("tourneyId");
                    // Without an id no screen opens, but the notification below is still shown.
                    if (!string.IsNullOrEmpty(tourneyId))
                    {
                        Intent i = new Intent(context, typeof(TournamentTabsContainer));
                        i.PutExtra("TourneyId", tourneyId);
                        context.StartActivity(i);
                    }
                    UI.ShowAdminNotification(alertTitle, alertMessage, tourneyId, context);
                }
            } catch (Exception ex) { Crashes.TrackError(ex); }
        }
    }
}

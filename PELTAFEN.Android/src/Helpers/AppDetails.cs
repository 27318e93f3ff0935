/*
 * Android helpers for key/value settings kept in a private SharedPreferences file, alert dialogs,
 * banner ads and connectivity checks, plus an IAppDetails class that ties them together.
 * AppDetails looks up the foreground activity through CrossCurrentActivity on every use, so
 * dialogs and the loading HUD attach to whatever activity is current at call time. Its token and
 * registration properties read and write through RegistryUtil under fixed keys. DeviceInfo reads
 * those same keys into a cached snapshot, so a value saved after the first call only appears there
 * when refresh is true. Dialog failures are reported to App Center Crashes and are not rethrown.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Provider;
using Android.Util;
using Plugin.DeviceInfo;

using PELTAFEN.Shared.DataObjects;
using PELTAFEN.Android.Helpers;
using AndroidHUD;
using PELTAFEN.Service.Interfaces;
using Java.Util;
using Plugin.CurrentActivity;

namespace PELTAFEN.Android.Helpers
{
    /// <summary>
    /// Every read and write goes to the same "EBApp" preferences file, so any key written here is
    /// visible to every caller of GetSet.
    /// </summary>
    public static class RegistryUtil
    {
        // Save a setting in the registry
        public static void SaveSet(string key, string value)
        {
            var editor = Application.Context.GetSharedPreferences("EBApp", FileCreationMode.Private).Edit();
            // A null value deletes the key instead of storing it, so setting any property below to
            // null makes GetSet return null again.
            if (value == null)
                editor.Remove(key);                
            else
                editor.PutString(key, value);
            // Commit writes synchronously before returning, so a GetSet that follows sees the new
            // value.
            editor.Commit();
        }

        // Get a setting from the registry
        public static string GetSet(string key)
        {
            var prefs = Application.Context.GetSharedPreferences("EBApp", FileCreationMode.Private);
            // Returns null when the key was never saved or has been removed.
            return prefs.GetString(key, null);
        }
    }

    public static class UI
    {
        // Display an alert
        public static void ShowAlert(string title, string message, Context ctx)
        {
            try
            {
                AlertDialog.Builder alertDialogBuilder = new AlertDialog.Builder (ctx);
                AlertDialog alert = alertDialogBuilder.Create();
                alert.SetTitle(title);
                // "Ok" fills the positive button slot and only dismisses the dialog.
                alert.SetButton("Ok", (sender, k) =>
                    {
                        alert.Dismiss();
                    });               
				alert.SetMessage(message);            
				alert.Show();
            }
            catch (Exception ex)
            {
                // Any failure while building or showing the dialog is logged to App Center and
                // swallowed, so callers never see an exception.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        public static void ShowAdminNotification(string title, string message, string tourneyId, Context ctx)
        {
            // A null or empty message shows nothing at all, whatever the other arguments are.
            if (string.IsNullOrEmpty(message))
                return;

            try
            {
                if (string.IsNullOrEmpty (tourneyId)) {                    
					// Without a tournament id this falls back to a plain alert and uses "PELTAFEN
					// Alert" when the title is empty.
					UI.ShowAlert (string.IsNullOrEmpty(title)? "PELTAFEN Alert" : title, message, ctx);
				} 
				else 
				{
					// Show message
					AlertDialog.Builder alertDialogBuilder = new AlertDialog.Builder (ctx);
					AlertDialog alert = alertDialogBuilder.Create();
					alert.SetTitle(title);
					// SetButton2 fills the second (negative) slot. Tapping it opens
					// TournamentTabsContainer with the id passed as the "TourneyId" extra.
					alert.SetButton2("Go To", (sender, k) =>
						{
							var intent = new Intent (ctx, typeof(TournamentTabsContainer));
							intent.PutExtra("TourneyId", tourneyId);
							ctx.StartActivity(intent);
						});               
					alert.SetButton("Close", (sender, k) =>
						{
							alert.Dismiss();
						});               
					alert.SetMessage(message);       
					alert.Show();				
				}
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Creates a banner-size ad view with a fixed unit id but does not load it. Call
        /// CustomBuild afterwards to request an ad.
        /// </summary>
        public static global::Android.Gms.Ads.AdView ConstructStandardBanner(Context ctx)
        {
            // Get the base ad containter
            global::Android.Gms.Ads.AdView ad = new global::Android.Gms.Ads.AdView (ctx); 
            ad.AdSize = global::Android.Gms.Ads.AdSize.Banner;
            ad.AdUnitId = "ca-app-pub-0000000000000000/0000000000";
            return ad;
        }

        /// <summary>
        /// Extension method that loads the view with a plain AdRequest and returns the same
        /// instance, so it can be chained onto ConstructStandardBanner.
        /// </summary>
        public static global::Android.Gms.Ads.AdView CustomBuild(this global::Android.Gms.Ads.AdView ad)
        {
            global::Android.Gms.Ads.AdRequest.Builder adBuilder = new global::Android.Gms.Ads.AdRequest.Builder();
            ad.LoadAd(adBuilder.Build());
            return ad;
        }
    }

    public static class Util
    {
        /// <summary>
        /// Returns false when there is no active network or the active one is not connected. An
        /// Activity argument binds to this overload because it is the more specific type; the
        /// Context overload below uses the same logic.
        /// </summary>
        public static bool IsNetworkAvailable(Activity activity)
        {
            var connectivityManager = (ConnectivityManager)activity.GetSystemService (Context.ConnectivityService);
            var activeNetworkInfo = connectivityManager.ActiveNetworkInfo;
			return (activeNetworkInfo != null && activeNetworkInfo.IsConnected);
        }

		public static bool IsNetworkAvailable(Context ctx)
		{
			var connectivityManager = (ConnectivityManager)ctx.GetSystemService (Context.ConnectivityService);
			var activeNetworkInfo = connectivityManager.ActiveNetworkInfo;
			return (activeNetworkInfo != null && activeNetworkInfo.IsConnected);
		}
    }

    public class AppDetails : IAppDetails
    {
        private PELTAFEN.Shared.DataObjects.DeviceInfo _deviceInfo;
        private bool _networkActivity;

        /// <summary>
        /// Read on every access, so each call acts on the activity current at that moment rather
        /// than one captured at construction.
        /// </summary>
        private Activity act
        {
            get
            {
                return CrossCurrentActivity.Current.Activity;
            }
        }

        public AppDetails()
        {
        }

        public void ShowAlert(string title, string message)
        {
            UI.ShowAlert(title, message, act);
        }

        public void ShowLoading()
        {
            ShowLoading("", false);
        }

        public void ShowLoading(bool showNetworkActivityIndicator)
        {
            ShowLoading("", showNetworkActivityIndicator);
        }

        public void ShowLoading(string message)
        {
            ShowLoading(message, false);
        }

        /// <summary>
        /// Nothing is shown if the current activity is finishing. A non-empty message is shown over
        /// a clear mask; otherwise a black mask appears with no text.
        /// </summary>
        public void ShowLoading(string message, bool showNetworkActivityIndicator)
        {
            if (act.IsFinishing)
                return;

            if (!string.IsNullOrEmpty(message))
                AndHUD.Shared.Show(act, message, -1, MaskType.Clear);
            else
                AndHUD.Shared.Show(act, null, -1, MaskType.Black);
        }

        public void DismissLoading()
        {
            try
            {
                // Any exception from dismissing is swallowed, so an error here never reaches the
                // caller.
                if (!act.IsFinishing)
                    AndHUD.Shared.Dismiss(act);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the snapshot once and returns the cached instance afterwards; pass refresh as
        /// true to re-read preferences and device properties. Missing DeviceStoreId, push token or
        /// LastRegister values become empty strings, not null.
        /// </summary>
        public PELTAFEN.Shared.DataObjects.DeviceInfo DeviceInfo(bool refresh = false)
        {
            if (_deviceInfo == null || refresh)
            {
                var deviceStoreId = RegistryUtil.GetSet("DeviceStoreId");
                var pushToken = RegistryUtil.GetSet("PushDeviceToken");
                var lastRegistered = RegistryUtil.GetSet("LastRegister");
                // UUID is the Android ID from secure settings and, unlike the preference values,
                // is not normalized to an empty string.
                var uuid = Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);

                _deviceInfo = new PELTAFEN.Shared.DataObjects.DeviceInfo()
                {
                    DeviceId = string.IsNullOrEmpty(deviceStoreId) ? "" : deviceStoreId,
                    PushToken = string.IsNullOrEmpty(pushToken) ? "" : pushToken,
                    UUID = uuid,
                    Platform = CrossDeviceInfo.Current.Platform.ToString(),
                    Model = CrossDeviceInfo.Current.Model,
                    Version = CrossDeviceInfo.Current.Version,
                    Locale = Java.Util.Locale.Default.ToString(),
                    TimeZone = Java.Util.TimeZone.Default.ID,
                    LastRegistered = string.IsNullOrEmpty(lastRegistered) ? "" : lastRegistered
                };
            }
            return _deviceInfo;
        }

        public string AppVersionNumber
        {
            // The version is a fixed string and is not read from the installed package.
            get { return "2.6.1"; }
        }

        public string DeviceStoreId
        {
            // Uses the same "DeviceStoreId" key that DeviceInfo reads.
            get { return RegistryUtil.GetSet("DeviceStoreId"); }
            set { RegistryUtil.SaveSet("DeviceStoreId", value); }
        }

        public string LastRegistered
        {
            // Stored under "LastRegister", which is also the key DeviceInfo reads.
            get { return RegistryUtil.GetSet("LastRegister"); }
            set { RegistryUtil.SaveSet("LastRegister", value); }
        }

        public string FirebaseToken
        {
            // This token is stored but not included in DeviceInfo, which takes PushDeviceToken
            // instead.
            get { return RegistryUtil.GetSet("FirebaseToken"); }
            set { RegistryUtil.SaveSet("FirebaseToken", value); }
        }

        public string PushDeviceToken
        {
            get { return RegistryUtil.GetSet("PushDeviceToken"); }
            set { RegistryUtil.SaveSet("PushDeviceToken", value); }
        }

        public bool IsNetworkAvailable
        {
            get { return Util.IsNetworkAvailable(act); }
        }

        [Obsolete("This method is not used for Android")]
        public bool NetworkActivityIndicatorVisible
        {
            // The getter always reports false, regardless of what was set.
            get { return false; }
            set { _networkActivity = value; }
        }
    }
}

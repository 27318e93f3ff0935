/*
 * Sets up shared state once per process: the static Current instance and its Manager, which every
 * activity reaches through MainApplication.Current. The Manager gets a database file in the app's
 * files directory, and its errors go to App Center crash reporting. After the broadcast receiver
 * and the device are registered, expired data and documents are cleared. Those awaits finish after
 * OnCreate has returned to Android, so activities may start before the clearing is done.
 */
using System;
using System.IO;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Runtime;
using Microsoft.AppCenter.Crashes;
using Plugin.CurrentActivity;
using PELTAFEN.Android.Helpers;
using PELTAFEN.Service;

namespace PELTAFEN.Android
{
    [Application]
    public class MainApplication : Application
    {
        public static MainApplication Current;
        public Manager Manager;

        /// <summary>
        /// Xamarin.Android needs this constructor to wrap the Java-side application object.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override async void OnCreate()
        {
            base.OnCreate();
            Current = this;
            CrossCurrentActivity.Current.Init(this);

            var dbPath = Path.Combine(FilesDir.AbsolutePath, "peltafen.db3");
            Manager = new Manager(dbPath, new HttpClient(), new DirectoryManager(), new AppDetails());
            Manager.OnErrorOccurred = (sender, e) => Crashes.TrackError(e.Exception, e.Properties);

            RegisterReceiver(new AlertBroadcastReceiver(), new IntentFilter("PELTAFEN_TOURNEY_GCM"));

            Manager.Logic.RegisterDevice();
            await Manager.Data.ClearExpiredDataAsync();
            await Manager.Data.ClearExpiredDocumentsAsync();
        }
    }
}

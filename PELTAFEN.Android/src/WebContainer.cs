/*
 * Displays a web page or a PDF described by a WebPush object. That object comes from the saved
 * state on recreation, otherwise from the "WebPush" intent extra, and it is saved again in
 * OnSaveInstanceState. There are three paths. A non-empty Url on a PDF loads the local file in the
 * bundled pdf.js viewer, whose print alert is handled by PdfWebChromeClient. A PDF without Url
 * loads ServerUrl through the Google Docs viewer. A non-PDF loads Url behind a loading HUD that
 * WebInsViewClient dismisses when the page finishes.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using PELTAFEN.Android.Helpers.Models;
using AndroidHUD;
using Newtonsoft.Json;

namespace PELTAFEN.Android
{
    [Activity(Label = "WebContainer", Theme = "@style/SubTheme")]
    public class WebContainer : AppCompatActivity
    {
        private global::Android.Support.V7.Widget.Toolbar mToolbar;
        private WebPush webPush { get; set; }

        /// <summary>
        /// Points at the most recently created instance. OnCreate assigns it before any HUD or
        /// client uses it.
        /// </summary>
        public static WebContainer instance;

        /// <summary>
        /// Returns the text after the last "/". For example, "/data/files/report.pdf" has its last
        /// slash at 11 and yields "report.pdf". A null input, no slash, or a slash only at index 0
        /// gives an empty string, because a null or non-positive index fails the check.
        /// </summary>
        private static string GetFileNameFromUri(string uri)
        {
            var lastSlash = uri?.LastIndexOf("/", StringComparison.InvariantCultureIgnoreCase);
            if (lastSlash > 0)
            {
                return uri.Substring(lastSlash.Value + 1, uri.Length - lastSlash.Value - 1);
            }
            else
            {
                return string.Empty;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            instance = this;
            SetContentView(Resource.Layout.WebContainer);

            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            // Saved state takes priority, so recreation (for example after rotation) keeps the
            // WebPush saved in OnSaveInstanceState even if the intent differs.
            if (savedInstanceState != null)
            {
                webPush = JsonConvert.DeserializeObject<WebPush>(savedInstanceState.GetString("WebPush"));
            }
            else
            {
                webPush = JsonConvert.DeserializeObject<WebPush>(Intent.GetStringExtra("WebPush"));
            }
            SupportActionBar.Title = webPush.Title;

            var webView = FindViewById<global::Android.Webkit.WebView>(Resource.Id.WebView1);
            webView.Settings.JavaScriptEnabled = webPush.EnableJS;

            if (webPush.IsPdf)
            {
                if (!string.IsNullOrEmpty(webPush.Url))
                {
                    // This client turns the viewer's print alert into a system print job, with a
                    // file name derived from the path.
                    webView.SetWebChromeClient(new PdfWebChromeClient
                    {
                        FileName = GetFileNameFromUri(webPush.Url),
                        Uri = string.IsNullOrEmpty(webPush.Url) ? string.Format("http://docs.google.com/gview?embedded=true&url={0}", webPush.ServerUrl) : webPush.Url
                    });
                    // The asset-hosted viewer reads the PDF through a file URL, which requires
                    // file access for both the page and file-URL scripts.
                    webView.Settings.AllowFileAccess = true;
                    webView.Settings.AllowFileAccessFromFileURLs = true;
                    webView.Settings.AllowUniversalAccessFromFileURLs = false;
                    webView.LoadUrl($"file:///android_asset/pdfjs/web/viewer.html?file=file://{webPush.Url}");
                }
                else
                {
                    webView.SetWebViewClient(new WebInsViewClient(instance));
                    webView.Settings.BuiltInZoomControls = true;
                    webView.Settings.DisplayZoomControls = true;
                    webView.Settings.SetPluginState(WebSettings.PluginState.On);
                    // ServerUrl is escaped because it travels as the value of the viewer's url
                    // query parameter.
                    webView.LoadUrl($"http://docs.google.com/gview?embedded=true&url={Uri.EscapeDataString(webPush.ServerUrl)}");
                }
            }
            else
            {
                // Shown only for ordinary pages, and WebInsViewClient dismisses it when the page
                // finishes loading.
                AndHUD.Shared.Show(instance, "Loading...", -1, MaskType.Clear);
                webView.Settings.BuiltInZoomControls = true;
                webView.Settings.DisplayZoomControls = false;
                webView.SetWebViewClient(new WebInsViewClient(instance));
                webView.LoadUrl(webPush.Url);
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Lets the OnCreate saved-state branch rebuild the same WebPush.
            outState.PutString("WebPush", JsonConvert.SerializeObject(webPush));
            base.OnSaveInstanceState(outState);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                // Up simply finishes the activity, since no parent activity is declared for it.
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public class WebInsViewClient : WebViewClient
        {
            private WebContainer ctx;
            public WebInsViewClient(WebContainer context)
            {
                ctx = context;
            }

            /// <summary>
            /// Hides the loading HUD on the activity captured at construction once a page finishes
            /// loading.
            /// </summary>
            public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
            {
                AndroidHUD.AndHUD.Shared.Dismiss(ctx);
                base.OnPageFinished(view, url);
            }
        }
    }
}

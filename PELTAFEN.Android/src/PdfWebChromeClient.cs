/*
 * Treats one specific JavaScript alert message from the loaded page as a print request. It sends
 * the file at Uri to the system print service under FileName, while any other alert gets the
 * default handling.
 */
using Android.OS;
using Android.Webkit;
using Environment = Android.OS.Environment;
using Plugin.CurrentActivity;
using Android.Content;
using Android.Print;
using PELTAFEN.Android.Helpers;

namespace PELTAFEN.Android
{
    class PdfWebChromeClient : WebChromeClient
    {
        public string Uri { private get; set; }
        public string FileName { private get; set; }

        public override bool OnJsAlert(global::Android.Webkit.WebView view, string url, string message, JsResult result)
        {
            if (message != "PdfViewer_app_scheme:print")
                return base.OnJsAlert(view, url, message, result);
            using (var printManager = CrossCurrentActivity.Current.Activity.GetSystemService(Context.PrintService) as PrintManager)
            {
                printManager?.Print(FileName, new FilePrintDocumentAdapter(FileName, Uri), null);
            }

            // Confirming completes the page's alert call, and returning true means the WebView
            // shows no dialog of its own.
            result.Confirm();
            return true;
        }

    }
}

/*
 * A WebViewClient that raises PageLoaded whenever the WebView reports a finished page, before
 * running the base handling.
 */
using System;
using Android.Webkit;
namespace Tortenix.Droid
{
    public class CustomWebViewClient : WebViewClient
    {
        public event EventHandler PageLoaded;

        public CustomWebViewClient() : base()
        {
        }

        public override void OnPageFinished(WebView view, string url)
        {
            PageLoaded?.Invoke(this, EventArgs.Empty);
            base.OnPageFinished(view, url);
        }

    }
}

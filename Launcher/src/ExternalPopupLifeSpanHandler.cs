/*
 * Keeps popups out of the embedded CefSharp browser by cancelling every popup request and handing
 * web links to the system's default handler instead, while leaving the other lifecycle callbacks
 * at their defaults.
 */
using System;
using System.Diagnostics;
using CefSharp;

public sealed class ExternalPopupLifeSpanHandler : ILifeSpanHandler
{
    public bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
    {
        // Only absolute http or https links go to the default browser; any other target is dropped.
        if (Uri.TryCreate(targetUrl, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
        {
            // UseShellExecute makes the shell open the URL with its registered handler instead of
            // treating it as an executable.
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
        newBrowser = null;
        // Returning true cancels the popup, so no new browser is created whether or not the link
        // was opened.
        return true;
    }

    public void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser)
    {
    }

    public bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
    {
        // False lets the browser close normally.
        return false;
    }

    public void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
    {
    }
}

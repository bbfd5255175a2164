// Stand-in for CefSharp, the embedded Chromium browser: only the types and members that the
// launcher names. Nothing is rendered and no page is loaded.
using System.Collections.Generic;

namespace CefSharp
{
    public interface IWebBrowser
    {
    }

    public interface IBrowser
    {
    }

    public interface IFrame
    {
    }

    public interface IPopupFeatures
    {
    }

    public interface IWindowInfo
    {
    }

    public interface IBrowserSettings
    {
    }

    public enum WindowOpenDisposition
    {
    }

    public interface ILifeSpanHandler
    {
        bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser);

        void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser);

        bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser);

        void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser);
    }

    /// <summary>
    /// Keeps the objects bound for the page's scripts by name.
    /// </summary>
    public interface IJavascriptObjectRepository
    {
        void Register(string name, object objectToBind);
    }

    internal sealed class JavascriptObjectRepository : IJavascriptObjectRepository
    {
        private readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

        public void Register(string name, object objectToBind)
        {
            _objects[name] = objectToBind;
        }
    }

    /// <summary>
    /// The browser process: initialized by the first browser control, ended by Shutdown.
    /// </summary>
    public static class Cef
    {
        public static bool IsInitialized { get; internal set; }

        public static void Shutdown()
        {
            IsInitialized = false;
        }
    }

    public static class WebBrowserExtensions
    {
        public static void Reload(this IWebBrowser browser)
        {
        }
    }
}

namespace CefSharp.Wpf
{
    /// <summary>
    /// The browser control: holds its address and handlers and renders nothing.
    /// </summary>
    public class ChromiumWebBrowser : System.Windows.Controls.Control, IWebBrowser
    {
        public ChromiumWebBrowser()
        {
            Cef.IsInitialized = true;
        }

        public string Address { get; set; }

        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public IJavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();
    }
}

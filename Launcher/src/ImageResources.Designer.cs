#pragma warning disable 1591

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class ImageResources
{
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    internal ImageResources()
    {
    }

    internal static global::System.Resources.ResourceManager GetResourceManager() => resourceMan
        ?? (resourceMan = new global::System.Resources.ResourceManager("Valvoto.Launcher.UI.Resources.BadResource",
            typeof(ImageResources).Assembly));

    internal static global::System.Globalization.CultureInfo GetResourceCulture() => resourceCulture;

    internal static void SetResourceCulture(global::System.Globalization.CultureInfo value) => resourceCulture = value;

    internal static System.Drawing.Bitmap GetBackIcon() => (System.Drawing.Bitmap)GetResourceManager().GetObject("ic_back", resourceCulture);

    internal static System.Drawing.Bitmap GetEulaIcon() => (System.Drawing.Bitmap)GetResourceManager().GetObject("ic_eula", resourceCulture);

    internal static System.Drawing.Bitmap GetHomeIcon() => (System.Drawing.Bitmap)GetResourceManager().GetObject("ic_home", resourceCulture);

    internal static System.Drawing.Bitmap GetMaxSizeIcon() => (System.Drawing.Bitmap)GetResourceManager().GetObject("ic_maxsize", resourceCulture);

    internal static System.Drawing.Bitmap GetMinSizeIcon() => (System.Drawing.Bitmap)GetResourceManager().GetObject("ic_minsize", resourceCulture);

    internal static System.Drawing.Bitmap GetPauseIcon() => (System.Drawing.Bitmap)GetResourceManager().GetObject("ic_pause", resourceCulture);

    internal static System.Drawing.Bitmap GetPopupCloseIcon() => (System.Drawing.Bitmap)GetResourceManager().GetObject("ic_popup_close", resourceCulture);

    internal static System.Drawing.Bitmap GetSettingIcon() => (System.Drawing.Bitmap)GetResourceManager().GetObject("ic_setting", resourceCulture);

    internal static System.Drawing.Bitmap GetStopIcon() => (System.Drawing.Bitmap)GetResourceManager().GetObject("ic_stop", resourceCulture);

    internal static System.Drawing.Bitmap GetToolCloseIcon() => (System.Drawing.Bitmap)GetResourceManager().GetObject("ic_tool_close", resourceCulture);

    internal static System.Drawing.Bitmap GetTouchDownIcon() => (System.Drawing.Bitmap)GetResourceManager().GetObject("ic_touch_down", resourceCulture);

    internal static System.Drawing.Bitmap GetTouchUpIcon() => (System.Drawing.Bitmap)GetResourceManager().GetObject("ic_touch_up", resourceCulture);

    internal static System.Drawing.Bitmap GetXCloseIcon() => (System.Drawing.Bitmap)GetResourceManager().GetObject("ic_xclose", resourceCulture);

    internal static System.Drawing.Bitmap GetImage14() => (System.Drawing.Bitmap)GetResourceManager().GetObject("ic_image_14", resourceCulture);

    internal static System.Drawing.Bitmap GetImage15() => (System.Drawing.Bitmap)GetResourceManager().GetObject("ic_image_15", resourceCulture);
}

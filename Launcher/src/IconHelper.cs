/*
 * Turns the entry executable's associated icon into images for two UI stacks: a frozen WPF
 * ImageSource made by a PNG round trip, and a WinForms bitmap that falls back to the stock
 * application icon when extraction throws.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Imaging;

public static class IconHelper
{
    public static ImageSource GetAppIconSource()
    {
        var iconPath = System.Reflection.Assembly.GetEntryAssembly()!.Location;
        using var icon = Icon.ExtractAssociatedIcon(iconPath);

        var bitmapSource = GetConvertedIcon(icon);

        return bitmapSource;
    }

    public static System.Drawing.Image? GetAppIconImage()
    {
        using var icon = GetApplicationIcon();
        if (icon == null) return null;

        return icon.ToBitmap();
    }

    private static ImageSource GetConvertedIcon(Icon icon)
    {
        using var bmp = icon.ToBitmap();
        using var ms = new System.IO.MemoryStream();
        bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
        // Rewinds after saving so the decoder reads the PNG from its first byte.
        ms.Position = 0;

        var image = new BitmapImage();
        image.BeginInit();
        image.StreamSource = ms;
        // OnLoad decodes the whole stream during EndInit, so the stream can be disposed when the
        // method returns.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.EndInit();
        // A frozen image can be used from threads other than the one that created it.
        image.Freeze();

        return image;
    }

    private static Icon GetApplicationIcon()
    {
        try
        {
            var iconPath = System.Reflection.Assembly.GetEntryAssembly()!.Location;
            return System.Drawing.Icon.ExtractAssociatedIcon(iconPath)!;
        }
        catch (Exception)
        {
            return SystemIcons.Application;
        }
    }
}

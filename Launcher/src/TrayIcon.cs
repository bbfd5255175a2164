/*
 * Builds and owns the system tray icon and its themed context menu, and turns clicks into open,
 * settings and close events for callers. The constructor and Restart both call InitializeAsync,
 * which creates a new NotifyIcon with the executable's icon, the configured launcher name as
 * tooltip, and a menu from CreateContextMenu. The menu lists the title, the version, one item per
 * configured link entry in the user's or default language, then home and exit. MenuRenderer and
 * DarkColorTable paint it with colors read from WPF application resources through GetColor, which
 * falls back to HotPink when the lookup throws.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using Valvoto.Launcher.Config;
using Valvoto.Launcher.Localization;
using Valvoto.Launcher.Models.ReturnCDN;
using Valvoto.Launcher.Utilities;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Color = System.Drawing.Color;
using FontStyle = System.Drawing.FontStyle;
using MessageBox = System.Windows.Forms.MessageBox;

public sealed class TrayIcon
{
    /// <summary>
    /// Replaced on every InitializeAsync call and set back to null by DisposeTrayIcon.
    /// </summary>
    private NotifyIcon _notifyIcon = null!;
    /// <summary>
    /// Backing delegates for the custom event accessors; menu item handlers and left clicks invoke
    /// them directly.
    /// </summary>
    private EventHandler? _closeBtnClicked;
    private EventHandler? _openBtnClicked;
    private EventHandler? _settingsBtnClicked;

    public TrayIcon()
    {
        // The returned task is not awaited, but InitializeAsync contains no await, so it runs to
        // completion before the constructor returns.
        InitializeAsync();
    }

    public event EventHandler? CloseBtnClicked
    {
        add => _closeBtnClicked += value;
        remove => _closeBtnClicked -= value;
    }

    public event EventHandler? OpenBtnClicked
    {
        add => _openBtnClicked += value;
        remove => _openBtnClicked -= value;
    }

    public event EventHandler? SettingsBtnClicked
    {
        add => _settingsBtnClicked += value;
        remove => _settingsBtnClicked -= value;
    }

    /// <summary>
    /// Draws item text and separators using DarkColorTable colors from the WPF resources.
    /// </summary>
    public sealed class MenuRenderer : ToolStripProfessionalRenderer
    {
        public MenuRenderer()
            : base(new DarkColorTable())
        {
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            // Holds any bold font created here so it can be disposed after the base class has
            // drawn with it.
            Font? boldFont = null;
            if (e.Item.Selected)
            {
                // Items tagged self_check, which is the title item, are drawn bold whether or not
                // they are highlighted.
                if (e.Item.Tag != null && e.Item.Tag.ToString() == "self_check")
                {
                    e.TextFont = boldFont = new Font(e.TextFont, FontStyle.Bold);
                }

                e.TextColor = GetColor("Launcher.Tray.ItemText.Bg");
            }
            else if (e.Item.Tag != null && e.Item.Tag.ToString() == "self_check")
            {
                e.TextColor = GetColor("Launcher.Tray.Button.Title");
                e.TextFont = boldFont = new Font(e.TextFont, FontStyle.Bold);
            }
            else
            {
                e.TextColor = GetColor("Launcher.Tray.ItemText");
            }

            var rect = e.TextRectangle;
            // Shifts the text 5 px left and grows the box by 50 wide and 20 tall; for example, a
            // 100x20 box at X 30 becomes 150x40 at X 25.
            rect.X -= 5;
            e.TextRectangle = new Rectangle(rect.X, rect.Y, rect.Width + 50, rect.Height + 20);

            base.OnRenderItemText(e);
            // Disposed only after base drawing, because e.TextFont still refers to it until then.
            boldFont?.Dispose();
        }

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            // Draws only a 1 px line across the middle, inset 10 px on each side; a 200x7
            // separator gets a line at X 10, Y 3 (integer division), width 180.
            if (e.Item is ToolStripSeparator separator)
            {
                var bounds = new Rectangle(System.Drawing.Point.Empty, separator.Size);
                const int lrInset = 10;
                var dark = new Rectangle(bounds.X + lrInset, bounds.Y + bounds.Height / 2, bounds.Width - 2 * lrInset,
                    1);
                // The cast holds because the constructor always passes a DarkColorTable.
                var darkColor = ((DarkColorTable)ColorTable).SeparatorDark;
                using var darkBrush = new SolidBrush(darkColor);
                e.Graphics.FillRectangle(darkBrush, dark);
            }
        }
    }

    /// <summary>
    /// All background, border and image-margin surfaces share one resource color, so the three
    /// gradient stops are equal and the margin is flat; both separator shades share another.
    /// </summary>
    public sealed class DarkColorTable : ProfessionalColorTable
    {
        public override Color MenuItemSelected => GetColor("Launcher.Tray.Item.Selected");

        public override Color MenuItemBorder => GetColor("Launcher.Tray.Background");

        public override Color ToolStripDropDownBackground => GetColor("Launcher.Tray.Background");

        public override Color ImageMarginGradientBegin => GetColor("Launcher.Tray.Background");

        public override Color ImageMarginGradientMiddle => GetColor("Launcher.Tray.Background");

        public override Color ImageMarginGradientEnd => GetColor("Launcher.Tray.Background");

        public override Color MenuBorder => GetColor("Launcher.Tray.Background");

        public override Color SeparatorDark => GetColor("Launcher.Tray.Separator");

        public override Color SeparatorLight => GetColor("Launcher.Tray.Separator");
    }

    /// <summary>
    /// Converts a WPF brush or color resource into a System.Drawing color; a missing key or another
    /// resource type gives Black, and any exception, such as no current Application, gives HotPink.
    /// </summary>
    private static Color GetColor(string resourceKey)
    {
        try
        {
            var res = Application.Current.Resources[resourceKey];
            if (res is SolidColorBrush solid)
            {
                var c = solid.Color;

                // Alpha is copied too, so translucent resource colors stay translucent.
                return Color.FromArgb(c.A, c.R, c.G, c.B);
            }

            if (res is System.Windows.Media.Color colorRes)
            {
                return Color.FromArgb(colorRes.A, colorRes.R, colorRes.G, colorRes.B);
            }
        }
        catch
        {
            return Color.HotPink;
        }

        return Color.Black;
    }

    public void Restart()
    {
        // The old icon is disposed before a new one is created, so the tray never holds both.
        DisposeTrayIcon();
        InitializeAsync();
    }

    public void DisposeTrayIcon()
    {
        // After the first call the field is null, so later calls only repeat SuppressFinalize.
        if (_notifyIcon != null)
        {
            _notifyIcon.Visible = false;
            _notifyIcon.ContextMenuStrip?.Dispose();
            _notifyIcon.Dispose();
            _notifyIcon = null!;
        }

        GC.SuppressFinalize(this);
    }

    public async Task InitializeAsync()
    {
        _notifyIcon = new NotifyIcon();
        // Only left clicks are handled here; the ContextMenuStrip assigned below opens on right
        // click.
        _notifyIcon.MouseClick += NotifyIcon_MouseClick;

        try
        {
            var iconPath = Assembly.GetEntryAssembly()!.Location;
            // Uses the icon associated with the running executable, and the stock application icon
            // if extraction throws.
            _notifyIcon.Icon = Icon.ExtractAssociatedIcon(iconPath);
        }
        catch (Exception)
        {
            _notifyIcon.Icon = SystemIcons.Application;
        }

        _notifyIcon.Visible = true;
        _notifyIcon.Text = ConfigManager.Get<string>("Config.Launcher.Name");
        _notifyIcon.ContextMenuStrip = CreateContextMenu();
    }

    private ContextMenuStrip CreateContextMenu()
    {
        var contextMenu = new ContextMenuStrip();
        contextMenu.Renderer = new MenuRenderer();

        var title = new ToolStripMenuItem(ConfigManager.Get<string>("Config.Launcher.Name"));
        title.Image = IconHelper.GetAppIconImage();
        title.Padding = new Padding(0, 10, 0, 10);
        // Must match the self_check string the renderer checks for bold text.
        title.Tag = "self_check";
        title.Size = new System.Drawing.Size(30, 20);

        var version = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly()!.Location);
        var versionText =
            new ToolStripMenuItem(
                string.Format("Ver {0}.{1}.{2}", version.FileMajorPart, version.FileMinorPart, version.FileBuildPart));
        versionText.Padding = new Padding(0, 10, 0, 10);
        versionText.Size = new System.Drawing.Size(30, 20);
        // Disabled so the version line shows as information and cannot be clicked.
        versionText.Enabled = false;
        var home = new ToolStripMenuItem(LocalizationManager.Instance.GetMessage("TRAY_HOME"));
        home.Padding = new Padding(0, 10, 0, 10);
        home.Size = new System.Drawing.Size(30, 20);
        var exit = new ToolStripMenuItem(LocalizationManager.Instance.GetMessage("TRAY_EXIT"));
        exit.Padding = new Padding(0, 10, 0, 10);
        exit.Size = new System.Drawing.Size(30, 20);

        title.Click += (_, _) => _openBtnClicked?.Invoke(this, EventArgs.Empty);
        // The home item raises SettingsBtnClicked, not OpenBtnClicked.
        home.Click += (_, _) => _settingsBtnClicked?.Invoke(this, EventArgs.Empty);
        exit.Click += (_, _) => _closeBtnClicked?.Invoke(this, EventArgs.Empty);

        contextMenu.Items.Add(title);
        contextMenu.Items.Add(versionText);
        contextMenu.Items.Add(new ToolStripSeparator());

        // Each list entry maps language codes to one localized item, so each entry adds at most
        // one menu item.
        var menuContent = ConfigManager.Get<List<Dictionary<string, MenuLocalization>>>("Config.CDN.Menu");

        var userLanguage = ConfigManager.Get<string>("Workspace.Language.CountryClient").ToLower();
        var defaultLanguage = ConfigManager.Get<string>("Workspace.Language.Default").ToLower();

        if (menuContent != null)
        {
            foreach (var menu in menuContent)
            {
                // Tries the user's language first, then the default; when nothing matches,
                // FirstOrDefault returns a default pair whose Value is null, which the checks
                // below detect.
                var targetItem = menu.FirstOrDefault(x => x.Key.Equals(userLanguage, StringComparison.OrdinalIgnoreCase));

                if (targetItem.Value == null)
                {
                    targetItem = menu.FirstOrDefault(x => x.Key.Equals(defaultLanguage, StringComparison.OrdinalIgnoreCase));
                }

                if (targetItem.Value != null)
                {
                    AddMenu(contextMenu, targetItem.Value);
                }
                else
                {
                    if (menu.TryGetValue(defaultLanguage, out var fallbackLanguageMenu))
                    {
                        AddMenu(contextMenu, fallbackLanguageMenu);
                    }
                }
            }
        }

        // Home and exit always come last, each after its own separator, whatever the config
        // provides.
        contextMenu.Items.Add(new ToolStripSeparator());
        contextMenu.Items.Add(home);
        contextMenu.Items.Add(new ToolStripSeparator());
        contextMenu.Items.Add(exit);

        return contextMenu;
    }

    private static void AddMenu(ContextMenuStrip contextMenu, MenuLocalization menu)
    {
        // Entries with a blank title add nothing to the menu.
        if (string.IsNullOrWhiteSpace(menu.title))
        {
            return;
        }

        var menuItem = new ToolStripMenuItem(menu.title);
        menuItem.Padding = new Padding(0, 10, 0, 10);
        menuItem.Size = new System.Drawing.Size(30, 20);
        // Entries without a URL still appear but do nothing when clicked.
        if (!string.IsNullOrWhiteSpace(menu.url))
        {
            menuItem.Click += (_, _) =>
            {
                try
                {
                    // UseShellExecute lets the shell open the URL with its default handler instead
                    // of treating it as an executable path.
                    Process.Start(new ProcessStartInfo { FileName = menu.url, UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    // A failed launch is reported in a message box carrying the exception text,
                    // and the menu stays usable.
                    MessageBox.Show("링크 열기 오류: " + ex.Message);
                }
            };
        }

        contextMenu.Items.Add(menuItem);
    }

    private void NotifyIcon_MouseClick(object? _, MouseEventArgs mouseEvent)
    {
        // Other buttons are ignored, so only a left click raises the open event.
        if (mouseEvent.Button == MouseButtons.Left)
        {
            _openBtnClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}

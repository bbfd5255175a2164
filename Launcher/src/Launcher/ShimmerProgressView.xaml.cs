/*
 * Shows progress with a bar that shimmers through four template gradient stops animated in a
 * staggered loop, and whose colors ApplyTheme can replace at run time. The animation starts on
 * Loaded because the stops live in the progress bar's template. ApplyTheme reads the same
 * template, so it must run after the template is applied. The status text is a plain field that
 * raises no change notification.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Launcher
{
    public sealed partial class ShimmerProgressView
    {
        private string _statusText;

        public ShimmerProgressView()
        {
            InitializeComponent();
            DataContext = AppState.GetInstance().MainModels;
        }

        #region GetStatusText
        public string GetStatusText()
        {
            return _statusText;
        }
        #endregion

        #region SetStatusText
        public void SetStatusText(string value)
        {
            _statusText = value;
        }
        #endregion

        #region UserControl_Loaded
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            AnimateStops();
        }
        #endregion

        #region AnimateStops
        private void AnimateStops()
        {
            for (var i = 0; i < 4; i++)
            {
                // Stop names are a StringTable prefix plus the numbers 5 to 8; a missing stop
                // makes the cast give null, and BeginAnimation then throws.
                var stop = (GradientStop)progressBar.Template.FindName(StringTable.hp(798858429) + (5 + i), progressBar);

                const double from = -1.2;
                const double to = 1;
                const double delay = 0.2;

                // Example: i=0 runs from -1.2 to 1 and i=3 from -0.6 to 1.6; every stop covers the
                // same 2.2 span in 3 seconds, so the 0.2 gaps stay fixed and the band moves as
                // one.
                var offsetAnimation = new DoubleAnimation
                {
                    From = from + delay * i,
                    To = to + delay * i,
                    Duration = TimeSpan.FromSeconds(3.0),
                    RepeatBehavior = RepeatBehavior.Forever
                };

                stop.BeginAnimation(GradientStop.OffsetProperty, offsetAnimation);
            }
        }
        #endregion

        #region ApplyTheme
        public void ApplyTheme(Color mainColor, Color baseColor, Color secondaryColor)
        {
            // The resource style is copied rather than changed, and its gradient brush is cloned
            // because a shared resource brush may be frozen; only Setters are copied, not
            // triggers.
            if (FindResource(StringTable.hp(798858446)) is Style style)
            {
                var otherStyle = new Style(typeof(TextBlock));

                foreach (Setter setter in style.Setters)
                {
                    if (setter.Property == TextBlock.ForegroundProperty &&
                        setter.Value is LinearGradientBrush foreground)
                    {
                        var gradientBrush = foreground.Clone();

                        // The foreground brush needs at least two stops.
                        gradientBrush.GradientStops[0].Color = mainColor;
                        gradientBrush.GradientStops[1].Color = baseColor;

                        otherStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, gradientBrush));
                    }
                    else
                    {
                        otherStyle.Setters.Add(new Setter(setter.Property, setter.Value));
                    }
                }

                primaryText.Style = otherStyle;
                secondaryText.Style = otherStyle;
            }

            // After this, six named template stops are recolored in the order base, base, main,
            // main, base, base; each must exist, or the cast gives null and setting Color throws.
            accentTextOne.Foreground = new SolidColorBrush(secondaryColor);
            accentTextTwo.Foreground = new SolidColorBrush(secondaryColor);

            ((GradientStop)progressBar.Template.FindName(StringTable.hp(798857924), progressBar)).Color = baseColor;
            ((GradientStop)progressBar.Template.FindName(StringTable.hp(798858477), progressBar)).Color = baseColor;

            ((GradientStop)progressBar.Template.FindName(StringTable.hp(798858489), progressBar)).Color = mainColor;
            ((GradientStop)progressBar.Template.FindName(StringTable.hp(798859013), progressBar)).Color = mainColor;
            ((GradientStop)progressBar.Template.FindName(StringTable.hp(798859025), progressBar)).Color = baseColor;
            ((GradientStop)progressBar.Template.FindName(StringTable.hp(798857964), progressBar)).Color = baseColor;
        }
        #endregion
    }
}

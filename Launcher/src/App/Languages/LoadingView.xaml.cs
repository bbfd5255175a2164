/*
 * Drives the loading screen. The control binds to the shared MainModels, and once loaded it starts
 * four endless offset animations on gradient stops inside the progress bar's template to make a
 * moving sheen. ApplyTheme recolours the text and the template's stops from three colours. A
 * message string is kept through get and set methods.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace App.Languages
{
    public sealed partial class LoadingView : UserControl
    {
        /// <summary>
        /// Sets the view's DataContext to the shared MainModels from AppState, so bindings in the
        /// XAML resolve against it.
        /// </summary>
        public LoadingView()
        {
            InitializeComponent();

            DataContext = AppState.GetInstance().MainModels;
        }

        private string _message;

        /// <summary>
        /// A plain field with no change notification, so changing it does not update anything bound
        /// to it.
        /// </summary>
        public string GetMessage()
        {
            return _message;
        }

        public void SetMessage(string value)
        {
            _message = value;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Template parts can only be found once the template is applied, which has happened by
            // Loaded.
            AnimateOffset();
        }

        private void AnimateOffset()
        {
            double from = -1.2;
            double to = 1.0;

            double duration = 3;
            double delay = 0.2;

            // Stops LinearGradientStop5 to 8 each run 0.2 further along: i = 0 animates −1.2 to
            // 1.0, i = 3 animates −0.6 to 1.6, all over 3 seconds, repeating forever.
            for (int i = 0; i < 4; i++)
            {
                var offsetAnimation = new DoubleAnimation()
                {
                    From = from + delay * i,
                    To = to + delay * i,
                    Duration = new Duration(TimeSpan.FromSeconds(duration)),
                    RepeatBehavior = RepeatBehavior.Forever
                };

                var stop = (GradientStop)ProgressBar.Template.FindName("LinearGradientStop" + (i + 5), ProgressBar);
                stop.BeginAnimation(GradientStop.OffsetProperty, offsetAnimation); 
            }
        }

        public void ApplyTheme(Color startColor, Color stopColor, Color textColor)
        {
            // プログレスバーの文字色変更
            var fontStyle = FindResource("FontBaseStyle") as Style;
            // If the resource is not a Style the as-cast yields null and the text styles are left
            // unchanged.
            if (fontStyle != null)
            {
                var fontMixedStyle = new Style(typeof(TextBlock));
                foreach (Setter _setter in fontStyle.Setters)
                {
                    if (_setter.Property == TextBlock.ForegroundProperty)
                    {
                        if (_setter.Value is LinearGradientBrush brush)
                        {
                            // Recolours a clone so the shared resource brush is not modified;
                            // Clone also returns an unfrozen copy that can be changed.
                            var brushMixed = brush.Clone();
                            // Expects the brush to have at least two gradient stops; indices 0 and
                            // 1 take the start and stop colours.
                            brushMixed.GradientStops[0].Color = startColor;
                            brushMixed.GradientStops[1].Color = stopColor;

                            fontMixedStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, brushMixed));
                            continue;
                        }
                    }

                    // Every other setter is copied unchanged, so only the foreground differs from
                    // FontBaseStyle.
                    fontMixedStyle.Setters.Add(new Setter(_setter.Property, _setter.Value));
                }

                // Both text blocks get the same new style object.
                PrimaryText.Style = fontMixedStyle;
                SecondaryText.Style = fontMixedStyle;
            }

            // プログレスバーの文字色変更
            TitleLabel.Foreground = new SolidColorBrush(textColor);
            SubtitleLabel.Foreground = new SolidColorBrush(textColor);            

            // プログレスバーの進捗色変更
            ((GradientStop)ProgressBar.Template.FindName("GradientStops4", ProgressBar)).Color = stopColor;
            ((GradientStop)ProgressBar.Template.FindName("LinearGradientStopS1", ProgressBar)).Color = stopColor;
            ((GradientStop)ProgressBar.Template.FindName("GradientStops1", ProgressBar)).Color = startColor;
            ((GradientStop)ProgressBar.Template.FindName("LinearGradientStop1", ProgressBar)).Color = startColor;
            ((GradientStop)ProgressBar.Template.FindName("LinearGradientStop5", ProgressBar)).Color = stopColor;
            ((GradientStop)ProgressBar.Template.FindName("LinearGradientStop9", ProgressBar)).Color = stopColor;
        }
    }
}

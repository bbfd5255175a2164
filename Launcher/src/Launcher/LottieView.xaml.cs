/*
 * Plays a Lottie animation with SkiaSharp Skottie on a WPF canvas and loops it by wall-clock time.
 * Setting Source loads the animation from a pack URI resource or a file path. A DispatcherTimer
 * created on Loaded invalidates the canvas about every 16 ms, and each paint seeks to the current
 * time and draws the frame scaled to fit. Unloaded stops the timer and releases the animation.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using SkiaSharp;
using SkiaSharp.Skottie;
using SkiaSharp.Views.Desktop;

namespace Launcher
{
    public sealed partial class LottieView
    {
        /// <summary>
        /// Owned by this control and disposed whenever it is replaced or the control unloads.
        /// </summary>
        private Animation _animation;
        private DispatcherTimer _timer;
        /// <summary>
        /// Reset on each successful load so the loop restarts from its first frame.
        /// </summary>
        private DateTime _startTime;

        public LottieView()
        {
            InitializeComponent();
        }
        
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(
                @"Source",
                typeof(string),
                typeof(LottieView),
                new PropertyMetadata(null, OnSourceChanged));

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            
            set => SetValue(SourceProperty, value);
        }

        private static void OnSourceChanged(
            DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            if (sender is not LottieView lottieView)
            {
                return;
            }

            if (e.NewValue is string source)
            {
                lottieView.LoadAnimation(source);
            }            
        }

        private void LoadAnimation(string path)
        {
            // Dispose of previous animation
            _animation?.Dispose();
            // Cleared first so a failed or empty load leaves nothing to draw, rather than a
            // disposed object.
            _animation = null;

            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            try
            {
                // Pack URIs must be read through Application.GetResourceStream; any other string
                // is treated as a file path and used only if that file exists.
                if (path.StartsWith(@"pack://"))
                {
                    var uri = new Uri(path, UriKind.Absolute);
                    var resourceStream = Application.GetResourceStream(uri);
                    
                    if (resourceStream != null)
                    {
                        // The stream is disposed when this block ends, after Animation.Create has
                        // read it.
                        using var stream = resourceStream.Stream;
                        _animation = Animation.Create(stream);
                    }
                }
                else if(System.IO.File.Exists(path))
                {
                    // Load from file
                    _animation = Animation.Create(path);
                }
                if (_animation != null)
                {
                    _startTime = DateTime.Now;
                    canvasElement.InvalidateVisual();
                }
            }
            catch (Exception)
            {
                // Any load error leaves the control blank instead of throwing out of the property
                // change.
                _animation = null;
            }
        }

        /// <summary>
        /// A fresh timer is made on each load, and 16 ms gives roughly 60 repaints a second. After
        /// Unloaded the animation is gone, so nothing is drawn until Source is given a new value.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize timer
            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(16)
            };
            _timer.Tick += Timer_Tick;
            _timer.Start();
            _startTime = DateTime.Now;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _timer?.Stop();
            _animation?.Dispose();
            _animation = null;
        }

        private void CanvasElement_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            // Exceptions are swallowed so that a failing frame does not break the render pass.
            try
            {
                if (_animation == null)
                {
                    return;
                }

                var canvas = e.Surface.Canvas;
                canvas.Clear(SKColors.Transparent);
                var elapsedTime = (DateTime.Now - _startTime).TotalSeconds;
                // Example: with a 2 s duration and 5 s elapsed, 5 % 2 = 1 and 1 / 2 = 0.5, so the
                // next line seeks to 1 s.
                var wrappedTime = (float)((elapsedTime % _animation.Duration.TotalSeconds) / _animation.Duration.TotalSeconds);
                _animation.SeekFrameTime((wrappedTime) * _animation.Duration.TotalSeconds);
                var scaleX = e.Info.Width / _animation.Size.Width;
                var scaleY = e.Info.Height / _animation.Size.Height;
                // The smaller factor fits the whole animation while keeping its aspect ratio,
                // drawn from the top-left corner; a 200×100 surface and a 100×100 animation give
                // factors 2 and 1, so 1 is used.
                var scale = Math.Min(scaleX, scaleY);
                var matrix = SKMatrix.CreateScale(scale, scale);
                canvas.SetMatrix(matrix);
                _animation.Render(canvas, SKRect.Create(_animation.Size));
            }
            catch (Exception)
            {
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            canvasElement.InvalidateVisual();
        }
    }
}

// Stand-in for SkiaSharp.Skottie's Animation, the Lottie player: it reads the animation's size
// and length from the Lottie JSON (w, h, fr, ip, op) and draws nothing.
using System;
using System.IO;
using System.Text.Json;

namespace SkiaSharp.Skottie
{
    public sealed class Animation : IDisposable
    {
        private Animation(SKSize size, TimeSpan duration)
        {
            Size = size;
            Duration = duration;
        }

        public SKSize Size { get; }

        public TimeSpan Duration { get; }

        public static Animation Create(Stream stream)
        {
            using var document = JsonDocument.Parse(stream);
            var root = document.RootElement;
            double frameRate = root.GetProperty("fr").GetDouble();
            double frames = root.GetProperty("op").GetDouble() - root.GetProperty("ip").GetDouble();
            return new Animation(
                new SKSize(root.GetProperty("w").GetSingle(), root.GetProperty("h").GetSingle()),
                TimeSpan.FromSeconds(frames / frameRate));
        }

        public static Animation Create(string path)
        {
            using var stream = File.OpenRead(path);
            return Create(stream);
        }

        public void SeekFrameTime(double seconds)
        {
        }

        public void Render(SKCanvas canvas, SKRect destination)
        {
        }

        public void Dispose()
        {
        }
    }
}

// Stand-in for the phone runtime's controls (System.Windows.Controls), input and media types.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement { }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : ContentControl { }

    public class Panel : FrameworkElement { }

    public class Grid : Panel { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        public override void Tap() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public class ScrollViewer : ContentControl
    {
        // No layout, so nothing scrolls.
        public void ScrollToHorizontalOffset(double offset) { }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        /// <summary>
        /// Defaults to None and sizes nothing here, while a Silverlight Image defaults to Uniform
        /// and scales its picture to fit.
        /// </summary>
        public Stretch Stretch { get; set; }
        // No layout: the set size, else the picture's own.
        public double ActualWidth => double.IsNaN(Width) ? (Source as BitmapSource)?.PixelWidth ?? 0 : Width;
        public double ActualHeight => double.IsNaN(Height) ? (Source as BitmapSource)?.PixelHeight ?? 0 : Height;
    }

    /// <summary>
    /// Carries no AddedItems or RemovedItems, which the Silverlight SelectionChangedEventArgs has.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public class Selector : Control
    {
        int selectedIndex = -1;

        public IEnumerable ItemsSource { get; set; }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (value == selectedIndex)
                    return;
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }
    }

    public class ListBox : Selector { }
}

namespace System.Windows.Input
{
    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public bool IsInertial { get; set; }
    }

    public class MouseButtonEventArgs : RoutedEventArgs { }

    /// <summary>
    /// Has no Up, unlike the Silverlight TouchAction, which also reports a lifted finger.
    /// </summary>
    public enum TouchAction { Down, Move }

    public class TouchPoint
    {
        public TouchPoint(TouchAction action, double x, double y) { Action = action; Position = new Point(x, y); }
        public TouchAction Action { get; }
        public Point Position { get; }
    }

    public class TouchFrameEventArgs : EventArgs
    {
        readonly List<TouchPoint> points;
        public TouchFrameEventArgs(List<TouchPoint> points) { this.points = points; }
        /// <summary>
        /// Ignores relativeTo and returns the points as reported, while Silverlight gives positions
        /// relative to that element.
        /// </summary>
        public List<TouchPoint> GetTouchPoints(UIElement relativeTo) => points;
    }

    public delegate void TouchFrameEventHandler(object sender, TouchFrameEventArgs e);

    public static class Touch
    {
        public static event TouchFrameEventHandler FrameReported;

        // The touch screen reports a frame of fingers.
        public static void Report(params TouchPoint[] points) => FrameReported?.Invoke(null, new TouchFrameEventArgs(new List<TouchPoint>(points)));
    }
}

namespace System.Windows.Ink
{
    public class Stroke { }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard { }
}

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform }

    public class ImageSource : DependencyObject { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        internal SKBitmap Bitmap { get; set; }
        public int PixelWidth => Bitmap?.Width ?? 0;
        public int PixelHeight => Bitmap?.Height ?? 0;
    }

    public class DownloadProgressEventArgs : RoutedEventArgs
    {
        public int Progress { get; set; }
    }

    public class BitmapImage : BitmapSource
    {
        static readonly HttpClient http = new HttpClient();
        Uri uriSource;

        public event EventHandler<DownloadProgressEventArgs> DownloadProgress;
        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        public Uri UriSource
        {
            get => uriSource;
            // Each set starts a download at once. The shared HttpClient has no base address, so a
            // relative URI fails into ImageFailed, whereas Silverlight loads a relative source
            // from the app package.
            set { uriSource = value; Download(value); }
        }

        // Downloads in the background; the events come through the dispatcher.
        async void Download(Uri uri)
        {
            try
            {
                using var response = await http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                long length = response.Content.Headers.ContentLength ?? 0;
                var data = new MemoryStream();
                var stream = await response.Content.ReadAsStreamAsync();
                var buffer = new byte[4096];
                for (int n; (n = await stream.ReadAsync(buffer)) > 0;)
                {
                    data.Write(buffer, 0, n);
                    int progress = length > 0 ? (int)(data.Length * 100 / length) : 100;
                    Dispatcher.BeginInvoke(() => DownloadProgress?.Invoke(this, new DownloadProgressEventArgs { Progress = progress }));
                }
                var bitmap = SKBitmap.Decode(data.ToArray()) ?? throw new InvalidDataException("not a picture: " + uri);
                Dispatcher.BeginInvoke(() => { Bitmap = bitmap; ImageOpened?.Invoke(this, new RoutedEventArgs()); });
            }
            catch (Exception e)
            {
                Dispatcher.BeginInvoke(() => ImageFailed?.Invoke(this, new ExceptionRoutedEventArgs(e)));
            }
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source) { Bitmap = source.Bitmap.Copy(); }

        public void SaveJpeg(Stream target, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using var scaled = Bitmap.Resize(new SKImageInfo(targetWidth, targetHeight), new SKSamplingOptions(SKFilterMode.Linear));
            scaled.Encode(target, SKEncodedImageFormat.Jpeg, quality);
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    using System;
    using System.IO;

    // The phone's saved pictures: the folder SavedPictures in the current directory.
    public class MediaLibrary
    {
        /// <summary>
        /// Returns nothing, while the XNA MediaLibrary.SavePicture returns the saved Picture.
        /// </summary>
        public void SavePicture(string name, Stream source)
        {
            Directory.CreateDirectory("SavedPictures");
            using var file = File.Create(Path.Combine("SavedPictures", name));
            source.CopyTo(file);
        }
    }
}

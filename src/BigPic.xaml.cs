/*
 * Shows one wallpaper at full size and lets the user zoom it or save it to the phone's picture
 * library. The picture comes from the server address plus "b_" and the "p" query value. Its
 * ImageOpened handler records the laid-out size and sets isLoaded, which gates both the pinch
 * handler and the save button. A pinch stores the finger distance and image size when either of
 * two fingers goes down; every later frame scales that stored size by current distance divided by
 * stored distance. App-bar buttons grow by 1.2, shrink by 0.8, or restore the size recorded at
 * opening.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using System.IO;
using Microsoft.Xna.Framework.Media;
using System.Windows.Navigation;

namespace FeaturedWallpaper
{
    public partial class BigPic : PhoneApplicationPage
    {
        string urlPre = ((App)Application.Current).urlPre;
        BitmapImage _bitMapImage = new BitmapImage();
        /// <summary>
        /// Finger distance at the start of the current pinch; it stays zero until the first
        /// two-finger touch-down, so no scaling happens before that.
        /// </summary>
        double initialSize;

        /// <summary>
        /// Image size at pinch start; each frame scales from these rather than from the current
        /// size, so the factor doesn't compound from frame to frame.
        /// </summary>
        double initialSizeX, initialSizeY;
        private bool isLoaded;
        private Uri _imageURI;
        /// <summary>
        /// Rendered size when the picture opened, which the reset button restores.
        /// </summary>
        double orgW, orgH;

        public BigPic()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Touch.FrameReported is application-wide, not tied to this page, so the handler is
            // added whenever the page is shown, also on resuming, and removed again when leaving
            // or unloading the page.
            Touch.FrameReported += new TouchFrameEventHandler(Touch_FrameReported);
            _progressBar.Visibility = Visibility.Visible;
            _progressBar.IsIndeterminate = true;
            string id = NavigationContext.QueryString["p"];
            // For example, a "p" of "abs3.jpg", as Cate passes it, requests urlPre + "b_abs3.jpg".
            _imageURI = new Uri(urlPre + "b_" + id);
            _bitMapImage.ImageOpened += new EventHandler<RoutedEventArgs>(img_ImageOpened);
            _bitMapImage.UriSource = _imageURI;
            image1.Source = _bitMapImage;
            

            base.OnNavigatedTo(e);
        }
        private void img_ImageOpened(object sender, RoutedEventArgs e)
        {
            _progressBar.Visibility = Visibility.Collapsed;
            _progressBar.IsIndeterminate = false;
            orgW = image1.ActualWidth;
            orgH = image1.ActualHeight;
            isLoaded = true;
            _scroll.ScrollToHorizontalOffset(200);
        }
        private void Touch_FrameReported(object sender, TouchFrameEventArgs e)
        {
            // Acts only after the picture opened and while at least two fingers touch LayoutRoot;
            // any points beyond the first two are ignored.
            if (isLoaded && e.GetTouchPoints(this.LayoutRoot).Count() > 1)
            {
                if (e.GetTouchPoints(this.LayoutRoot)[0].Action == TouchAction.Down ||
                    e.GetTouchPoints(this.LayoutRoot)[1].Action == TouchAction.Down)
                {
                    // Example: fingers 100 px apart on an image 480 wide; when they later reach
                    // 150 px apart, the ratio is 1.5, so the width becomes 720.
                    initialSize = CalLength(e.GetTouchPoints(this.LayoutRoot)[0].Position,
                        e.GetTouchPoints(this.LayoutRoot)[1].Position);
                    initialSizeX = image1.ActualWidth;
                    initialSizeY = image1.ActualHeight;
                }
                if (initialSize > 0)
                {
                    double xChng = CalLength(e.GetTouchPoints(this.LayoutRoot)[0].Position,
                        e.GetTouchPoints(this.LayoutRoot)[1].Position) / initialSize;
                    double yChng = CalLength(e.GetTouchPoints(this.LayoutRoot)[0].Position,
                        e.GetTouchPoints(this.LayoutRoot)[1].Position) / initialSize;
                    image1.Width = initialSizeX * xChng;
                    image1.Height = initialSizeY * yChng;
                }
            }
        }

        /// <summary>
        /// Straight-line distance between the two points.
        /// </summary>
        private double CalLength(Point point1, Point point2)
        {
            double x = Math.Abs(point2.X - point1.X);
            double y = Math.Abs(point2.Y - point1.Y);
            return Math.Sqrt(x * x + y * y);
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            image1.Width = orgW;
            image1.Height = orgH;
        }

        private void ApplicationBarIconButton_Click_1(object sender, EventArgs e)
        {
            // There is nothing to save until the full-size picture has opened.
            if (!isLoaded)
                return;
            MemoryStream _mStream = new System.IO.MemoryStream();
            MediaLibrary _mediaLibrary = new MediaLibrary();
            // Re-encodes the opened bitmap as a JPEG at full pixel size and quality 100; the seek
            // rewinds the stream, since SaveJpeg leaves it positioned at the end.
            WriteableBitmap btmMap = new WriteableBitmap(_bitMapImage);
            btmMap.SaveJpeg(_mStream, btmMap.PixelWidth, btmMap.PixelHeight, 0, 100);
            _mStream.Seek(0, SeekOrigin.Begin);
            _mediaLibrary.SavePicture("FW_" + DateTime.Now.Millisecond + ".jpg", _mStream);
            _mStream.Close();
            MessageBox.Show("保存成功！",string.Empty,MessageBoxButton.OK);
        }

        private void ApplicationBarIconButton_Click_2(object sender, EventArgs e)
        {
            // Scales from the current rendered size, so each press multiplies: two presses give
            // 1.44 times.
            image1.Width = image1.ActualWidth * 1.2;
            image1.Height = image1.ActualHeight * 1.2;
        }

        private void ApplicationBarIconButton_Click_3(object sender, EventArgs e)
        {
            // Shrinking and then growing gives 0.96 times, not the starting size; only the reset
            // button returns to orgW and orgH.
            image1.Width = image1.ActualWidth * 0.8;
            image1.Height = image1.ActualHeight * 0.8;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Clearing isLoaded stops pinching and saving until the next ImageOpened.
            isLoaded = false;
            Touch.FrameReported -= new TouchFrameEventHandler(Touch_FrameReported);
        }

        /// <summary>
        /// Same teardown as OnNavigatedFrom; removing a handler that is no longer attached has no
        /// effect.
        /// </summary>
        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
            isLoaded = false;
            Touch.FrameReported -= new TouchFrameEventHandler(Touch_FrameReported);
        }
    }
}

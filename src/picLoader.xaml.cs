/*
 * Thumbnail cell that downloads the picture at Uri, shows the download percentage and then the
 * picture, or a failure text. Loading starts when the control is loaded, if Uri is already set,
 * and again on each reload call from the owning page. The pic and id properties carry data for
 * that page; this control doesn't use them itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace FeaturedWallpaper
{
    public partial class picLoader : UserControl
    {
        BitmapImage bitmapImage;
        public string Uri { get; set; }
        public string pic { get; set; }
        public int id { get; set; }

        public Stretch ImageStretch
        {
            get { return img.Stretch; }
            set { img.Stretch = value; }
        }

        public picLoader()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(LodingImage_Loaded);
        }

        private void LodingImage_Loaded(object sender, RoutedEventArgs e)
        {
            load();
        }

        public void reload(string uri)
        {
            Uri = uri;
            img.Visibility = Visibility.Collapsed;//隐藏影响隐藏前一张图片
            TxtLoading.Visibility = Visibility.Visible;
            load();
        }

        private void load()
        {
            // A null or one-character Uri loads nothing and leaves the cell as it is.
            if (Uri != null && Uri.Length > 1)
            {
                // Each load creates a fresh BitmapImage, and the handlers are attached to that
                // instance only; the previous one's are detached, so it can't change the cell.
                if (bitmapImage != null)
                {
                    bitmapImage.DownloadProgress -= new EventHandler<DownloadProgressEventArgs>(img_DownloadProgress);
                    bitmapImage.ImageFailed -= new EventHandler<ExceptionRoutedEventArgs>(img_ImageFailed);
                    bitmapImage.ImageOpened -= new EventHandler<RoutedEventArgs>(img_ImageOpened);
                }
                bitmapImage = new BitmapImage();
                img.Source = bitmapImage;
                bitmapImage.UriSource = new System.Uri(Uri);
                // Resetting to Uniform on every load overrides any value set earlier through
                // ImageStretch.
                img.Stretch = Stretch.Uniform;

                bitmapImage.DownloadProgress += new EventHandler<DownloadProgressEventArgs>(img_DownloadProgress);
                bitmapImage.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(img_ImageFailed);
                bitmapImage.ImageOpened += new EventHandler<RoutedEventArgs>(img_ImageOpened);
            }
        }


        private void img_ImageOpened(object sender, RoutedEventArgs e)
        {
            // reload doesn't make imgBack visible again, so it stays hidden after the first
            // picture opens.
            imgBack.Visibility = TxtLoading.Visibility = Visibility.Collapsed;
            img.Visibility = Visibility.Visible;
        }

        private void img_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // The text stays until a later progress event or reload overwrites it.
            TxtLoading.Text = "加载失败";
        }

        private void img_DownloadProgress(object sender, DownloadProgressEventArgs e)
        {
            // Progress is a whole percentage, giving text such as "[ 42% ]".
            TxtLoading.Text = string.Format("[ {0}% ]", e.Progress);
        }
    }
}

/*
 * Shows one category's pictures four at a time in four picLoader cells. The category entry
 * index[cate] comes from the JSON that MainPage stored on App; it supplies the file prefix, the
 * picture count and the title. Pictures are numbered downward from maxPic, so page n starts at max
 * - 4n. The previous and next buttons clamp the page and reload the cells. Tapping a cell opens
 * BigPic with that cell's file name.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;

namespace FeaturedWallpaper
{
    public partial class Cate : PhoneApplicationPage
    {
        App app = Application.Current as App;
        string urlPre = ((App)Application.Current).urlPre;
        JObject jRoot;
        /// <summary>
        /// Zero-based page index; page 0 shows the highest-numbered pictures.
        /// </summary>
        int page = 0;
        int max = 10;
        int maxPage = 1;
        /// <summary>
        /// Cell order p1 to p4 maps to i = 0 to 3 in loadPic, so cell i shows picture j - i.
        /// </summary>
        picLoader[] pics;

        string cateName = "abs";
        delegate void DelegateAct(int i);
        DelegateAct loadPicDelegate;

        public Cate()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            string cate = "0";
            NavigationContext.QueryString.TryGetValue("cate", out cate);
            if (app.jRoot != null)
            {//异常判断
                jRoot = app.jRoot;
            }
            else
            {
                if (MessageBox.Show("数据获取异常，请重新重新载入", "告警",
                                        MessageBoxButton.OK) == MessageBoxResult.OK)
                {
                    if (this.NavigationService.CanGoBack)
                        this.NavigationService.GoBack();
                }
                return;
            }
            // For example, a "cate" of "2" selects "index[2]".
            JToken token = jRoot.SelectToken("index[" + cate + "]");
            cateName = (string)token.SelectToken("picPre");
            max = (int)token.SelectToken("maxPic");
            PageTitle.Text = (string)token.SelectToken("cateCN");
            pics = new picLoader[] { p1, p2, p3, p4 };
            // This uses integer division. With maxPic 10, maxPage is 2, so pages 0 to 2 can be
            // reached by the next button; with maxPic 8 it is 1, so no page starts below picture 1.
            maxPage = (max - 1) / 4;//计算最大页数

            loadPicDelegate = new DelegateAct(loadPic);//实例委托
            // The thread only posts loadPic back through the Dispatcher, so the cells are filled
            // on the UI thread after OnNavigatedTo returns.
            Thread thread = new Thread(ThreadProc);
            thread.Start();
        }
        private void ThreadProc()
        {
            Dispatcher.BeginInvoke(this.loadPicDelegate, page);
        }

        private void loadPic(int page)
        {
            // With maxPic 10, page 0 loads pictures 10, 9, 8 and 7, and page 1 loads 6, 5, 4 and
            // 3.
            int j = (max - page * 4);
            for (int i = 0; i < 4; i++)
            {
                int k = j - i;
                StringBuilder sbUri = new StringBuilder();
                // The URL has the form urlPre + prefix + "/" + prefix + k + ".jpg"; only the file
                // name without the folder is kept in pic for BigPic.
                sbUri.Append(urlPre).Append(cateName).Append("/")
                    .Append(cateName).Append(k).Append(".jpg");
                pics[i].reload(sbUri.ToString());
                pics[i].id = i;
                pics[i].pic = cateName + k + ".jpg";
            }
        }

        #region picLoader
       
        private void appbar_button1_Click(object sender, EventArgs e)
        {
            // The page is decremented first and then clamped; at page 0 nothing is reloaded.
            page--;
            if (page < 0)
            {
                page = 0;
                return;
            }
            loadPic(page);
        }

        private void appbar_button2_Click(object sender, EventArgs e)
        {
            page++;
            if (page > maxPage)
            {
                page = maxPage;
                return; 
            }
            loadPic(page);
        }

        private void p1_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // A manipulation that ends without inertia, meaning no flick, counts as a tap. Casting
            // the sender lets this handler serve any cell wired to it.
            if (e.IsInertial == false)
            {
                picLoader pl = (picLoader)sender;
                NavigationService.Navigate(new Uri("/BigPic.xaml?p=" + pl.pic, UriKind.Relative)); 
            }
        }
        #endregion
    }
}

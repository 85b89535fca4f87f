/*
 * Builds a wallpaper browsing page from a JSON tree that the application object already holds. It
 * fills a category list and shows four pictures at a time in two pivot tabs, one for the latest
 * pictures and one for random pictures. Selecting a pivot item sets currentC and points pics at
 * that tab's four picLoader controls. The app bar buttons then either page through the latest
 * pictures or draw a new random set. Tapping a picture opens BigPic with its file name, and
 * choosing a category opens Cate with that category's index.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Text;


namespace FeaturedWallpaper
{
    public partial class Main : PhoneApplicationPage
    {
        private App app = Application.Current as App;
        private bool loadOK;
        private JObject jRoot;
        /// <summary>
        /// Index into newList of the latest-pictures page shown; it is kept across pivot switches,
        /// so returning to that tab reloads the same page.
        /// </summary>
        private int page_new = 0;
        private List<JToken> newList;
        private string urlPre = ((App)Application.Current).urlPre;
        private List<JToken> cateList;
        /// <summary>
        /// 0 for the first pivot item, 1 for latest and 2 for random; the app bar handlers act only
        /// on 1 and 2.
        /// </summary>
        private int currentC = 0;
        /// <summary>
        /// Set only by Pivot_SelectionChanged, so loadNew and loadRandom can run only after the
        /// pivot has moved to item 1 or 2.
        /// </summary>
        private picLoader[] pics;


        public Main()
        {
            InitializeComponent();
            bindListData();

        }
        //加载json，绑定列表
        private void bindListData()
        {
            if (app.isLoad == true)
            {
                loadOK = app.isLoad;
            }
            
            if (app.jRoot != null)
            {
                jRoot = app.jRoot;
            }
            else
            {
                if (MessageBox.Show("数据获取异常，请重新重新载入", "告警", MessageBoxButton.OK) == MessageBoxResult.OK)
                {
                    // NavigationService is set only once the page has been created, so going back
                    // waits for the dispatcher.
                    Dispatcher.BeginInvoke(() =>
                    {
                        if (NavigationService.CanGoBack)
                        {
                            NavigationService.GoBack();
                        }
                    });
                }
                // Returning here leaves cateList and newList null, so the list stays unbound.
                return;
            }

            // Entry 0 of "index" holds the latest-picture pages and every later entry is a
            // category, so the list skips entry 0 and list row r stands for cateList[r + 1].
            cateList = jRoot.SelectToken("index").ToList();
            List<string> lsCate = new List<string>();
            for (int i = 1; i < cateList.Count; i++)
            {
                string cateCN = (string)cateList[i].SelectToken("cateCN");
                lsCate.Add(cateCN);
            }
            ls1.DataContext = lsCate;
            newList = cateList[0].SelectToken("pics").ToList();

        }
        //加载最新
        private void loadNew(int page)
        {
            JToken newPic = newList[page];
            char[] split = {'#'};
            for (int i = 0; i < 4; i++)
            {
                // Each page is expected to have at least four "prefix#number" strings; for
                // "abc#12" the URL is urlPre + "abc/abc12.jpg" and the stored name is "abc12.jpg".
                string pic = newPic.SelectToken("[" + i + "]").ToString();
                string[] singlePic = pic.Split(split);
                StringBuilder sb = new StringBuilder();
                sb.Append(urlPre).Append(singlePic[0]).Append("/")
                    .Append(singlePic[0]).Append(singlePic[1]).Append(".jpg");
                pics[i].reload(sb.ToString());
                pics[i].id = i;
                pics[i].pic = singlePic[0] + singlePic[1] + ".jpg";
            }
            
        }
        private void loadRandom() { 
            // A new Random is created on each call.
            Random rd = new Random();
            for (int i = 0; i < 4; i++)
            {
                // The upper bound of Random.Next is exclusive, so rdCate ranges over 1..Count-1
                // and never picks the latest-pictures entry. Likewise rdNum ranges over
                // 1..maxPic-1, so with maxPic 5 it is 1 to 4.
                int rdCate = rd.Next(1, cateList.Count);
                string picPre = (string)cateList[rdCate].SelectToken("picPre");
                int maxPic = (int)cateList[rdCate].SelectToken("maxPic");
                int rdNum = rd.Next(1, maxPic);
                StringBuilder sb = new StringBuilder();
                sb.Append(urlPre).Append(picPre).Append("/")
                    .Append(picPre).Append(rdNum).Append(".jpg");
                pics[i].reload(sb.ToString());
                pics[i].id = i;
                pics[i].pic = picPre + rdNum + ".jpg";
                
            }
            
            
        }

        private void appbar_button1_Click(object sender, EventArgs e)
        {
            if (currentC == 1)
            {
                // The index is decremented first and then clamped; on page 0 it goes back to 0 and
                // returns without reloading.
                page_new--;
                if (page_new < 0)
                {

                    page_new = 0;
                    return;
                }
                loadNew(page_new);
            }
            else if (currentC == 2)
            {
                loadRandom();
            }
        }

        private void appbar_button2_Click(object sender, EventArgs e)
        {
            if (currentC == 1)
            {
                page_new++;
                // At the last page the index is clamped back to Count - 1 and nothing reloads.
                if (page_new >= newList.Count)
                {

                    page_new = newList.Count - 1;
                    return;
                }
                loadNew(page_new);

            }
            else if (currentC == 2)
            {
                loadRandom();
            }
        }

        private void new1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            picLoader pic = (picLoader)sender;
            // The file name stored by loadNew or loadRandom is passed as the p query value.
            NavigationService.Navigate(new Uri("/BigPic.xaml?p=" + pic.pic, UriKind.Relative));
        }

        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (pivot.SelectedIndex == 1)
            {
                currentC = 1;
                pics = new picLoader[] { new1, new2, new3, new4 };
                loadNew(page_new);
                ApplicationBar.IsVisible = true;
                

            }
            else if (pivot.SelectedIndex == 2)
            {
                currentC = 2;
                pics = new picLoader[] { rd1, rd2, rd3, rd4 };
                loadRandom();
                ApplicationBar.IsVisible = true;
            }
            else
            {
                currentC = 0;
                ApplicationBar.IsVisible = false;
            }
        }

        private void ls1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = ls1.SelectedIndex;
            if (index != -1)
            {
                // Adds 1 because list row 0 is cateList[1]; row 2, for example, opens cate=3.
                int selectCate = index + 1;
                NavigationService.Navigate(new Uri("/Cate.xaml?cate=" + selectCate, UriKind.Relative));
                // Clearing the selection lets the same row open its category again after Back.
                ls1.SelectedIndex = -1;
            }
        }

        private void new1_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // Only a release without inertia opens the picture, so a flick across it does not
            // navigate.
            if (e.IsInertial == false)
            {
                picLoader pic = (picLoader)sender;
                NavigationService.Navigate(new Uri("/BigPic.xaml?p=" + pic.pic, UriKind.Relative));
            }
        }
    }

}

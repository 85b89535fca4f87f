/*
 * Start page that fetches the wallpaper index JSON from urlPre + "lookforindex", stores it on App
 * for the other pages, and then reveals the enter button. The App isLoad flag skips the request
 * when the page loads again during the same run. The response arrives on a background callback, so
 * every UI change goes through the Dispatcher. For version 2 data it trims the index in place: it
 * drops index[4] and removes entries of index[0].pics whose first element's text before '#' is
 * "people".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.IO;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FeaturedWallpaper
{
    public partial class MainPage : PhoneApplicationPage
    {
        // 构造函数
        App app = Application.Current as App;
        public MainPage()
        {
            InitializeComponent();
        }

        bool loadOK = false;

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Once loaded, only the flag is copied and no new request is sent.
            if (app.isLoad)
            {
                loadOK = app.isLoad;
            }
            else
            {
                _progressBar.Visibility = Visibility.Visible;
                _progressBar.IsIndeterminate = true;
                GetWebString(app.urlPre + "lookforindex");
            }
        }
        public void GetWebString(string url)
        {
            HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(new Uri(url));
            // WebResponseCallback runs off the UI thread.
            webReq.BeginGetResponse(new AsyncCallback(WebResponseCallback), webReq);
        }

        private void WebResponseCallback(IAsyncResult result)
        {
            try
            {
                HttpWebRequest webReq = (HttpWebRequest)result.AsyncState;
                StreamReader reader = new StreamReader(webReq.EndGetResponse(result).GetResponseStream());

                string str = reader.ReadToEnd();
                // Closing the reader closes the response stream and releases the connection.
                reader.Close();
                // Invalid JSON makes Parse throw, which lands in the catch below like a network
                // failure.
                JObject jRoot = JObject.Parse(str);
                if (jRoot != null)
                {
                    app.jRoot = jRoot;
                    app.isLoad = true;
                    int ver = (int)app.jRoot.SelectToken("version");

                    if (ver == 2)
                    {
                        // Removing from the array shifts any later categories down by one index.
                        app.jRoot.SelectToken("index[4]").Remove();//删除2.14之后用不到的栏目
                        //删除不符合size的图片
                        List<JToken> jPics = app.jRoot.SelectToken("index[0].pics").ToList();
                        char[] c = { '#' };
                        foreach (JToken jPic in jPics)
                        {
                            // Each entry is an array whose first element is a string; for example,
                            // "people#12" splits into "people" and "12", and the entry is removed.
                            string pic = (string)jPic.SelectToken("[0]");
                            string[] ids = pic.Split(c);
                            if (ids[0].Equals("people"))
                            {
                                jPic.Remove();
                            }
                        }
                    }

                    loadOK = true;
                }
                else
                {
                    MessageBox.Show("Sorry,系统维护中，请稍候再试.");
                }

                //异步改变UI显示
                Dispatcher.BeginInvoke(() =>
                    {
                        _progressBar.IsIndeterminate = false;
                        _progressBar.Visibility = Visibility.Collapsed;
                        if (loadOK)
                        {
                            enter.Visibility = Visibility.Visible;
                            loadingTxt.Text = (string)jRoot.SelectToken("updateCN");
                        }
                    });
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception caught:{0}", ex);
                // Any exception inside the try, whether from the request, parsing or a missing
                // token, ends here with a retry message.
                Dispatcher.BeginInvoke(() =>
                    {
                        _progressBar.IsIndeterminate = false;
                        _progressBar.Visibility = Visibility.Collapsed;
                        loadingTxt.Text = "请退出并确认网络连接后重试";
                        MessageBox.Show("网络连接失败!使用本程序需要一个有效的网络连接.");
                    });

            }
        }

        private void enter_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Main.xaml", UriKind.Relative));
        }
    }
}

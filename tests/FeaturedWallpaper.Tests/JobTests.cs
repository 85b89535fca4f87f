using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FeaturedWallpaper;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using SkiaSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The app's jobs, driven as the phone host drives them, against the wallpaper server stand-in.
public class JobTests
{
    static readonly int port = FreePort();
    static readonly HttpListener server = WallpaperServer.Start(port);
    readonly StringWriter screen = new StringWriter();
    App app;

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int free = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return free;
    }

    string Base => "http://127.0.0.1:" + port + "/orion/";

    void Start(string serverAddress)
    {
        Console.SetOut(screen);
        Environment.SetEnvironmentVariable("FW_SERVER", serverAddress);
        app = PhoneHost.Start();
    }

    void Enter()
    {
        Start(Base);
        Until(() => Find<Button>("enter").Visibility == Visibility.Visible);
        Do("tap enter");
    }

    /// <summary>
    /// The result must be true, so a command that would end the app, such as back on the first page
    /// or quit, fails the test.
    /// </summary>
    void Do(string command) => Assert.True(PhoneHost.Do(app, command));
    /// <summary>
    /// Queued downloads and UI work run only inside Dispatcher.Run. Waiting more than 10 seconds
    /// for the condition fails the test.
    /// </summary>
    static void Until(Func<bool> condition) => Assert.True(Dispatcher.Run(condition, 10000));
    object Page => app.RootFrame.Content;
    T Find<T>(string name) => (T)((FrameworkElement)Page).FindName(name);
    string[] Cells(string prefix) => Enumerable.Range(1, 4).Select(i => Find<picLoader>(prefix + i).Uri).ToArray();
    bool Opened(string cell) => ((Image)Find<picLoader>(cell).FindName("img")).Visibility == Visibility.Visible;
    bool AllOpened(string prefix) => Enumerable.Range(1, 4).All(i => Opened(prefix + i));

    [Fact]
    public void StartShowsTheUpdateAndTheTrimmedCategories()
    {
        Start(Base);
        Until(() => Find<Button>("enter").Visibility == Visibility.Visible);
        Assert.Equal("12月13日更新：新增汽车壁纸", Find<TextBlock>("loadingTxt").Text);
        // The index holds four entries while the list shown after entering has three names. The
        // first entry holds three pictures.
        Assert.Equal(4, app.jRoot.SelectToken("index").Count());
        Assert.Equal(3, app.jRoot.SelectToken("index[0].pics").Count());
        Do("tap enter");
        Assert.Equal(new[] { "抽象", "汽车", "人物" }, Find<ListBox>("ls1").ItemsSource);
    }

    [Fact]
    public void StartWithoutServerAsksToCheckTheNetwork()
    {
        Start("http://127.0.0.1:" + FreePort() + "/orion/");
        Until(() => Find<TextBlock>("loadingTxt").Text == "请退出并确认网络连接后重试");
        Assert.Contains("网络连接失败!使用本程序需要一个有效的网络连接.", screen.ToString());
        Assert.Equal(Visibility.Collapsed, Find<Button>("enter").Visibility);
        // The phone may bring the app back on Main with no index: Main says so and goes back.
        app.RootFrame.Navigate(new Uri("/Main.xaml", UriKind.Relative));
        Until(() => Page is MainPage);
        Assert.Contains("数据获取异常，请重新重新载入", screen.ToString());
    }

    [Fact]
    public void CategoryRowOpensItsCategoryEachTime()
    {
        Enter();
        Do("select ls1 1");
        Assert.Equal("汽车", Find<TextBlock>("PageTitle").Text);
        Do("back");
        // Selector ignores a set to the index it already holds, so this second select navigates
        // only if the app changed the selection meanwhile. Cate showing again proves that it did.
        Do("select ls1 1");
        Assert.IsType<Cate>(Page);
        Assert.Equal("汽车", Find<TextBlock>("PageTitle").Text);
    }

    [Fact]
    public void NewestPagesStopAtBothEnds()
    {
        Enter();
        Do("select pivot 1");
        Assert.True(((PhoneApplicationPage)Page).ApplicationBar.IsVisible);
        string[] first = { Base + "abs/abs6.jpg", Base + "abs/abs5.jpg", Base + "car/car8.jpg", Base + "car/car7.jpg" };
        Assert.Equal(first, Cells("new"));
        Do("bar 1");
        Assert.Equal(first, Cells("new"));
        Do("bar 2");
        Assert.Equal(Base + "car/car5.jpg", Cells("new")[0]);
        Do("bar 2");
        // This second press changes nothing: the page starting with abs2 is the last, because one
        // bar 1 below returns to the page starting with car5.
        Do("bar 2");
        Assert.Equal(Base + "abs/abs2.jpg", Cells("new")[0]);
        Do("bar 1");
        Assert.Equal(Base + "car/car5.jpg", Cells("new")[0]);
        Do("select pivot 0");
        Assert.False(((PhoneApplicationPage)Page).ApplicationBar.IsVisible);
    }

    [Fact]
    public void RandomDrawsPicturesOfTheCategories()
    {
        Enter();
        Do("select pivot 2");
        Until(() => AllOpened("rd"));
        Do("bar 2");
        Assert.False(Opened("rd1"));
        // The backreference makes each file name start with its folder name followed by one digit,
        // as in abs/abs3.jpg.
        Assert.All(Cells("rd"), uri => Assert.Matches("^" + Base + @"(abs|car|people)/\1\d\.jpg$", uri));
        Until(() => AllOpened("rd"));
    }

    [Fact]
    public void CategoryPagesStopAtBothEnds()
    {
        Enter();
        Do("select ls1 1");
        Until(() => Cells("p")[0] == Base + "car/car8.jpg");
        Do("bar 1");
        Assert.Equal(Base + "car/car8.jpg", Cells("p")[0]);
        Do("bar 2");
        Do("bar 2");
        // Car8 is first, and car1 is fourth after two presses. So the pages run car8 to car5 and
        // car4 to car1, and the second press stays on the last page.
        Assert.Equal(Base + "car/car1.jpg", Cells("p")[3]);
        Until(() => AllOpened("p"));
        Do("tap p4");
        Assert.Equal(new Uri(Base + "b_car1.jpg"), ((BitmapImage)Find<Image>("image1").Source).UriSource);
    }

    [Fact]
    public void PictureTheServerLacksShowsFailure()
    {
        Enter();
        Do("select ls1 0");
        Until(() => Cells("p")[0] != null);
        Do("bar 2");
        // P3 on the second page of the first category names a file the server lacks. Its cell text
        // turns to the failure message while p2 still opens.
        var cell = (TextBlock)Find<picLoader>("p3").FindName("TxtLoading");
        Until(() => cell.Text == "加载失败");
        Until(() => Opened("p2"));
    }

    [Fact]
    public void BigPictureZoomsAndPinches()
    {
        Enter();
        Do("select pivot 1");
        Do("tap new1");
        var image = Find<Image>("image1");
        Until(() => Find<ProgressBar>("_progressBar").Visibility == Visibility.Collapsed);
        Assert.Equal((240, 400), (image.ActualWidth, image.ActualHeight));
        Do("bar 3");
        Assert.Equal(288, image.ActualWidth, 6);
        Do("bar 4");
        // Bar 4 scales the current size by 0.8: 288 × 0.8 = 230.4, so the steps multiply rather
        // than start again from 240.
        Assert.Equal(230.4, image.ActualWidth, 6);
        Do("bar 1");
        Assert.Equal((240, 400), (image.ActualWidth, image.ActualHeight));
        Do("pinch 0 0 100 0 0 0 150 0");
        // Fingers 100 apart that move to 150 apart scale by 1.5: 240 × 1.5 = 360 and 400 × 1.5 =
        // 600.
        Assert.Equal((360, 600), (image.ActualWidth, image.ActualHeight));
        PhoneApplicationService.Current.Deactivate();
        PhoneApplicationService.Current.Activate();
        Until(() => Find<ProgressBar>("_progressBar").Visibility == Visibility.Collapsed);
        Do("pinch 0 0 100 0 0 0 200 0");
        // The page keeps its 360 × 600 size through deactivation, so a pinch from 100 to 200 apart
        // doubles it to 720 × 1200.
        Assert.Equal((720, 1200), (image.ActualWidth, image.ActualHeight));
        Do("back");
        Assert.IsType<Main>(Page);
        Touch.Report(new TouchPoint(TouchAction.Down, 0, 0), new TouchPoint(TouchAction.Down, 0, 100));
        Touch.Report(new TouchPoint(TouchAction.Move, 0, 0), new TouchPoint(TouchAction.Move, 0, 200));
        // After going back, a pinch leaves the old image at 720, so the page that was left no
        // longer follows touch frames.
        Assert.Equal(720, image.ActualWidth);
    }

    [Fact]
    public void SaveWritesTheWholePictureAsJpeg()
    {
        if (Directory.Exists("SavedPictures"))
            Directory.Delete("SavedPictures", true);
        Enter();
        Do("select pivot 1");
        Do("tap new1");
        Do("bar 2");
        Assert.DoesNotContain("保存成功！", screen.ToString());
        Until(() => Find<ProgressBar>("_progressBar").Visibility == Visibility.Collapsed);
        Do("bar 3");
        Do("bar 2");
        Assert.Contains("保存成功！", screen.ToString());
        using var saved = SKBitmap.Decode(Directory.GetFiles("SavedPictures", "FW_*.jpg").Single());
        // The file was saved after zooming with bar 3, yet it keeps the picture's 240 × 400 rather
        // than the zoomed 288 width.
        Assert.Equal((240, 400), (saved.Width, saved.Height));
    }
}

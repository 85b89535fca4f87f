using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Newtonsoft.Json.Linq;

namespace FeaturedWallpaper
{
    public partial class App : Application
    {
        /// <summary>
        /// isLoad becomes true once MainPage has parsed the index. A later Loaded event on MainPage
        /// then skips the download.
        /// </summary>
        public bool isLoad { get; set; }
        /// <summary>
        /// This is the parsed category index, shared by MainPage, which writes it, and Cate, which
        /// reads it. It stays null until the download succeeds.
        /// </summary>
        public JObject jRoot { get; set; }
        /// <summary>
        /// The wallpaper server's base address, which MainPage, Main, Cate and BigPic read. It
        /// comes from the FW_SERVER environment variable.
        /// </summary>
        public string urlPre { get; set; }
        

        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public App()
        {
            // The index starts as not loaded, so the first MainPage load always fetches it.
            isLoad = false;
            urlPre = System.Environment.GetEnvironmentVariable("FW_SERVER") ?? "http://203.0.113.10/orion/";
            // 全局的未捕获异常处理程序。
            UnhandledException += Application_UnhandledException;

            // 标准 Silverlight 初始化
            InitializeComponent();

            // 特定于电话的初始化
            InitializePhoneApplication();
            
            // 显示当前的 Silverlight 帧速率计数器。
            if (Debugger.IsAttached)
            {
                // The frame rate counter appears only when a debugger is attached.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
            }
        }

        // 应用程序启动(例如，从“开始”菜单启动)时执行的代码
        // 只有在应用程序首次启动时才会调用此代码
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // 应用程序激活(被置于前台)时执行的代码
        // 在应用程序首次启动时不执行此代码
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // 应用程序停用(发送到后台)时执行的代码
        // 在应用程序关闭时不执行此代码
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // 应用程序关闭(例如，用户点击“后退”)时执行的代码
        // 在发生停用操作后，不执行此代码
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // 导航到失败时执行的代码
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // 导航已失败; 中断到调试程序
                Debugger.Break();
            }
        }

        // 出现未处理的异常时执行的代码，并在出现已引发未捕获异常的情况下显示消息
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // 出现未处理的异常; 强行进入调试程序
                Debugger.Break();
            }
        }

        #region 特定于 Phone 的应用程序初始化

        // 避免双重初始化
        private bool phoneApplicationInitialized = false;

        private void InitializePhoneApplication()
        {
            // This guard makes repeated calls harmless. The frame and its handlers are created
            // once.
            if (phoneApplicationInitialized)
                return;

            // 创建框架但先不要将它设置为 RootVisual; 这使得启动屏幕保持活动状态，
            // 直到准备好呈现应用程序。
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // 处理导航故障
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // 确保我们不会再次初始化
            phoneApplicationInitialized = true;
        }

        // 不要在此方法中添加任何其他代码
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // 将 RootVisual 设置为使 XAML 呈现的 RootFrame。
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // 移除此处理程序，因为它不再是必需的
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
        #endregion
    }
}

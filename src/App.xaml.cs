/*
 * Sets up the phone application frame and passes app lifecycle events to the view models as
 * NavigationMessage broadcasts over the MVVM Light messenger. Deactivation always sends
 * Deactivate, activation sends Activate only when the process was not kept in memory, and closing
 * runs ViewModelLocator.Cleanup. The frame is created in the constructor but becomes RootVisual
 * only after its first navigation, which keeps the splash screen up until a page is ready. When a
 * debugger is attached, failed navigations and unhandled exceptions break into it.
 */
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Lomolizer2.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using Lomolizer2.Messages;
using System.IO.IsolatedStorage;

namespace Lomolizer2
{
    public partial class App : Application
    {
        public PhoneApplicationFrame RootFrame { get; private set; }

        // 构造函数
        public App()
        {
            // 全局处理未捕获的异常。
            UnhandledException += Application_UnhandledException;

            // 标准 Silverlight 初始化
            InitializeComponent();

            // 特定于电话的初始化
            InitializePhoneApplication();

            // 调试模式下显示图形分析信息。  
            if (Debugger.IsAttached)
            {
                // 显示当前帧速率计数器。
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // 禁用应用程序空闲检测，以便调试期间不会发生引发 UserIdle 事件的实例。
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        // 应用程序启动(例如，从“开始”菜单启动)时执行的代码
        // 此代码在重新激活应用程序时不执行
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // 应用程序激活(已恢复到前台)时执行的代码
        // 在首次启动应用程序时不执行此代码
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // A process that was not kept in memory has lost every view model's fields, so
            // Activate asks them to reload what they stored on Deactivate; a preserved instance
            // still holds its state and gets no message.
            if (!e.IsApplicationInstancePreserved)
            {
                Messenger.Default.Send<NavigationMessage>(new NavigationMessage(NavigationMessage.NavigationType.Activate));
            }
        }

        // 应用程序停用(发送到后台)时执行的代码
        // 在应用程序关闭时不执行此代码
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Sent on every deactivation, because it is not known yet whether the process will be
            // kept; PhotoEditorViewModel stores its photo and slider values in response.
            Messenger.Default.Send<NavigationMessage>(new NavigationMessage(NavigationMessage.NavigationType.Deactivate));
        }

        // 应用程序关闭(例如，用户点击“后退”)时执行的代码
        // 在停用应用程序时不执行此代码
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            // Runs each view model's Cleanup and drops the locator's references, so a later access
            // through the locator creates new instances.
            ViewModelLocator.Cleanup();
        }

        // 导航失败时执行的代码
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // 导航已失败；强行进入调试器
                Debugger.Break();
            }
        }

        // 出现未经处理的异常时执行的代码
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // e.Handled is left false, so the runtime goes on handling the exception in its
            // default way after this returns.
            if (Debugger.IsAttached)
            {
                // 发生未经处理的异常；强行进入调试器
                Debugger.Break();
            }
        }

        #region 电话应用程序初始化

        // 避免双重初始化
        private bool phoneApplicationInitialized = false;

        // 请勿向此方法中添加任何其他代码
        private void InitializePhoneApplication()
        {
            // The constructor is the only caller shown, so this guard matters only if
            // initialization is triggered again.
            if (phoneApplicationInitialized)
                return;

            // 创建框架但先不将其设置为 RootVisual；这将使
            // 启动屏幕保持活动状态，直到应用程序准备向用户呈现内容。
            RootFrame = new PhoneApplicationFrame();
            // Removed again inside CompleteInitializePhoneApplication, so RootVisual is assigned
            // on the first Navigated event only.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // 处理导航故障
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // 确保我们不会再次初始化
            phoneApplicationInitialized = true;
        }

        // 请勿向此方法中添加任何其他代码
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // 将 RootVisual 设置为允许呈现应用程序的 PhoneApplicationFrame
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // 移除此处理程序，因为它已不再需要
            RootFrame.Navigated -= CompleteInitializePhoneApplication;

        }
        #endregion
    }
}

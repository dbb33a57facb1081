using System.Windows;
using System.Windows.Controls;

namespace veltaVik
{
    /// <summary>
    /// Starts the program. The core is created first, because the windows read it in their
    /// constructors; then the main window, which the core reports to, and the core is started.
    /// A small wait window bound to SplashScreenViewModel shows while the core loads; the main
    /// window's constructor closes it with CloseWait(). The program ends when the main window
    /// closes (the firmware manager and log windows it keeps stay hidden), stopping the core.
    /// </summary>
    public partial class App : Application
    {
        public NUCoreApp nucore;

        private Window waitwnd;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ShowWait();

            nucore = new NUCoreApp();

            MainWindow mainwnd = new MainWindow();
            MainWindow = mainwnd;
            mainwnd.Closed += (s, a) => Shutdown();
            nucore.MainWin = mainwnd;
            nucore.Start();

            mainwnd.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (nucore != null)
                nucore.Stop();
            base.OnExit(e);
        }

        private void ShowWait()
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(30) };
            TextBlock text = new TextBlock { FontSize = 14 };
            text.SetBinding(TextBlock.TextProperty, "SplashScreenText");
            TextBlock version = new TextBlock { FontSize = 14 };
            version.SetBinding(TextBlock.TextProperty, "SplashScreenVersion");
            panel.Children.Add(text);
            panel.Children.Add(version);

            waitwnd = new Window
            {
                DataContext = new SplashScreenViewModel(),
                Content = panel,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false
            };
            waitwnd.Show();
        }

        public void CloseWait()
        {
            if (waitwnd != null)
            {
                waitwnd.Close();
                waitwnd = null;
            }
        }
    }
}

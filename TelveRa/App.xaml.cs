/*
 * Picks the starting login page by the device platform, each wrapped in a NavigationPage so later
 * pages can be pushed. It also offers a restart helper.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace TelveRa
{
    public partial class App : Application
    {

        public App()
        {
            InitializeComponent();

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                MainPage = new NavigationPage(new Android_Login());
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                MainPage = new NavigationPage(new iOS_Login());
            }

        }
        protected override void OnStart()
        {

        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
        /// <summary>
        /// Opens this app's system settings page and then quits, so the user must relaunch the app
        /// after changing a setting.
        /// </summary>
        public void Restart()
        {
            AppInfo.ShowSettingsUI();
            App.Current.Quit();
        }
    }
}

using Xamarin.Forms;

namespace TelveRa
{
    public static class LogoutActivity
    {
        /// <summary>
        /// Replaces the whole navigation stack, dropping every pushed page.
        /// </summary>
        public static void Logout()
        {
            Application.Current.MainPage = new NavigationPage(new LoginPage());
        }
    }
}

using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveRa.CommonPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoUpdateView : ContentPage
    {
        public AutoUpdateView()
        {
            InitializeComponent();
            // LoginPage fills GetAppRev and INI_Version before it pushes this page.
            L_CurVersion.Text = "설치 버전 : " + Common_Data.GetAppRev;
            L_NewVersion.Text = "최신 버전 : " + Common_Data.INI_Version;
        }

        private async void B_Update_Clicked(object sender, EventArgs e)
        {
            // Opens the OTAURL value read from 0_app_init.
            await Launcher.OpenAsync(Common_Data.INI_OTAURL);
        }
    }
}

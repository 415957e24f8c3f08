using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

using WPage = Xamarin.Forms.PlatformConfiguration.iOS;
using Com.Sou.Quality.Barcodescanner.Customcodescanner.Mobile.Forms;

namespace TelveRa.CommonPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanPage : ScanPageLandscape
    {
        public string l_Barcode = string.Empty;
        public ScanPage()
        {
            InitializeComponent();
            activityIndicator.IsRunning = false;
            if (Common_Data.ColorShow)
            {
                this.BackgroundColor = (Color)Application.Current.Resources["UPBackColor"];
                this.On<WPage>().SetUseSafeArea(true);
            }

            this.GetLicense("YOUR-LICENSE-KEY");
            
            this.PageOrientation = Orientation.Portrait;
            base.OnBarcodeResult += ScanPage_OnBarcodeResult;

            base.OnBarcodeResultLandscape += ScanPageLandscape_OnBarcodeResultLandscape;
        }
        private async void ScanPage_OnBarcodeResult(string result)
        {
            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Data.Delay_msec);
            Common_Data.Selected_Barcode = result;
            Common_Data.Search_Barcode = result;
            await this.Navigation.PopAsync();
            activityIndicator.IsRunning = false;
        }
        private async void ScanPageLandscape_OnBarcodeResultLandscape(string str)
        {
            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Data.Delay_msec);
            Common_Data.Selected_Barcode = str;
            Common_Data.Search_Barcode = str;
            await this.Navigation.PopAsync();
            activityIndicator.IsRunning = false;
        }

        private async void Home_Btn_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Android_Menu());
        }
    }
}

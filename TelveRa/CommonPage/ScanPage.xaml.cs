/*
 * Runs a camera barcode scanner for Code128, EAN-13 and QR codes and hands the first detected
 * value back to the previous page through Common_Data.Selected_Barcode. The constructor clears
 * that field, OnAppearing configures formats, zoom and scanning, and a detection stops scanning,
 * stores the value and pops the page. Buttons toggle the torch, flip cameras, go back or log out
 * after confirmation.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using BarcodeScanner.Mobile;

namespace TelveRa.CommonPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanPage : ContentPage
    {
        public ScanPage()
        {
            InitializeComponent();

            Resources["DynamicColor"] = App.Current.Resources["ButColor3"]; // 동적 버튼 바탕색에 배경색을 바인딩해줌

            L_Id.Text = Common_Data.Uid;

            // Cleared so the calling page reads an empty string if the user leaves without a scan.
            Common_Data.Selected_Barcode = "";
        }

        private void FlashlightButton_Clicked(object sender, EventArgs e)
        {
            Camera.TorchOn= !Camera.TorchOn;
        }

        private void SwitchCameraButton_Clicked(object sender, EventArgs e)
        {
            Camera.CameraFacing = 
                (Camera.CameraFacing == CameraFacing.Back) ? CameraFacing.Front : CameraFacing.Back;
        }

        private void CameraView_OnDetected(object sender, OnDetectedEventArg e)
        {
            if (e.BarcodeResults.Count >= 1)
            {
                // Scanning stops before storing, so later detections cannot overwrite the value or
                // pop the page again.
                Camera.IsScanning = false;

                Common_Data.Selected_Barcode = e.BarcodeResults[0].DisplayValue;
                // Popping is queued on the main thread, where navigation must run.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();
                });
            }
        }

        private void Tapped_BackImg(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void Tapped_LogoutImg(object sender, EventArgs e)
        {
            var answer = await DisplayAlert(Common_Data.GetAppName, "로그아웃 합니다.", "확인", "취소");
            if (answer == true)
            {
                LogoutActivity.Logout();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Methods.SetSupportBarcodeFormat(BarcodeFormats.Code128 | BarcodeFormats.Ean13 | BarcodeFormats.QRCode);
            On<iOS>().SetUseSafeArea(true);

            // 바코드 스캐닝 시작/정지 플래그 입니다. false이면 정지입니다. 카메라는 구동 중
            Camera.IsScanning = true;

            // 바코드 스캐너 초기 오픈시 줌값을 70%로 설정
            Camera.Zoom = 0.7f;
            // Keeps the slider in step with the camera; this may raise ValueChanged, which writes
            // the same 0.7 back.
            ZoomSlider.Value = 0.7;
        }

        // 슬라이더를 통한 줌값 조절
        private void ZoomSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            Camera.Zoom = (float)e.NewValue;
        }
    }
}

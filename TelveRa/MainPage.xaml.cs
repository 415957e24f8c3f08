using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 차수 선택 - 1, 2차는 위치 선택, 3, 4차는 미확정 리스트
        /// </summary>
        private async void B_Inven_Clicked(object sender, EventArgs e)
        {
            // The round is the first character of the button text, which must be a digit or
            // int.Parse throws. Rounds 1–2 open View_Inven; 3 and above open View_Inven3.
            Common_Data.Selected_Num = int.Parse(((Button)sender).Text.Substring(0, 1));
            if (Common_Data.Selected_Num < 3)
            {
                await Navigation.PushAsync(new View_Inven());
            }
            else
            {
                await Navigation.PushAsync(new View_Inven3());
            }
        }
    }
}

/*
 * Builds the shared page header, which shows the user id and selected warehouse and handles its
 * tap gestures: going back or exiting, logging out, opening the graph and warehouse pages,
 * switching servers, and rebuilding the fourth-stage locations. State lives in the static
 * Common_Data members, which this control reads when it is built and writes from the handlers. The
 * Header_InStatus and Header_InWH flags are set just before the graph or warehouse page is
 * created, so any header built during that window hides its own status and warehouse controls.
 * Actions that change the connection or rebuild data end in LogoutActivity.Logout.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace TelveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderNavigationBar : StackLayout
    {
        public HeaderNavigationBar()
        {
            InitializeComponent();

            L_Id.Text = Common_Data.Uid;
            L_WareHouse.Text = Common_Data.SelectedWH_Name;

            // Either flag being set means the page under construction was opened from this
            // header's graph or warehouse control, so those controls are hidden to stop the same
            // page being nested again.
            if (Common_Data.Header_InStatus.Equals(true) || Common_Data.Header_InWH.Equals(true))
            {
                I_Status.IsVisible = false;
                S_ChangeWH.IsVisible = false;
            }
            else
            {
                I_Status.IsVisible = true;
                S_ChangeWH.IsVisible = true;
            }
            // SERVER 변경시
            if (Common_Data.connStr.Equals(Common_Data.Tconn))
            {
                I_UserImg.Source = Common_Data.getResourceImage("TelveRa.CommonImages.user_c_red.png");
            }
        }


        void Tapped_BackImg(object sender, EventArgs e)
        {
            // The top of the application's navigation stack is read through its string form and
            // matched against full type names below; an empty stack would make the index -1 and
            // throw.
            string LastPageName = Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 1].ToString();
            Common_Data.Selected_Barcode = string.Empty;

            switch (LastPageName)
            {
                case "TelveRa.MainPage":  //메인페이지에서 나가기
                    END_APP();
                    break;
                case "TelveRa.View_Inven3H":  //3차서브페이지에서 나가기
                    // Only the first character of Selected_Num is checked, so 34 gives "3" and is
                    // reset to 3 before popping, while 57 or a negative value matches nothing and
                    // the page stays open.
                    switch (Common_Data.Selected_Num.ToString().Substring(0, 1))
                    {
                        case "3":
                            Common_Data.Selected_Num = 3;
                            Navigation.PopAsync();
                            break;
                        case "4":
                            Common_Data.Selected_Num = 4;
                            Navigation.PopAsync();
                            break;                            
                        default:
                            break;
                    }                   
                    break;
                default:
                    Navigation.PopAsync();
                    break;
            }
        }


        async void Tapped_LogoutImg(object sender, EventArgs e)
        {

            if (await Application.Current.MainPage.DisplayAlert(Common_Data.GetAppName, "로그아웃 합니다.", "확인", "취소"))
            {
                LogoutActivity.Logout();
            }
        }

        /// <summary>
        /// Static so any page can call it; after the user confirms, the current process is killed
        /// at once, with no further cleanup in this method.
        /// </summary>
        public static async void END_APP()
        {
            if (await Application.Current.MainPage.DisplayAlert(Common_Data.GetAppName, "프로그램을 종료합니다.", "확인", "취소"))
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }

        async void Tapped_make4(object sender, EventArgs e)
        {
            int incomplete_cnt = 0;
            activityIndicator.IsRunning = true;
            // Only the Developer authority passes; other users fall straight through to the line
            // that stops the indicator.
            if(Common_Data.Check_Auth(Common_Data.Ugb,Common_Data.Common_Authority.Developer))
            {
                // A nonzero count of incomplete addresses blocks the rebuild, and the count is
                // shown to the user.
                incomplete_cnt = Common_Data.Check_1_2_Complete();  //2020-12-14 1~3차 미완료 주소 확인.
                if (incomplete_cnt.Equals(0))
                {
                    if (await Application.Current.MainPage.DisplayAlert(Common_Data.GetAppName, "4차 작업 내용이 완전히 삭제 되고 다시 만들어 집니다.", "4차 만들기", "취소"))
                    {
                        // DisplayPromptAsync returns null when cancelled, so the empty check below
                        // handles both cancel and blank input; -1 leaves the length unlimited.
                        Common_Data.Lim_su_4 = await Application.Current.MainPage.DisplayPromptAsync("수량!", "얼마나?", "OK", "Cancel", null, -1, Keyboard.Numeric, "");

                        if (string.IsNullOrEmpty(Common_Data.Lim_su_4))
                        {
                            Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("수량을 확인하세요");
                            activityIndicator.IsRunning = false;
                            return;
                        }
                        Common_Data.Lim_cost_4 = await Application.Current.MainPage.DisplayPromptAsync("금액!", "얼마나?", "OK", "Cancel", null, -1, Keyboard.Numeric, "");

                        if (string.IsNullOrEmpty(Common_Data.Lim_cost_4))
                        {
                            Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("금액을 확인하세요");
                            activityIndicator.IsRunning = false;
                            return;
                        }

                        Common_Data.Lim_date4 = await Application.Current.MainPage.DisplayPromptAsync("기준일!", "언제?(2022-12-01 형식으로)", "OK", "Cancel", null, -1, Keyboard.Text, "");

                        if (string.IsNullOrEmpty(Common_Data.Lim_date4))
                        {
                            Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("기준일을 확인하세요");
                            activityIndicator.IsRunning = false;
                            return;
                        }

                        await Task.Delay(Common_Data.Delay_1sec);

                        int su4, cost4;
                        // Repeats the empty checks and also requires whole numbers, so "12a" or a
                        // value beyond Int32 range is rejected; the date is only checked for being
                        // non-empty.
                        if (string.IsNullOrEmpty(Common_Data.Lim_su_4) || string.IsNullOrEmpty(Common_Data.Lim_cost_4) || string.IsNullOrEmpty(Common_Data.Lim_date4)
                            || !Int32.TryParse(Common_Data.Lim_su_4, out su4) || !Int32.TryParse(Common_Data.Lim_cost_4, out cost4))
                        {
                            Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("수량 금액 날짜를 확인하세요");
                            activityIndicator.IsRunning = false;
                            return;
                        }

                        // Runs only after all three values have passed; the user is then logged
                        // out so that the next login loads the rebuilt data.
                        Common_Data.make_4(su4, cost4, Common_Data.Lim_date4);  //4차 위치 생성.
                        Common_Data.MainPage_Num = 2;

                        Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("완료했습니다.!! 다시 로그인 하세요.");
                        LogoutActivity.Logout();
                    }
                    else
                    {
                        Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("취소 되었습니다.");
                    }
                }
                else
                {
                    Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert(incomplete_cnt+"개 미완료 주소가 있습니다.");
                }
            }
            // Also reached when the user lacks authority, or after a cancel or an
            // incomplete-address warning, so the indicator always stops on those paths.
            activityIndicator.IsRunning = false;
        }
        private async void Tapped_Graph_Img(object sender, EventArgs e)
        {
            activityIndicator.IsRunning = true;
            ((Image)sender).IsVisible = false;
            await Task.Delay(Common_Data.Delay_1sec);
            // The flag is set before View_GraphPage is constructed and cleared as soon as the push
            // completes, so it affects only headers built during construction.
            Common_Data.Header_InStatus = true;
            await Navigation.PushAsync(new View_GraphPage());
            Common_Data.Header_InStatus = false;
            ((Image)sender).IsVisible = true;
            activityIndicator.IsRunning = false;
        }

        async void Tapped_S_ChangeWH(object sender, EventArgs e)
        {
            activityIndicator.IsRunning = true;
            ((StackLayout)sender).IsVisible = false;

            if (await Application.Current.MainPage.DisplayAlert(Common_Data.GetAppName, "선택매장을 변경 합니다.", "확인", "취소"))
            {
                // Set before View_SelectWH is constructed for the same reason as Header_InStatus.
                Common_Data.Header_InWH = true;

                await Navigation.PushAsync(new View_SelectWH());
                // PushAsync completes once the page is shown, so this reads SelectedWH_Name at
                // that moment rather than after the user leaves the selection page.
                L_WareHouse.Text = Common_Data.SelectedWH_Name;

                Common_Data.Header_InWH = false;
            }
            else
            {
                Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("취소 되었습니다.");
            }

            ((StackLayout)sender).IsVisible = true;
            activityIndicator.IsRunning = false;

        }

        private async void Tapped_UserImg(object sender, EventArgs e)
        {
            if (Common_Data.Check_Auth(Common_Data.Ugb, Common_Data.Common_Authority.Developer))
            {
                // The accept button returns true and selects Mconn; the second button returns
                // false and selects Tconn.
                if (await Application.Current.MainPage.DisplayAlert(Common_Data.GetAppName, "서버를 변경합니다.", "정상서버", "TEST서버"))
                {
                    Common_Data.connStr = Common_Data.Mconn;
                    I_UserImg.Source = Common_Data.getResourceImage("TelveRa.CommonImages.user_c.png");
                }
                else
                {
                    Common_Data.connStr = Common_Data.Tconn;
                    I_UserImg.Source = Common_Data.getResourceImage("TelveRa.CommonImages.user_c_red.png");
                }
                Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("서버를 변경했습니다. 다시 로그인 하세요.");
                // The user is logged out so that the next login connects with the new connStr.
                LogoutActivity.Logout();
            }
        }
    }
}

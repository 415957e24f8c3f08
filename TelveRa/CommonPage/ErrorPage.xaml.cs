/*
 * Shows an error screen in one of two modes chosen at construction: a reported error that is
 * logged and displayed, or a no-connection message with a long toast. Empty user or department
 * values fall back to Common_Data. The button re-checks the network and opens LoginPage only when
 * it succeeds.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorPage : ContentPage
    {
        string Page = string.Empty;
        string ErrMsg = string.Empty;
        string Uid = string.Empty;
        string Depart = string.Empty;
        /// <summary>
        /// Only the page name is required; the message, user and department are optional.
        /// </summary>
        public ErrorPage(bool p_internetcheck, string p_page, string p_err = null, string p_uid = null, string p_depart = null)
        {
            InitializeComponent();

            Page = p_page;
            ErrMsg = p_err;
            Uid = p_uid;
            if (string.IsNullOrEmpty(Uid))
            {
                Uid = Common_Data.Uid;
            }
            Depart = p_depart;
            if (string.IsNullOrEmpty(Depart))
            {
                Depart = Common_Data.Udept;
            }

            if (p_internetcheck == true)
            {
                Network_True();
            }
            else
            {
                Network_False();
            }
        }

        #region [Network OK]
        public void Network_True()
        {
            // Errors containing the network-down text are shown but not logged; a null or empty
            // message is still logged.
            if(string.IsNullOrEmpty(ErrMsg) || ErrMsg.Contains("Network subsystem is down.") == false)
            {
                LogActivity.Insert_Log(Page, ErrMsg, Uid, Depart);
            }
            L_ErrMsg.Text = Page + "\n  " + ErrMsg;
        }
        #endregion

        #region [Network Error]
        public void Network_False()
        {
            L_ErrT.Text = "인터넷 연결을 찾을 수 없습니다.";
            L_ErrMsg.Text = $"네트워크 케이블, 모뎀, 라우터 또는 Wi-Fi를 확인하여 인터넷을 연결 하고 다시 시도해주세요.";
            DependencyService.Get<IMessage>().LongAlert($"인터넷을 연결하고 눌러주세요.");
        }
        #endregion

        #region Event
        private async void B_BeforePage_Clicked(object sender, EventArgs e)
        {
            if (Common_Data.Network_Check())
            {
                await Navigation.PushAsync(new LoginPage());
            }
            else
            {
                Network_False();
            }
        }

        #endregion

        #region [Backkey]
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the button is the only way off this page.
            return true;
        }
        #endregion
    }
}

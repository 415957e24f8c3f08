/*
 * Lets a user set a new password: it shows the stored user id and phone, checks the entry, then
 * runs a stored procedure that changes the password. On success it saves the id and new password
 * on the device, writes a log, and replaces the app's root page with the main page. Any exception
 * during the database step replaces the root with an error page that carries the network state.
 */
using System;
using Xamarin.Forms;
using MySqlConnector;
using System.Reflection;
using Xamarin.Essentials;

namespace TelveRa
{
    public partial class ChangePW : ContentPage
    {

        public ChangePW()
        {
            InitializeComponent();

            L_Name.Text = Common_Data.Uid;
            L_Phone.Text = Common_Data.Uphone;
        }

        private void Upw_Focused(object sender, FocusEventArgs e)
        {
            // Highlights the password label while the entry has focus; Upw_Unfocused restores
            // white.
            L_Upw.TextColor = Color.Red;
        }

        private void Upw_Unfocused(object sender, FocusEventArgs e)
        {
            L_Upw.TextColor = Color.White;
        }

        private void E_Upw_Completed(object sender, EventArgs e)
        {
            // Pressing Enter in the entry follows the same path as tapping the button.
            ChangePwBtn_Clicked(sender, e);
        }

        private void ChangePwBtn_Clicked(object sender, EventArgs e)
        {
            if(ValidityCheck() == true)
            {
                MySqlConnection conn = new MySqlConnection(Common_Data.connStr);
                try
                {
                    conn.Open();
                    string stm = "CALL `App_Login`('ChangePW', @pw, @uid, '', '')";
                    MySqlCommand cmd = new MySqlCommand(stm, conn);
                    cmd.Parameters.AddWithValue("@pw", E_Upw.Text);
                    cmd.Parameters.AddWithValue("@uid", Common_Data.Uid);
                    // The procedure's trailing empty arguments are passed as literals; only the
                    // password and user id are bound as parameters.
                    cmd.ExecuteReader();

                    //  Android__Device 에 ID 와 PW 처리
                    Preferences.Set("LoginID", Common_Data.Uid);
                    SecureStorage.SetAsync("LoginPW", E_Upw.Text);

                    LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name, "로그인 성공 - 초기 비밀번호 변경", Common_Data.Uid, Common_Data.Udept);
                    // Replacing MainPage rather than pushing means back navigation cannot return
                    // here.
                    App.Current.MainPage = new NavigationPage(new MainPage());
                    conn.Close();
                }
                catch (Exception ex)
                {
                    bool net = Common_Data.Network_Check();
                    // Single quotes in the exception text are turned into spaces before it goes to
                    // the error page.
                    App.Current.MainPage = new NavigationPage(new ErrorPage(net, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name, ex.ToString().Replace("'", " ")));
                }
                // Reached after both success and failure, so the connection is closed on either
                // path.
                conn.Close();
            }
        }

        public bool ValidityCheck()
        {
            bool output = false;

            if (string.IsNullOrEmpty(E_Upw.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("비밀번호를 작성해주세요.");
                E_Upw.Focus();
            }
            else if (E_Upw.Text.Length < 4)
            {

                DependencyService.Get<IMessage>().ShortAlert("4자리 비밀번호를 작성해주세요.");
                E_Upw.Focus();
            }
            else if (E_Upw.Text.Equals(L_Phone.Text.Substring(9, 4)))
            {
                DependencyService.Get<IMessage>().ShortAlert("초기 비밀번호와 다르게 작성해주세요.");
                E_Upw.Text = "";
                E_Upw.Focus();
            }
            else
            {
                output = true;
            }
            return output;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            E_Upw.Focus();

        }
    }
}

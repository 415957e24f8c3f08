using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Shared store-name list; Get_GNames replaces it with a fixed two-entry list on each
        /// version check.
        /// </summary>
        public static List<string> G_Snames = new List<string>();
        public static string local_str = string.Empty;
        /// <summary>
        /// Shared product catalogue that Get_ProductData clears and refills, so other pages see the
        /// same instance.
        /// </summary>
        public static ObservableCollection<ModelCS.Model_Inven> product_list = new ObservableCollection<ModelCS.Model_Inven>();
        public LoginPage()
        {
            InitializeComponent();
            // Prefills the ID saved after the last successful login (see Get_LoginData); it is
            // empty on first run.
            this.Uid.Text = Preferences.Get("LoginID", "");
            Common_Data.Uid = this.Uid.Text;
            // The last chosen warehouse, falling back to the default name; Get_LoginData uses that
            // default to decide a manager's warehouse.
            Common_Data.SelectedWH_Name = Preferences.Get("LastWH", "본사_main");
            this.Upw.Focus();
        }

        /// <summary>
        /// Set_VersionSTR - 프로그램 버전확인, 최신 프로그램 업데이트 체크
        /// </summary>
        public async Task<int> Set_VersionSTR()
        {
            // Result codes read by OnAppearing: 0 means the init or network check failed, 1 means
            // up to date with products loaded, and 2 means the update page was pushed.
            int _ret = 0;
            Assembly assembly = typeof(LoginPage).Assembly;
            AssemblyName assemblyName = assembly.GetName();
            Version _version = assemblyName.Version;
            LAppName.Text = assemblyName.Name.ToString();
            LFileVersion.Text = _version.ToString();
            LCopyright.Text = this.AssemblyCopyright();
            Common_Data.GetAppName = LAppName.Text;
            Common_Data.GetAppRev = LFileVersion.Text;
            // Check_app_init must run first because it fills Common_Data.INI_Version, which the
            // version comparison below reads.
            if (Check_app_init().Equals(true))
            {
                if (Get_GNames().Equals(true))
                {
                    _ret = 1;
                    if (!LFileVersion.Text.Contains(Common_Data.INI_Version.Substring(0, 3)))
                    {
                        await DisplayAlert(Common_Data.GetAppName, "업그레이드를 시작합니다.." + "\r\n" +
                                            "설치 버전 : " + LFileVersion.Text + " \r\n" +
                                            "최신 버전 : " + Common_Data.INI_Version,
                                        "OK");
                        CommonPage.AutoUpdateView autoUpdateView = new CommonPage.AutoUpdateView();
                        await Application.Current.MainPage.Navigation.PushModalAsync(autoUpdateView);
                        _ret = 2;
                    }
                    else
                    {
                        // The product catalogue is loaded only when no update is needed.
                        Get_ProductData();
                    }

                }
            }
            return _ret;
        }

        /// <summary>
        /// 어셈블리에서 저작권 정보를 가져옴
        /// </summary>
        /// <returns></returns>
        public string AssemblyCopyright()
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            if (attributes.Length == 0)
            {
                return "";
            }
            return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
        }

        /// <summary>
        /// Uid 모바일에서 리턴 버튼 누르면 올릴 데이터
        /// </summary>
        private void Uid_Completed(object sender, EventArgs e)
        {
            // Trims the ID before moving focus, so the return key leads straight to the password
            // field.
            this.Uid.Text = this.Uid.Text.Trim();
            this.Upw.Focus();
        }

        /// <summary>
        /// Upw 모바일에서 리턴 버튼 누르면 올릴 데이터
        /// </summary>
        private void Upw_Completed(object sender, EventArgs e)
        {
            // The password may still be null here, hence the null-conditional trim; the button
            // handler then does the actual login.
            this.Upw.Text = this.Upw.Text?.Trim();
            LoginBtn_Clicked(sender, e);
        }

        /// <summary>
        /// 로그인 버튼 클릭 이벤트
        /// </summary>
        private void LoginBtn_Clicked(object sender, EventArgs e)
        {
            // Both fields must be non-empty; a password typed and submitted by the button is not
            // trimmed.
            string User_id = this.Uid.Text.Trim();
            string User_pw = this.Upw.Text;
            if ((string.IsNullOrEmpty(User_id) || string.IsNullOrEmpty(User_pw)))
            {
                DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance).ShortAlert("아이디 또는 비밀번호 오류입니다.");
                return;
            }
            Get_LoginData(User_id, User_pw);
        }

        /// <summary>
        /// 로그인
        /// </summary>
        /// <param name="p_id"></param>
        /// <param name="p_pw"></param>
        public async void Get_LoginData(string p_id, string p_pw)
        {
            string _ret = string.Empty;
            MySqlConnection conn = new MySqlConnection(Common_Data.connStr);
            try
            {
                conn.Open();
                // Calls the login procedure with a fixed mode argument and two empty trailing
                // arguments, passing the ID and password as bound parameters.
                MySqlCommand cmd = new MySqlCommand("CALL `App_Login`('SeNi_Login', @p_id, @p_pw, '', '')", conn);
                cmd.Parameters.AddWithValue("@p_id", p_id);
                cmd.Parameters.AddWithValue("@p_pw", p_pw);
                MySqlDataReader rdr = cmd.ExecuteReader();
                // No rows means the credentials were rejected, handled in the else branch below.
                if (rdr.HasRows)
                {
                    // If several rows come back, the values from the last row remain in
                    // Common_Data.
                    while (rdr.Read())
                    {
                        Common_Data.Uid = rdr["user"].ToString();
                        Common_Data.Uphone = rdr["phone"].ToString();
                        Common_Data.Upw = rdr["pw"].ToString();
                        Common_Data.Uchange = rdr["check_pw"].ToString();
                        Common_Data.Ugroup = rdr["cgroup"].ToString();
                        Common_Data.Udept = rdr["department"].ToString();
                        Common_Data.Ugb = rdr["gb"].ToString();
                        Common_Data.Uclass = rdr["class"].ToString();
                    }
                    // The comparison is exact and case-sensitive. A flagged account goes to
                    // ChangePW before the ID or password is stored.
                    if (Common_Data.Uchange.Equals("TRUE"))
                    {
                        await Navigation.PushAsync(new ChangePW());
                    }
                    else
                    {
                        Preferences.Set("LoginID", Common_Data.Uid);
                        // The password from the database row, not the typed one, is what goes into
                        // secure storage.
                        await SecureStorage.SetAsync("LoginPW", Common_Data.Upw);
                        // Managers must belong to a valid warehouse. If the remembered warehouse
                        // is still the default, they are switched to their own department;
                        // otherwise the remembered one is kept. Other users get the last saved
                        // warehouse.
                        if (Common_Data.Ugroup.Equals("매니저"))
                        {
                            if (!Common_Data.Check_Warehouse(Common_Data.Udept))
                            {
                                DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance).ShortAlert("매장 정보 오류입니다. 관리자에게 문의하세요");
                                LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName, "로그인 실패 - 매장 정보 오류", Common_Data.Uid, Common_Data.Udept);
                                conn.Close();
                                return;
                            }
                            if (Common_Data.SelectedWH_Name.Equals("본사_main"))
                            {
                                Common_Data.SelectedWH_Name = Common_Data.Udept;
                            }
                        }
                        else
                        {
                            Common_Data.SelectedWH_Name = Preferences.Get("LastWH", "본사_main");
                        }
                        LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName, "로그인 성공", Common_Data.Uid, Common_Data.Udept);
                        // Replacing MainPage instead of pushing keeps the login page out of the
                        // back stack.
                        Application.Current.MainPage = new NavigationPage(new MainPage());
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance).ShortAlert("아이디 또는 비밀번호 오류입니다.");
                    LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName, "아이디 또는 비밀번호 오류입니다.", p_id);
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                bool network = Common_Data.Network_Check();
                // Single quotes in the exception text are replaced with spaces before it is passed
                // to ErrorPage.
                await Navigation.PushAsync(new ErrorPage(network, MethodBase.GetCurrentMethod().DeclaringType.FullName, ex.ToString().Replace("'", " "), Common_Data.Uid));
            }
            // Runs after both the success path and the catch block, so the connection is also
            // closed after an error.
            conn.Close();
        }

        /// <summary>
        /// 버전확인
        /// </summary>
        public bool Check_app_init()
        {
            bool _ret = false;
            MySqlConnection conn = new MySqlConnection(Common_Data.connStr);
            // Without a network connection this returns false, so Set_VersionSTR returns 0 and
            // OnAppearing shows the error page.
            if (Common_Data.Network_Check().Equals(true))
            {
                try
                {
                    // An open-and-close probe; if it fails, the method returns false without
                    // running the query.
                    conn.Open();
                    conn.Close();
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("[[[[Check_app_init]]]] " + ex.ToString());
                    conn.Close();
                    return _ret;
                }
                {
                    conn.Open();
                    // Reads this app's configuration row, and the last row read wins. The result
                    // is true only if at least one row exists.
                    MySqlCommand cmd = new MySqlCommand("SELECT * from 0_app_init where AppName = 'TelveRa' ", conn);
                    MySqlDataReader rdr = cmd.ExecuteReader();
                    if (rdr.HasRows)
                    {
                        while (rdr.Read())
                        {
                            Common_Data.INI_ServerName = rdr["ServerName"].ToString();
                            Common_Data.INI_Version = rdr["Version"].ToString();
                            Common_Data.INI_OTAURL = rdr["OTAURL"].ToString();
                            Common_Data.INI_ExtStr = rdr["ExtStr"].ToString();
                        }
                        _ret = true;
                    }
                    conn.Close();
                }
            }
            return _ret;
        }

        /// <summary>
        /// Get_GNames 매장 목록
        /// </summary>
        public bool Get_GNames()
        {
            // The list is fixed rather than read from the database, so this always returns true.
            G_Snames = new List<string>
            {
                "본사_main",
                "fenvelin_본점"
            };
            return true;
        }


        /// <summary>
        /// 상품 리스트 데이터  가져오기 DB
        /// </summary>
        public void Get_ProductData()
        {
            MySqlConnection conn = new MySqlConnection(Common_Data.connStr);
            try
            {
                conn.Open();
                // IFNULL guards each column because MySQL CONCAT returns NULL if any argument is
                // NULL. Each product therefore gets one non-null uppercase string built from all
                // the listed columns.
                MySqlCommand cmd = new MySqlCommand("SELECT barcode, speccode, prodcode, prodname, shape, UPPER(CONCAT(IFNULL(barcode, ''), IFNULL(speccode, ''), IFNULL(prodcode, ''), IFNULL(prodname, ''), IFNULL(brand, ''), IFNULL(koreaname, ''), IFNULL(maincategory, ''), IFNULL(shape, ''))) AS searchstr FROM c_product", conn);
                MySqlDataReader rdr = cmd.ExecuteReader();
                // Cleared before reading so that a reload or retry does not duplicate entries.
                product_list.Clear();
                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        // Positional constructor call: only the product name, code, barcode, spec
                        // code, shape and search string are filled, and the other arguments are
                        // null or zero.
                        product_list.Add(
                            new ModelCS.Model_Inven(
                                null, null, 0,
                                                        rdr["prodname"].ToString(),
                                                        rdr["prodcode"].ToString(),
                                                        0, 0, null, null, null, null, 0, 0, null, null,
                                                        rdr["barcode"].ToString(),
                                                        rdr["speccode"].ToString(),
                                                        null, null,
                                                        rdr["shape"].ToString(),
                                                        rdr["searchstr"].ToString()
                                                    ));
                    }
                }
                // A success resets the shared retry counter so later loads start fresh.
                Common_Data.RetryCnt = 0;
                conn.Close();
            }
            catch (Exception ex) {
                // The retry happens by recursion. Starting from 0, failures raise the counter up
                // to 11, and the next failure shows the error page, so there are 12 attempts in
                // total.
                if (Common_Data.RetryCnt > 10)
                {
                    conn.Close();
                    Common_Data.RetryCnt = 0;
                    System.Console.WriteLine("err : " + ex.ToString());
                    bool network = Common_Data.Network_Check();
                    Application.Current.MainPage = new NavigationPage(new ErrorPage(network, (MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name), ex.ToString().Replace("'", " ")));
                }
                else
                {
                    conn.Close();
                    Common_Data.RetryCnt++;
                    Get_ProductData();
                }
            }
        }

        /// <summary>
        /// Page Apeearing
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The indicator spins while the version check, and possibly the product load, runs.
            activityIndicator.IsRunning = true;
            int _ret = await Set_VersionSTR();
            // Only result 0 leads to the error page; results 1 and 2 leave the current page or the
            // update modal in place.
            if (_ret.Equals(0))
            {
                bool network = Common_Data.Network_Check();
                Application.Current.MainPage = new NavigationPage(new ErrorPage(network, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name, "버전 확인에 실패 했습니다.", Common_Data.Uid));
            }
            activityIndicator.IsRunning = false;
        }

        /// <summary>
        /// Android 백버튼 Override
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            END_APP();
            // Returning true consumes the back press, so the app leaves only through END_APP's
            // confirmation.
            return true;
        }

        /// <summary>
        /// 프로그램 종료
        /// </summary>
        public async void END_APP()
        {
            bool confirm;
            confirm = await DisplayAlert(Common_Data.GetAppName, "프로그램을 종료합니다.", "확인", "취소");
            if (confirm == true)
            {
                // Confirming ends the whole process immediately, with no navigation back.
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// 개발자 정보 표시
        /// </summary>
        private async void Tapped_Developer(object sender, EventArgs e)
        {
            // Tapping the logo shows two toast messages before the animation.
            DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance).ShortAlert("개발기간동안 도움 주신 모든 분들 너무 너무 감사합니다. ^^~");
            DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance).ShortAlert("만든사람 : 홍길동 , 김철수, 이영희, 박민수, 최지영, 한가람 ");

            // Each phase lasts 2.5 seconds. The logo scales to 5 while turning to 18000 degrees,
            // then scales back to 1 while turning to 9000. RotateTo targets an absolute angle, so
            // the second phase spins backwards.
            uint duration = 2500;
            await Task.WhenAll(
                                I_logo.ScaleTo(5, duration),
                                I_logo.RotateTo(3600 * 5, duration)
                                );
            await Task.WhenAll(
                                I_logo.ScaleTo(1, duration),
                                I_logo.RotateTo(3600 * 2.5, duration)
                                );
            // Resets all rotations so a later tap starts again from zero.
            I_logo.Rotation = 0f;
            I_logo.RotationX = 0;
            I_logo.RotationY = 0;
        }
    }
}

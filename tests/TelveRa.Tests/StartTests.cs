/*
 * Start-up and session tests: the login page at launch, logging in and out, the first-login
 * password change and the update prompt. They also cover switching store and server, the error
 * page, and leaving the app. Besides screens, they check database rows, saved Preferences and, for
 * the server switch, the separate test database. Exiting ends the app's process, so the last exit
 * is driven through a second process.
 */
using System.Diagnostics;
using Phone;
using Xunit;

namespace TelveRa.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void Start_shows_the_login_page_with_the_id_of_the_last_login()
        {
            // A fresh data folder has no remembered id, and the label shows the installed version.
            Assert.Contains("=== Android_Login ===", Start());
            Assert.Contains("Entry [Uid]: \"\"", Screen);
            Assert.Contains("Label: 2.1.1.0", Screen);
            // Pressing enter in the empty password field tries a login and fails.
            Do("enter Upw");
            Assert.Contains("toast: 아이디 또는 비밀번호 오류입니다.", Screen);
            Login();
            Assert.Contains("=== MainPage ===", Screen);
            // The password is not kept in Preferences after login.
            Assert.Equal("", Xamarin.Essentials.Preferences.Get("LoginPW", ""));

            // Starting again fills in the id of the last login.
            Assert.Contains("Entry [Uid]: \"kim\"", Start());
        }

        [Fact]
        public void Login_opens_the_main_page_and_refuses_a_wrong_password_or_a_manager_of_no_store()
        {
            Login("kim", "9999");
            Assert.Contains("=== Android_Login ===", Screen);
            Assert.Contains("toast: 아이디 또는 비밀번호 오류입니다.", Screen);

            // This user manages a store with no addresses, so the login is refused; the equal
            // connection count shows the refusal left no connection open.
            string before = Db.Connections();
            Do("type Uid choi", "type Upw 2222", "tap 로그인");
            Assert.Contains("=== Android_Login ===", Screen);
            Assert.Contains("toast: 매장 정보 오류입니다. 관리자에게 문의하세요", Screen);
            Assert.Equal(before, Db.Connections());

            // A manager logs in to the store of their account.
            Do("type Uid park", "type Upw 1111", "tap 로그인");
            Assert.Contains("=== MainPage ===", Screen);
            Assert.Contains("Label: fenvelin_본점", Screen);
            // The app log records login outcomes; two matching rows are expected by this point.
            Assert.Equal("2", Db.Scalar("SELECT COUNT(*) FROM app_log WHERE message = '로그인 성공' OR message LIKE '로그인 실패%'"));
        }

        [Fact]
        public void First_login_changes_the_initial_password()
        {
            // This account's initial-password flag is TRUE, so login goes to the change page,
            // which shows its phone number.
            Login("jung", "3333");
            Assert.Contains("=== ChangePW ===", Screen);
            Assert.Contains("Label: 010-3333-3333", Screen);

            // The new password must differ from the initial one and have 4 digits; enter also
            // submits it.
            Do("type E_Upw 3333", "tap 비밀번호 바꾸기");
            Assert.Contains("toast: 초기 비밀번호와 다르게 작성해주세요.", Screen);
            Do("type E_Upw 12", "enter E_Upw");
            Assert.Contains("toast: 4자리 비밀번호를 작성해주세요.", Screen);

            // On success the flag is cleared and the password is not kept in Preferences.
            Do("type E_Upw 4321", "tap 비밀번호 바꾸기");
            Assert.Contains("=== MainPage ===", Screen);
            Assert.Equal("4321", Db.Scalar("SELECT pw FROM c_user WHERE user = 'jung'"));
            Assert.Equal("FALSE", Db.Scalar("SELECT check_pw FROM c_user WHERE user = 'jung'"));
            Assert.Equal("", Xamarin.Essentials.Preferences.Get("LoginPW", ""));
        }

        [Fact]
        public void A_newer_version_opens_the_upgrade_page_and_its_download()
        {
            Db.Exec("UPDATE 0_app_init SET Version = '2.2.0'");
            Start();
            Assert.Contains("ALERT TelveRa: 업그레이드를 시작합니다..", Screen);
            Assert.Contains("최신 버전 : 2.2.0 [OK]", Screen);

            Do("yes");
            Assert.Contains("=== AutoUpdateView === (modal)", Screen);
            Assert.Contains("Label: 설치 버전 : 2.1.1.0", Screen);
            // The install button opens the download address from 0_app_init.
            Do("tap 최신 버전 설치");
            Assert.Contains("open: https://telvera.example/TelveRa.apk", Screen);
        }

        [Fact]
        public void Changing_store_saves_it_and_returns_to_login()
        {
            Login();
            // Tapping the store name asks to change store; typing then filters the store list.
            Do("tap 본사_main");
            Assert.Contains("ALERT TelveRa: 선택매장을 변경 합니다.", Screen);
            Do("yes", "type E_WareHouse fen");
            Assert.Contains("  0: fenvelin_본점", Screen);
            // The search starts at "List" so the store label above the list is not counted.
            Assert.DoesNotContain("본사_main", Screen.Substring(Screen.IndexOf("List")));

            // Picking a store saves it as LastWH and returns to login, and the next login uses it.
            Do("pick LV_WareHouse 0");
            Assert.Contains("=== LoginPage ===", Screen);
            Assert.Equal("fenvelin_본점", Xamarin.Essentials.Preferences.Get("LastWH", ""));
            Do("type Upw 1234", "tap 로그인");
            Assert.Contains("Label: fenvelin_본점", Screen);
        }

        [Fact]
        public void Logging_out_returns_to_login()
        {
            Login();
            // "no" keeps the session, while "yes" logs out and keeps the id filled in.
            Do("tap I_Logout", "no");
            Assert.Contains("=== MainPage ===", Screen);
            Do("tap I_Logout");
            Assert.Contains("ALERT TelveRa: 로그아웃 합니다. [확인/취소]", Screen);
            Do("yes");
            Assert.Contains("=== LoginPage ===", Screen);
            Assert.Contains("Entry [Uid]: \"kim\"", Screen);
        }

        [Fact]
        public void A_developer_switches_to_the_test_server_and_back()
        {
            // This account exists only in the test database.
            Db.Exec("INSERT INTO c_user VALUES ('tester', '0000', '010-0000-0000', 'FALSE', '직원', '본사_main', 'Developer', '')", Db.Test);
            Login();
            Do("tap I_UserImg");
            // Only a Developer account is asked; "no" picks the test server.
            Assert.Contains("ALERT TelveRa: 서버를 변경합니다. [정상서버/TEST서버]", Screen);
            Do("no");
            Assert.Contains("toast: 서버를 변경했습니다. 다시 로그인 하세요.", Screen);
            Do("type Uid tester", "type Upw 0000", "tap 로그인");
            Assert.Contains("=== MainPage ===", Screen);
            // The user image turns red while on the test server.
            Assert.Contains("Image [I_UserImg]: TelveRa.CommonImages.user_c_red.png", Screen);

            // Back on the main server, the test-only account no longer logs in.
            Do("tap I_UserImg", "yes", "type Uid tester", "type Upw 0000", "tap 로그인");
            Assert.Contains("toast: 아이디 또는 비밀번호 오류입니다.", Screen);

            // A user without the Developer role gets no prompt.
            Login("lee", "5678");
            Do("tap I_UserImg");
            Assert.DoesNotContain("ALERT", Screen);
        }

        [Fact]
        public void An_unreachable_database_shows_the_error_page_and_its_way_back_to_login()
        {
            Login();
            // With the database unreachable, opening round 1 shows the error page naming the
            // failed method, and RetryCnt is 0.
            Common_Data.connStr = Db.Unreachable;
            Do("tap 1차");
            Assert.Contains("=== ErrorPage ===", Screen);
            Assert.Contains("TelveRa.View_Inven.Get_Data_User", Screen);
            Assert.Equal(0, Common_Data.RetryCnt);
            // Back does not leave the error page.
            Do("back");
            Assert.Contains("=== ErrorPage ===", Screen);

            // Going back while still unreachable fails the version check; once the connection
            // string is restored, it returns to login.
            Do("tap B_BeforePage");
            Assert.Contains("=== ErrorPage ===", Screen);
            Assert.Contains("버전 확인에 실패 했습니다.", Screen);

            Common_Data.connStr = Common_Data.Mconn;
            Do("tap B_BeforePage");
            Assert.Contains("=== LoginPage ===", Screen);
            Do("type Upw 1234", "tap 로그인");
            Assert.Contains("=== MainPage ===", Screen);
        }

        [Fact]
        public void Leaving_from_the_main_page_or_login_asks_first()
        {
            Login();
            // Back on the main page or the login page asks before exiting, and "no" stays.
            Do("tap I_BackImg");
            Assert.Contains("ALERT TelveRa: 프로그램을 종료합니다. [확인/취소]", Screen);
            Do("no");
            Assert.Contains("=== MainPage ===", Screen);

            Start();
            Do("back");
            Assert.Contains("ALERT TelveRa: 프로그램을 종료합니다. [확인/취소]", Screen);
            Do("no");
            Assert.Contains("=== Android_Login ===", Screen);

            // "yes" ends the app's process, so the phone runs as a process of its own here.
            var start = new ProcessStartInfo("dotnet", typeof(AndroidPhone).Assembly.Location) { RedirectStandardInput = true, RedirectStandardOutput = true };
            // PHONE_DATA gives the child process this test's data folder.
            start.Environment["PHONE_DATA"] = DataDir;
            using (Process phone = Process.Start(start))
            {
                // "yes" ends the process, so the last "back" is never read and the output ends
                // right after the echoed "yes".
                phone.StandardInput.Write("back\nyes\nback\n");
                phone.StandardInput.Close();
                string output = phone.StandardOutput.ReadToEnd();
                // The 30-second wait fails the test if the process does not end.
                Assert.True(phone.WaitForExit(30000));
                Assert.EndsWith("ALERT TelveRa: 프로그램을 종료합니다. [확인/취소]\n> yes\n", output);
            }
        }

        [Fact]
        public void The_credits_show_on_the_login_page()
        {
            Start();
            Do("tap LCopyright");
            Assert.Contains("toast: 개발기간동안 도움 주신 모든 분들 너무 너무 감사합니다. ^^~", Screen);
            Assert.Contains("toast: 만든사람 : 홍길동 , 김철수, 이영희, 박민수, 최지영, 한가람 ", Screen);
        }
    }
}

using Xunit;

namespace TelveRa.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void Start_shows_the_login_page_with_the_id_of_the_last_login()
        {
            Assert.Contains("=== Android_Login ===", Start());
            Assert.Contains("Entry [Uid]: \"\"", Screen);
            Assert.Contains("Label: 2.1.1.0", Screen);
            Do("type Uid kim", "type Upw 1234", "tap 로그인");
            Assert.Contains("=== MainPage ===", Screen);

            Assert.Contains("Entry [Uid]: \"kim\"", Start());
        }

        [Fact]
        public void Login_opens_the_main_page_and_refuses_a_wrong_password_or_a_manager_of_no_store()
        {
            Login("kim", "9999");
            Assert.Contains("=== Android_Login ===", Screen);
            Assert.Contains("toast: 아이디 또는 비밀번호 오류입니다.", Screen);

            Do("type Uid choi", "type Upw 2222", "tap 로그인");
            Assert.Contains("=== Android_Login ===", Screen);
            Assert.Contains("toast: 매장 정보 오류입니다. 관리자에게 문의하세요", Screen);

            Do("type Uid park", "type Upw 1111", "tap 로그인");
            Assert.Contains("=== MainPage ===", Screen);
            Assert.Contains("Label: fenvelin_본점", Screen);
            Assert.Equal("2", Db.Scalar("SELECT COUNT(*) FROM app_log WHERE message = '로그인 성공' OR message LIKE '로그인 실패%'"));
        }
    }
}

/*
 * Checks the count-entry validation and the database rules of Common_Data, calling the rules
 * directly once Start has set up the app. Also checks the App_Login stored procedure through SQL.
 * The direct calls depend on static selections in Common_Data, such as the store and round, so
 * each test sets them first. make_4 takes its limits as arguments rather than as answers on
 * screen.
 */
using MySqlConnector;
using Xunit;

namespace TelveRa.Tests
{
    public class RuleTests : PhoneTest
    {
        [Fact]
        public void A_count_needs_a_number_and_both_box_figures_or_none()
        {
            Login();
            // Saving with every field empty asks for a quantity.
            Do("tap 1차", "type E_Location A01-01", "tap 검색", "type E_Barcode 8800000000011", "tap 검색", "tap 완료");
            Assert.Contains("toast: 수량을 입력해주세요.", Screen);
            // The box count and per-box figure must come together: either one alone is refused.
            Do("type E_Box 3", "tap 완료");
            Assert.Contains("toast: 박스 입수량을 입력해주세요.", Screen);
            Do("type E_Box ", "type E_BoxBulk 4", "tap 완료");
            Assert.Contains("toast: 박스 수량을 입력해주세요.", Screen);
            // A non-number is refused at once and the field is cleared; none of these attempts
            // saves a row.
            Do("type E_Box x");
            Assert.Contains("toast: 올바른 숫자를 입력해주세요.", Screen);
            Assert.Contains("Entry [E_Box]: \"\"", Screen);
            Assert.Equal("0", Db.Scalar("SELECT COUNT(*) FROM seni_inven_1_2"));
        }

        [Fact]
        public void An_address_takes_counts_while_its_round_is_open_in_the_selected_store()
        {
            Start();
            Db.Exec("UPDATE c_mainlocation SET complete1 = 1 WHERE location = 'A01-02'; " +
                    "INSERT INTO c_mainlocation (warehouse, location) VALUES ('fenvelin_본점', 'C03-01')");
            // Round 1 of the selected store: A01-01 is open, A01-02 is closed, and C03-01 in
            // another store and the unknown Z99-99 both count as not open.
            Common_Data.SelectedWH_Name = "본사_main";
            Common_Data.Selected_Num = 1;
            Assert.True(Common_Data.Check_Location_NComplete("A01-01"));
            Assert.False(Common_Data.Check_Location_NComplete("A01-02"));
            Assert.False(Common_Data.Check_Location_NComplete("C03-01"));
            Assert.False(Common_Data.Check_Location_NComplete("Z99-99"));
            // Without an argument, Search_Location is checked against the selected round; round 2
            // at A01-02 is still open.
            Common_Data.Selected_Num = 2;
            Common_Data.Search_Location = "A01-02";
            Assert.True(Common_Data.Check_Location_NComplete());
        }

        [Fact]
        public void Open_addresses_are_those_with_round_one_two_or_three_unfinished()
        {
            Start();
            Common_Data.SelectedWH_Name = "본사_main";
            // All three addresses of the store start open.
            Assert.Equal(3, Common_Data.Check_1_2_Complete());
            Db.Exec("UPDATE c_mainlocation SET complete1 = 1, complete2 = 1 WHERE location <> 'B02-01'; UPDATE c_mainlocation SET complete1 = 1 WHERE location = 'B02-01'; " +
                    "INSERT INTO c_mainlocation (warehouse, location) VALUES ('fenvelin_본점', 'C03-01'); " +
                    "INSERT INTO seni_inven_3 (location, prodcode, q1, q2, q3, warehouse) VALUES ('A01-01', 'P001', 1, 2, NULL, '본사_main'), ('A01-02', 'P001', 1, 1, 1, '본사_main')");
            // B02-01 now has round 2 open and A01-01 has a round-3 row with no q3. A01-02 is fully
            // done and C03-01 belongs to another store, so the result is 2.
            Assert.Equal(2, Common_Data.Check_1_2_Complete());

            Common_Data.Selected_Location = "B02-01";
            // Adding is refused with a message while round 1 or 2 of the address is open. "0"
            // means allowed, even though A01-01 still has round-3 work.
            Assert.Equal("B02-01 - 8800000000011 : 1차 또는 2차 조사가 완료 되지 않은 주소입니다.", Common_Data.Inven_1_2_check("8800000000011"));
            Common_Data.Selected_Location = "A01-01";
            Assert.Equal("0", Common_Data.Inven_1_2_check("8800000000011"));
        }

        [Fact]
        public void Round_four_settles_only_differences_under_both_limits()
        {
            Start();
            // System stock of 13, 12 and 50 is set against round-3 totals of 10, 10, 49 and 2.
            // P004 has no stock and no product price; the other store's stock and the OLD row must
            // not count.
            Db.Exec("INSERT INTO c_stock VALUES ('본사_main', 'P001', '2026-12-01', 13), ('본사_main', 'P002', '2026-12-01', 12), " +
                    "('본사_main', 'P003', '2026-12-01', 50), ('fenvelin_본점', 'P003', '2026-12-01', 500); " +
                    "INSERT INTO seni_inven_3 (location, prodcode, q1, q2, q3, user3, warehouse) VALUES ('A01-01', 'P001', 10, 10, 10, 'kim', '본사_main'), " +
                    "('A01-01', 'P002', 10, 10, 10, 'kim', '본사_main'), ('A01-02', 'P003', 49, 49, 49, 'kim', '본사_main'), ('A01-02', 'P004', 2, 2, 2, 'kim', '본사_main'); " +
                    "INSERT INTO seni_inven_4 (prodcode, warehouse) VALUES ('OLD', '본사_main')");
            Common_Data.SelectedWH_Name = "본사_main";
            // The limits are a quantity difference of 3 and a cost of 2000.
            Common_Data.make_4(3, 2000, "2026-12-05");
            // Differences: 13 − 10 = 3 costing 3 × 5000 = 15000; 12 − 10 = 2 costing 16000; 50 −
            // 49 = 1 costing 1000; 0 − 2 = −2 costing 0. The OLD row is gone.
            Assert.Equal("P001 3 15000|P002 2 16000|P003 1 1000|P004 -2 0",
                Db.Scalar("SELECT GROUP_CONCAT(CONCAT_WS(' ', prodcode, def4, def4cost) ORDER BY prodcode SEPARATOR '|') FROM seni_inven_4"));
            // Only P003 and P004 are within both limits; P001 and P002 meet the quantity limit but
            // exceed the cost limit.
            Assert.Equal("P003 Server|P004 Server",
                Db.Scalar("SELECT GROUP_CONCAT(CONCAT_WS(' ', prodcode, user4) ORDER BY prodcode SEPARATOR '|') FROM seni_inven_3 WHERE q4 = q3"));

            // A date MySQL cannot read makes make_4 throw, and the tables keep the first run's
            // results.
            Assert.ThrowsAny<MySqlException>(() => Common_Data.make_4(3, 2000, "12월5일"));
            Assert.Equal("4", Db.Scalar("SELECT COUNT(*) FROM seni_inven_4"));
            Assert.Equal("2", Db.Scalar("SELECT COUNT(*) FROM seni_inven_3 WHERE user4 = 'Server'"));
        }

        [Fact]
        public void App_login_returns_the_user_for_the_right_password_and_changes_it()
        {
            // The correct password returns the user id, a wrong one an empty result.
            Assert.Equal("kim", Db.Scalar("CALL App_Login('SeNi_Login', 'kim', '1234', '', '')"));
            Assert.Equal("", Db.Scalar("CALL App_Login('SeNi_Login', 'kim', '4321', '', '')"));
            // ChangePW takes the new password before the user id, and it clears the
            // initial-password flag.
            Db.Exec("CALL App_Login('ChangePW', '9876', 'jung', '', '')");
            Assert.Equal("9876 FALSE", Db.Scalar("SELECT CONCAT_WS(' ', pw, check_pw) FROM c_user WHERE user = 'jung'"));
        }
    }
}

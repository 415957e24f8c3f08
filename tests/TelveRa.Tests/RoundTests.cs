/*
 * Tests for closing rounds one and two, working through round three, and making and confirming
 * round four, plus the progress chart. Most tests begin from RoundThree, which writes the state
 * left once rounds one and two are closed everywhere. Each test then checks both the screens and
 * the rows of seni_inven_3 and seni_inven_4. Round three holds one row per address and product,
 * with the quantities q1 to q4 and who set them. Where both rounds agreed, the row gets q3 with
 * the user Server, as the first test shows.
 */
using Xunit;

namespace TelveRa.Tests
{
    public class RoundTests : PhoneTest
    {
        // Rounds 1 and 2 closed everywhere; round 3 made, with rows waiting for their count or confirmed.
        static void RoundThree(string q3ForTheRest)
        {
            // q3ForTheRest is pasted into the SQL as the q3 and user3 values of the A01-01 Red
            // Plate row and the A01-02 Green Cup row. "NULL, NULL" leaves them unconfirmed, and a
            // quantity with a user confirms them; the other two rows are already confirmed by
            // Server.
            Db.Exec("UPDATE c_mainlocation SET complete1 = 1, complete2 = 1; " +
                    "INSERT INTO seni_inven_3 (location, prodcode, q1, user1, q2, user2, q3, user3, warehouse, wdate) VALUES " +
                    "('A01-01', 'P001', 10, 'kim', 10, 'lee', 10, 'Server', '본사_main', '2026-12-01'), " +
                    "('A01-01', 'P002', 4, 'kim', 5, 'lee', " + q3ForTheRest + ", '본사_main', '2026-12-01'), " +
                    "('A01-02', 'P003', 7, 'kim', 0, '', " + q3ForTheRest + ", '본사_main', '2026-12-01'), " +
                    "('B02-01', 'P003', 3, 'lee', 3, 'lee', 3, 'Server', '본사_main', '2026-12-01')");
        }

        [Fact]
        public void A_leader_closes_rounds_one_and_two_and_round_three_is_made()
        {
            // Round 1: A01-01 has Blue Mug 10 and Red Plate 4 + 2 from two users, and A01-02 has
            // Green Cup 7. Round 2: A01-01 has Blue Mug 10 and Red Plate 5, and A01-02 has
            // nothing.
            Db.Exec("INSERT INTO seni_inven_1_2 (num_gb, location, prodcode, quantity, user, warehouse) VALUES " +
                    "(1, 'A01-01', 'P001', 10, 'kim', '본사_main'), (2, 'A01-01', 'P001', 10, 'lee', '본사_main'), " +
                    "(1, 'A01-01', 'P002', 4, 'kim', '본사_main'), (2, 'A01-01', 'P002', 5, 'lee', '본사_main'), (1, 'A01-01', 'P002', 2, 'lee', '본사_main'), " +
                    "(1, 'A01-02', 'P003', 7, 'kim', '본사_main')");
            Login();
            Do("tap 1차", "tap 완료");
            Assert.Contains("=== View_InvenHistory ===", Screen);
            // The history groups round-1 rows by address with row count and total; A01-01 has 3
            // rows summing to 10 + 4 + 2 = 16.
            Assert.Contains("  0: A01-01 | 3 | 16\n  1: A01-02 | 1 | 7\n", Screen);
            Do("pick CV_InvenHistory 0");
            Assert.Contains("  0: A01-01 | 10 | kim | Blue Mug\n  1: A01-01 | 4 | kim | Red Plate\n  2: A01-01 | 2 | lee | Red Plate\n", Screen);

            Do("back", "tap 부여된 모든 주소 완료");
            // Only the two addresses led by the logged-in user are closed; B02-01 has another
            // leader.
            Assert.Contains("ALERT 1 차 재고 조사 확정 선택: 부여된 2개의 주소를 모두 완료 합니다. [확인/취소]", Screen);
            Do("yes");
            Assert.Contains("toast: 1차 재고조사를 완료했습니다.", Screen);
            // Closing round 1 alone makes no round-3 rows.
            Assert.Equal("0", Db.Scalar("SELECT COUNT(*) FROM seni_inven_3"));

            Do("back", "tap 2차", "tap 완료", "tap 부여된 모든 주소 완료", "yes");
            Assert.Contains("=== MainPage ===", Screen);
            Assert.Contains("toast: 3차 재고조사를 생성했습니다.", Screen);
            // Blue Mug agrees (10 and 10) and is confirmed at 10 by Server. Red Plate differs (4 +
            // 2 = 6 against 5) and Green Cup had no round-2 count, so both wait for a round-3
            // count.
            Assert.Equal("A01-01 P001 10 Server|A01-01 P002 - -|A01-02 P003 - -",
                Db.Scalar("SELECT GROUP_CONCAT(CONCAT_WS(' ', location, prodcode, IFNULL(q3, '-'), IFNULL(user3, '-')) ORDER BY location, prodcode SEPARATOR '|') FROM seni_inven_3"));
            // A01-02 has both rounds closed, while B02-01 keeps round 1 open.
            Assert.Equal("1 1 0", Db.Scalar("SELECT CONCAT_WS(' ', complete1, complete2, (SELECT complete1 FROM c_mainlocation WHERE location = 'B02-01')) FROM c_mainlocation WHERE location = 'A01-02'"));
        }

        [Fact]
        public void Round_three_lists_the_unconfirmed_items_and_confirms_a_quantity()
        {
            RoundThree("NULL, NULL");
            Login();
            Do("tap 3차");
            // Only unconfirmed rows are listed, with q1, q2 and q3; rows confirmed by Server are
            // left out.
            Assert.Contains("  0: A01-01 | 4 | 5 | 0 | Red Plate |  | 8800000000028\n  1: A01-02 | 7 | 0 | 0 | Green Cup |  | 8800000000035\n", Screen);
            // The header tap toggles the order: A01-01 first, then A01-02 first.
            Do("tap B_CVL2");
            Assert.Contains("  0: A01-01 | 4 |", Screen);
            Do("tap B_CVL2");
            Assert.Contains("  0: A01-02 | 7 |", Screen);

            // Another user confirms A01-01 while the list still shows it open; after the second
            // sort it is row 1.
            Db.Exec("UPDATE seni_inven_3 SET q3 = 4, user3 = 'lee' WHERE location = 'A01-01'");
            string before = Db.Connections();
            // Picking it rechecks the database and refuses the item; an equal connection count
            // afterwards shows that check closed its connection.
            Do("pick CV_Inven 1");
            Assert.Contains("toast: 작업이 완료된 품목입니다.", Screen);
            Assert.Equal(before, Db.Connections());
            Db.Exec("UPDATE seni_inven_3 SET q3 = NULL, user3 = NULL WHERE location = 'A01-01'");

            Do("back");
            Assert.Contains("  2: A01-02 | 7 |", Screen);
            // The list search filters by product name, so only Green Cup remains.
            Do("type E_List green", "tap 검색");
            Assert.DoesNotContain("Red Plate", Screen);

            Do("pick CV_Inven 0");
            Assert.Contains("=== View_Inven3_FixProd ===", Screen);
            // The confirm page shows the round-1 figure and who counted it.
            Assert.Contains("Label: 1차\nLabel: 7\nLabel: kim\n", Screen);
            Do("tap 확정");
            Assert.Contains("toast: 수량을 입력해주세요.", Screen);
            // 2 boxes × 3 + 1 = 7 is stored as q3 with the logged-in user, which leaves nothing
            // unconfirmed.
            Do("type E_Box 2", "type E_BoxBulk 3", "type E_Bulk 1", "tap 확정");
            Assert.Contains("=== View_Inven3 ===", Screen);
            Assert.Equal("7 kim", Db.Scalar("SELECT CONCAT_WS(' ', q3, user3) FROM seni_inven_3 WHERE location = 'A01-02'"));
            Assert.Contains("  해당 데이터가 없습니다.", Screen);
        }

        [Fact]
        public void Round_three_adds_an_item_the_earlier_rounds_missed_where_they_are_closed()
        {
            RoundThree("5, 'kim'");
            Login();
            // The add page lists the items this user has added in round 3.
            Do("tap 3차", "tap 추가");
            Assert.Contains("Label: kim 사용자 3차 추가 재고조사 리스트", Screen);
            // Green Cup has no round-3 row at A01-01, so it can be added there.
            Do("type E_Location A01-01", "tap 검색", "type E_Barcode 8800000000035", "tap 검색");
            Assert.Contains("Label: 3차 - A01-01 품목 입력", Screen);
            // Round 3 offers no "done then scan" button.
            Assert.DoesNotContain("완료후 스캔", Screen);
            Do("type E_Bulk 6", "tap 완료");
            Assert.Contains("  0: A01-01 | 6 | Green Cup | 8800000000035 | kim\n", Screen);
            // A row added in round 3 starts with 0 for rounds 1 and 2.
            Assert.Equal("0 0 6 kim", Db.Scalar("SELECT CONCAT_WS(' ', q1, q2, q3, user3) FROM seni_inven_3 WHERE location = 'A01-01' AND prodcode = 'P003'"));
            // Entering the same item again is refused because it is already listed.
            Do("type E_Barcode 8800000000035", "tap 검색");
            Assert.Contains("=== Input_Inven ===", Screen);
            Assert.Contains("toast: A01-01 - 8800000000035는 리스트에 있습니다.", Screen);

            // Reopening round 2 at A01-02 makes that address refuse additions, and no row is
            // written.
            Db.Exec("UPDATE c_mainlocation SET complete2 = 0 WHERE location = 'A01-02'");
            Do("back", "type E_Location A01-02", "tap 검색", "type E_Barcode 8800000000011", "tap 검색");
            Assert.Contains("=== Input_Inven ===", Screen);
            Assert.Contains("toast: A01-02 - 8800000000011 : 1차 또는 2차 조사가 완료 되지 않은 주소입니다.", Screen);
            Assert.Equal("0", Db.Scalar("SELECT COUNT(*) FROM seni_inven_3 WHERE location = 'A01-02' AND prodcode = 'P001'"));

            // An address scan needs the database, so it lands on the error page while the database
            // is unreachable.
            Do("back", "tap 스캔");
            Common_Data.connStr = Db.Unreachable;
            Do("scan A01-01");
            Assert.Contains("=== ErrorPage ===", Screen);
            Common_Data.connStr = Common_Data.Mconn;
        }

        [Fact]
        public void The_confirmed_addresses_drill_down_by_prefix_and_back()
        {
            RoundThree("NULL, NULL");
            Login();
            // The status page groups addresses by the part before the dash, with both round flags
            // and confirmed/total rows: A01 has 1 of 3 rows confirmed (33.3%), B02 has 1 of 1.
            Do("tap 3차", "tap 현황");
            Assert.Contains("Label: 3 차 품목 확정 주소 리스트", Screen);
            Assert.Contains("  0: A01 | O | O | 1/3 | 33.3%\n  1: B02 | O | O | 1/1 | 100.0%\n", Screen);
            // The total over all prefixes is 2 confirmed of 4 rows.
            Assert.Contains("Label: 2/4", Screen);
            Do("pick CV_Inven 0");
            // Picking A01 splits it by full address: A01-01 is 1/2 = 50.0%, A01-02 is 0/1.
            Assert.Contains("  0: A01-01 | O | O | 1/2 | 50.0%\n  1: A01-02 | O | O | 0/1 | 0.0%\n", Screen);
            // Picking an address opens its edit list with all its rows, confirmed ones included.
            Do("pick CV_Inven 0");
            Assert.Contains("=== View_Inven3 ===", Screen);
            Assert.Contains("Label: 3 차 품목 확정 수정 리스트", Screen);
            Assert.Contains("  0: A01-01 | 4 | 5 | 0 | Red Plate |", Screen);
            Assert.Contains("  1: A01-01 | 10 | 10 | 10 | Blue Mug | Server |", Screen);

            // Each back returns one level: first the prefix list, then the unconfirmed list.
            Do("back");
            Assert.Contains("  0: A01 | O | O | 1/3 | 33.3%", Screen);
            Do("back");
            Assert.Contains("Label: 3 차 품목 미확정 리스트", Screen);
        }

        [Fact]
        public void Round_four_is_made_settles_small_differences_and_confirms_the_rest()
        {
            RoundThree("5, 'kim'");
            // Round-3 totals by product are Blue Mug 10, Red Plate 5 and Green Cup 7 + 3 = 10.
            // Green Cup has three stock rows; the middle one (40) is the latest not after the date
            // answered below.
            Db.Exec("UPDATE seni_inven_3 SET q3 = 7 WHERE location = 'A01-02'; " +
                    "INSERT INTO c_stock VALUES ('본사_main', 'P001', '2026-12-01', 12), ('본사_main', 'P002', '2026-12-01', 5), " +
                    "('본사_main', 'P003', '2026-11-01', 99), ('본사_main', 'P003', '2026-12-01', 40), ('본사_main', 'P003', '2026-12-20', 1)");
            Login();
            // Tapping the user's name starts round 4. The answers are the quantity difference
            // limit (3), the cost difference limit (20000) and the stock date.
            Do("tap kim", "yes", "answer 3", "answer 20000", "answer 2026-12-05");
            Assert.Contains("toast: 완료했습니다.!! 다시 로그인 하세요.", Screen);
            Assert.Contains("=== LoginPage ===", Screen);
            // Per product the row holds system quantity, round-3 total, difference and its cost at
            // the product price. Blue Mug: 12 − 10 = 2, 2 × 5000 = 10000. Green Cup: 40 − 10 = 30,
            // 30 × 1000 = 30000.
            Assert.Equal("P001 12 10 2 10000|P002 5 5 0 0|P003 40 10 30 30000",
                Db.Scalar("SELECT GROUP_CONCAT(CONCAT_WS(' ', prodcode, systemq, q3, def4, def4cost) ORDER BY prodcode SEPARATOR '|') FROM seni_inven_4"));
            // Differences within both limits settle their round-3 rows by copying q3 to q4 with
            // Server. Green Cup's 30 is over 3, so both of its rows wait.
            Assert.Equal("P001 10 Server|P002 5 Server|P003 - -|P003 - -",
                Db.Scalar("SELECT GROUP_CONCAT(CONCAT_WS(' ', prodcode, IFNULL(q4, '-'), IFNULL(user4, '-')) ORDER BY prodcode, location SEPARATOR '|') FROM seni_inven_3"));

            Do("type Upw 1234", "tap 로그인", "tap 4차");
            // The user's round-4 list shows Green Cup at A01-02 with its round-3 count 7 and the
            // product's difference 30.
            Assert.Contains("  0: A01-02 | 7 | 30 | 0 | Green Cup | kim | 8800000000035\n", Screen);
            Do("pick CV_Inven 0");
            // The detail shows system 40, counted total 10 and the difference 30.
            Assert.Contains("Label: 전산\nLabel: 40\nLabel: 실사전체-클릭\nLabel: 10\nLabel: 전산-실사총\nLabel: 30\n", Screen);
            Do("tap 실사전체-클릭");
            Assert.Contains("--- popup Pop_AllLoc ---", Screen);
            // The popup lists every address holding the product with its per-round counts.
            Assert.Contains("  0: A01-02 | 7 | kim | 0 |  | 7 | kim | 0 | \n  1: B02-01 | 3 | lee | 3 | lee | 3 | Server | 0 | \n", Screen);
            // 30 is entered as the round-4 quantity for this address and must be confirmed.
            Do("back", "type E_Bulk 30", "tap 확정");
            Assert.Contains("ALERT TelveRa: 4차 확정 수량 30 개로 입력합니다.", Screen);
            Do("yes");
            // The product's difference becomes 40 − 30 = 10, costing 10 × 1000 = 10000, recorded
            // under the logged-in user.
            Assert.Equal("10 10000 kim", Db.Scalar("SELECT CONCAT_WS(' ', def4, def4cost, user) FROM seni_inven_4 WHERE prodcode = 'P003'"));
            Assert.Equal("30 kim", Db.Scalar("SELECT CONCAT_WS(' ', q4, user4) FROM seni_inven_3 WHERE location = 'A01-02'"));
        }

        [Fact]
        public void Round_four_lists_the_products_only_in_the_system_stock()
        {
            RoundThree("5, 'kim'");
            // Tea Pot has a system quantity but a round-3 total of 0, while Blue Mug was counted.
            Db.Exec("INSERT INTO c_product VALUES ('P004', 'Tea Pot', '8800000000042', 'SP-4', 'POT1', 'Telva', '찻주전자', '주방', 2000); " +
                    "INSERT INTO seni_inven_4 (prodcode, systemq, q3, def4, def4cost, warehouse) VALUES " +
                    "('P004', 6, 0, 6, 12000, '본사_main'), ('P001', 12, 10, 2, 10000, '본사_main')");
            Login();
            Do("tap 4차", "tap 확인");
            Assert.Contains("Label: 4차 계산 후 전산에만 있는 품목 리스트", Screen);
            // Only products with no round-3 count are listed: one item, costing 6 × 2000 = 12,000
            // in total.
            Assert.Contains("Label: 총 품목수\nLabel: 1\n", Screen);
            Assert.Contains("Label: 12,000", Screen);
            Assert.Contains("  0: 6 | 12,000 | 주방 | Tea Pot | P004 | 8800000000042\n", Screen);
            Assert.DoesNotContain("  1: ", Screen);
        }

        [Fact]
        public void The_graph_shows_the_progress_in_three_views()
        {
            // Three count rows (two in round 1, one in round 2), stock of 12 and 5, and three log
            // rows spanning one day, two hours and 45 minutes from first to last.
            Db.Exec("INSERT INTO seni_inven_1_2 (num_gb, location, prodcode, quantity, user, warehouse) VALUES " +
                    "(1, 'A01-01', 'P001', 10, 'kim', '본사_main'), (1, 'A01-02', 'P002', 4, 'kim', '본사_main'), (2, 'A01-01', 'P001', 8, 'lee', '본사_main'); " +
                    "INSERT INTO c_stock VALUES ('본사_main', 'P001', '2026-12-01', 12), ('본사_main', 'P002', '2026-12-01', 5); " +
                    "INSERT INTO seni_loglist (wdate, action, tablename, number, user, warehouse) VALUES " +
                    "('2026-12-01 09:00', 'INSERT', 'seni_inven_', 1, 'kim', '본사_main'), ('2026-12-01 10:30', 'INSERT', 'seni_inven_', 2, 'lee', '본사_main'), " +
                    "('2026-12-02 11:45', 'UPDATE', 'seni_inven_3', 3, 'kim', '본사_main')");
            Login();
            Do("tap I_Status");
            Assert.Contains("Label: 본사_main 재고 조사 현황", Screen);
            // The elapsed time runs from the first log row to the last.
            Assert.Contains("Label: 1일 2시간 45분 ", Screen);
            // Workers per round, then distinct participants: two users in all.
            Assert.Contains("Label: 1차 작업인원\nLabel: 1\nLabel: 2차 작업인원\nLabel: 1\nLabel: 3차 작업인원\nLabel: 1\nLabel: 4차 작업인원\nLabel: 0\nLabel: 전체참여인원\nLabel: 2\n", Screen);
            // The default view splits the count rows by round: 2 of 3 = 66.7% and 1 of 3 = 33.3%.
            Assert.Contains("Chart [MC_View]: 1 66.7% | 2 33.3% | 3 0.0% | 4 0.0%", Screen);
            Do("tap 전산 품목");
            // By system products: round 1 covered both stocked products (100%), round 2 covered
            // one of two (50%).
            Assert.Contains("Chart [MC_View]: 1 100.0% | 2 50.0% | 3 0.0% | 4 0.0%", Screen);
            Do("tap 전산 수량");
            // By system quantity the stock is 12 + 5 = 17. Round 1 counted 10 + 4 = 14, and 14 /
            // 17 = 82.4%; round 2 counted 8, and 8 / 17 = 47.1%.
            Assert.Contains("Chart [MC_View]: 1 82.4% | 2 47.1% | 3 0.0% | 4 0.0%", Screen);
            Assert.Contains("RadioButton [R_B3]: (x) 전산 수량", Screen);
            Assert.Contains("Label: 14 /\r\n17", Screen);

            // With no log rows the page shows the no-data label; a single row still counts as no
            // data, and refresh gives the same.
            Db.Exec("TRUNCATE seni_loglist");
            Login();
            Do("tap I_Status");
            Assert.Contains("Label: 불러올 Data가 없습니다.", Screen);
            Db.Exec("TRUNCATE seni_loglist; INSERT INTO seni_loglist (wdate, action, tablename, number, user, warehouse) VALUES ('2026-12-02 11:45', 'UPDATE', 'seni_inven_3', 3, 'kim', '본사_main')");
            Do("tap 새로고침");
            Assert.Contains("Label: 불러올 Data가 없습니다.", Screen);
        }
    }
}

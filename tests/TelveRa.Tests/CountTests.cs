/*
 * Round-one and round-two counting tests drive the simulated phone through the menu, address, item
 * and edit pages. They check both the rendered screen text and the rows written to the database.
 * The constructor adds four count rows on top of the base data that PhoneTest resets before every
 * test: three belong to the default login and one to another user. Several tests point
 * Common_Data.connStr at an unreachable server to reach the error page. They then set it back,
 * because that field is static and read by every later test.
 */
using Xunit;

namespace TelveRa.Tests
{
    public class CountTests : PhoneTest
    {
        /// <summary>
        /// The default login has round 1 at A01-01 (10) and A01-02 (4) and round 2 at A01-01 (8);
        /// another user has round 1 at A01-01 (30), so lists filtered by user and round can be told
        /// apart.
        /// </summary>
        public CountTests()
        {
            Db.Exec("INSERT INTO seni_inven_1_2 (num_gb, location, prodcode, quantity, user, warehouse, wdate) VALUES " +
                    "(1, 'A01-01', 'P001', 10, 'kim', '본사_main', '2026-12-01 10:00'), (1, 'A01-02', 'P002', 4, 'kim', '본사_main', '2026-12-01 11:00'), " +
                    "(1, 'A01-01', 'P003', 30, 'lee', '본사_main', '2026-12-01 12:00'), (2, 'A01-01', 'P003', 8, 'kim', '본사_main', '2026-12-01 13:00')");
        }

        [Fact]
        public void The_main_menu_opens_each_round()
        {
            Login();
            // Each round button opens its page and back returns to the menu; rounds 1 and 2 start
            // by choosing an address, rounds 3 and 4 by listing unconfirmed items.
            Assert.Contains("Label: 1 차 재고 조사 위치 바코드 선택", Do("tap 1차"));
            Assert.Contains("Label: 2 차 재고 조사 위치 바코드 선택", Do("back", "tap 2차"));
            Assert.Contains("Label: 3 차 품목 미확정 리스트", Do("back", "tap 3차"));
            Assert.Contains("Label: 4 차 품목 미확정 리스트", Do("back", "tap 4차"));
            Assert.Contains("=== MainPage ===", Do("tap I_BackImg"));
        }

        [Fact]
        public void Round_one_picks_an_address_and_lists_the_users_own_counts()
        {
            Login();
            Do("tap 1차");
            // Only the user's own round-1 rows appear, so the other user's 30 and the round-2
            // count of 8 are absent; A01-02 comes first.
            Assert.Contains("  0: A01-02 | 4 | Red Plate | 8800000000028\n  1: A01-01 | 10 | Blue Mug | 8800000000011\n", Screen);
            Assert.DoesNotContain("| 30 |", Screen);
            // The quantity header toggles the order: the first tap puts 4 before 10, the second
            // puts 10 first.
            Do("tap 수량");
            Assert.Contains("  0: A01-02 | 4 |", Screen);
            Do("tap 수량");
            Assert.Contains("  0: A01-01 | 10 |", Screen);
            // After refreshing and loading more, the list is back in its first order with no
            // repeated rows.
            Do("refresh CV_Inven", "more CV_Inven");
            Assert.Contains("  0: A01-02 | 4 | Red Plate | 8800000000028\n  1: A01-01 | 10 | Blue Mug | 8800000000011\n", Screen);

            // Adds 50 more round-1 rows at A01-02 and one at B02-01, so the list outgrows one
            // page.
            Db.Exec("INSERT INTO seni_inven_1_2 (num_gb, location, prodcode, quantity, user, warehouse) " +
                    "SELECT 1, 'A01-02', 'P003', seq, 'kim', '본사_main' FROM seq_1_to_50 UNION ALL SELECT 1, 'B02-01', 'P003', 99, 'kim', '본사_main'");
            // The lower-case prefix a01 matches both A01 addresses. With 52 rows, the seeded rows
            // at 50 and 51 appear only because "more" loaded the next page; B02-01 is filtered
            // out.
            Do("type E_Location a01", "tap 검색", "more CV_Inven");
            Assert.Contains("  50: A01-02 | 4 | Red Plate | 8800000000028\n  51: A01-01 | 10 | Blue Mug", Screen);
            Assert.DoesNotContain("  52: ", Screen);
            Assert.DoesNotContain("B02-01", Screen);

            // An unknown address gives a toast. An exact address in any letter case opens that
            // address's list, which includes other users' counts such as the 30.
            Do("type E_Location Z99", "tap 검색");
            Assert.Contains("toast: 잘못된 위치바코드입니다.", Screen);
            Do("type E_Location a01-01", "tap 검색");
            Assert.Contains("=== Input_Inven ===", Screen);
            Assert.Contains("Label: A01-01 위치 재고조사 리스트", Screen);
            Assert.Contains("| 30 | Green Cup | 8800000000035 | lee", Screen);

            // Scanning an address from the scan page opens that address directly.
            Do("back", "tap 스캔", "scan A01-02");
            Assert.Contains("Label: A01-02 위치 재고조사 리스트", Screen);
        }

        [Fact]
        public void Counting_an_item_stores_box_times_per_box_plus_units()
        {
            Login();
            // This barcode belongs to Red Plate (P002), which has no count at A01-01 yet.
            Do("tap 1차", "type E_Location A01-01", "tap 검색", "type E_Barcode 8800000000028", "tap 검색");
            Assert.Contains("=== Insert_Inven ===", Screen);
            Assert.Contains("Label: Red Plate", Screen);
            // A quantity of zero is refused before anything is saved.
            Do("type E_Bulk 0", "tap 완료");
            Assert.Contains("toast: 수량이 0입니다. (수량 0 입력불가)", Screen);

            // Quantity = boxes × per box + units: 2 × 10 + 3 = 23, shown before saving.
            Do("type E_Box 2", "type E_BoxBulk 10", "type E_Bulk 3");
            Assert.Contains("Label: 23", Screen);
            Do("tap 완료");
            Assert.Contains("=== Input_Inven ===", Screen);
            Assert.Contains("toast: 완료했습니다.", Screen);
            Assert.Equal("23", Db.Scalar("SELECT quantity FROM seni_inven_1_2 WHERE location = 'A01-01' AND prodcode = 'P002' AND num_gb = 1 AND user = 'kim'"));
            // Saving also writes one log row holding the action, the round number, the product and
            // the quantity.
            Assert.Equal("INSERT 1 P002 23", Db.Scalar("SELECT CONCAT_WS(' ', action, number, prodcode, quantity) FROM seni_loglist"));

            // "Done then scan" saves and opens the scan page instead of returning to the list.
            Do("tap 스캔", "scan 8800000000011", "type E_Bulk 1", "tap 완료후 스캔");
            Assert.Contains("=== ScanPage ===", Screen);
            Do("scan 8800000000035");
            Assert.Contains("Label: Green Cup", Screen);
            // Two rows for A01-01 and P001, the seeded 10 and the new 1, so a second count of the
            // same item adds a row rather than changing the first.
            Assert.Equal("2", Db.Scalar("SELECT COUNT(*) FROM seni_inven_1_2 WHERE location = 'A01-01' AND prodcode = 'P001'"));

            Do("type E_Bulk 1", "tap 완료후 스캔");
            // With the database unreachable, the product lookup after a scan lands on the error
            // page; the static connection string is then put back.
            Common_Data.connStr = Db.Unreachable;
            Do("scan 8800000000011");
            Assert.Contains("=== ErrorPage ===", Screen);
            Common_Data.connStr = Common_Data.Mconn;
        }

        [Fact]
        public void A_closed_address_refuses_new_counts()
        {
            // Closing round 1 at A01-02 marks the address as done on its item page.
            Db.Exec("UPDATE c_mainlocation SET complete1 = 1 WHERE location = 'A01-02'");
            Login();
            Do("tap 1차", "type E_Location A01-02", "tap 검색");
            Assert.Contains("Label: 1 차 재고 조사 품목 바코드 선택[완료주소]", Screen);
            // Entering an item is still possible, but saving is refused and no row is written.
            Do("type E_Barcode 8800000000011", "tap 검색", "type E_Bulk 5", "tap 완료");
            Assert.Contains("toast: 완료된 주소 입니다.", Screen);
            Assert.Equal("0", Db.Scalar("SELECT COUNT(*) FROM seni_inven_1_2 WHERE location = 'A01-02' AND prodcode = 'P001'"));
        }

        [Fact]
        public void A_code_that_is_no_barcode_searches_the_products()
        {
            Login();
            // "mug" is no barcode, so the product search popup opens with the matching product.
            Do("tap 1차", "type E_Location A01-02", "tap 검색", "type E_Barcode mug", "tap 검색");
            Assert.Contains("--- popup Pop_Search ---", Screen);
            Assert.Contains("  0: 8800000000011 | SP-1 | P001 | Blue Mug | MUG1\n", Screen);
            // Typing the category of P003 narrows the list to Green Cup alone, so the search also
            // matches that column.
            Do("type E_Search 식기");
            Assert.Contains("  0: 8800000000035 | SP-3 | P003 | Green Cup | CUP1\n", Screen);
            Assert.DoesNotContain("  1: ", Screen.Substring(Screen.IndexOf("--- popup")));

            // Picking a result opens item entry for that product at the address chosen earlier.
            Do("pick CV_ProductList 0");
            Assert.Contains("=== Insert_Inven ===", Screen);
            Assert.Contains("Label: 1차 - A01-02 품목 입력", Screen);
            Assert.Contains("Label: 8800000000035", Screen);

            // A search with no hits still opens the popup; back closes it and returns to the
            // address list.
            Do("back", "type E_Barcode nothing", "tap 검색", "back");
            Assert.Contains("=== Input_Inven ===", Screen);
            Assert.DoesNotContain("popup", Screen);
        }

        [Fact]
        public void Editing_a_count_updates_its_row()
        {
            Login();
            // Row 1 is the seeded A01-01 count of 10, stored as idx 1.
            Do("tap 1차", "pick CV_Inven 1");
            Assert.Contains("=== Update_Inven ===", Screen);
            Assert.Contains("Label: 1차 - A01-01 품목 수정", Screen);
            // A box count without a per-box figure is refused.
            Do("type E_Box 3", "tap 완료");
            Assert.Contains("toast: 박스 입수량을 입력해주세요.", Screen);
            // 3 boxes × 4 + 1 = 13 replaces the old 10 in the same row.
            Do("type E_BoxBulk 4", "type E_Bulk 1", "tap 완료");
            Assert.Contains("=== View_Inven ===", Screen);
            Assert.Contains("toast: 수정했습니다.", Screen);
            Assert.Equal("13", Db.Scalar("SELECT quantity FROM seni_inven_1_2 WHERE idx = 1"));
        }

        [Fact]
        public void The_scan_page_reads_a_barcode_for_the_page_that_opened_it()
        {
            Login();
            Do("tap 1차", "tap 스캔");
            // The camera starts on the back lens with the torch off at zoom 0.7.
            Assert.Contains("Camera [Camera]: scanning, back, torch off, zoom 0.7", Screen);
            Do("tap 후레시", "tap 카메라 전환", "slide ZoomSlider 0.25");
            Assert.Contains("Camera [Camera]: scanning, front, torch on, zoom 0.25", Screen);
            Assert.Contains("Slider [ZoomSlider]: 0.25", Screen);

            // Turning the torch off and going back returns to the page that opened the scanner; an
            // address scanned from the round-1 page opens that address.
            Do("tap 후레시", "tap TelveRa.CommonImages.goback.png");
            Assert.Contains("=== View_Inven ===", Screen);
            Do("tap 스캔", "scan A01-01");
            Assert.Contains("=== Input_Inven ===", Screen);
            Assert.Contains("Label: A01-01 위치 재고조사 리스트", Screen);

            // Opened from an address list, the scanner reads a product barcode; with the database
            // unreachable that lookup ends on the error page.
            Do("tap 스캔");
            Common_Data.connStr = Db.Unreachable;
            Do("scan 8800000000011");
            Assert.Contains("=== ErrorPage ===", Screen);
            Common_Data.connStr = Common_Data.Mconn;
        }
    }
}

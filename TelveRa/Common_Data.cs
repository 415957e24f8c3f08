using MySqlConnector;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelveRa
{
    /// <summary>
    /// Process-wide state shared between pages. For example, ScanPage writes Selected_Barcode and
    /// Input_Inven reads it when it reappears.
    /// </summary>
    public static class Common_Data
    {
        public static string Mconn = "Server=localhost;Port=3306;Database=telvera;User ID=telvera;Password=telvera;";
        public static string Tconn = "Server=localhost;Port=3306;Database=telvera_test;User ID=telvera;Password=telvera;";
        /// <summary>
        /// Every query in the app opens its connection with this string, which is Mconn unless
        /// reassigned.
        /// </summary>
        public static string connStr = Mconn;

        public static string Uid = string.Empty, Upw = string.Empty, Uphone = string.Empty, Uchange = string.Empty;
        public static string Ugroup = string.Empty, Udept = string.Empty, Ugb = string.Empty, Uclass = string.Empty;
        public static string SelectedWH_Name = string.Empty;
        /// <summary>
        /// Callers take the first character of its decimal text as the survey round. That character
        /// picks completeN, ButColorN and the round-3 branches. Get_Data_Location sends the full
        /// value as num_gb.
        /// </summary>
        public static int Selected_Num = 1;
        public static string Selected_Location = string.Empty, Selected_Barcode = string.Empty;
        public static string Search_Barcode = string.Empty, Search_Location = string.Empty;
        /// <summary>
        /// RetryCnt is shared by the Get_Data_Location retries and is reset to 0 after a successful
        /// load.
        /// </summary>
        public static int RetryCnt = 0, MainPage_Num = 0;
        public static string GetAppName = string.Empty, GetAppRev = string.Empty;
        public static string INI_ServerName = string.Empty, INI_Version = string.Empty, INI_OTAURL = string.Empty, INI_ExtStr = string.Empty;
        public static bool Header_InStatus = false, Header_InWH = false;
        public static string Lim_su_4 = string.Empty, Lim_cost_4 = string.Empty, Lim_date4 = string.Empty;
        public static int Prod_Cnt = 0, Prod_Sum = 0;
        public static int Delay_msec = 100, Delay_1sec = 1000;

        public enum Common_Authority { Developer }

        /// <summary>
        /// 권한 확인 - 사용자 구분(gb)에 권한 이름이 있는지
        /// </summary>
        public static bool Check_Auth(string gb, Common_Authority authority)
        {
            // This is a substring test, so any gb text that contains "Developer" passes. Null or
            // empty gb always fails.
            return !string.IsNullOrEmpty(gb) && gb.Contains(authority.ToString());
        }

        /// <summary>
        /// 인터넷 연결 확인
        /// </summary>
        public static bool Network_Check()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        /// <summary>
        /// 매장 이름 확인
        /// </summary>
        public static bool Check_Warehouse(string dept)
        {
            return LoginPage.G_Snames.Contains(dept);
        }

        public static ImageSource getResourceImage(string id)
        {
            return ImageSource.FromResource(id, typeof(Common_Data).Assembly);
        }

        /// <summary>
        /// 품목 이미지 - 이미지 주소(INI_ExtStr) + 형태코드
        /// </summary>
        public static Task<ImageSource> Get_Image(string shape)
        {
            Uri uri;
            // If the joined text is not an absolute URI, the result is null instead of an
            // exception, so callers must accept a null image. The work is synchronous and only
            // wrapped in a completed Task.
            ImageSource image = Uri.TryCreate(INI_ExtStr + shape + ".jpg", UriKind.Absolute, out uri) ? ImageSource.FromUri(uri) : null;
            return Task.FromResult(image);
        }

        /// <summary>
        /// 품목 바코드 확인
        /// </summary>
        public static bool Check_Barcode(string barcode)
        {
            using MySqlConnection conn = new MySqlConnection(connStr);
            conn.Open();
            MySqlCommand cmd = new MySqlCommand("SELECT COUNT(*) FROM c_product WHERE barcode = @barcode", conn);
            cmd.Parameters.AddWithValue("@barcode", barcode);
            // True when one or more products carry this barcode.
            bool _ret = Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            conn.Close();
            return _ret;
        }

        /// <summary>
        /// 위치 확인 - 선택 매장의 주소이고 해당 차수가 미완료인지
        /// </summary>
        public static bool Check_Location_NComplete(string location = null)
        {
            // The column name is built from the first digit, for example 2 gives complete2.
            // Identifiers cannot be passed as parameters, so it is concatenated.
            string num = Selected_Num.ToString().Substring(0, 1);
            using MySqlConnection conn = new MySqlConnection(connStr);
            conn.Open();
            MySqlCommand cmd = new MySqlCommand("SELECT complete" + num + " AS complete FROM c_mainlocation WHERE location = @location AND warehouse = @warehouse", conn);
            // A null argument falls back to Search_Location.
            cmd.Parameters.AddWithValue("@location", location ?? Search_Location);
            cmd.Parameters.AddWithValue("@warehouse", SelectedWH_Name);
            object complete = cmd.ExecuteScalar();
            conn.Close();
            // No matching row gives null and returns false, the same as a completed location. Only
            // an explicit 0 counts as not complete.
            return complete != null && Convert.ToInt32(complete) == 0;
        }

        /// <summary>
        /// 1~3차 미완료 주소 수
        /// </summary>
        public static int Check_1_2_Complete()
        {
            MySqlConnection conn = new MySqlConnection(connStr);
            conn.Open();
            // Counts locations in the warehouse where round 1 or 2 is open, or where any round-3
            // row has no q3 yet. A result of 0 means everything is finished.
            MySqlCommand cmd = new MySqlCommand("SELECT COUNT(*) FROM c_mainlocation a WHERE a.warehouse = @warehouse " +
                "AND (a.complete1 = 0 OR a.complete2 = 0 OR EXISTS (SELECT 1 FROM seni_inven_3 b WHERE b.location = a.location AND b.warehouse = a.warehouse AND b.q3 IS NULL))", conn);
            cmd.Parameters.AddWithValue("@warehouse", SelectedWH_Name);
            int _ret = Convert.ToInt32(cmd.ExecuteScalar());
            conn.Close();
            return _ret;
        }

        /// <summary>
        /// 3차 추가 가능 확인 - 선택 위치의 1차, 2차가 완료 되었으면 "0"
        /// </summary>
        public static string Inven_1_2_check(string barcode)
        {
            using MySqlConnection conn = new MySqlConnection(connStr);
            conn.Open();
            MySqlCommand cmd = new MySqlCommand("SELECT COUNT(*) FROM c_mainlocation WHERE location = @location AND warehouse = @warehouse AND complete1 = 1 AND complete2 = 1", conn);
            cmd.Parameters.AddWithValue("@location", Selected_Location);
            cmd.Parameters.AddWithValue("@warehouse", SelectedWH_Name);
            bool closed = Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            conn.Close();
            // "0" is the success value that callers compare against; any other return is a message
            // ready to show.
            return closed ? "0" : Selected_Location + " - " + barcode + " : 1차 또는 2차 조사가 완료 되지 않은 주소입니다.";
        }

        /// <summary>
        /// 4차 만들기 - 전산재고(기준일)와 3차 수량의 차이, 한도 안의 품목은 서버 확정
        /// </summary>
        public static void make_4(int su, int cost, string date)
        {
            using MySqlConnection conn = new MySqlConnection(connStr);
            conn.Open();
            // All four statements run in one transaction. If one throws, Commit is never reached
            // and nothing is committed.
            MySqlTransaction tran = conn.BeginTransaction();
            // The order matters. Old round-4 rows and earlier server confirmations are cleared
            // first, then the rows are rebuilt, and the last UPDATE joins the fresh seni_inven_4.
            // The product set is those with stock on or before @date plus those counted in round
            // 3. systemq is the latest stock row on or before @date. def4 is systemq minus the
            // summed q3, and def4cost is def4 times the price. Example: stock 10, q3 7, price 500
            // gives def4 3 and def4cost 1500.
            string[] sqls =
            {
                "DELETE FROM seni_inven_4 WHERE warehouse = @warehouse",
                "UPDATE seni_inven_3 SET q4 = NULL, user4 = NULL WHERE warehouse = @warehouse",
                "INSERT INTO seni_inven_4(prodcode, systemq, q3, def4, def4cost, warehouse) " +
                "SELECT p.prodcode, IFNULL(s.quantity, 0), IFNULL(t.q3, 0), IFNULL(s.quantity, 0) - IFNULL(t.q3, 0), " +
                "(IFNULL(s.quantity, 0) - IFNULL(t.q3, 0)) * IFNULL(c.price, 0), @warehouse " +
                "FROM (SELECT prodcode FROM c_stock WHERE warehouse = @warehouse AND stockdate <= @date " +
                "UNION SELECT prodcode FROM seni_inven_3 WHERE warehouse = @warehouse) p " +
                "LEFT JOIN (SELECT a.prodcode, a.quantity FROM c_stock a JOIN (SELECT prodcode, MAX(stockdate) AS stockdate FROM c_stock " +
                "WHERE warehouse = @warehouse AND stockdate <= @date GROUP BY prodcode) m ON a.prodcode = m.prodcode AND a.stockdate = m.stockdate " +
                "WHERE a.warehouse = @warehouse) s ON p.prodcode = s.prodcode " +
                "LEFT JOIN (SELECT prodcode, SUM(q3) AS q3 FROM seni_inven_3 WHERE warehouse = @warehouse GROUP BY prodcode) t ON p.prodcode = t.prodcode " +
                "LEFT JOIN c_product c ON p.prodcode = c.prodcode " +
                "WHERE IFNULL(s.quantity, 0) <> 0 OR t.prodcode IS NOT NULL",
                "UPDATE seni_inven_3 a JOIN seni_inven_4 b ON a.prodcode = b.prodcode AND a.warehouse = b.warehouse " +
                "SET a.q4 = a.q3, a.user4 = 'Server' WHERE a.warehouse = @warehouse AND ABS(b.def4) < @su AND ABS(b.def4cost) < @cost"
            };
            // The same four parameters are bound to every statement. The final UPDATE confirms a
            // row only when both differences are strictly inside the limits. With su 5, a def4 of
            // -5 is not confirmed.
            foreach (string sql in sqls)
            {
                MySqlCommand cmd = new MySqlCommand(sql, conn, tran);
                cmd.Parameters.AddWithValue("@warehouse", SelectedWH_Name);
                cmd.Parameters.AddWithValue("@date", date);
                cmd.Parameters.AddWithValue("@su", su);
                cmd.Parameters.AddWithValue("@cost", cost);
                cmd.ExecuteNonQuery();
            }
            tran.Commit();
            conn.Close();
        }
    }
}

/*
 * Test harness shared by every test class. Db resets the main and test databases to a fixed set of
 * users, products and addresses, and runs raw SQL against them. PhoneTest starts the simulated
 * phone, sends it text commands and keeps the last screen. xUnit builds a new instance for each
 * test, so the constructor's reset runs before every test and Dispose removes that test's data
 * folder. Tests run one at a time because they share both databases and the app's static settings.
 */
using System;
using System.IO;
using MySqlConnector;
using Phone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelveRa.Tests
{
    // The databases of db/setup, emptied and given the same few rows before each test.
    static class Db
    {
        public const string Main = "Server=localhost;Port=3306;Database=telvera;User ID=telvera;Password=telvera;";
        public const string Test = "Server=localhost;Port=3306;Database=telvera_test;User ID=telvera;Password=telvera;";
        /// <summary>
        /// Nothing listens on port 1, so connecting fails; tests assign this to Common_Data.connStr
        /// to force errors.
        /// </summary>
        public const string Unreachable = "Server=localhost;Port=1;Database=telvera;User ID=telvera;Password=telvera;";

        public static void Exec(string sql, string server = Main)
        {
            using (var conn = new MySqlConnection(server))
            {
                conn.Open();
                new MySqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        public static string Scalar(string sql, string server = Main)
        {
            using (var conn = new MySqlConnection(server))
            {
                conn.Open();
                // Convert.ToString turns a NULL or missing result into an empty string, which
                // tests compare against "".
                return Convert.ToString(new MySqlCommand(sql, conn).ExecuteScalar());
            }
        }

        // The connections held open on the server, once the pools' idle ones are closed.
        public static string Connections()
        {
            MySqlConnection.ClearAllPools();
            // The counting connection opens unpooled, so it does not stay behind in a pool. It
            // also appears in its own count every time, so before and after values stay
            // comparable.
            return Scalar("SELECT COUNT(*) FROM information_schema.PROCESSLIST WHERE user = 'telvera'", Main + "Pooling=false;");
        }

        public static void Reset(string server)
        {
            // Empties every table the tests read and sets the published version to 2.1.1 with a
            // download address. It then adds five users, one still flagged to change its initial
            // password and one managing a store with no addresses. It also adds three products and
            // three addresses in one store: two led by the default login and B02-01 by another
            // user.
            Exec("TRUNCATE c_user; TRUNCATE c_product; TRUNCATE c_stock; TRUNCATE c_mainlocation; TRUNCATE seni_inven_1_2; " +
                 "TRUNCATE seni_inven_3; TRUNCATE seni_inven_4; TRUNCATE seni_loglist; TRUNCATE app_log; " +
                 "UPDATE 0_app_init SET Version = '2.1.1', OTAURL = 'https://telvera.example/TelveRa.apk';" +
                 "INSERT INTO c_user VALUES ('kim', '1234', '010-1234-5678', 'FALSE', '직원', '본사_main', 'Developer', 'Leader'), " +
                 "('lee', '5678', '010-5555-5678', 'FALSE', '직원', '본사_main', '', ''), " +
                 "('park', '1111', '010-1111-1111', 'FALSE', '매니저', 'fenvelin_본점', '', ''), " +
                 "('choi', '2222', '010-2222-2222', 'FALSE', '매니저', '물류센터', '', ''), " +
                 "('jung', '3333', '010-3333-3333', 'TRUE', '직원', '본사_main', '', ''); " +
                 "INSERT INTO c_product VALUES ('P001', 'Blue Mug', '8800000000011', 'SP-1', 'MUG1', 'Telva', '파란 머그', '주방', 5000), " +
                 "('P002', 'Red Plate', '8800000000028', 'SP-2', 'PLT1', 'Telva', '빨간 접시', '주방', 8000), " +
                 "('P003', 'Green Cup', '8800000000035', 'SP-3', 'CUP1', 'Verde', '초록 컵', '식기', 1000); " +
                 "INSERT INTO c_mainlocation (warehouse, location, leader1, leader2) VALUES " +
                 "('본사_main', 'A01-01', 'kim', 'kim'), ('본사_main', 'A01-02', 'kim', 'kim'), ('본사_main', 'B02-01', 'lee', 'lee')", server);
        }
    }

    // Each test starts the app as the program does: the phone launches SplashActivity.
    public abstract class PhoneTest : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance, so one test's phone data never reaches another.
        /// </summary>
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "telvera-test-" + Guid.NewGuid().ToString("N"));
        protected AndroidPhone Phone;
        protected string Screen;

        protected PhoneTest()
        {
            // Both databases are reset because the server-switch test logs in against the test
            // one.
            Db.Reset(Db.Main);
            Db.Reset(Db.Test);
        }

        protected string Start()
        {
            Phone = AndroidPhone.Start(DataDir);
            return Screen = Check(Phone.Screen());
        }

        protected string Do(params string[] commands)
        {
            // Each command's screen is checked, not just the last, so a crash midway fails the
            // test at once.
            foreach (string command in commands) Screen = Check(Phone.Send(command));
            return Screen;
        }

        protected string Login(string user = "kim", string password = "1234")
        {
            Start();
            // Start relaunches the app before logging in, so Login can be called again mid-test
            // for a fresh session.
            return Do("type Uid " + user, "type Upw " + password, "tap 로그인");
        }

        static string Check(string screen)
        {
            // A crash report or any line starting with "! " fails the test.
            Assert.DoesNotContain("CRASH", screen);
            Assert.DoesNotMatch("(?m)^! ", screen);
            return screen;
        }

        public void Dispose()
        {
            if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
        }
    }
}

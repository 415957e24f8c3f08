using MySqlConnector;
using System;

namespace TelveRa
{
    /// <summary>
    /// Writes audit rows, each call using its own connection.
    /// </summary>
    public static class LogActivity
    {
        /// <summary>
        /// 작업 기록 - seni_loglist (현황 그래프의 인원, 시간)
        /// </summary>
        public static void Log(string action, string table, int number, string location, string prodcode, string quantity)
        {
            // Nothing is caught here, so failures to open or execute propagate to the caller. Uid
            // and SelectedWH_Name are read at call time.
            MySqlConnection conn = new MySqlConnection(Common_Data.connStr);
            conn.Open();
            MySqlCommand cmd = new MySqlCommand("INSERT INTO seni_loglist(action, tablename, number, location, prodcode, quantity, user, warehouse) " +
                "VALUES(@action, @tablename, @number, @location, @prodcode, @quantity, @user, @warehouse)", conn);
            cmd.Parameters.AddWithValue("@action", action);
            cmd.Parameters.AddWithValue("@tablename", table);
            cmd.Parameters.AddWithValue("@number", number);
            cmd.Parameters.AddWithValue("@location", location);
            cmd.Parameters.AddWithValue("@prodcode", prodcode);
            cmd.Parameters.AddWithValue("@quantity", quantity);
            cmd.Parameters.AddWithValue("@user", Common_Data.Uid);
            cmd.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);
            cmd.ExecuteNonQuery();
            conn.Close();
        }

        /// <summary>
        /// 앱 기록 - app_log, 실패해도 페이지는 계속
        /// </summary>
        public static void Insert_Log(string page, string message, string uid = null, string dept = null)
        {
            // Failures are only written to the console, so the calling page continues. A null uid
            // or dept falls back to the logged-in user's values.
            MySqlConnection conn = new MySqlConnection(Common_Data.connStr);
            try
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand("INSERT INTO app_log(page, message, user, department) VALUES(@page, @message, @user, @department)", conn);
                cmd.Parameters.AddWithValue("@page", page);
                cmd.Parameters.AddWithValue("@message", message);
                cmd.Parameters.AddWithValue("@user", uid ?? Common_Data.Uid);
                cmd.Parameters.AddWithValue("@department", dept ?? Common_Data.Udept);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Console.WriteLine("[[[[Insert_Log]]]] " + ex.Message);
            }
            conn.Close();
        }
    }
}

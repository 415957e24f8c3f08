/*
 * Shows every stored location row for one product in the currently selected warehouse, plus
 * totals, in a popup. The constructor resets the shared retry counter, loads data through
 * Get_Data, then fills two labels from caller-supplied strings. Get_Data runs two queries on one
 * connection: the first fills in_list, which is bound to CV_Inven, and the second sets the count
 * and sum labels. Any exception triggers a recursive retry until the shared counter passes 10,
 * after which the main page is replaced by an error page.
 */
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Pop_AllLoc : Popup
    {
        /// <summary>
        /// Get_Data appends rows here, so the failure path clears it before retrying to avoid
        /// duplicates.
        /// </summary>
        public ObservableCollection<ModelCS.Model_Inven> in_list = new ObservableCollection<ModelCS.Model_Inven>();
        public Pop_AllLoc(string l_prodcode, string l_sumsys, string l_sumdef)
        {
            InitializeComponent();
            // RetryCnt is shared static state, and resetting it gives this popup a fresh retry
            // budget.
            Common_Data.RetryCnt = 0;
            Get_Data(l_prodcode);
            L_SumSys.Text = l_sumsys;
            L_SumDef.Text = l_sumdef;
        }

        public void Get_Data(string l_str)
        {
            string str_Qry = string.Empty;
            str_Qry = "SELECT * FROM seni_inven_3 " +
                "WHERE prodcode = @prodcode AND warehouse = @warehouse ";

            var conn = new MySqlConnection(Common_Data.connStr);
            try
            {
                conn.Open();

                var cmd = new MySqlCommand(str_Qry, conn);
                cmd.Parameters.AddWithValue("@prodcode", l_str);
                cmd.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);

                var reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    while(reader.Read())
                    {
                        int int_q1, int_q2, int_q3, int_q4;
                        // A null or non-numeric column becomes 0, so "12.5" or an empty value
                        // yields 0.
                        if (!int.TryParse(reader["q1"].ToString(), out int_q1))
                        {
                            int_q1 = 0;
                        }
                        if (!int.TryParse(reader["q2"].ToString(), out int_q2))
                        {
                            int_q2 = 0;
                        }
                        if (!int.TryParse(reader["q3"].ToString(), out int_q3))
                        {
                            int_q3 = 0;
                        }
                        if (!int.TryParse(reader["q4"].ToString(), out int_q4))
                        {
                            int_q4 = 0;
                        }

                        in_list.Add(new ModelCS.Model_Inven(reader["idx"].ToString(), reader["location"].ToString(), int_q1, null,
                           reader["prodcode"].ToString(), int_q2, int_q3, reader["user1"].ToString(), reader["user2"].ToString(),
                           reader["user3"].ToString(), null, 0, int_q4, reader["user4"].ToString(), null, null, null, null, null
                            , null, null));
                    }
                }
                CV_Inven.ItemsSource = in_list;

                // The first reader must be closed before another command runs on the same
                // connection.
                reader.Close();

                // There is no GROUP BY, so the count and sums cover all matching rows. With no
                // matches, SUM gives NULL and those labels show empty text.
                str_Qry = "SELECT prodcode, COUNT(location) AS locnt, SUM(q3) AS sumq3, SUM(q4) AS sumq4 FROM seni_inven_3 " +
                    "WHERE prodcode = @prodcode AND warehouse = @warehouse ";

                cmd = new MySqlCommand(str_Qry, conn);
                cmd.Parameters.AddWithValue("@prodcode", l_str);
                cmd.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);

                reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        L_LocCnt.Text = reader["locnt"].ToString();
                        L_Sum3.Text = reader["sumq3"].ToString();
                        L_Sum4.Text = reader["sumq4"].ToString();
                    }
                }
                // Resetting on success lets later calls start with a full retry budget.
                Common_Data.RetryCnt = 0;
                conn.Close();
            }
            catch (Exception err)
            {
                // Trace: the counter goes 0, 1, … 11 across failures, so the error page appears on
                // the twelfth consecutive failed attempt.
                if (Common_Data.RetryCnt > 10)
                {
                    conn.Close();
                    Common_Data.RetryCnt = 0;
                    Console.WriteLine("err : " + err.ToString());

                    bool isConn = Common_Data.Network_Check();

                    // The error page receives the network status, this method's full name and the
                    // error text with single quotes replaced by spaces.
                    Application.Current.MainPage
                            = new NavigationPage(new ErrorPage(isConn,
                          System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." +
                            System.Reflection.MethodInfo.GetCurrentMethod().Name, err.ToString().Replace("'", " ")));
                }
                else
                {
                    conn.Close();
                    // Rows added before the failure are dropped so the retry starts from an empty
                    // list.
                    in_list.Clear();
                    Common_Data.RetryCnt++;
                    Get_Data(l_str);
                }               
            }             
        }
    }
}

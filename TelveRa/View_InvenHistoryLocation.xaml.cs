/*
 * Shows the stock counted at one location and warehouse, read from MySQL and grouped per product
 * and user, and lets the user sort the list by tapping column buttons. The constructor fills the
 * headers from the shared Common_Data state and then calls Get_InvenLocation. That method fills
 * m_list, binds it to the list view and clears Search_Location. On any exception it retries
 * itself, and once the shared retry counter passes 10 it replaces the main page with an error
 * page. A sort tap highlights one column and binds a sorted copy of m_list, flipping that column's
 * flag so that repeated taps alternate between ascending and descending.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

using TelveRa.ModelCS;

using MySqlConnector;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_InvenHistoryLocation : ContentPage
    {
        /// <summary>
        /// One direction flag per sort column; false means the next tap sorts ascending.
        /// </summary>
        public bool b_location; public bool b_q; public bool b_worker; public bool b_prodname;
        public ObservableCollection<Model_Inven> m_list = new ObservableCollection<Model_Inven>();
        public View_InvenHistoryLocation(int p_all_cnt, int p_all_q)
        {
            InitializeComponent();
            // Only the first character of Selected_Num's text is shown, so 21 would display as
            // "2"; an empty string here would throw.
            L_Title.Text = Common_Data.Selected_Num.ToString().Substring(0, 1) + " 차 재고 조사 확정 선택";
            L_User.Text = Common_Data.Uid.ToString() + " 사용자 " + Common_Data.Selected_Num.ToString().Substring(0, 1) + "차 재고조사 확정 리스트";
            // Picks the page colour by key from that first digit, e.g. "ButColor2".
            this.Resources["DynamicColor"] = Application.Current.Resources["ButColor" + Common_Data.Selected_Num.ToString().Substring(0, 1)];

            L_Loc.Text = Common_Data.Selected_Location;

            L_AllCnt.Text = p_all_cnt.ToString(); L_AllQ.Text = p_all_q.ToString();

            Get_InvenLocation();
        }

        public void Get_InvenLocation()
        {
            int Act_Num = 0; string Do_sql = string.Empty;

            // Rows are grouped by product, user, location and name, so one product counted by two
            // users gives two rows; the LEFT JOIN keeps rows with no matching product, and their
            // name comes out as an empty string.
            Do_sql = "SELECT " +
                "a.location, " +
                "SUM(a.quantity) AS quantity, " +
                "a.user, " +
                "b.prodname " +
                "FROM seni_inven_1_2 a LEFT JOIN c_product b ON a.prodcode = b.prodcode " +
                "WHERE a.num_gb = @num_gb AND " +
                "a.location = @location AND " +
                "a.warehouse = @warehouse " +
                "GROUP BY a.prodcode, a.user, a.location, b.prodname ";

            MySqlConnection conn = new MySqlConnection(Common_Data.connStr);
            try
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand(Do_sql, conn);
                cmd.Parameters.AddWithValue("@num_gb", Common_Data.Selected_Num);
                cmd.Parameters.AddWithValue("@location", Common_Data.Search_Location);
                cmd.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);
                MySqlDataReader table = cmd.ExecuteReader();
                if (table.HasRows)
                {
                    while (table.Read())
                    {
                        // Counts grouped rows, not the summed quantity.
                        Act_Num++;
                        // The summed quantity is parsed from text; if it isn't integer text,
                        // int.Parse throws and the catch block's retry path runs.
                        m_list.Add(new Model_Inven(null,
                            table["location"].ToString(),
                            int.Parse(table["quantity"].ToString()),
                            table["prodname"].ToString(),
                            null, 0, 0,
                            table["user"].ToString(),
                            null, null, null, 0, 0, null, null, null, null, null, null, null, null));
                    }
                }
                L_cntloc.Text = Act_Num.ToString();
                // Binds the live collection; later sort taps replace this with sorted list copies.
                CV_InvenHistoryLocation.ItemsSource = m_list;

                // The location is cleared after a successful load, so a later call queries with an
                // empty location unless it is set again.
                Common_Data.Search_Location = string.Empty;

                // Resetting the shared counter gives the next failure a full set of retries.
                Common_Data.RetryCnt = 0;
                conn.Close();
            }
            catch (Exception do_ex)
            {
                // Starting from 0, attempts run with counter values 0 through 11, so the error
                // page appears after the twelfth failed attempt.
                if (Common_Data.RetryCnt > 10)
                {
                    conn.Close();
                    Common_Data.RetryCnt = 0;
                    Console.WriteLine("err : " + do_ex.ToString());
                    bool err_network = Common_Data.Network_Check();
                    // Replaces the whole navigation stack, passing the network check result, this
                    // method's full name and the exception text with single quotes turned into
                    // spaces.
                    Application.Current.MainPage = new NavigationPage(new ErrorPage(err_network,
                        System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name,
                        do_ex.ToString().Replace("'", " "), null, null));//오류 페이지 이동
                }
                else
                {
                    conn.Close();
                    // Drops rows added before the failure so the retry does not add them twice.
                    m_list.Clear();
                    Common_Data.RetryCnt++;
                    // The retry runs at once, recursively on the same thread, with no delay.
                    Get_InvenLocation();
                }
            }
        }

        /// <summary>
        /// Resets all four header buttons so that only the chosen column stays highlighted.
        /// </summary>
        public void Clear_Sorting()
        {
            B_C1.BackgroundColor = Color.Gainsboro;
            B_C2.BackgroundColor = Color.Gainsboro;
            B_C3.BackgroundColor = Color.Gainsboro;
            B_C4.BackgroundColor = Color.Gainsboro;
        }

        private async void B_CVL_Clicked(object sender, EventArgs e)
        {
            String b_name = ((Button)sender).Text;
            // Awaiting the delay hands control back to the UI loop before the sort runs.
            if (!activityIndicator.IsRunning)
            {
                activityIndicator.IsRunning = true;
                await Task.Delay(Common_Data.Delay_msec);
            }
            Clear_Sorting();

            // The button text picks the column; text matching none of the four only clears the
            // highlights.
            if (b_name.Equals("위치"))
            {
                B_C1.BackgroundColor = Color.DarkGray;
                if (b_location)
                {
                    // ToList makes a sorted copy, so changes to m_list no longer reach the view.
                    CV_InvenHistoryLocation.ItemsSource = m_list.OrderByDescending(x => x.M_Location).ToList();
                    b_location = false;
                }
                else
                {
                    CV_InvenHistoryLocation.ItemsSource = m_list.OrderBy(x => x.M_Location).ToList();
                    b_location = true;
                }
            }
            else if (b_name.Equals("수량"))
            {
                B_C2.BackgroundColor = Color.DarkGray;
                if (b_q)
                {
                    CV_InvenHistoryLocation.ItemsSource = m_list.OrderByDescending(x => x.M_Q1).ToList();
                    b_q = false;
                }
                else
                {
                    CV_InvenHistoryLocation.ItemsSource = m_list.OrderBy(x => x.M_Q1).ToList();
                    b_q = true;
                }
            }
            else if (b_name.Equals("작업자"))
            {
                B_C3.BackgroundColor = Color.DarkGray;
                if (b_worker)
                {
                    CV_InvenHistoryLocation.ItemsSource = m_list.OrderByDescending(x => x.M_Worker1).ToList();
                    b_worker = false;
                }
                else
                {
                    CV_InvenHistoryLocation.ItemsSource = m_list.OrderBy(x => x.M_Worker1).ToList();
                    b_worker = true;
                }
            }
            else if (b_name.Equals("품목명"))
            {
                B_C4.BackgroundColor = Color.DarkGray;
                if (b_prodname)
                {
                    CV_InvenHistoryLocation.ItemsSource = m_list.OrderByDescending(x => x.M_Prodname).ToList();
                    b_prodname = false;
                }
                else
                {
                    CV_InvenHistoryLocation.ItemsSource = m_list.OrderBy(x => x.M_Prodname).ToList();
                    b_prodname = true;
                }
            }

            // The indicator is stopped even when no branch matched.
            activityIndicator.IsRunning = false;
        }


    }
}

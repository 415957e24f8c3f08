/*
 * Shows the inventory-count list for the selected location and round, and lets the user pick an
 * item by barcode to insert it. The list is filled from MySQL 50 rows at a time. The first
 * character of Common_Data.Selected_Num selects the round: "3" reads table seni_inven_3, and any
 * other value reads seni_inven_1_2 filtered by num_gb. PageIndex, l_sortstr and m_list are shared
 * by the load, sort, refresh and scroll handlers, and each reset path clears m_list and sets
 * PageIndex to 0 before calling Get_Data_Location. Returning from the scan page is handled in
 * OnAppearing through Common_Data.Selected_Barcode.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using TelveRa.ModelCS;
using MySqlConnector;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Input_Inven : ContentPage
    {
        /// <summary>
        /// Bound to CV_Inven as its ItemsSource, and extended in place as each page is loaded.
        /// </summary>
        public ObservableCollection<Model_Inven> m_list = new ObservableCollection<Model_Inven>();

        /// <summary>
        /// Sort direction toggle shared by all five sort buttons. It flips on every click,
        /// whichever column is chosen.
        /// </summary>
        public bool b_location = false;
        public bool b_q = false;
        public bool b_prodname = false;
        public bool b_barcode = false;
        public bool b_worker = false;
        /// <summary>
        /// Zero-based page number used as the LIMIT offset (PageIndex * 50).
        /// </summary>
        public int PageIndex = -1;
        public bool l_BComple;
        /// <summary>
        /// Value given to CV_Inven.RemainingItemsThreshold: 5 after a page that had rows, -1 after
        /// an empty page, which turns off further incremental loading.
        /// </summary>
        public int Rt = 5;
        /// <summary>
        /// Appended as-is to the SELECT in Get_Data_Location, so it must be a full ORDER BY clause
        /// with a trailing space.
        /// </summary>
        public string l_sortstr = "ORDER BY wdate DESC ";

        public Input_Inven()
        {
            InitializeComponent();

            // Rounds other than "3" check whether the location is complete. When the check returns
            // false, the titles get a suffix and are shown in red, with a yellow location banner.
            if (!Common_Data.Selected_Num.ToString().Substring(0, 1).Equals("3"))
            {
                l_BComple = Common_Data.Check_Location_NComplete(Common_Data.Selected_Location);
                if (l_BComple.Equals(true))
                {
                    L_Title.Text = Common_Data.Selected_Num.ToString().Substring(0, 1) + " 차 재고 조사 품목 바코드 선택";
                    L_Loc.Text = Common_Data.Selected_Location.ToString() + " 위치 재고조사 리스트";
                }
                else
                {
                    L_Title.Text = Common_Data.Selected_Num.ToString().Substring(0, 1) + " 차 재고 조사 품목 바코드 선택[완료주소]";
                    L_Title.TextColor = Color.Red;
                    L_Loc.Text = Common_Data.Selected_Location.ToString() + " 위치 재고조사 리스트[완료주소]";
                    L_Loc.TextColor = Color.Red;
                    L_Loc2.BackgroundColor = Color.Yellow;
                }
            }
            else
            {
                L_Title.Text = Common_Data.Selected_Num.ToString().Substring(0, 1) + " 차 재고 조사 품목 바코드 선택";
                L_Loc.Text = Common_Data.Selected_Location.ToString() + " 위치 재고조사 리스트";
            }

            L_Loc2.Text = Common_Data.Selected_Location.ToString();
            

            // Picks the page accent colour per round, e.g. a Selected_Num starting with "2" reads
            // the application resource "ButColor2".
            this.Resources["DynamicColor"] = Application.Current.Resources["ButColor" + Common_Data.Selected_Num.ToString().Substring(0, 1)];
        }
        private async void B_Scan_Clicked(object sender, EventArgs e)
        {
            ((Button)sender).IsEnabled = false;
            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Data.Delay_msec);
            // Clears the entry before scanning, so the scan result comes back through
            // Common_Data.Selected_Barcode and OnAppearing, not this text box.
            E_Barcode.Text = string.Empty;

            await Navigation.PushAsync(new CommonPage.ScanPage());

            ((Button)sender).IsEnabled = true;
            activityIndicator.IsRunning = false;
        }
        private async void B_Check_Clicked(object sender, EventArgs e)
        {
            ((Button)sender).IsEnabled = false;
            activityIndicator.IsRunning = true;
            bool b_insert = true;


            await Task.Delay(Common_Data.Delay_msec);

            // Turns a null entry into an empty string before it is passed to Check_Barcode.
            if(string.IsNullOrEmpty(E_Barcode.Text))
            {
                E_Barcode.Text = "";
            }

            if (Common_Data.Check_Barcode(E_Barcode.Text))
            {
                Common_Data.Selected_Barcode = E_Barcode.Text;
                // In round "3", Insert_Inven opens only if Check_3 finds no existing row for this
                // location and barcode.
                if (!Common_Data.Selected_Num.ToString().Substring(0, 1).Equals("3") || Check_3(Common_Data.Selected_Location, Common_Data.Selected_Barcode))
                    await Navigation.PushAsync(new Insert_Inven());

            }
            else
            {
                // When the text does not pass Check_Barcode, the search popup opens with it. A
                // non-empty Selected_Barcode after the popup closes is then treated as the chosen
                // item.
                await Navigation.ShowPopupAsync(new Pop_Search(E_Barcode.Text));
                if (!string.IsNullOrEmpty(Common_Data.Selected_Barcode))
                {
                    if (Common_Data.Selected_Num.ToString().Substring(0, 1).Equals("3"))
                    {
                        b_insert = Check_3(Common_Data.Selected_Location, Common_Data.Selected_Barcode);
                    }
                    if (b_insert)
                    {
                        await Navigation.PushAsync(new Insert_Inven());
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("해당 주소는 1차 또는 2차 조사가 완료 되지 않았습니다.");
                    }
                }
            }

            ((Button)sender).IsEnabled = true;
            activityIndicator.IsRunning = false;

        }

        /// <summary>
        /// Returns true when no seni_inven_3 row exists for this location, warehouse and barcode.
        /// The subquery maps the barcode to its prodcode. When a row is found, it shows an alert
        /// and returns false, so callers do not open Insert_Inven.
        /// </summary>
        public bool Check_3(string l_loc, string l_bar)
        {
            bool l_ret = true;
            string l_sql = "SELECT location FROM seni_inven_3 WHERE location  = @location" +
                " AND prodcode = (SELECT prodcode FROM c_product WHERE barcode = @barcode" +
                ") AND warehouse = @warehouse ";
            using MySqlConnection conn = new MySqlConnection(Common_Data.connStr);
            conn.Open();

            MySqlCommand cmd = new MySqlCommand(l_sql, conn);
            cmd.Parameters.AddWithValue("@location", l_loc);
            cmd.Parameters.AddWithValue("@barcode", l_bar);
            cmd.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);
            MySqlDataReader rdr = cmd.ExecuteReader();
            if (rdr.HasRows)
            {
                DependencyService.Get<IMessage>().ShortAlert(l_loc + " - " + l_bar + "는 리스트에 있습니다.");
                l_ret = false;
            }
            conn.Close();
            return l_ret;
        }

        /// <summary>
        /// Loads one page for the current location and warehouse and appends it to m_list. Example:
        /// PageIndex 2 gives "LIMIT 100, 50", which means rows 101 to 150 in l_sortstr order. Round
        /// "3" reads q3 and USER3 aliased to quantity and user, so the reader code below handles
        /// both tables the same way.
        /// </summary>
        public void Get_Data_Location()
        {
            string l_sql = string.Empty;
            if (Common_Data.Selected_Num.ToString().Substring(0, 1) == "3")
            {
                l_sql = "SELECT idx, location, q3 as quantity, prodname, a.prodcode, b.barcode ,user3 as user " +
                "FROM " +
                "(SELECT idx, location, q3,USER3, prodcode, wdate FROM seni_inven_3 WHERE location = @location " +
                "AND warehouse = @warehouse )a " +
                   "LEFT JOIN c_product b " +
                   "ON a.prodcode = b.prodcode " + l_sortstr.ToString()
                   + "LIMIT " + (PageIndex * 50).ToString() + ", 50";
            }
            else
            {
                l_sql = "SELECT idx, location, quantity, prodname, a.prodcode, b.barcode, a.user " +
                "FROM " +
                "(SELECT idx, location, quantity, prodcode, user, wdate FROM seni_inven_1_2 WHERE num_gb = @num AND location = @location " +
                "AND warehouse = @warehouse )a " +
                   "LEFT JOIN c_product b " +
                   "ON a.prodcode = b.prodcode "
                   + l_sortstr.ToString()
                   + "LIMIT " + (PageIndex * 50).ToString() + ", 50";
            }
            MySqlConnection conn = new MySqlConnection(Common_Data.connStr);
            // Remembers the list size before this attempt so that a failed read can remove only
            // the rows it added.
            int l_cnt = m_list.Count;
            try
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand(l_sql, conn);
                cmd.Parameters.AddWithValue("@num", Common_Data.Selected_Num.ToString());
                cmd.Parameters.AddWithValue("@location", Common_Data.Selected_Location);
                cmd.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);
                MySqlDataReader rdr = cmd.ExecuteReader();
                int l_q1 = 0;

                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        // A quantity that does not parse as an int is shown as 0.
                        if(!int.TryParse(rdr["quantity"].ToString(), out l_q1))
                        {
                            l_q1 = 0;
                        }
                        m_list.Add(new Model_Inven(rdr["idx"].ToString(), rdr["location"].ToString(), l_q1, rdr["prodname"].ToString(), rdr["prodcode"].ToString(),
                        0, 0, rdr["user"].ToString(), null, null, null, 0, 0, null, null, rdr["barcode"].ToString()));
                    }

                    // Any returned rows keep incremental loading on. An empty page sets the
                    // threshold to -1, which stops further loads until a reset.
                    Rt = 5;
                }
                else
                {
                    Rt = -1;
                }

                CV_Inven.ItemsSource = m_list;
                CV_Inven.RemainingItemsThreshold = Rt;
                Common_Data.RetryCnt = 0;
                conn.Close();
            }
            catch (Exception ex)
            {
                // Once RetryCnt passes 10, the app main page is replaced with ErrorPage carrying
                // the network state, this method's full name and the exception text with quotes
                // replaced by spaces. Below that, the partial rows are rolled back and the load is
                // called again with the same PageIndex. RetryCnt is reset to 0 after any
                // successful load.
                if (Common_Data.RetryCnt > 10)
                {
                    conn.Close();
                    Common_Data.RetryCnt = 0;
                    Console.WriteLine("err : " + ex.ToString());
                    bool b_Network = Common_Data.Network_Check();
                    Application.Current.MainPage = new NavigationPage(new ErrorPage(b_Network, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString().Replace("'", " ")));
                }
                else
                {
                    conn.Close();
                    while (m_list.Count > l_cnt) m_list.RemoveAt(m_list.Count - 1);
                    Common_Data.RetryCnt++;
                    Get_Data_Location();
                }
            }
        }
        /// <summary>
        /// Skips loading while the threshold is -1, which B_CVL_Clicked also sets during its own
        /// reload. Otherwise it waits Delay_1sec, then loads the next page.
        /// </summary>
        private async void CV_Inven_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            if (CV_Inven.RemainingItemsThreshold != -1)
            {
                activityIndicator.IsRunning = true;
                await Task.Delay(Common_Data.Delay_1sec);
                PageIndex++;
                Get_Data_Location();
                activityIndicator.IsRunning = false;
            }
        }
        private async void CV_Inven_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CV_Inven.SelectedItem != null)
            {
                if (!Common_Data.Selected_Num.ToString().Substring(0, 1).Equals("3"))
                {
                    // Only rounds other than "3" open the edit page, passing the selected row's
                    // idx.
                    await Navigation.PushAsync(new Update_Inven(int.Parse(((Model_Inven)CV_Inven.SelectedItem).M_Idx.ToString())));
                }

            }
        }
        public void Clear_Sorting()
        {
            B_CVL1.BackgroundColor = Color.Gainsboro;
            B_CVL2.BackgroundColor = Color.Gainsboro;
            B_CVL3.BackgroundColor = Color.Gainsboro;
            B_CVL4.BackgroundColor = Color.Gainsboro;
            B_CVL5.BackgroundColor = Color.Gainsboro;
        }
        /// <summary>
        /// Restarts paging at 0 with the chosen column. The threshold is held at -1 during the
        /// reload so that scrolling cannot load a page at the same time, then restored to Rt. The
        /// switch matches the button's Text, so the labels must match these cases exactly.
        /// </summary>
        private async void B_CVL_Clicked(object sender, EventArgs e)
        {
            string l_str = string.Empty;
            string b_name = (((Button)sender).Text);
            PageIndex = 0;
            m_list.Clear();
            CV_Inven.RemainingItemsThreshold = -1;
            ((Button)sender).IsEnabled = false;
            if (!activityIndicator.IsRunning)
            {
                activityIndicator.IsRunning = true;
                await Task.Delay(Common_Data.Delay_msec);
            }
            Clear_Sorting();
            switch (b_name)
            {
                case "위치":
                    B_CVL1.BackgroundColor = Color.DarkGray;
                    l_str = "location";
                    break;
                case "수량":
                    B_CVL2.BackgroundColor = Color.DarkGray;
                    l_str = "quantity";
                    break;
                case "품목명":
                    B_CVL3.BackgroundColor = Color.DarkGray;
                    l_str = "prodname";
                    break;
                case "바코드":
                    B_CVL4.BackgroundColor = Color.DarkGray;
                    l_str = "barcode";
                    break;
                case "작업자":
                    B_CVL5.BackgroundColor = Color.DarkGray;
                    l_str = "user";
                    break;
                default:
                    break;

            }

            // The direction alternates on each click: the first click sorts ASC, and the next
            // click on any column sorts DESC.
            if (b_location)
            {
                l_sortstr = "ORDER BY " + l_str + " DESC ";
                b_location = false;
            }
            else
            {
                l_sortstr = "ORDER BY " + l_str + " ASC ";
                b_location = true;
            }

            Get_Data_Location();
            activityIndicator.IsRunning = false;
            ((Button)sender).IsEnabled = true;
            CV_Inven.RemainingItemsThreshold = Rt;


        }
        protected override bool OnBackButtonPressed()
        {
            // Clears the barcode so that a later OnAppearing does not treat it as a fresh scan.
            // Returning true consumes the hardware back press after popping manually.
            Common_Data.Selected_Barcode = "";
            this.Navigation.PopAsync();
            return true;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            bool l_bchk = true;
            // A barcode set by the scan page or the popup arrives here through Selected_Barcode.
            // When it is valid, Insert_Inven opens instead of the list being reloaded.
            Common_Data.Search_Barcode = Common_Data.Selected_Barcode;

            try
            {
                if (!string.IsNullOrEmpty(Common_Data.Search_Barcode) && Common_Data.Check_Barcode(Common_Data.Search_Barcode))
                {
                    if (Common_Data.Selected_Num.ToString().Substring(0, 1).Equals("3"))
                    {
                        l_bchk = Check_3(Common_Data.Selected_Location, Common_Data.Search_Barcode);
                    }

                    if (l_bchk)
                    {
                        await Navigation.PushAsync(new Insert_Inven());
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("해당 주소는 1차 또는 2차 조사가 완료 되지 않았습니다.");
                    }
                }
                else
                {

                    // With no valid barcode pending, the list is rebuilt from page 0 using the
                    // current sort.
                    CV_Inven.SelectedItem = null;
                    m_list.Clear();
                    PageIndex = 0;
                    Get_Data_Location();
                }
            }
            catch (Exception ex)            // DB 접속 에러 발생한 경우 처리할 내용
            {
                Console.WriteLine("err : " + ex.ToString());
                bool b_Network = Common_Data.Network_Check();
                Application.Current.MainPage = new NavigationPage(new ErrorPage(b_Network, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString().Replace("'", " ")));
            }
        }
        private void RefreshView_Refreshing(object sender, EventArgs e)
        {
            // Pull-to-refresh drops the chosen sort and goes back to newest first (wdate DESC),
            // with all sort buttons unhighlighted. The reload runs synchronously before the
            // spinner is cleared.
            Ref_View.IsRefreshing = true;
            m_list.Clear();
            Clear_Sorting();
            l_sortstr = "ORDER BY wdate DESC ";
            PageIndex = 0;
            Get_Data_Location();
            
            Ref_View.IsRefreshing = false;
        }
    }
}

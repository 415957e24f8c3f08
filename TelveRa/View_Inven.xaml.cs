/*
 * Shows a paged, sortable list of the current user's inventory-count rows for the selected count
 * round and warehouse, and routes to the entry or edit page. Location text typed into E_Location
 * is checked against c_mainlocation: one match opens Input_Inven, while several matches reload the
 * list filtered by that text. A scanned value comes back through Common_Data.Selected_Barcode and
 * is handled in OnAppearing; with no scanned value, OnAppearing reloads the first page.
 * Get_Data_User appends 50 rows per page into m_list. The sort buttons, pull-to-refresh and the
 * scroll threshold set or advance PageIndex, l_sortstr and l_search before calling it.
 */
using TelveRa.CommonPage;
using TelveRa.ModelCS;
using MySqlConnector;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Inven : ContentPage
    {
        /// <summary>
        /// b_location flips on every sort click: true gives DESC and false gives ASC. This one flag
        /// serves all four column buttons, so switching to another column continues the alternation
        /// instead of restarting at ascending.
        /// </summary>
        public bool b_location=false, b_q=false, b_prodname=false, b_barcode= false;

        /// <summary>
        /// Bound as CV_Inven.ItemsSource. Pages are appended to it, and every fresh load clears it
        /// before resetting PageIndex to 0.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Model_Inven> m_list = new System.Collections.ObjectModel.ObservableCollection<Model_Inven>();

        /// <summary>
        /// PageIndex is a zero-based page number, so PageIndex 2 gives LIMIT 100, 50. Rt is the
        /// scroll threshold: 5 after a page returned rows, and -1 after an empty page, which stops
        /// further loading.
        /// </summary>
        public int PageIndex = -1, Rt = 5;

        /// <summary>
        /// Spliced straight into the query text just before LIMIT, so it must keep its trailing
        /// space. The default sort shows the newest rows first.
        /// </summary>
        public string l_sortstr = "ORDER BY wdate DESC ";

        /// <summary>
        /// Remembers the last location filter so that next-page loads keep the same filter.
        /// </summary>
        public string l_search = string.Empty;
        
        public View_Inven()
        {
            InitializeComponent();

            // The first digit of the round number picks the captions. Round 3 gets its own user
            // caption.
            if (Common_Data.Selected_Num.ToString().Substring(0, 1) == "3")
            {
                L_Title.Text = Common_Data.Selected_Num.ToString().Substring(0, 1) + " 차 재고 조사 위치 바코드 선택";
                L_User.Text = Common_Data.Uid.ToString() + " 사용자 " + Common_Data.Selected_Num.ToString().Substring(0, 1) + "차 추가 재고조사 리스트";
            }
            else
            {
                L_Title.Text = Common_Data.Selected_Num.ToString().Substring(0, 1) + " 차 재고 조사 위치 바코드 선택";
                L_User.Text = Common_Data.Uid.ToString() + " 사용자 재고조사 리스트";
            }
            // Picks the theme color by round, e.g. round 2 reads the ButColor2 application
            // resource.
            Resources["DynamicColor"] = Application.Current.Resources["ButColor" + Common_Data.Selected_Num.ToString().Substring(0, 1)];
        }
        /// <summary>
        /// The scan result comes back through Common_Data and is read in OnAppearing after ScanPage
        /// pops. The button is re-enabled once the push completes.
        /// </summary>
        private async void B_Scan_Clicked(object sender, EventArgs e)
        {
            ((Button)sender).IsEnabled = false;
            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Data.Delay_msec);

            E_Location.Text = string.Empty;

            await Navigation.PushAsync(new ScanPage());
            
            ((Button)sender).IsEnabled = true;
            activityIndicator.IsRunning = false;
        }

        private async void B_Check_Clicked(object sender, EventArgs e)
        {
            int l_cnt = 0;
            string l_str = "";
            ((Button)sender).IsEnabled = false;
            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Data.Delay_msec);

            // Empty input leaves l_str as "", so the LIKE pattern becomes "%%" and matches every
            // location in the warehouse.
            if (!string.IsNullOrEmpty(E_Location.Text))
            {
                l_str = E_Location.Text.ToUpper();
            }

            //코드가 가능한 체크
            MySqlConnection conn = new MySqlConnection(Common_Data.connStr);

            try
            {
                conn.Open();
                
                // The leading and trailing % make this a substring match, so "A1" matches both
                // "A1-01" and "BA10". Selected_Location ends up holding the last row read.
                string check_query = "SELECT location FROM c_mainlocation WHERE location like @location AND warehouse = @warehouse ";
                MySqlCommand cmd = new MySqlCommand(check_query, conn);
                cmd.Parameters.AddWithValue("@location", "%" + l_str + "%");
                cmd.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);
                MySqlDataReader rdr = cmd.ExecuteReader();

                if (rdr.HasRows)           // 정상 리더인 경우
                {
                    while (rdr.Read())
                    {
                        l_cnt++;
                        Common_Data.Selected_Location = rdr["location"].ToString();
                    }

                    // Several matches show the filtered list instead. Exactly one match leaves
                    // that location in Selected_Location for Input_Inven.
                    if(l_cnt > 1)
                    {
                        conn.Close();

                        // 리스트 클린
                        CV_Inven.SelectedItem = null;
                        PageIndex = 0;
                        m_list.Clear();

                        // Cleared so that no single location is carried forward from a multi-match
                        // search.
                        Common_Data.Selected_Location = null;
                        Get_Data_User(l_str);
                    }
                    else
                        await Navigation.PushAsync(new Input_Inven());

                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("잘못된 위치바코드입니다.");
                    E_Location.Focus();
                }

                // Only a successful pass resets the shared retry counter.
                Common_Data.RetryCnt = 0;
                conn.Close();
            }
            catch (Exception ex)            // DB 접속 에러 발생한 경우 처리할 내용
            {
                // On failure the handler calls itself again until the shared counter exceeds 10,
                // then swaps the whole navigation stack for ErrorPage. The return skips
                // re-enabling the button because the retried call ends by re-enabling it.
                if (Common_Data.RetryCnt > 10)
                {
                    conn.Close();
                    Common_Data.RetryCnt = 0;
                    Console.WriteLine("err : " + ex.ToString());
                    bool l_net = Common_Data.Network_Check();
                    // ErrorPage receives the network state, this method's full name and the
                    // exception text with single quotes replaced by spaces.
                    Application.Current.MainPage = new NavigationPage(new ErrorPage(l_net, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name, ex.ToString().Replace("'", " ")));
                }
                else
                {
                    conn.Close();
                    Common_Data.RetryCnt++;
                    B_Check_Clicked(sender, e);
                    return;
                }
            }

            ((Button)sender).IsEnabled = true;
            activityIndicator.IsRunning = false;
        }

        /// <summary>
        /// Appends the page selected by PageIndex and does not clear m_list, so callers clear it
        /// and set PageIndex for a fresh load. Calling without an argument also resets l_search to
        /// "", which drops any location filter. In round 3 nothing is loaded.
        /// </summary>
        public void Get_Data_User(string l_sloc = "")
        {
            string add_query = string.Empty;
            l_search = l_sloc;
            
            if (Common_Data.Selected_Num == 3)
            {
                // 3차는 제외
            }
            else
            {
                MySqlConnection conn = new MySqlConnection(Common_Data.connStr);
                // The row count before this page, used to drop rows a failed attempt already added
                // before retrying.
                int l_cnt = m_list.Count;
                try
                {
                    conn.Open();

                    // The inner query limits rows to this round, user and warehouse. The LEFT JOIN
                    // adds prodname and barcode, which come back empty when no product matches. A
                    // quantity that fails Int32.Parse lands in the catch and takes the retry path.
                    add_query = "SELECT idx, location, quantity, prodname, a.prodcode, b.barcode FROM (SELECT idx, location, quantity, prodcode, wdate " +
                        "FROM seni_inven_1_2 WHERE num_gb = " + Common_Data.Selected_Num.ToString() + " AND user = @user AND warehouse = @warehouse" +
                        " )a LEFT JOIN c_product b ON a.prodcode = b.prodcode " +
                        " WHERE a.location like @location " + l_sortstr +
                        "LIMIT " + (PageIndex * 50).ToString() + ", 50";
                    
                    MySqlCommand cmd = new MySqlCommand(add_query, conn);
                    cmd.Parameters.AddWithValue("@user", Common_Data.Uid);
                    cmd.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);
                    cmd.Parameters.AddWithValue("@location", "%" + l_sloc + "%");
                    MySqlDataReader rdr = cmd.ExecuteReader();

                    if (rdr.HasRows)
                    {
                        while (rdr.Read())
                        {
                            m_list.Add(new Model_Inven(rdr["idx"].ToString(), rdr["location"].ToString(), Int32.Parse(rdr["quantity"].ToString()),
                                rdr["prodname"].ToString(), rdr["prodcode"].ToString(), 0, 0, null,
                                null, null, null, 0, 0, null, null, rdr["barcode"].ToString(), null, null, null, null, null));
                        }
                        // Any rows keep paging active. An empty page sets -1 so the threshold
                        // event stops firing.
                        Rt = 5;
                    }
                    else { Rt = -1; }

                    // ItemsSource is reassigned after every page, and RemainingItemsThreshold is
                    // set from Rt.
                    CV_Inven.ItemsSource = m_list;
                    CV_Inven.RemainingItemsThreshold = Rt;
                    
                    Common_Data.RetryCnt = 0;
                    conn.Close();
                    
                }
                catch (Exception ex)            // DB 접속 에러 발생한 경우 처리할 내용
                {
                    if (Common_Data.RetryCnt > 10)
                    {
                        conn.Close();
                        Common_Data.RetryCnt = 0;
                        Console.WriteLine("err : " + ex.ToString());
                        bool l_net = Common_Data.Network_Check();
                        Application.Current.MainPage = new NavigationPage(new ErrorPage(l_net, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name, ex.ToString().Replace("'", " ")));
                    }
                    else
                    {
                        conn.Close();
                        while (m_list.Count > l_cnt) m_list.RemoveAt(m_list.Count - 1);
                        Common_Data.RetryCnt++;
                        // This retry reuses the same filter and PageIndex, so the same page is
                        // fetched again.
                        Get_Data_User(l_sloc);
                    }
                }
            }

        }

        private async void CV_Inven_RemainingItemsThresholdReached(object sender, EventArgs e)
        {

            // A threshold of -1 means the last page was empty or a sort reload is in progress, so
            // no page is requested.
            if (CV_Inven.RemainingItemsThreshold != -1)
            {
                activityIndicator.IsRunning = true;
                await Task.Delay(Common_Data.Delay_1sec);
                PageIndex++;
                Get_Data_User(l_search);
                activityIndicator.IsRunning = false;
            }
        }

        /// <summary>
        /// Opens the edit page for the tapped row, passing its idx as an integer. OnAppearing
        /// clears SelectedItem on return when no scan is pending, so the same row can be tapped
        /// again.
        /// </summary>
        private async void CV_Inven_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if(CV_Inven.SelectedItem != null)
            {
                Common_Data.Selected_Location = ((Model_Inven)CV_Inven.SelectedItem).M_Location.ToString();
                await Navigation.PushAsync(new Update_Inven(Int32.Parse(((Model_Inven)CV_Inven.SelectedItem).M_Idx.ToString())));
            }
        }


        /// <summary>
        /// Resets all four sort header buttons to the unselected color before one is highlighted.
        /// </summary>
        public void Clear_Sorting()
        {
            B_CVL1.BackgroundColor = Color.Gainsboro;
            B_CVL2.BackgroundColor = Color.Gainsboro;
            B_CVL3.BackgroundColor = Color.Gainsboro;
            B_CVL4.BackgroundColor = Color.Gainsboro;
        }

        /// <summary>
        /// The threshold is set to -1 before clearing so that emptying the list cannot trigger a
        /// page load. Sorting reloads from page 0 without the location filter.
        /// </summary>
        private async void B_CVL_Clicked(object sender, EventArgs e)
        {
            string l_str = string.Empty;
            
            PageIndex = 0;
            m_list.Clear();
            CV_Inven.RemainingItemsThreshold = -1;

            string b_name = ((Button)sender).Text;

            ((Button)sender).IsEnabled = false;

            // The indicator is only restarted and the delay only taken when no other operation is
            // already showing it.
            if (!activityIndicator.IsRunning)
            {
                activityIndicator.IsRunning = true;
                await Task.Delay(Common_Data.Delay_msec);
            }
            Clear_Sorting();

            // Maps each header caption to the column used in ORDER BY.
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
            }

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

            Get_Data_User();

            activityIndicator.IsRunning = false;
            ((Button)sender).IsEnabled = true;
            // Restores the threshold to whatever the reload left in Rt.
            CV_Inven.RemainingItemsThreshold = Rt;
        }

        private async void Tap_Frames(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new View_InvenHistory());
        }

        /// <summary>
        /// Returns to the default newest-first order, page 0 and no location filter. b_location is
        /// not reset, so the next sort click continues its alternation.
        /// </summary>
        private void RefreshView_Refreshing(object sender, EventArgs e)
        {
            Ref_View.IsRefreshing = true;

            // 리스트 클린
            m_list.Clear();
            Clear_Sorting();
            l_sortstr = "ORDER BY wdate DESC ";

            PageIndex = 0;
            Get_Data_User();

            Ref_View.IsRefreshing = false;
        }


        protected override bool OnBackButtonPressed()
        {
            // Cleared so that a later visit to this page does not act on a stale scan.
            Common_Data.Selected_Barcode = "";

            Navigation.PopAsync();
            // Returning true stops the platform from handling the back press a second time.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            bool b_able = true;

            // Copies the barcode that ScanPage stored.
            Common_Data.Search_Location = Common_Data.Selected_Barcode;   //스캔페이지에서 설정 된 값 사용

            //코드가 가능한 체크
            if (!string.IsNullOrEmpty(Common_Data.Search_Location))
            {
                MySqlConnection conn = new MySqlConnection(Common_Data.connStr);
                try
                {
                    // Rounds other than 3 delegate the check to
                    // Common_Data.Check_Location_NComplete. Round 3 needs an exact match in
                    // seni_inven_3 for this warehouse.
                    if (!Common_Data.Selected_Num.ToString().Substring(0, 1).Equals("3"))
                    {
                        b_able = Common_Data.Check_Location_NComplete();
                    }
                    else
                    {
                        conn.Open();

                        string check_query = "SELECT location FROM seni_inven_3 WHERE location  = @location AND warehouse = @warehouse ";
                        MySqlCommand cmd = new MySqlCommand(check_query, conn);
                        cmd.Parameters.AddWithValue("@location", Common_Data.Search_Location);
                        cmd.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);
                        MySqlDataReader rdr = cmd.ExecuteReader();
                    
                        if (rdr.HasRows) b_able = true;
                        else
                        {
                            b_able = false;
                            E_Location.Text = Common_Data.Search_Location;
                            DependencyService.Get<IMessage>().ShortAlert("1차, 2차 미완료 또는 잘못된 위치바코드입니다.");
                        }

                        conn.Close();
                    }
                }
                catch (Exception ex)            // DB 접속 에러 발생한 경우 처리할 내용
                {
                    conn.Close();
                    Console.WriteLine("err : " + ex.ToString());
                    bool l_net = Common_Data.Network_Check();
                    Application.Current.MainPage = new NavigationPage(new ErrorPage(l_net, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name, ex.ToString().Replace("'", " ")));
                    return;
                }

                // A valid scan becomes the selected location, and the entry page opens directly.
                if (b_able.Equals(true))
                {
                    Common_Data.Selected_Location = Common_Data.Search_Location;
                    await Navigation.PushAsync(new Input_Inven());
                }
                else
                {
                    E_Location.Text = Common_Data.Search_Location;
                    DependencyService.Get<IMessage>().ShortAlert("스캔된 값을 확인하세요.");
                }
            }
            else
            {
                // Without a scan, the list reloads from page 0 with no filter and keeps the
                // current sort.
                CV_Inven.SelectedItem = null;
                PageIndex = 0;

                m_list.Clear();
                Get_Data_User();

                // F_Comp is shown to Leader users on rounds other than 3 and hidden for other
                // users. For a Leader on round 3 its visibility is left unchanged.
                if (Common_Data.Uclass.Equals("Leader"))
                {
                    if (!Common_Data.Selected_Num.ToString().Substring(0, 1).Equals("3"))
                    {
                        F_Comp.IsVisible = true;
                    }
                }
                else
                {
                    F_Comp.IsVisible = false;
                }
            }

        }
    }
}

/*
 * Shows per-location inventory progress from MySQL in two levels: a summary grouped by the first
 * three characters of the location, and a detail list per full location. The shared
 * Common_Data.Selected_Num holds the mode: 31/41 are the summary levels of stage 3/4, and 32/42
 * are their detail levels. Button taps, list selection and the back button switch level by
 * changing Selected_Num, resetting PageIndex and clearing in_list before calling Get_Data_User.
 * Get_Data_User appends a 50-row page and refreshes the total labels, and scrolling near the end
 * fetches the next page. A scanned barcode left in Common_Data.Selected_Barcode makes OnAppearing
 * open View_Inven3 directly.
 */
using TelveRa.CommonPage;
using TelveRa.ModelCS;
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Inven3H : ContentPage
    {
        /// <summary>
        /// Bound as the CollectionView source; each query page is appended here, so a fresh load
        /// must clear it first.
        /// </summary>
        public ObservableCollection<Model_Inven> in_list = new ObservableCollection<Model_Inven>();
        /// <summary>
        /// Zero-based page number turned into the SQL offset, e.g. 2 gives "LIMIT 100, 50"; each
        /// path that reloads from scratch sets it to 0 before querying.
        /// </summary>
        public int PageIndex = -1;
        /// <summary>
        /// Remaining-items threshold: 5 while pages keep returning rows, -1 once a later page comes
        /// back empty, which stops further incremental loads.
        /// </summary>
        public int l_RIT = 5;
        public View_Inven3H()
        {
            InitializeComponent();
            // The first digit of Selected_Num is the stage, e.g. 41 gives "4", used in the title
            // and to pick the button color key.
            L_Title.Text = Common_Data.Selected_Num.ToString().Substring(0, 1) + " 차 품목 확정 주소 리스트";
            this.Resources["DynamicColor"] = Xamarin.Forms.Application.Current.Resources["ButColor" + Common_Data.Selected_Num.ToString().Substring(0, 1)];
        }
        private async void B_Scan_Clicked(object sender, EventArgs e)
        {
            Button l_Button = (Button)sender;
            // The button stays disabled and the indicator runs until navigation returns, which
            // blocks repeated taps.
            l_Button.IsEnabled = false;
            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Data.Delay_msec);
            await Navigation.PushAsync(new ScanPage());
            l_Button.IsEnabled = true;
            activityIndicator.IsRunning = false;
        }
        private async void B_Check_Clicked(object sender, EventArgs e)
        {
            Button l_Button = (Button)sender;
            l_Button.IsEnabled = false;
            activityIndicator.IsRunning = true;
            // Empty search stays "", and LIKE CONCAT(@search, '%') then matches every location.
            string l_Search = "";
            if (!string.IsNullOrEmpty(E_List.Text))
            {
                // The upper-cased text is written back to the entry, so later reloads that read
                // E_List.Text use the same value.
                E_List.Text = E_List.Text.ToUpper();
                l_Search = E_List.Text.ToUpper();
            }
            // 31 or 41 drills into the detail level in place; 32 or 42 steps back to the summary
            // number and opens View_Inven3 for the search text; other values do nothing.
            switch (Common_Data.Selected_Num)
            {
                case 31:
                    Common_Data.Selected_Num = 32;
                    PageIndex = 0;
                    in_list.Clear();
                    Get_Data_User(l_Search);
                    break;
                case 32:
                case 42:
                    // Decremented before the push, so this page is back at its summary level when
                    // the pushed page returns.
                    Common_Data.Selected_Num--;
                    await Navigation.PushAsync(new View_Inven3(l_Search));
                    break;
                case 41:
                    Common_Data.Selected_Num = 42;
                    PageIndex = 0;
                    in_list.Clear();
                    Get_Data_User(l_Search);
                    break;
            }
            l_Button.IsEnabled = true;
            activityIndicator.IsRunning = false;
        }
        /// <summary>
        /// Builds a list query and a totals query from Selected_Num and runs both on one
        /// connection, appending rows to in_list. On any exception it retries itself under the
        /// shared RetryCnt.
        /// </summary>
        public void Get_Data_User(string l_str)
        {
            string l_CommandText = string.Empty;
            string l_RecordText = string.Empty;
            // The totals query filters only by warehouse and ignores the search. COUNT skips
            // NULLs, so 40 filled USER3 values out of 50 prodcode rows give "40/50" and "80.0%".
            if (Common_Data.Selected_Num.ToString().Substring(0, 1).Equals("3"))
            {
                l_RecordText = "SELECT concat(count(USER3),'/',count(prodcode)) AS allcnt, concat(FORMAT(count(USER3) / count(prodcode) * 100, 1), '%') as rcnt, warehouse " +
                               "FROM seni_inven_3 " +
                               "WHERE warehouse = @warehouse ";
            }
            else
            {
                l_RecordText = "SELECT CONCAT(COUNT(quantity),'/',COUNT(prodcode)) as allcnt, concat(FORMAT(COUNT(quantity)/COUNT(prodcode) * 100,1),'%') as rcnt " +
                               "FROM seni_inven_4 " +
                               "WHERE warehouse = @warehouse ";
            }

            // Cases 3 and 31 share the grouped summary, and cases 4 and 41 share theirs; 32 and 42
            // group by the full location instead.
            switch (Common_Data.Selected_Num)
            {
                case 3:
                case 31:
                    // The LEFT JOIN keeps locations with no stock rows. A group shows 'O' only
                    // when the summed flags are 0, meaning no location in it has complete1 (or
                    // complete2) equal to 0.
                    l_CommandText = "SELECT LEFT(a.location,3) AS location, " +
                                    "if(SUM(c1) = 0, 'O', 'X') AS c1, if(SUM(c2) = 0, 'O', 'X') AS c2," +
                                    "concat(COUNT(b.user3),'/',COUNT(b.prodcode)) as c3," +
                                    "concat(FORMAT((COUNT(b.user3)/COUNT(b.prodcode)) * 100,1),'%') AS c4 " +
                                    "FROM (SELECT location, if(complete1 = 0, 1, 0) AS c1, if(complete2 = 0, 1, 0) AS c2 FROM c_mainlocation WHERE warehouse = @warehouse )a " +
                                    "LEFT JOIN ( select location, prodcode ,USER3 FROM seni_inven_3) b ON a.location = b.location " +
                                    "WHERE left(a.location,3) LIKE CONCAT(@search, '%') " +
                                    "GROUP BY LEFT(a.location, 3) LIMIT " + (PageIndex * 50).ToString() + ", 50 ";

                    // Column headers are reset on every call because the same labels serve both
                    // stages.
                    L_C1.Text = "1차";
                    L_C2.Text = "2차";
                    L_C3.Text = "확정/전체";
                    L_C4.Text = "완료율";
                    break;
                case 32:
                    l_CommandText = "SELECT a.location, if(c1 = 0, 'O', 'X') AS c1, if(c2 = 0, 'O', 'X') AS c2, " +
                                    "concat(COUNT(b.user3),'/',COUNT(b.prodcode)) as c3, " +
                                    "concat(FORMAT((COUNT(b.user3)/COUNT(b.prodcode)) * 100,1),'%') AS c4 " +
                                    "FROM (SELECT location, if(complete1 = 0, 1, 0) AS c1, if(complete2 = 0, 1, 0) AS c2 FROM c_mainlocation WHERE warehouse = @warehouse )a " +
                                    "LEFT JOIN ( select location, prodcode ,USER3 FROM seni_inven_3) b ON a.location = b.location " +
                                    "WHERE a.location LIKE CONCAT(@search, '%') GROUP BY a.location LIMIT " + (PageIndex * 50).ToString() + ", 50 ";

                    L_C1.Text = "1차";
                    L_C2.Text = "2차";
                    L_C3.Text = "확정/전체";
                    L_C4.Text = "완료율";
                    break;
                case 4:
                case 41:
                    // Stage 4 still reads seni_inven_3: c1 and c2 count filled q4 and q3 values,
                    // c3 is their ratio, and c4 counts distinct USER4 workers.
                    l_CommandText = "SELECT LEFT(location,3) AS location, " +
                                         "FORMAT(COUNT(q4),'#,###') as c1, FORMAT(COUNT(q3),'#,###') AS c2, CONCAT(FORMAT((COUNT(q4)/COUNT(q3) * 100),'#,###.#'),'%') AS c3, " +
                                         "FORMAT(count(DISTINCT USER4),'#,###') AS c4 " +
                                         "FROM seni_inven_3 " +
                                         "WHERE (location LIKE CONCAT(@search, '%')) AND warehouse = @warehouse " +
                                         "GROUP BY LEFT(location, 3) LIMIT " + (PageIndex * 50).ToString() + ", 50";

                    L_T1c.Text = "확인 품목수 / 전체 품목수";
                    L_T2c.Text = "품목 확인율";
                    L_C1.Text = "4차";
                    L_C2.Text = "3차";
                    L_C3.Text = "확인율";
                    L_C4.Text = "인원";
                    break;
                case 42:
                    l_CommandText = "SELECT location AS location, " +
                                                "FORMAT(COUNT(q4),'#,###') as c1, FORMAT(COUNT(q3),'#,###') AS c2, CONCAT(FORMAT((COUNT(q4)/COUNT(q3) * 100),'#,###.#'),'%') AS c3, " +
                                                 "FORMAT(count(DISTINCT USER4),'#,###') AS c4 " +
                                         "FROM seni_inven_3 " +
                                         "WHERE (location LIKE CONCAT(@search, '%')) AND warehouse = @warehouse " +
                                         "GROUP BY location LIMIT " + (PageIndex * 50).ToString() + ", 50";

                    L_T1c.Text = "확인 품목수 / 전체 품목수";
                    L_T2c.Text = "품목 확인율";
                    L_C1.Text = "4차";
                    L_C2.Text = "3차";
                    L_C3.Text = "확인율";
                    L_C4.Text = "인원";
                    break;
            }
            MySqlConnection l_Conn = new MySqlConnection(Common_Data.connStr);
            // Row count before this attempt, kept so a failed attempt can drop only the rows it
            // appended.
            int l_Count = in_list.Count;
            try
            {
                l_Conn.Open();
                MySqlCommand l_Command = new MySqlCommand(l_CommandText, l_Conn);
                l_Command.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);
                // A null search is sent as "", which matches all locations.
                l_Command.Parameters.AddWithValue("@search", l_str ?? "");
                MySqlDataReader l_Reader = l_Command.ExecuteReader();
                // An empty first page leaves l_RIT at its previous value; only an empty later page
                // turns loading off.
                if (l_Reader.HasRows)
                {
                    while (l_Reader.Read())
                    {
                        in_list.Add(new Model_Inven
                        {
                            M_Location = l_Reader["location"].ToString(),
                            M_Worker1 = l_Reader["c1"].ToString(),
                            M_Worker2 = l_Reader["c2"].ToString(),
                            M_Worker3 = l_Reader["c3"].ToString(),
                            M_Worker4 = l_Reader["c4"].ToString(),
                        });
                    }
                    l_RIT = 5;
                }
                else
                {
                    if (PageIndex > 0)
                        l_RIT = -1;
                }
                // ItemsSource and the threshold are reassigned after every page, so a changed
                // l_RIT takes effect right away.
                CV_Inven.ItemsSource = in_list;
                CV_Inven.RemainingItemsThreshold = l_RIT;
                // The first reader is closed before the second command runs, because
                // MySqlConnector allows one open reader per connection.
                l_Reader.Close();

                MySqlCommand l_RecordCommand = new MySqlCommand(l_RecordText, l_Conn);
                l_RecordCommand.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);
                l_Reader = l_RecordCommand.ExecuteReader();
                if (l_Reader.HasRows)
                {
                    // The aggregate has no GROUP BY, so it yields one row that fills both total
                    // labels.
                    while (l_Reader.Read())
                    {
                        L_RT1c.Text = l_Reader["allcnt"].ToString();
                        L_RT2c.Text = l_Reader["rcnt"].ToString();
                    }
                }
                // A successful load resets the shared retry counter that other loads also use.
                Common_Data.RetryCnt = 0;
                l_Reader.Close();
                l_Conn.Close();
            }
            catch (Exception ex)
            {
                // Each failure raises RetryCnt and retries at once. The attempt that fails with
                // the counter already above 10 replaces the whole app with ErrorPage instead.
                if (Common_Data.RetryCnt > 10)
                {
                    l_Conn.Close();
                    Common_Data.RetryCnt = 0;
                    Console.WriteLine("err : " + ex.ToString());
                    bool l_Check = Common_Data.Network_Check();
                    // ErrorPage gets the network check result, this method's full name and the
                    // exception text, with single quotes replaced by spaces.
                    Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new ErrorPage(l_Check, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString().Replace("'", " ")));
                }
                else
                {
                    l_Conn.Close();
                    while (in_list.Count > l_Count) in_list.RemoveAt(in_list.Count - 1);
                    Common_Data.RetryCnt++;
                    // The retry is recursive, uses the same search and has no delay.
                    Get_Data_User(l_str);
                }
            }
        }
        /// <summary>
        /// Selecting a row makes its location the search text, then runs the same level switches as
        /// the check button, without upper-casing.
        /// </summary>
        private async void CV_Inven_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Model_Inven l_Select = null;
            string l_Get = string.Empty;
            if (e.CurrentSelection != null && e.CurrentSelection.Count > 0)
            {
                l_Select = e.CurrentSelection[0] as Model_Inven;
                l_Get = l_Select.M_Location.ToString();
                E_List.Text = l_Get;
                switch (Common_Data.Selected_Num)
                {
                    case 31:
                        Common_Data.Selected_Num = 32;
                        PageIndex = 0;
                        in_list.Clear();
                        Get_Data_User(E_List.Text);
                        break;
                    case 32:
                    case 42:
                        Common_Data.Selected_Num--;
                        await Navigation.PushAsync(new View_Inven3(l_Get));
                        break;
                    case 41:
                        Common_Data.Selected_Num = 42;
                        PageIndex = 0;
                        in_list.Clear();
                        Get_Data_User(E_List.Text);
                        break;
                }
            }
        }
        private async void CV_Inven_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            // A threshold of -1 means an empty later page was already reached, so nothing more is
            // fetched.
            if (CV_Inven.RemainingItemsThreshold != -1)
            {
                activityIndicator.IsRunning = true;
                // The short delay lets the indicator show before the synchronous query blocks the
                // page.
                await Task.Delay(Common_Data.Delay_1sec);
                // PageIndex advances before the query, so its offset points at the next 50 rows.
                PageIndex++;
                Get_Data_User(E_List.Text);
                activityIndicator.IsRunning = false;
            }
        }
        /// <summary>
        /// Pull-to-refresh reloads from page 0 with the current search text.
        /// </summary>
        private void RefreshView_Refreshing(object sender, EventArgs e)
        {
            Ref_View.IsRefreshing = true;
            in_list.Clear();
            PageIndex = 0;
            Get_Data_User(E_List.Text);
            Ref_View.IsRefreshing = false;
        }
        /// <summary>
        /// The summary levels restore 3 or 4 and pop the page, while the detail levels return to
        /// the summary in place with an empty search. Returning true consumes the system back press
        /// in every case.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Clearing the scan result keeps OnAppearing on the previous page from reusing it.
            Common_Data.Selected_Barcode = "";
            switch (Common_Data.Selected_Num)
            {
                case 31:
                    Common_Data.Selected_Num = 3;
                    Navigation.PopAsync();
                    break;
                case 41:
                    Common_Data.Selected_Num = 4;
                    Navigation.PopAsync();
                    break;
                case 32:
                case 42:
                    Common_Data.Selected_Num--;
                    PageIndex = 0;
                    in_list.Clear();
                    E_List.Text = "";
                    Get_Data_User(E_List.Text);
                    break;
            }
            return true;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        /// <summary>
        /// Runs on each return to this page, including after the scan page closes.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // A scanned barcode opens View_Inven3 at once; for 32/42 the number is first lowered
            // to the summary level.
            Common_Data.Search_Location = Common_Data.Selected_Barcode;
            if (!string.IsNullOrEmpty(Common_Data.Search_Location))
            {
                E_List.Text = Common_Data.Search_Location;
                switch (Common_Data.Selected_Num)
                {
                    case 31:
                    case 41:
                        await Navigation.PushAsync(new View_Inven3(Common_Data.Search_Location));
                        return;
                    case 32:
                    case 42:
                        Common_Data.Selected_Num--;
                        await Navigation.PushAsync(new View_Inven3(Common_Data.Search_Location));
                        return;
                }
            }
            else
            {
                // Without a scan, a longer search is cut to its first three characters, e.g.
                // "A01-02" becomes "A01", the key the summary groups by.
                if (!string.IsNullOrEmpty(E_List.Text) && E_List.Text.Length > 3)
                {
                    E_List.Text = E_List.Text.Substring(0, 3);
                }
            }
            // The list then reloads from page 0 for the current level and search.
            in_list.Clear();
            PageIndex = 0;
            Get_Data_User(E_List.Text);
        }
    }
}

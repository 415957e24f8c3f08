/*
 * A Xamarin.Forms page that lists third- or fourth-round inventory count rows from MySQL, 50 at a
 * time, for the mode held in Common_Data.Selected_Num. Get_Data_User builds one SQL query from
 * that mode, the search text, the current ORDER BY clause in l_sortstr and PageIndex, then appends
 * the rows to in_list. It also sets the CollectionView's RemainingItemsThreshold, which either
 * lets scrolling fetch the next page or stops it. The search, header-sort, refresh and appearing
 * handlers set PageIndex to 0 and clear in_list before loading, while the scroll handler only
 * increments PageIndex. A failed load rolls back its partial rows and calls itself again until
 * Common_Data.RetryCnt passes 10, then switches to an error page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MySqlConnector;
using TelveRa.CommonPage;
using TelveRa.ModelCS;

namespace TelveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Inven3 : ContentPage
    {
        /// <summary>
        /// Only b_location is read here, as a sort-direction toggle shared by every header button:
        /// false means the next header click sorts ascending, true means it sorts descending.
        /// </summary>
        public bool b_location, b_q1, b_q2, b_q3, b_prodname, b_barcode, b_worker;
        public ICommand RefreshCommand { get; set; }

        /// <summary>
        /// Bound as the CollectionView's ItemsSource, so each page of results is appended to the
        /// same collection. The reset paths clear it before loading.
        /// </summary>
        public ObservableCollection<Model_Inven> in_list = new ObservableCollection<Model_Inven>();
        /// <summary>
        /// The page number used for the SQL offset PageIndex * 50; for example, PageIndex 2 gives
        /// "LIMIT 100, 50". Every load path except the scroll handler sets it to 0 first.
        /// </summary>
        public int PageIndex = -1;
        /// <summary>
        /// The value given to RemainingItemsThreshold: 5 once a page returns rows, so the next page
        /// loads when five items remain; -1 once a later page comes back empty, which turns off
        /// incremental loading.
        /// </summary>
        public int l_RIT = 5;
        /// <summary>
        /// An ORDER BY clause pasted into the SQL just before "LIMIT", so it must end with a space.
        /// </summary>
        public string l_sortstr = string.Empty;
        /// <summary>
        /// The default sort chosen in the constructor; refresh and appearing restore l_sortstr from
        /// it.
        /// </summary>
        string l_basesort;

        /// <summary>
        /// l_loc pre-fills the search entry that every load reads.
        /// </summary>
        public View_Inven3(string l_loc = "")
        {
            InitializeComponent();

            E_List.Text = l_loc;

            // The first digit of Selected_Num gives the count round (3 or 4). The plain values 3
            // and 4 are the unconfirmed lists, and 31/32 and 41/42 are the confirmed-edit lists.
            switch (Common_Data.Selected_Num.ToString())
            {
                case "3":
                    L_Title.Text = Common_Data.Selected_Num.ToString() + " 차 품목 미확정 리스트";
                    l_sortstr = "ORDER BY location ASC ";
                    break;
                case "4":
                    L_Title.Text = Common_Data.Selected_Num.ToString() + " 차 품목 미확정 리스트";
                    // The round-4 queries alias a.q4 as q3, so the default sort names the table
                    // column directly.
                    l_sortstr = "ORDER BY a.q4 ASC ";
                    break;
                case "31":
                case "32":
                    L_Title.Text = Common_Data.Selected_Num.ToString().Substring(0, 1) + " 차 품목 확정 수정 리스트";
                    l_sortstr = "ORDER BY q3 ASC ";
                    break;
                case "41":
                case "42":
                    L_Title.Text = Common_Data.Selected_Num.ToString().Substring(0, 1) + " 차 품목 확정 수정 리스트";
                    l_sortstr = "ORDER BY a.q4 ASC ";
                    break;
                default:
                    break;
            }
            l_basesort = l_sortstr;

            // Picks the accent colour by round; for example, Selected_Num 41 reads the application
            // resource "ButColor4".
            this.Resources["DynamicColor"] = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["ButColor" + Common_Data.Selected_Num.ToString().Substring(0, 1)];
        }

        private async void B_Scan_Clicked(object sender, EventArgs e)
        {
            // The entry is cleared before scanning; OnAppearing fills it from
            // Common_Data.Selected_Barcode when this page shows again.
            E_List.Text = string.Empty;
            await Navigation.PushAsync(new ScanPage());
        }

        private void B_Check_Clicked(object sender, EventArgs e)
        {
            // Starts a new search from the first page.
            PageIndex = 0;
            in_list.Clear();

            Get_Data_User(E_List.Text);
        }

        /// <summary>
        /// Loads page PageIndex for search text l_str and appends the rows to in_list. Callers
        /// decide whether to clear in_list and reset PageIndex first.
        /// </summary>
        public void Get_Data_User(string l_str = "")
        {
            string l_sql = string.Empty;

            // The header labels depend on the round. In round 3 the three quantity columns are the
            // 1st, 2nd and 3rd counts. In round 4 they are the 3rd count, the difference and the
            // 4th count. B_CVL_Clicked matches these exact texts to choose a sort column.
            if (Common_Data.Selected_Num.ToString().Substring(0, 1).Equals("3"))
            {
                B_CVL2.Text = "1차";
                B_CVL3.Text = "2차";
                B_CVL4.Text = "3차";
            }
            else
            {
                B_CVL2.Text = "3차";
                B_CVL3.Text = "차이";
                B_CVL4.Text = "4차";
            }

            switch (Common_Data.Selected_Num.ToString())
            {
                case "3":
                    // Round-3 unconfirmed rows are those with q3 still NULL. The search matches a
                    // substring of barcode, product name or location; an empty @search gives '%%',
                    // which matches any non-NULL value.
                    l_sql = "SELECT idx, location, q1,q2,q3, user3, b.prodname as prodname, b.barcode as barcode, b.prodcode as prodcode " +
                            "FROM (SELECT idx, location, prodcode, q1, user1, q2, user2, q3, user3, wdate FROM seni_inven_3 where warehouse = @wh )a " +
                            "LEFT JOIN c_product b ON a.prodcode = b.prodcode " +
                            "WHERE (barcode LIKE CONCAT('%', @search, '%') OR prodname LIKE CONCAT('%', @search, '%') OR location LIKE CONCAT('%', @search, '%')) " +
                            "AND (q3 IS NULL) " + l_sortstr + "LIMIT " + (PageIndex * 50).ToString() + ", 50";
                    break;
                case "31":
                case "32":
                    // Same as mode 3 but without the q3 IS NULL filter, so rows that already have
                    // a third count are listed too.
                    l_sql = "SELECT idx, location, q1,q2,q3, user3, b.prodname as prodname, b.barcode as barcode, b.prodcode as prodcode " +
                            "FROM (SELECT idx, location, prodcode, q1, user1, q2, user2, q3, user3, wdate FROM seni_inven_3 where warehouse = @wh )a " +
                            "LEFT JOIN c_product b ON a.prodcode = b.prodcode " +
                            "WHERE (barcode LIKE CONCAT('%', @search, '%') OR prodname LIKE CONCAT('%', @search, '%') OR location LIKE CONCAT('%', @search, '%')) " + l_sortstr + "LIMIT " + (PageIndex * 50).ToString() + ", 50";
                    break;
                case "4":
                    // The round-4 query maps its columns onto the round-3 shape the row reader
                    // expects: q1 is the 3rd count, q2 is def4 summed per product from
                    // seni_inven_4, and q3 is the 4th count. Only rows with user4 NULL are kept,
                    // and GROUP BY gives one row per product code.
                    l_sql = "SELECT null as idx, a.location, a.q3 as q1, b.def4 AS q2, a.q4 as q3, a.user3 as user3, c.barcode, a.prodcode, b.user, c.prodname FROM " +
                            " seni_inven_3 a" +
                            " LEFT JOIN (SELECT sum(def4) AS def4, prodcode, USER from seni_inven_4 WHERE warehouse = @wh GROUP BY prodcode)b ON a.prodcode = b.prodcode" +
                            " LEFT JOIN c_product c ON a.prodcode = c.prodcode" +
                            " WHERE (user4 IS NULL) AND (barcode LIKE CONCAT('%', @search, '%') OR prodname LIKE CONCAT('%', @search, '%') OR location LIKE CONCAT('%', @search, '%') ) AND a.warehouse = @wh" +
                            " GROUP BY a.prodcode " + l_sortstr + "LIMIT " + (PageIndex * 50).ToString() + ", 50";
                    // B_CVL_Clicked maps this label, like "작업자", to the user3 column.
                    B_CVL7.Text = "3차작업자";
                    break;
                case "41":
                case "42":
                    // Like mode 4 but without the user4 IS NULL filter, and user3 is filled from
                    // user4.
                    l_sql = "SELECT null as idx, a.location, a.q3 as q1, b.def4 AS q2, a.q4 as q3, a.user4 as user3, c.barcode, a.prodcode, b.user, c.prodname FROM " +
                            " seni_inven_3 a" +
                            " LEFT JOIN (SELECT sum(def4) AS def4, prodcode, USER from seni_inven_4 WHERE warehouse = @wh GROUP BY prodcode)b ON a.prodcode = b.prodcode" +
                            " LEFT JOIN c_product c ON a.prodcode = c.prodcode" +
                            " WHERE (barcode LIKE CONCAT('%', @search, '%') OR prodname LIKE CONCAT('%', @search, '%') OR location LIKE CONCAT('%', @search, '%') ) AND a.warehouse = @wh" +
                            " GROUP BY a.prodcode " + l_sortstr + "LIMIT " + (PageIndex * 50).ToString() + ", 50";
                    B_CVL7.Text = "4차작업자";
                    break;
                default:
                    break;
            }

            MySqlConnection l_myConn = new MySqlConnection(Common_Data.connStr);
            // The count before this page is appended, so a failed attempt can remove its partial
            // rows before retrying.
            int l_cnt = in_list.Count;

            try
            {
                l_myConn.Open();
                MySqlCommand l_cmd = new MySqlCommand(l_sql, l_myConn);
                l_cmd.Parameters.AddWithValue("@wh", Common_Data.SelectedWH_Name);
                l_cmd.Parameters.AddWithValue("@search", l_str ?? string.Empty);

                MySqlDataReader l_reader = l_cmd.ExecuteReader();

                if (l_reader.HasRows)
                {
                    int l_q1 = 0, l_q2 = 0, l_q3 = 0;

                    while (l_reader.Read())
                    {

                        l_q1 = 0;
                        l_q2 = 0;
                        l_q3 = 0;

                        // A NULL column reads as DBNull, whose ToString() is an empty string; the
                        // parse then fails and the quantity becomes 0.
                        if (!int.TryParse(l_reader["q1"].ToString(), out l_q1))
                            l_q1 = 0;

                        if (!int.TryParse(l_reader["q2"].ToString(), out l_q2))
                            l_q2 = 0;

                        if (!int.TryParse(l_reader["q3"].ToString(), out l_q3))
                            l_q3 = 0;

                        in_list.Add(new Model_Inven(l_reader["idx"].ToString(), l_reader["location"].ToString(), l_q1, l_reader["prodname"].ToString(), l_reader["prodcode"].ToString(), l_q2, l_q3, null, null, l_reader["user3"].ToString(), null, 0, 0, null, null, l_reader["barcode"].ToString(), null, null, null, null, null));
                    }

                    // After a page with rows, scrolling to within five items of the end asks for
                    // the next page.
                    l_RIT = 5;
                }
                else
                {
                    // An empty later page stops further paging. An empty first page leaves l_RIT
                    // as it was.
                    if (PageIndex > 0)
                        l_RIT = -1;
                }

                // The same collection is reassigned each time, and the threshold is applied after
                // the rows are in.
                CV_Inven.ItemsSource = in_list;
                CV_Inven.RemainingItemsThreshold = l_RIT;

                // Success resets the shared retry counter, so later failures get a fresh run of
                // retries.
                Common_Data.RetryCnt = 0;
                l_myConn.Close();
            }
            catch (Exception error)
            {
                // When the retry counter has passed 10, the root page is replaced by ErrorPage. It
                // receives the network check result, this method's full name and the error text
                // with apostrophes replaced by spaces.
                if (Common_Data.RetryCnt > 10)
                {
                    l_myConn.Close();
                    Common_Data.RetryCnt = 0;
                    System.Console.WriteLine(@"err : " + error.ToString());
                    bool rt_bool = Common_Data.Network_Check();
                    Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new ErrorPage(rt_bool, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name, error.ToString().Replace("'", " ")));
                }
                else
                {
                    // Rows appended before the failure are removed, back to l_cnt, so the
                    // recursive retry does not duplicate them. The retry uses the same PageIndex
                    // and search text.
                    l_myConn.Close();
                    while (in_list.Count > l_cnt) in_list.RemoveAt(in_list.Count - 1);
                    Common_Data.RetryCnt++;
                    Get_Data_User(l_str);
                }
            }
        }

        private async void CV_Inven_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Model_Inven l_model = null;

            string l_loc = string.Empty, l_barcode = string.Empty;

            // Only the first selected row is used; it opens the fix page for that row's location
            // and barcode.
            if (e.CurrentSelection != null && e.CurrentSelection.Count > 0)
            {
                l_model = e.CurrentSelection[0] as Model_Inven;
                l_loc = l_model.M_Location.ToString();
                l_barcode = l_model.M_Barcode.ToString();
                await Navigation.PushAsync(new View_Inven3_FixProd(l_loc, l_barcode));
            }
        }

        private async void CV_Inven_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            // Skipped when paging is turned off; B_CVL_Clicked also sets -1 while it reloads, so
            // this handler does not run during that reset.
            if (CV_Inven.RemainingItemsThreshold != -1)
            {
                activityIndicator.IsRunning = true;
                await Task.Delay(Common_Data.Delay_1sec);
                // The page number is advanced here, before the load, and is not rolled back if the
                // load ends on the error page.
                PageIndex++;
                Get_Data_User(E_List.Text);
                activityIndicator.IsRunning = false;
            }
        }

        /// <summary>
        /// Returns all seven header buttons to the unselected colour; the handlers below then mark
        /// the active sort column DarkGray.
        /// </summary>
        public void Clear_Sorting()
        {
            B_CVL1.BackgroundColor = Color.Gainsboro;
            B_CVL2.BackgroundColor = Color.Gainsboro;
            B_CVL3.BackgroundColor = Color.Gainsboro;
            B_CVL4.BackgroundColor = Color.Gainsboro;
            B_CVL5.BackgroundColor = Color.Gainsboro;
            B_CVL6.BackgroundColor = Color.Gainsboro;
            B_CVL7.BackgroundColor = Color.Gainsboro;
        }

        /// <summary>
        /// Re-sorts the list by the clicked header and reloads from the first page. The button is
        /// disabled and paging turned off until the reload finishes.
        /// </summary>
        private async void B_CVL_Clicked(object sender, EventArgs e)
        {
            string l_str = string.Empty;

            PageIndex = 0;
            in_list.Clear();
            CV_Inven.RemainingItemsThreshold = -1;

            // The sort column is chosen by the button's visible text, so these cases must match
            // the labels set in Get_Data_User.
            string b_name = ((Button)sender).Text;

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
                    B_CVL1.BackgroundColor = Color.DarkGray; l_str = "location";
                    break;
                case "품목명":
                    B_CVL5.BackgroundColor = Color.DarkGray; l_str = "prodname";
                    break;
                case "바코드":
                    B_CVL6.BackgroundColor = Color.DarkGray; l_str = "barcode";
                    break;
                case "작업자":
                case "3차작업자":
                case "4차작업자":
                    B_CVL7.BackgroundColor = Color.DarkGray; l_str = "user3";
                    break;
                default:
                    switch (b_name)
                    {
                        case "1차":
                            B_CVL2.BackgroundColor = Color.DarkGray; l_str = "q1";
                            break;
                        case "2차":
                            B_CVL3.BackgroundColor = Color.DarkGray; l_str = "q2";
                            break;
                        // "3차" means a different column in each round: q3 in round 3, but q1 in
                        // round 4, where q1 holds the aliased third count.
                        case "3차":
                            if (Common_Data.Selected_Num.ToString().Substring(0, 1).Equals("3")) { B_CVL4.BackgroundColor = Color.DarkGray; l_str = "q3"; }
                            else { B_CVL2.BackgroundColor = Color.DarkGray; l_str = "q1"; }
                            break;
                        case "4차":
                            B_CVL4.BackgroundColor = Color.DarkGray; l_str = "q3";
                            break;
                        case "차이":
                            B_CVL3.BackgroundColor = Color.DarkGray; l_str = "q2";
                            break;
                        default:
                            break;
                    }
                    break;
            }

            // One flag serves every column. After an ascending sort on location, clicking the
            // product-name header sorts that column descending.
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

            Get_Data_User(E_List.Text);

            activityIndicator.IsRunning = false;
            ((Button)sender).IsEnabled = true;
            // Restores the threshold that Get_Data_User just computed, so scrolling pages can load
            // again.
            CV_Inven.RemainingItemsThreshold = l_RIT;
        }

        private async void Tap_Frames(object sender, EventArgs e)
        {
            // Frames are told apart by their StyleId.
            var l_stid = (sender as Frame).StyleId;

            switch (l_stid)
            {
                case "F_Add":
                    // Selected_Num is changed before navigating. For example, from mode 3, F_Comp
                    // sets 31, and this page's own queries would then change if it were reloaded.
                    if (Common_Data.Selected_Num.ToString().Substring(0, 1).Equals("3"))
                    {
                        Common_Data.Selected_Num = 3;
                        await Navigation.PushAsync(new View_Inven());
                    }
                    else
                    {
                        Common_Data.Selected_Num = 4;
                        await Navigation.PushAsync(new View_Inven4E());
                    }
                    break;
                case "F_Comp":
                    if (Common_Data.Selected_Num.ToString().Substring(0, 1).Equals("3"))
                    {
                        Common_Data.Selected_Num = 31;
                        await Navigation.PushAsync(new View_Inven3H());
                    }
                    else
                    {
                        Common_Data.Selected_Num = 41;
                        await Navigation.PushAsync(new View_Inven3H());
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Pull-to-refresh drops any header sort and reloads the first page with the default order.
        /// </summary>
        private void RefreshView_Refreshing(object sender, EventArgs e)
        {
            Ref_View.IsRefreshing = true;

            in_list.Clear();
            Clear_Sorting();
            l_sortstr = l_basesort;
            PageIndex = 0;

            Get_Data_User(E_List.Text);

            Ref_View.IsRefreshing = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // Clearing Selected_Barcode stops a stale barcode from being searched when another
            // page appears. Returning true stops the platform's default back handling, since the
            // pop is done here.
            Common_Data.Selected_Barcode = "";
            Navigation.PopAsync();
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Runs on first display and on each return from a pushed page, such as the scanner or the
        /// fix page.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            Common_Data.Search_Barcode = Common_Data.Selected_Barcode;

            // A pending barcode becomes the search text and the first page is reloaded, keeping
            // the current sort.
            if (!string.IsNullOrEmpty(Common_Data.Search_Barcode))
            {
                E_List.Text = Common_Data.Search_Barcode;
                PageIndex = 0;
                in_list.Clear();

                Get_Data_User(E_List.Text);
            }
            else
            {
                // With no barcode, the list, sort highlights, sort order and page are all reset
                // before loading.
                in_list.Clear();
                Clear_Sorting();
                l_sortstr = l_basesort;
                PageIndex = 0;
                Get_Data_User(E_List.Text);

                switch (Common_Data.Selected_Num.ToString())
                {
                    case "3":
                    case "4":
                        // The add frame shows only when Common_Data.Check_1_2_Complete() returns
                        // 0. The confirm frame always shows in the unconfirmed modes 3 and 4.
                        if (Common_Data.Check_1_2_Complete().Equals(0)) { F_Add.IsVisible = true; }
                        else { F_Add.IsVisible = false; }
                        F_Comp.IsVisible = true;
                        break;
                    default:
                        F_Add.IsVisible = false;
                        F_Comp.IsVisible = false;
                        break;
                }

                // Only mode 3 relabels the second frame with the plus icon and the "추가" text.
                if (Common_Data.Selected_Num.ToString().Equals("3"))
                {
                    I_F2.Source = Common_Data.getResourceImage("TelveRa.CommonImages.plus.png");
                    L_F2.Text = "추가";
                }
            }
        }
    }
}

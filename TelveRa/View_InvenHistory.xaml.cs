/*
 * Shows the current user's assigned locations in the selected warehouse for one inventory round,
 * with each location's counted product rows and total quantity. Get_LocationData fills the shared
 * m_list and the total labels, and the location search, the header sorting and the navigation to a
 * location's detail page all read that list. Round number, user, warehouse, connection string and
 * retry counter come from the static Common_Data. Database failures retry by calling the same
 * method again until the shared RetryCnt passes 10, then the app's main page is replaced with
 * ErrorPage. Confirming completion flags every assigned location as complete for the round and may
 * create the third-round records.
 */
using TelveRa.ModelCS;
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace TelveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_InvenHistory : ContentPage
    {

        /// <summary>
        /// Sort direction flags, one per header button. True means the last sort on that column was
        /// ascending, so the next tap sorts descending.
        /// </summary>
        public bool b_location = false;
        public bool b_q1 = false;
        public bool b_q2 = false;
        /// <summary>
        /// Totals of product rows and quantity across the loaded locations, summed in
        /// Get_LocationData and passed on to the location detail page.
        /// </summary>
        private int all_cnt = 0;
        private int all_q = 0;

        /// <summary>
        /// Backing list for CV_InvenHistory. Get_LocationData only appends to it, so callers clear
        /// it before a reload.
        /// </summary>
        public ObservableCollection<Model_Inven> m_list = new ObservableCollection<Model_Inven>();


        public View_InvenHistory()
        {
            InitializeComponent();
            // Only the first character of Selected_Num is used, so round 1 gives the prefix "1"
            // here and the resource key "ButColor1" below.
            L_Title.Text = Common_Data.Selected_Num.ToString().Substring(0, 1) + " 차 재고 조사 확정 선택";
            L_User.Text = Common_Data.Uid.ToString() + " 사용자 " + Common_Data.Selected_Num.ToString().Substring(0, 1) + "차 재고조사 확정 리스트";
            // Reads the page's DynamicColor resource from the application resource whose key is
            // "ButColor" plus that first character.
            Resources["DynamicColor"] = Application.Current.Resources["ButColor" + Common_Data.Selected_Num.ToString().Substring(0, 1)];
        }

        /// <summary>
        /// Clears the location entry before opening the scan page, so an old search text is not
        /// left in it on return.
        /// </summary>
        private async void B_Scan_Clicked(object sender, EventArgs e)
        {
            ((Button)sender).IsEnabled = false;
            // The short delay gives the activity indicator a chance to show before the work
            // starts.
            activityIndicator.IsRunning = true; ;
            await Task.Delay(Common_Data.Delay_msec);
            E_Location.Text = string.Empty;
            await Navigation.PushAsync(new CommonPage.ScanPage());
            ((Button)sender).IsEnabled = true;
            activityIndicator.IsRunning = false;

        }
        /// <summary>
        /// Checks that the typed text matches at least one location in the selected warehouse, then
        /// reloads the list filtered by that text.
        /// </summary>
        private async void B_Check_Clicked(object sender, EventArgs e)
        {
            string l_str = "";
            ((Button)sender).IsEnabled = false;
            activityIndicator.IsRunning = true;;
            await Task.Delay(Common_Data.Delay_msec);

            if (!string.IsNullOrEmpty(E_Location.Text))
            {
                // The text is upper-cased before it is used in the LIKE pattern.
                l_str = E_Location.Text.ToUpper();
            }
            string sqlconn = "SELECT location FROM c_mainlocation WHERE location like  @location AND warehouse = @warehouse ";

            if (!string.IsNullOrEmpty(E_Location.Text))
            {
                MySqlConnection connection = new MySqlConnection(Common_Data.connStr);
                try
                {
                    connection.Open();
                    MySqlCommand command = new MySqlCommand(sqlconn, connection);
                    // Wrapping the text in % matches it anywhere in the location. For example,
                    // "A1" matches both "A10" and "BA12".
                    command.Parameters.AddWithValue("@location", "%" + l_str + "%");
                    command.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);
                    MySqlDataReader reader = command.ExecuteReader();

                    if (reader.HasRows)
                    {
                        // The connection is closed before Get_LocationData runs, which opens its
                        // own connection.
                        connection.Close();

                        m_list.Clear();
                        CV_InvenHistory.SelectedItem = null;

                        Get_LocationData(l_str);
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("잘못된 위치바코드입니다.");
                        E_Location.Focus();
                    }
                    // A successful query resets the shared retry counter, so later failures get
                    // the full retry budget.
                    Common_Data.RetryCnt = 0;
                    connection.Close();
                }
                catch (Exception ex)
                {
                    //Code to handle the exception
                    if (Common_Data.RetryCnt > 10)
                    {
                        connection.Close();
                        Common_Data.RetryCnt = 0;
                        Console.WriteLine("err : " + ex);
                        bool b = Common_Data.Network_Check();
                        // The error page receives the network check result, the method name and
                        // the exception text with single quotes replaced by spaces.
                        Application.Current.MainPage = new NavigationPage(new ErrorPage(b, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name, ex.ToString().Replace("'", " ")));
                    }
                    else
                    {
                        connection.Close();
                        Common_Data.RetryCnt = Common_Data.RetryCnt + 1;
                        // Retries by re-entering the handler without awaiting it. The return skips
                        // re-enabling the button here, because the retried call enables it itself.
                        // RetryCnt goes from 0 up to 11 across retries, and the failure after that
                        // opens the error page.
                        B_Check_Clicked(sender, e);
                        return;
                    }
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("위치바코드를 입력해주세요.");
                E_Location.Focus();
            }

            ((Button)sender).IsEnabled = true;
            activityIndicator.IsRunning = false;
        }



        /// <summary>
        /// Loads one row per location whose leader column for the current round equals the user and
        /// whose name contains l_sloc. An empty l_sloc gives the pattern "%%", which matches every
        /// assigned location.
        /// </summary>
        public void Get_LocationData(string l_sloc = "")
        {
            // all_row counts the listed locations for L_cntloc, while the fields collect the
            // product and quantity totals.
            int all_row = 0;
            all_cnt = 0;
            all_q = 0;

            // The LEFT JOIN keeps assigned locations that have no inventory rows for this round.
            // COUNT(b.prodcode) then gives 0 for them and IFNULL makes the sum 0. A location with
            // rows of quantity 3 and 5 gives cnt 2 and q 8.
            string sgetdata = "SELECT a.location, COUNT(b.prodcode) AS cnt, SUM(IFNULL(b.quantity, 0)) AS q, a.complete1, a.complete2 FROM c_mainlocation a LEFT JOIN " +
                "(SELECT location, prodcode, quantity FROM seni_inven_1_2 WHERE num_gb = " + Common_Data.Selected_Num.ToString() + ") b ON a.location = b.location " +
                "WHERE (a.leader" + Common_Data.Selected_Num.ToString() + " = @uid AND a.location like @location) AND a.warehouse = @warehouse GROUP BY a.location ORDER BY location ";
            MySqlConnection connection = new MySqlConnection(Common_Data.connStr);
            try
            {
                connection.Open();
                MySqlCommand command = new MySqlCommand(sgetdata, connection);
                command.Parameters.AddWithValue("@uid", Common_Data.Uid);
                command.Parameters.AddWithValue("@location", "%" + l_sloc + "%");
                command.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);
                MySqlDataReader rdr = command.ExecuteReader();

                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        all_row++;
                        // Location, count and quantity are passed into Model_Inven in the
                        // positions used here. The other arguments are null or 0.
                        m_list.Add(new Model_Inven(null, rdr["location"].ToString(), int.Parse(rdr["cnt"].ToString()), null, null, int.Parse(rdr["q"].ToString()), 0, null, null, null, null, 0, 0, null, null, null, null, null, null, null, null));
                        all_cnt = all_cnt + int.Parse(rdr["cnt"].ToString());
                        all_q = all_q + int.Parse(rdr["q"].ToString());
                        // The complete1 or complete2 column is picked by the round number. Any
                        // listed location whose flag for the round is "0" makes the completion
                        // button visible.
                        if (rdr["complete" + Common_Data.Selected_Num.ToString()].ToString().Equals("0"))
                        {
                            B_InvenCompleate.IsVisible = true;
                        }
                    }
                }
                // Sets ItemsSource back to m_list, so after a reload the list shows the query's
                // ORDER BY location order, not a previous header sort.
                CV_InvenHistory.ItemsSource = m_list;
                L_AllCnt.Text = all_cnt.ToString();
                L_AllQ.Text = all_q.ToString();
                L_cntloc.Text = all_row.ToString();
                Common_Data.RetryCnt = 0;
                connection.Close();
            }
            catch (Exception ex)
            {
                //Code to handle the exception
                if (Common_Data.RetryCnt > 10)
                {
                    connection.Close();
                    Common_Data.RetryCnt = 0;
                    Console.WriteLine("err : " + ex);
                    bool b = Common_Data.Network_Check();
                    Application.Current.MainPage = new NavigationPage(new ErrorPage(b, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name, ex.ToString().Replace("'", " ")));
                }
                else
                {
                    connection.Close();
                    // The list is cleared before the retry, because the failed attempt may already
                    // have added rows that the new attempt would add again.
                    m_list.Clear();
                    Common_Data.RetryCnt = Common_Data.RetryCnt + 1;
                    Get_LocationData(l_sloc);
                }
            }
        }

        /// <summary>
        /// Opening a location stores it in Search_Location and Selected_Location, then pushes the
        /// detail page with the current totals.
        /// </summary>
        private async void CV_InvenHistory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            activityIndicator.IsRunning = true; ;

            if (CV_InvenHistory.SelectedItem != null)
            {
                Common_Data.Search_Location = ((Model_Inven)CV_InvenHistory.SelectedItem).M_Location.ToString();
                Common_Data.Selected_Location = Common_Data.Search_Location;
                // When the page shows again, OnAppearing sets SelectedItem back to null, so the
                // same location can be picked again.
                await Navigation.PushAsync(new View_InvenHistoryLocation(all_cnt, all_q));
            }
            activityIndicator.IsRunning = false;

        }

        /// <summary>
        /// After the user confirms, marks every location led by the user in this warehouse as
        /// complete for the current round. It then looks for at least one such location that is
        /// complete in both rounds.
        /// </summary>
        private async void B_InvenCompleate_Clicked(object sender, EventArgs e)
        {
            ((Button)sender).IsEnabled = false;
            activityIndicator.IsRunning = true; ;
            if (await Application.Current.MainPage.DisplayAlert(L_Title.Text, "부여된 " + L_cntloc.Text + "개의 주소를 모두 완료 합니다.", "확인", "취소"))
            {
                MySqlConnection conn = new MySqlConnection(Common_Data.connStr);
                bool l_Inserted = false;
                try
                {
                    conn.Open();
                    MySqlCommand cmd = new MySqlCommand("UPDATE c_mainlocation SET complete" + Common_Data.Selected_Num.ToString() + " = 1 WHERE leader" + Common_Data.Selected_Num.ToString() + " = @uid AND warehouse = @warehouse", conn);
                    cmd.Parameters.AddWithValue("@uid", Common_Data.Uid);
                    cmd.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);
                    // ExecuteReader is used for the UPDATE. Closing and reopening the connection
                    // afterwards releases that reader before the next command runs on the same
                    // connection.
                    cmd.ExecuteReader();
                    LogActivity.Log("UPDATE", "c_mainlocation", Common_Data.Selected_Num, "B_InvenCompleate_Clicked", "ALL", "ALL");
                    cmd.Connection.Close();

                    cmd.Connection.Open();
                    // HasRows below is true if at least one of the user's locations has both
                    // complete1 and complete2 set to 1.
                    cmd = new MySqlCommand("SELECT * FROM c_mainlocation WHERE leader" + Common_Data.Selected_Num.ToString() + " = @uid AND complete1 = 1 AND complete2 = 1 AND warehouse = @warehouse ", conn);
                    cmd.Parameters.AddWithValue("@uid", Common_Data.Uid);
                    cmd.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);
                    MySqlDataReader reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        cmd.Connection.Close();
                        cmd.Connection.Open();
                        // Builds one row per location and product from the round 1 and round 2
                        // counts and users. q3 and user3 are set only when both counts agree. For
                        // example, q1=5 and q2=5 give q3=5 with user3 'Server', while q1=5 and
                        // q2=4 leave both NULL. Pairs where both counts are 0 are left out.
                        cmd = new MySqlCommand("INSERT INTO seni_inven_3(location, prodcode, q1, user1, q2, user2, q3, user3, warehouse) " +
                                        "SELECT location, prodcode, q1, w1, q2, w2, if(q1 = q2, q2, NULL), if(q1 = q2, 'Server', NULL), @warehouse " +
                                        "FROM( SELECT a.location, b.prodcode, " +
                                        "SUM(if(b.num_gb = 1, b.quantity, 0)) AS q1, "+
                                        "MAX(if(b.num_gb = 1, b.user, '')) AS w1, " +
                                        "SUM(if(b.num_gb = 2, b.quantity, 0)) AS q2, " +
                                        "MAX(if(b.num_gb = 2, b.user, '')) AS w2 " +
                                        "FROM c_mainlocation a LEFT JOIN seni_inven_1_2 b ON a.location = b.location " +
                                        "WHERE a.leader" + Common_Data.Selected_Num.ToString() + " = @uid AND a.warehouse = @warehouse " +
                                        "GROUP BY a.location, b.prodcode )a WHERE q1 <> 0 OR q2 <> 0", conn);
                        cmd.Parameters.AddWithValue("@uid", Common_Data.Uid);
                        cmd.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);
                        cmd.ExecuteReader();
                        // Set after the INSERT, so an exception from this point on goes straight
                        // to the error page and the catch does not run the statements again.
                        l_Inserted = true;
                        LogActivity.Log("INSERT", "seni_inven_3", Common_Data.Selected_Num, "B_InvenCompleate_Clicked", "ALL", "ALL");
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DependencyService.Get<IMessage>().ShortAlert("3차 재고조사를 생성했습니다.");
                        });
                        await Navigation.PopToRootAsync();
                    } else { 
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DependencyService.Get<IMessage>().ShortAlert(Common_Data.Selected_Num.ToString() + "차 재고조사를 완료했습니다.");
                        });
                    }
                    // PopAsync runs in both branches, after PopToRootAsync when the third-round
                    // rows were created.
                    await Navigation.PopAsync();
                    Common_Data.RetryCnt = 0;
                    conn.Close();
                }
                catch (Exception ex)
                {
                    //Code to handle the exception
                    if (Common_Data.RetryCnt > 10 || l_Inserted)
                    {
                        conn.Close();
                        Common_Data.RetryCnt = 0;
                        Console.WriteLine("err : " + ex);
                        bool b = Common_Data.Network_Check();
                        Application.Current.MainPage = new NavigationPage(new ErrorPage(b, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name, ex.ToString().Replace("'", " ")));
                    }
                    else
                    {
                        conn.Close();
                        Common_Data.RetryCnt = Common_Data.RetryCnt + 1;
                        B_InvenCompleate_Clicked(sender, e);
                        return;
                    }
                }
            }
            ((Button)sender).IsEnabled = true;
            activityIndicator.IsRunning = false;
        }



        /// <summary>
        /// Sets all three header buttons back to the unselected color, so only the tapped column
        /// stays highlighted.
        /// </summary>
        public void Clear_Sorting()
        {
            B_C1.BackgroundColor = Color.Gainsboro;
            B_C2.BackgroundColor = Color.Gainsboro;
            B_C3.BackgroundColor = Color.Gainsboro;

        }

        /// <summary>
        /// Header buttons share this handler and are told apart by their Text. Each tap flips that
        /// column's direction: the first tap sorts ascending and the next sorts descending.
        /// </summary>
        private async void B_CVL_Clicked(object sender, EventArgs e)
        {

            string b_name = ((Button)sender).Text;
            // The indicator is only started and delayed if it is not already running. It is
            // stopped at the end in either case.
            if (!activityIndicator.IsRunning)
            {
                activityIndicator.IsRunning = true; ;
                await Task.Delay(Common_Data.Delay_msec);
            }
            Clear_Sorting();

            if (b_name.Equals("위치"))
            {
                B_C1.BackgroundColor = Color.DarkGray;
                if (b_location == true)
                {
                    // A sorted copy made with ToList becomes the ItemsSource, so m_list keeps its
                    // order. Later reloads go back to showing m_list itself.
                    CV_InvenHistory.ItemsSource = m_list.OrderByDescending(x => x.M_Location).ToList();
                    b_location = false;
                }
                else
                {

                    CV_InvenHistory.ItemsSource = m_list.OrderBy(x => x.M_Location).ToList();
                    b_location = true;
                }
            }
            else if (b_name.Equals("품목수"))
            {
                B_C2.BackgroundColor = Color.DarkGray;
                if (b_q1 == true)
                {
                    CV_InvenHistory.ItemsSource = m_list.OrderByDescending(x => x.M_Q1).ToList();
                    b_q1 = false;
                }
                else
                {

                    CV_InvenHistory.ItemsSource = m_list.OrderBy(x => x.M_Q1).ToList();
                    b_q1 = true;
                }
            }
            else if (b_name.Equals("수량"))
            {
                B_C3.BackgroundColor = Color.DarkGray;
                if (b_q2 == true)
                {
                    CV_InvenHistory.ItemsSource = m_list.OrderByDescending(x => x.M_Q2).ToList();
                    b_q2 = false;
                }
                else
                {

                    CV_InvenHistory.ItemsSource = m_list.OrderBy(x => x.M_Q2).ToList();
                    b_q2 = true;
                }
            }
            activityIndicator.IsRunning = false;
        }



        protected override bool OnBackButtonPressed()
        {
            // Clears the barcode so it does not send the user to a location page when a page
            // appears next. Returning true stops the default back handling, because the page has
            // already popped itself.
            Common_Data.Selected_Barcode = "";
            Navigation.PopAsync();
            return true;
        }



        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            return;
        }

        /// <summary>
        /// Runs on every appearance, including each return from the scan and detail pages.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            
            // A non-empty Selected_Barcode opens its location's detail page directly. Otherwise
            // the full assigned list is reloaded.
            Common_Data.Search_Location = Common_Data.Selected_Barcode;

            if (!string.IsNullOrEmpty(Common_Data.Search_Location))
            {
                Common_Data.Selected_Location = Common_Data.Search_Location;
                // all_cnt and all_q are whatever the last load summed. They are still 0 if no load
                // has run yet.
                await Navigation.PushAsync(new View_InvenHistoryLocation(all_cnt, all_q));

            }
            else
            {
                // Clears the list and selection before reloading, since Get_LocationData only
                // appends to m_list.
                m_list.Clear();
                CV_InvenHistory.SelectedItem = null;
                Get_LocationData();
            }


        }
    }
}

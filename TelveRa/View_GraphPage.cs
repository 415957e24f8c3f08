/*
 * Shows stock-count progress for the warehouse held in Common_Data.SelectedWH_Name, reading log,
 * count and master tables over MySQL and writing the results into labels and a bar chart. Get_Data
 * fills the time and user-count labels and, when the cached product totals in Common_Data are
 * zero, loads them through a stored procedure. Get_DataGraph then uses those totals to build four
 * percentage bars and four "done / total" labels for the metric picked by the radio buttons. Both
 * reload handlers run Get_Data before Get_DataGraph so the totals exist when the graph queries use
 * them. Both data methods share Common_Data.RetryCnt for retries.
 */
using MySqlConnector;
using Microcharts;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_GraphPage : ContentPage
    {
        /// <summary>
        /// Bars for the chart, rebuilt on every Get_DataGraph attempt; the list object itself is
        /// handed to the chart as its Entries.
        /// </summary>
        List<ChartEntry> entries = new List<ChartEntry>();

        /// <summary>
        /// Only the summary labels are filled here; the chart stays empty until a reload button or
        /// a radio button runs Get_DataGraph.
        /// </summary>
        public View_GraphPage()
        {
            InitializeComponent();

            Get_Data();
            L_Title.Text = Common_Data.SelectedWH_Name + " 재고 조사 현황";

        }

        /// <summary>
        /// Runs one single-row query from DUAL, then fills L_T1, L_T2, L_T3 and L_P1 to L_P5 and,
        /// when needed, the product totals in Common_Data.
        /// </summary>
        public void Get_Data()
        {
            string txtCmd = string.Empty;
            // t1 is the earliest INSERT with NUMBER 1, or 0 when there is none, and t2 the latest
            // INSERT or UPDATE; p1 to p4 count distinct users whose NUMBER begins with that digit,
            // and p5 counts all distinct users of the warehouse.
            txtCmd = @"SELECT IFNULL((SELECT min(wdate) FROM seni_loglist WHERE ACTION = 'INSERT' AND NUMBER = 1 AND warehouse = @wh),0) AS t1 "
                            + ", (SELECT max(wdate) FROM seni_loglist WHERE (ACTION = 'UPDATE' OR ACTION = 'INSERT') AND warehouse = @wh) AS t2 "
                            + ", (SELECT COUNT(DISTINCT USER) AS p1 FROM seni_loglist WHERE left(NUMBER, 1) = 1  AND warehouse = @wh) as p1 "
                            + ", (SELECT COUNT(DISTINCT USER) AS p2 FROM seni_loglist WHERE left(NUMBER,1) = 2  AND warehouse = @wh) as p2 "
                            + ", (SELECT COUNT(DISTINCT USER) AS p3 FROM seni_loglist WHERE left(NUMBER,1) = 3 AND warehouse = @wh) AS p3 "
                            + ", (SELECT COUNT(DISTINCT USER) AS p4 FROM seni_loglist WHERE left(NUMBER,1) = 4 AND warehouse = @wh) AS p4 "
                            + ", (SELECT COUNT(DISTINCT USER) AS p5 FROM seni_loglist WHERE warehouse = @wh) AS p5 "
                            + "FROM DUAL ";

            MySqlConnection conn = new MySqlConnection(Common_Data.connStr);

            try
            {
                conn.Open();

                MySqlCommand msc = new MySqlCommand(txtCmd, conn);
                // The warehouse name is bound as a parameter and used by every subquery.
                msc.Parameters.AddWithValue("@wh", Common_Data.SelectedWH_Name);

                MySqlDataReader mdr = msc.ExecuteReader();

                if (mdr.HasRows)
                {

                    while (mdr.Read())
                    {
                        L_T1.Text = mdr["t1"].ToString();
                        L_T2.Text = mdr["t2"].ToString();
                        // The elapsed time is worked out only when a real start (not the IFNULL
                        // fallback 0) and an end time were both read.
                        if (!string.IsNullOrEmpty(L_T1.Text) && !L_T1.Text.Equals("0") && !string.IsNullOrEmpty(L_T2.Text))
                        {
                            DateTime t1 = DateTime.Parse(L_T1.Text);
                            TimeSpan t3 = DateTime.Parse(L_T2.Text) - t1;
                            // Days, Hours and Minutes are components of the span; for 27.5 hours
                            // this shows 1 day, 3 hours and 30 minutes, and seconds are dropped.
                            L_T3.Text = t3.Days.ToString() + "일 " + t3.Hours.ToString() + "시간 " + t3.Minutes.ToString() + "분 ";
                        }
                        else
                        {
                            // With no start time the method closes the connection and returns
                            // here, so the user-count labels keep their old text and the product
                            // totals are not loaded.
                            L_T1.Text = "0";
                            L_T2.Text = "0";
                            L_T3.Text = "불러올 Data가 없습니다.";
                            Common_Data.RetryCnt = 0;
                            conn.Close();
                            return;
                        }

                        L_P1.Text = mdr["p1"].ToString();
                        L_P2.Text = mdr["p2"].ToString();
                        L_P3.Text = mdr["p3"].ToString();
                        L_P4.Text = mdr["p4"].ToString();
                        L_P5.Text = mdr["p5"].ToString();
                    }
                }

                // Prod_Cnt and Prod_Sum are cached in Common_Data, so the stored procedure runs
                // only while either of them is still zero.
                if (Common_Data.Prod_Cnt.Equals(0) || Common_Data.Prod_Sum.Equals(0))
                {
                    // Closing and reopening the connection releases the open reader, since one
                    // MySQL connection can serve only one active reader, and lets the next command
                    // run on it.
                    msc.Connection.Close();
                    msc.Connection.Open();
                    txtCmd = @"CALL `seni_pro_prodsu`(@wh, @wdate)";

                    msc = new MySqlCommand(txtCmd, conn);
                    msc.Parameters.AddWithValue("@wh", Common_Data.SelectedWH_Name);
                    // The procedure gets the first ten characters of the end-time text, the date
                    // part of the latest log time.
                    msc.Parameters.AddWithValue("@wdate", L_T2.Text.Substring(0, 10));

                    mdr = msc.ExecuteReader();

                    if (mdr.HasRows)
                    {

                        while (mdr.Read())
                        {
                            // An empty cnt or main_q leaves the cached value as it was, so a later
                            // call will try the procedure again.
                            if (!string.IsNullOrEmpty(mdr["cnt"].ToString()))
                            {
                                Common_Data.Prod_Cnt = int.Parse(mdr["cnt"].ToString());
                            }

                            if (!string.IsNullOrEmpty(mdr["main_q"].ToString()))
                            {
                                Common_Data.Prod_Sum = int.Parse(mdr["main_q"].ToString());
                            }
                        }
                    }

                }

                // The retry counter is reset only after a full successful run, so a fresh failure
                // later gets its own eleven retries.
                Common_Data.RetryCnt = 0;
                conn.Close();

            }
            catch (Exception ex)
            {
                // Failures 1 to 11 raise the counter from 0 to 11 and retry; the 12th finds 11 >
                // 10 and replaces the app's main page with ErrorPage.
                if (Common_Data.RetryCnt > 10)
                {
                    conn.Close();
                    Common_Data.RetryCnt = 0;

                    Console.WriteLine("err : " + ex.ToString());
                    // 오류 시 네트워크 상태 판단
                    bool Netcheck = Common_Data.Network_Check();

                    // ErrorPage receives the network check result, the "Namespace.Class.Method"
                    // name found by reflection, and the exception text with single quotes turned
                    // into spaces.
                    Application.Current.MainPage = new NavigationPage(
                        new ErrorPage(Netcheck, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString().Replace("'", " "), null, null));
                }
                else
                {
                    // The retry runs at once on a new connection created by the recursive call;
                    // only the counter carries over.
                    conn.Close();
                    Common_Data.RetryCnt++;
                    Get_Data();
                }
            }
        }

        /// <summary>
        /// l_rb chooses the metric: 1 compares counted locations with all locations, 2 counted
        /// distinct products with Common_Data.Prod_Cnt, and 3 counted quantity with
        /// Common_Data.Prod_Sum; each of the four steps below adds one bar.
        /// </summary>
        public void Get_DataGraph(int l_rb)
        {
            string txtCmd = string.Empty;
            float q = 0;
            // Cleared first, so a rerun or a retry after a failure partway through starts from no
            // bars instead of adding to old ones.
            entries.Clear();

            MySqlConnection conn = new MySqlConnection(Common_Data.connStr);

            try
            {
                conn.Open();

                // 총 위치수 대비 실사 위치수
                switch (l_rb)
                {
                    // Percentage of the warehouse's locations in c_mainlocation having at least
                    // one num_gb = 1 row; 150 of 200 locations gives 75.0.
                    case 1:
                        txtCmd = @"SELECT ROUND(SUM(if (b.location IS NOT NULL, 1, 0)) / COUNT(a.location) * 100, 1) AS q FROM c_mainlocation a LEFT JOIN (SELECT location FROM seni_inven_1_2 WHERE num_gb = 1 AND warehouse = @wh GROUP BY location)b ON a.location = b.location WHERE a.warehouse = @wh ";
                        break;
                    case 2:
                        // The cached total is placed into the SQL as a quoted number; 40 distinct
                        // products out of a Prod_Cnt of 160 gives 25.0.
                        txtCmd = @"SELECT round(COUNT(DISTINCT prodcode)/ '" + Common_Data.Prod_Cnt.ToString() + "' * 100,1) AS q FROM seni_inven_1_2 WHERE num_gb = 1 AND warehouse = @wh ";
                        break;
                    case 3:
                        txtCmd = @"SELECT round(SUM(quantity)/'" + Common_Data.Prod_Sum.ToString() + "' * 100,1) AS q FROM seni_inven_1_2 WHERE num_gb = 1 AND warehouse = @wh ";
                        break;
                }
                

                MySqlCommand msc = new MySqlCommand(txtCmd, conn);
                msc.Parameters.AddWithValue("@wh", Common_Data.SelectedWH_Name);

                MySqlDataReader mdr = msc.ExecuteReader();

                if (mdr.HasRows)
                {

                    while (mdr.Read())
                    {
                        // A NULL result reads as an empty string, which TryParse turns into 0; if
                        // no row were read, q would keep its value from before.
                        float.TryParse(mdr["q"].ToString(), out q);
                    }
                }

                // ValueLabel pads to width 4 with one decimal, so 75 shows as "75.0%" and 5 as "
                // 5.0%"; Label numbers the bar.
                entries.Add(new ChartEntry(q)
                {
                    Label = "1",
                    ValueLabel = String.Format("{0,4:N1}", q) + "%",
                    Color = SKColor.Parse("#DFDD6C")
                });

                // Same close and reopen as before each further query, freeing the previous reader.
                msc.Connection.Close();
                msc.Connection.Open();

                switch (l_rb)
                {
                    case 1:
                        txtCmd = @"SELECT ROUND(SUM(if (b.location IS NOT NULL, 1, 0)) / COUNT(a.location) * 100, 1) AS q FROM c_mainlocation a LEFT JOIN (SELECT location FROM seni_inven_1_2 WHERE num_gb = 2 AND warehouse = @wh GROUP BY location)b ON a.location = b.location WHERE a.warehouse = @wh ";
                        break;
                    case 2:
                        txtCmd = @"SELECT round(COUNT(DISTINCT prodcode)/ '" + Common_Data.Prod_Cnt.ToString() + "' * 100,1) AS q FROM seni_inven_1_2 WHERE num_gb = 2 AND warehouse = @wh ";
                        break;
                    case 3:
                        txtCmd = @"SELECT round(SUM(quantity)/'" + Common_Data.Prod_Sum.ToString() + "' * 100,1) AS q FROM seni_inven_1_2 WHERE num_gb = 2 AND warehouse = @wh ";
                        break;
                }

                msc = new MySqlCommand(txtCmd, conn);
                msc.Parameters.AddWithValue("@wh", Common_Data.SelectedWH_Name);

                mdr = msc.ExecuteReader();

                if (mdr.HasRows)
                {

                    while (mdr.Read())
                    {
                        float.TryParse(mdr["q"].ToString(), out q);
                    }
                }

                entries.Add(new ChartEntry(q)
                {
                    Label = "2",
                    ValueLabel = String.Format("{0,4:N1}", q) + "%",
                    Color = SKColor.Parse("#A0DDE0")
                });
                msc.Connection.Close();
                msc.Connection.Open();

                // 총 위치수 대비 재실사 위치수
                switch (l_rb)
                {
                    case 1:
                        // Here the divisor is COUNT(b.location), the locations found in
                        // seni_inven_3, not all master locations as in the first two bars.
                        txtCmd = @"SELECT ROUND(SUM(if (b.user3 IS NOT NULL, 1, 0)) / COUNT(b.location) * 100, 1) AS q FROM c_mainlocation a LEFT JOIN (SELECT location, user3 FROM seni_inven_3 WHERE warehouse = @wh GROUP BY location)b ON a.location = b.location WHERE a.warehouse = @wh ";
                        break;
                    case 2:
                        txtCmd = @"SELECT round(COUNT(DISTINCT prodcode)/ '" + Common_Data.Prod_Cnt.ToString() + "' * 100,1) AS q FROM seni_inven_3 WHERE USER3 IS NOT NULL AND warehouse = @wh ";
                        break;
                    case 3:
                        txtCmd = @"SELECT round(SUM(q3)/'" + Common_Data.Prod_Sum.ToString() + "' * 100,1) AS q FROM seni_inven_3 WHERE USER3 IS NOT NULL AND warehouse = @wh ";
                        break;
                }

                msc = new MySqlCommand(txtCmd, conn);
                msc.Parameters.AddWithValue("@wh", Common_Data.SelectedWH_Name);

                mdr = msc.ExecuteReader();

                if (mdr.HasRows)
                {

                    while (mdr.Read())
                    {
                        float.TryParse(mdr["q"].ToString(), out q);
                    }
                }

                entries.Add(new ChartEntry(q)
                {
                    Label = "3",
                    ValueLabel = String.Format("{0,4:N1}", q) + "%",
                    Color = SKColor.Parse("#9ADBC5")
                });
                msc.Connection.Close();
                msc.Connection.Open();


                // 총 위치수 대비 재재실사 위치수
                switch (l_rb) 
                {
                    case 1:
                        // The union gives one q3 row per location in seni_inven_3 and one q4 row
                        // per location having a row with NULL q4, so with 50 locations of which 10
                        // have such a row the result is (50 - 10) / 50 * 100 = 80.0.
                        txtCmd = @"SELECT round((COUNT(aa.q3)-COUNT(aa.q4)) / count(aa.q3) * 100, 1) AS q FROM (SELECT COUNT(DISTINCT location) AS q4, NULL AS q3 FROM seni_inven_3 WHERE warehouse = @wh AND q4 IS NULL GROUP BY location UNION ALL SELECT NULL AS q4, COUNT(location) AS q3 FROM seni_inven_3 WHERE warehouse = @wh GROUP BY location)aa ";
                        break;
                    case 2:
                        txtCmd = @"SELECT round(COUNT(DISTINCT prodcode)/ '" + Common_Data.Prod_Cnt.ToString() + "' * 100,1) AS q FROM seni_inven_3 WHERE USER4 IS NOT NULL AND warehouse = @wh ";
                        break;
                    case 3:
                        txtCmd = @"SELECT round(SUM(q4)/'" + Common_Data.Prod_Sum.ToString() + "' * 100,1) AS q FROM seni_inven_3 WHERE USER4 IS NOT NULL AND warehouse = @wh ";
                        break;
                }

                msc = new MySqlCommand(txtCmd, conn);
                msc.Parameters.AddWithValue("@wh", Common_Data.SelectedWH_Name);

                mdr = msc.ExecuteReader();

                if (mdr.HasRows)
                {

                    while (mdr.Read())
                    {
                        float.TryParse(mdr["q"].ToString(), out q);
                    }
                }

                entries.Add(new ChartEntry(q)
                {
                    Label = "4",
                    ValueLabel  = String.Format("{0,4:N1}", q) + "%",
                    Color = SKColor.Parse("#FDC453")
                });
                msc.Connection.Close();
                msc.Connection.Open();



                // 총 수량 대비 실사 수량 나타내기
                switch (l_rb)
                {
                    case 1:
                        // Each UNION ALL branch fills one column and leaves the rest NULL, so the
                        // outer SUMs fold them into one row: aq1 all master locations, aq3
                        // locations in seni_inven_3, q1 to q3 counted locations per round, and q4
                        // as aq3 minus the locations having a NULL q4.
                        txtCmd = @"SELECT SUM(aq1) as aq1, SUM(q1) as q1, SUM(q2) as q2, SUM(q3) as q3, (sum(aq3) - sum(q4)) as q4, SUM(aq3) as aq3 FROM( SELECT COUNT(DISTINCT location) AS aq1, NULL AS q1, NULL AS q2, NULL AS q3, NULL AS q4, NULL as aq3 FROM c_mainlocation WHERE warehouse = @wh UNION ALL SELECT NULL AS aq1, NULL AS q1, NULL AS q2, NULL AS q3, NULL AS q4, COUNT(DISTINCT location) as aq3  FROM seni_inven_3 WHERE warehouse = @wh UNION ALL SELECT NULL AS aq1, COUNT(DISTINCT location) AS q1, NULL AS q2, NULL AS q3, NULL AS q4, NULL as aq3  FROM seni_inven_1_2 WHERE num_gb = 1 AND warehouse = @wh UNION ALL SELECT NULL AS aq1, NULL AS q1, COUNT(DISTINCT location) AS q2, NULL AS q3, NULL AS q4, NULL as aq3  FROM seni_inven_1_2 WHERE num_gb = 2  AND warehouse = @wh UNION ALL SELECT NULL AS aq1, NULL AS q1, NULL AS q2, COUNT(DISTINCT location) AS q3, NULL AS q4, NULL as aq3  FROM seni_inven_3 WHERE q3 IS NOT NULL  AND warehouse = @wh UNION ALL SELECT NULL AS aq1, NULL AS q1, NULL AS q2, NULL AS q3, bb.q4 AS q4, NULL as aq3 FROM(SELECT COUNT(aa.q4) AS q4 FROM (SELECT COUNT(DISTINCT location) AS q4 FROM seni_inven_3 WHERE warehouse = @wh AND q4 IS NULL GROUP BY location)aa )bb )a ";
                        break;
                    case 2:
                        // Both totals are the cached Prod_Cnt; each LEFT JOIN from c_product
                        // counts the distinct products found in one round.
                        txtCmd = @"SELECT '" + Common_Data.Prod_Cnt.ToString() + "' AS aq1 , count(DISTINCT b.prodcode) AS q1, count(DISTINCT c.prodcode) AS q2, count(DISTINCT d.prodcode) AS q3, count(DISTINCT e.prodcode) AS q4, '" + Common_Data.Prod_Cnt.ToString() + "' AS aq3 FROM c_product a LEFT JOIN (SELECT prodcode, num_gb FROM seni_inven_1_2 WHERE num_gb = 1 AND warehouse = @wh )b ON a.prodcode = b.prodcode LEFT JOIN (SELECT prodcode, num_gb FROM seni_inven_1_2 WHERE num_gb = 2 AND warehouse = @wh)c ON a.prodcode = c.prodcode LEFT JOIN (SELECT prodcode, q3 FROM seni_inven_3 WHERE q3 IS NOT null AND warehouse = @wh)d ON a.prodcode = d.prodcode LEFT JOIN (SELECT prodcode, q4 FROM seni_inven_3 WHERE q4 IS NOT null AND warehouse = @wh )e ON a.prodcode = e.prodcode ";
                        break;
                    case 3:
                        // Both totals are the cached Prod_Sum, and q1 to q4 are the quantities
                        // summed per round in the same way as the bars.
                        txtCmd = @"SELECT '" + Common_Data.Prod_Sum.ToString() + "' as aq1, SUM(a.q1) AS q1, SUM(a.q2) AS q2, SUM(a.q3) AS q3, SUM(a.q4) AS q4, '" + Common_Data.Prod_Sum.ToString() + "' AS aq3 FROM( SELECT sum(quantity) AS q1, NULL AS q2, NULL AS q3, NULL AS q4, NULL as aq3 FROM seni_inven_1_2 WHERE num_gb = 1  AND warehouse = @wh UNION ALL SELECT NULL AS q1, sum(quantity) AS q2, NULL AS q3, NULL AS q4, NULL as aq3 FROM seni_inven_1_2 WHERE num_gb = 2 AND warehouse = @wh UNION ALL SELECT NULL AS q1, NULL AS q2, SUM(q3) AS q3, NULL AS q4, NULL as aq3 FROM seni_inven_3 WHERE USER3 IS NOT null  AND warehouse = @wh UNION ALL SELECT NULL AS q1, NULL AS q2, NULL AS q3, SUM(q4) AS q4, NULL as aq3 FROM seni_inven_3 WHERE USER4 IS NOT NULL  AND warehouse = @wh)a ";
                        break;
                }

                
                msc = new MySqlCommand(txtCmd, conn);
                msc.Parameters.AddWithValue("@wh", Common_Data.SelectedWH_Name);

                mdr = msc.ExecuteReader();

                if (mdr.HasRows)
                {

                    while (mdr.Read())
                    {
                        // Rounds 1 and 2 are shown against aq1 and rounds 3 and 4 against aq3,
                        // each as "done /" with the total on the next line.
                        L_R1.Text = mdr["q1"].ToString() + " /\r\n" + mdr["aq1"].ToString();
                        L_R2.Text = mdr["q2"].ToString() + " /\r\n" + mdr["aq1"].ToString();
                        L_R3.Text = mdr["q3"].ToString() + " /\r\n" + mdr["aq3"].ToString();
                        L_R4.Text = mdr["q4"].ToString() + " /\r\n" + mdr["aq3"].ToString();

                    }
                }
                msc.Connection.Close();
                // The chart wraps the field list of four bars, one per round in order.
                BarChart chart = new BarChart
                {
                    Entries = entries,
                    LabelOrientation = Orientation.Horizontal,
                    ValueLabelOrientation = Orientation.Horizontal,

                    LabelTextSize = 50,
                    Margin = 30
                };

                // Assigning a new chart to MC_View is what redraws the graph.
                MC_View.Chart = chart; //using microcharts.forms namespace

                LogActivity.Log("Check", "seni_loglist", 0, "", "", "NULL");


                // Reached only after all five queries and the chart assignment have succeeded in
                // this attempt.
                Common_Data.RetryCnt = 0;
                conn.Close();
            }
            catch (Exception ex)
            {
                // Same retry rule as in Get_Data: eleven immediate retries with the same l_rb,
                // then ErrorPage on the 12th failure.
                if (Common_Data.RetryCnt > 10)
                {
                    conn.Close();
                    Common_Data.RetryCnt = 0;
                    Console.WriteLine("err : " + ex.ToString());
                    // 오류 시 네트워크 상태 판단
                    bool Netcheck = Common_Data.Network_Check();

                    Application.Current.MainPage = new NavigationPage(
                        new ErrorPage(Netcheck, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString().Replace("'", " "), null, null));
                }
                else
                {
                    conn.Close();
                    Common_Data.RetryCnt++;
                    Get_DataGraph(l_rb);
                }


            }
        }

        /// <summary>
        /// The delay is awaited so control goes back to the UI before the database work, which runs
        /// synchronously on the UI thread, and the indicator stays on until both methods have
        /// returned.
        /// </summary>
        private async void B_Reload_Clicked(object sender, EventArgs e)
        {
            int l_rb = 0;

            activityIndicator.IsRunning = true;

            await Task.Delay(Common_Data.Delay_msec);

            // Get_Data comes first because it may load the Prod_Cnt and Prod_Sum values that the
            // graph queries divide by.
            Get_Data();

            // The first checked button wins, tested in order R_B1, R_B2, R_B3; with none checked
            // l_rb stays 0 and matches no case in Get_DataGraph.
            if (R_B1.IsChecked.Equals(true))
            {
                l_rb = 1;
            }
            else if (R_B2.IsChecked.Equals(true))
            {
                l_rb = 2;
            }
            else if (R_B3.IsChecked.Equals(true))
            {
                l_rb = 3;
            }


            Get_DataGraph(l_rb);

            activityIndicator.IsRunning = false;
        }

        /// <summary>
        /// Does the same work as B_Reload_Clicked, but runs whenever a radio button's checked state
        /// changes, so picking a metric reloads everything.
        /// </summary>
        private async void RB_Reload_Clicked(object sender, CheckedChangedEventArgs e)
        {

            int l_rb = 0;

            activityIndicator.IsRunning = true;

            await Task.Delay(Common_Data.Delay_msec);

            Get_Data();

            if (R_B1.IsChecked.Equals(true))
            {
                l_rb = 1;
            }
            else if (R_B2.IsChecked.Equals(true))
            {
                l_rb = 2;
            }
            else if (R_B3.IsChecked.Equals(true))
            {
                l_rb = 3;
            }

            Get_DataGraph(l_rb);

            activityIndicator.IsRunning = false;
        }
    }
}

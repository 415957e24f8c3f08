/*
 * Lets a user enter the counted quantity for one scanned product at the selected location, and
 * writes it to the inventory tables over MySQL. The page reads its context from shared Common_Data
 * state: the round number, location, barcode, warehouse and user. The first digit of Selected_Num
 * picks the round: round 3 goes to seni_inven_3 and other rounds go to seni_inven_1_2. On
 * appearing, the page checks the barcode and loads the product's details. The entry handlers keep
 * a running total in L_Q, which Insert_Clicked validates and inserts. Database failures retry
 * through the shared RetryCnt counter before the app switches to ErrorPage.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelveRa.CommonPage;
using Xamarin.Essentials;
using BarcodeScanner.Mobile;
using MySqlConnector;
using TelveRa.ModelCS;

namespace TelveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Insert_Inven : ContentPage
    {
        /// <summary>
        /// True when inserts are allowed for the location. For rounds other than 3 it comes from
        /// Check_Location_NComplete, and for round 3 it is forced true. Insert_Clicked refuses to
        /// insert while it is false.
        /// </summary>
        public bool l_BComple;

        public ObservableCollection<Model_Inven> m_list = new ObservableCollection<Model_Inven>();
        /// <summary>
        /// Last parsed values of the box count, per-box count and loose count entries. They persist
        /// between Check_Entry calls, and Insert_Clicked zeroes them after an insert from any
        /// button other than 완료.
        /// </summary>
        int e_box = 0;
        int e_boxbulk = 0;
        int e_bulk = 0;
        int sum_all = 0;

        public Insert_Inven()
        {
            InitializeComponent();

            // Only the first character of Selected_Num is compared, so the round is its leading
            // digit; any value starting with 3 counts as round 3.
            if (!Common_Data.Selected_Num.ToString().Substring(0, 1).Equals("3"))
            {
                l_BComple = Common_Data.Check_Location_NComplete(Common_Data.Selected_Location);
            }
            else
            {
                l_BComple = true;
                B_OKThan.IsVisible = false;
            }           

            // The resource key is built from the round digit, so round 2 uses ButColor2 as the
            // page's DynamicColor.
            Resources["DynamicColor"] = Application.Current.Resources["ButColor" + Common_Data.Selected_Num.ToString().Substring(0, 1)];            
            L_InsertTitle.Text = Common_Data.Selected_Num.ToString().Substring(0, 1) + "차 - " + Common_Data.Selected_Location + " 품목 입력";
            L_Loc.Text = Common_Data.Selected_Location.ToString();

            // The product is loaded here and again in OnAppearing, which validates the barcode
            // first.
            Get_Data();
        }

        /// <summary>
        /// Fills the product labels and image from the c_product rows whose barcode equals
        /// Selected_Barcode. Each matching row overwrites the labels, so the last row read stays on
        /// screen; with no match the labels keep their previous text. Because it is async void,
        /// callers do not wait for it to finish.
        /// </summary>
        public async void Get_Data()
        {
            MySqlConnection conn = new MySqlConnection(Common_Data.connStr);

            try
            {
                conn.Open();
                MySqlCommand m_cmd = new MySqlCommand("SELECT prodcode, prodname, maincategory, brand, speccode, shape, barcode, koreaname FROM c_product WHERE barcode = @barcode", conn);
                m_cmd.Parameters.AddWithValue("@barcode", Common_Data.Selected_Barcode);
                MySqlDataReader m_reader = m_cmd.ExecuteReader();
                if (m_reader.HasRows)
                {
                    while (m_reader.Read())
                    {
                        L_Brand.Text = m_reader["brand"].ToString();
                        L_Maincategory.Text = m_reader["maincategory"].ToString();
                        L_Prodcode.Text = m_reader["prodcode"].ToString();
                        L_Speccode.Text = m_reader["speccode"].ToString();
                        L_Prodname.Text = m_reader["prodname"].ToString();
                        L_Koreaname.Text = m_reader["koreaname"].ToString();
                        // The image is awaited while the reader is still open, so the connection
                        // stays in use until every row's image has loaded.
                        I_Img.Source = await Common_Data.Get_Image(m_reader["shape"].ToString());
                        L_Barcode.Text = Common_Data.Selected_Barcode;
                    }
                }
                // Success resets the shared retry counter, so the next failure anywhere starts
                // counting from zero.
                Common_Data.RetryCnt = 0;
                conn.Close();
            }
            catch (Exception e)
            {
                // The counter is shared with Insert_Clicked. Starting from 0, each failure adds
                // one and calls Get_Data again, so the failure that finds RetryCnt at 11 is the
                // twelfth attempt and switches to ErrorPage.
                if (Common_Data.RetryCnt > 10)
                {
                    conn.Close();
                    Common_Data.RetryCnt = 0;
                    Console.WriteLine("err : " + e.ToString());
                    bool l_Network = Common_Data.Network_Check();
                    // Replacing MainPage discards the whole navigation stack. Single quotes in the
                    // error text become spaces before it is passed on.
                    Application.Current.MainPage = new NavigationPage(new ErrorPage(l_Network, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, e.ToString().Replace("'", " ")));
                    return;
                }

                conn.Close();
                Common_Data.RetryCnt++;
                // The retry is not awaited, so this call returns at once while the new attempt
                // runs.
                Get_Data();
                return;
            }
        }

        /// <summary>
        /// Validates the entry that raised the event and recomputes the total in L_Q. A non-numeric
        /// value is cleared with an alert and its entry is refocused. When the sender holds a valid
        /// number, every non-empty entry is parsed again. Otherwise only empty entries reset their
        /// value to 0, and filled ones keep their last parsed value.
        /// </summary>
        public void Check_Entry(object sender)
        {
            bool IsNum = false;
            if (!String.IsNullOrEmpty(((Entry)sender).Text))
            {
                if (!(Int32.TryParse(((Entry)sender).Text, out _)))
                {
                    DependencyService.Get<IMessage>().ShortAlert("올바른 숫자를 입력해주세요.");
                    ((Entry)sender).Text = string.Empty;
                    ((Entry)sender).Focus();
                }
                else
                {
                    IsNum = true;
                }
            }

            if (IsNum)
            {
                if (!String.IsNullOrEmpty(E_Box.Text))
                {
                    e_box = Int32.Parse(E_Box.Text);
                }
                if (!String.IsNullOrEmpty(E_BoxBulk.Text))
                {
                    e_boxbulk = Int32.Parse(E_BoxBulk.Text);
                }
                if (!String.IsNullOrEmpty(E_Bulk.Text))
                {
                    e_bulk = Int32.Parse(E_Bulk.Text);
                }
            }
            else
            {
                if (String.IsNullOrEmpty(E_Box.Text))
                {
                    e_box = 0;
                }
                if (String.IsNullOrEmpty(E_BoxBulk.Text))
                {
                    e_boxbulk = 0;
                }
                if (String.IsNullOrEmpty(E_Bulk.Text))
                {
                    e_bulk = 0;
                }
            }
            // For example, 3 boxes of 12 plus 5 loose gives 3 * 12 + 5 = 41. A box count without a
            // per-box count multiplies by 0, so only the loose count remains; ValidityCheck
            // rejects that case before insert.
            sum_all = (e_box * e_boxbulk) + e_bulk;
            L_Q.Text = sum_all.ToString();
        }

        /// <summary>
        /// Both handlers route to Check_Entry, so L_Q is refreshed when an entry loses focus or its
        /// input is completed.
        /// </summary>
        public void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            Check_Entry(sender);
        }

        private void E_Box_Completed(object sender, EventArgs e)
        {            
            Check_Entry(sender);            
        }       

        /// <summary>
        /// Returns true only when the entries form a usable quantity, otherwise showing one alert
        /// for the first failed check. The checks run in this order: all three entries empty, box
        /// count without per-box count, per-box count without box count, total of 0, empty total.
        /// It reads L_Q, so it relies on Check_Entry having run after the last edit.
        /// </summary>
        public bool ValidityCheck()
        {
            bool l_return = false;

            if (String.IsNullOrEmpty(E_Box.Text) && String.IsNullOrEmpty(E_BoxBulk.Text) && String.IsNullOrEmpty(E_Bulk.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("수량을 입력해주세요.");
                E_Box.Focus();
            }
            else if(!String.IsNullOrEmpty(E_Box.Text) && String.IsNullOrEmpty(E_BoxBulk.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("박스 입수량을 입력해주세요.");
                E_BoxBulk.Focus();
            }
            else if (String.IsNullOrEmpty(E_Box.Text) && !String.IsNullOrEmpty(E_BoxBulk.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("박스 수량을 입력해주세요.");
                E_Box.Focus();
            }
            else if (L_Q.Text.Equals("0"))
            {
                DependencyService.Get<IMessage>().ShortAlert("수량이 0입니다. (수량 0 입력불가)");
            }
            else if (String.IsNullOrEmpty(L_Q.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("수량을 입력하세요");
            }
            else
            {
                l_return = true;
            }

            return l_return;
        }

        /// <summary>
        /// Inserts the L_Q total for the shown product, then either closes the page or resets the
        /// entries for another scan. The button is disabled and the spinner started first, so a
        /// second tap on it cannot start another insert while this one runs.
        /// </summary>
        private async void Insert_Clicked(object sender, EventArgs e)
        {
            ((Button)sender).IsEnabled = false;

            // The caption decides the step after a successful insert: 완료 pops the page, and any
            // other caption clears the entries and opens ScanPage.
            string b_name = ((Button)sender).Text;
            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Data.Delay_msec);


            string sql = string.Empty;
            // When no product code is shown, nothing is inserted and the page is popped.
            if (!String.IsNullOrEmpty(L_Prodcode.Text))
            {
                if (Common_Data.Selected_Num.ToString().Substring(0, 1) == "3")
                {
                    // Round 3 stores the quantity in q3 with q1 and q2 set to 0, and records the
                    // same user in all three user columns.
                    sql = "INSERT INTO seni_inven_3(location, prodcode, q1, user1, q2, user2, q3, user3, warehouse) " +
                                    "VALUES(@location, @prodcode, 0, @user, 0, @user, @quantity, @user, @warehouse)";
                }
                else
                {
                    // Rounds other than 3 keep the full Selected_Num in num_gb, so those rounds
                    // share one table.
                    sql = "INSERT INTO seni_inven_1_2(num_gb, location, prodcode, quantity, user, warehouse) VALUES(@num_gb, @location, @prodcode, @quantity, @user, @warehouse)";
                }

                // When validation fails while l_BComple is true, neither branch runs: the
                // ValidityCheck alert is the only feedback, and the button is re-enabled below.
                if (ValidityCheck() && l_BComple == true) //정상 완료
                {


                    MySqlConnection conn = new MySqlConnection(Common_Data.connStr);
                    bool l_Inserted = false;

                    try
                    {
                        conn.Open();
                        MySqlCommand m_cmd = new MySqlCommand(sql, conn);
                        m_cmd.Parameters.AddWithValue("@num_gb", Common_Data.Selected_Num.ToString());
                        m_cmd.Parameters.AddWithValue("@location", Common_Data.Selected_Location);
                        m_cmd.Parameters.AddWithValue("@prodcode", L_Prodcode.Text);
                        m_cmd.Parameters.AddWithValue("@quantity", L_Q.Text);
                        m_cmd.Parameters.AddWithValue("@user", Common_Data.Uid);
                        m_cmd.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);
                        m_cmd.ExecuteReader();
                        // Set right after the insert, so an exception from logging or navigation
                        // goes to ErrorPage instead of retrying, which would insert the same row
                        // again.
                        l_Inserted = true;

                        LogActivity.Log("INSERT", "seni_inven_", Common_Data.Selected_Num, Common_Data.Selected_Location, L_Prodcode.Text, L_Q.Text);
                        Device.BeginInvokeOnMainThread(() => DependencyService.Get<IMessage>().ShortAlert("완료했습니다."));
                        if (b_name.Equals("완료"))
                        {
                            Common_Data.Selected_Barcode = "";
                            Common_Data.Search_Barcode = string.Empty;                            
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            // Clearing the entries does not by itself reset the total, so the
                            // parsed values and L_Q are zeroed too, and the next product starts
                            // from 0.
                            this.E_Box.Text = string.Empty;
                            this.E_BoxBulk.Text = string.Empty;
                            this.E_Bulk.Text = string.Empty;

                            e_box = 0;
                            e_boxbulk = 0;
                            e_bulk = 0;
                            sum_all = 0;

                            L_Q.Text = "0";
                            
                            await Navigation.PushAsync(new CommonPage.ScanPage());
                        }                        

                        Common_Data.RetryCnt = 0;
                        conn.Close();
                    }
                    catch (Exception ee)
                    {
                        // Retries share RetryCnt with Get_Data. A retry calls this handler again
                        // with the same button and returns, leaving that call to re-enable the
                        // button.
                        if (Common_Data.RetryCnt > 10 || l_Inserted)
                        {
                            conn.Close();
                            Common_Data.RetryCnt = 0;
                            Console.WriteLine("err : " + ee.ToString());
                            bool l_Network = Common_Data.Network_Check();
                            Application.Current.MainPage = new NavigationPage(new ErrorPage(l_Network, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ee.ToString().Replace("'", " ")));
                        }
                        else
                        {
                            conn.Close();
                            Common_Data.RetryCnt++;
                            Insert_Clicked(sender, e);
                            return;
                        }
                    }
                }
                else if (l_BComple == false) //해당 위치가 완료
                {
                    // Three Delay_1sec waits run before the alert, and the button stays disabled
                    // meanwhile.
                    await Task.Delay(Common_Data.Delay_1sec);
                    await Task.Delay(Common_Data.Delay_1sec);
                    await Task.Delay(Common_Data.Delay_1sec);
                    DependencyService.Get<IMessage>().ShortAlert("완료된 주소 입니다.");
                }

                ((Button)sender).IsEnabled = true;
                activityIndicator.IsRunning = false;
            }
            else
            {
                // This path pops the page without re-enabling the button or stopping the spinner.
                Device.BeginInvokeOnMainThread(() => DependencyService.Get<IMessage>().ShortAlert("품목코드를 확인하세요."));
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Clears Selected_Barcode before popping, so the next Insert_Inven does not start with
        /// this barcode. Returning true stops the default back handling, so the pop here is the
        /// only one.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Common_Data.Selected_Barcode = "";
            Navigation.PopAsync();

            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Runs each time the page is shown, including on return from the ScanPage pushed by
        /// Insert_Clicked, and reloads the product for the current Selected_Barcode. An empty or
        /// invalid barcode closes the page with an alert. For round 3, Inven_1_2_check must also
        /// return "0"; any other result is shown as the message. Errors here go straight to
        /// ErrorPage without retrying.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            string l_str = string.Empty;
            // Search_Barcode mirrors Selected_Barcode, and Insert_Clicked clears both when 완료
            // finishes.
            Common_Data.Search_Barcode = Common_Data.Selected_Barcode;
            try
            {
                if (!String.IsNullOrEmpty(Common_Data.Search_Barcode))
                {
                    if (Common_Data.Check_Barcode(Common_Data.Search_Barcode))
                    {
                        if (Common_Data.Selected_Num.ToString().Substring(0, 1).Equals("3"))
                        {


                            l_str = Common_Data.Inven_1_2_check(Common_Data.Selected_Barcode);
                            if (!l_str.Equals("0"))
                            {
                                Device.BeginInvokeOnMainThread(() => DependencyService.Get<IMessage>().ShortAlert(l_str));
                                Common_Data.Selected_Barcode = "";
                                await Navigation.PopAsync();
                                return;
                            }
                        }

                        Get_Data();

                        // Focus is set after a 50 ms wait on the main thread, putting the cursor
                        // in the loose count entry once the page is shown.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Task.Delay(50);
                            E_Bulk.Focus();
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => DependencyService.Get<IMessage>().ShortAlert("올바른 품목바코드가 아닙니다."));
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => DependencyService.Get<IMessage>().ShortAlert("바코드가 선택되지 않았습니다."));
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ee)            // DB 접속 에러 발생한 경우 처리할 내용
            {
                Console.WriteLine("err : " + ee.ToString());
                bool l_Network = Common_Data.Network_Check();
                Application.Current.MainPage = new NavigationPage(new ErrorPage(l_Network, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ee.ToString().Replace("'", " ")));
            }

        }
    }
}

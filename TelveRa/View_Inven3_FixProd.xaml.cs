/*
 * Shows one stock-count row (location plus barcode) for the current count round and records the
 * confirmed quantity for it. The round comes from Common_Data.Selected_Num, whose first digit
 * picks the colour and title; 3 and 31 are third-round variants, 4 and 41 fourth-round ones.
 * make_page arranges the grid for the round, Get_Data fills the labels from seni_inven_3 joined to
 * c_product (and seni_inven_4 in round 4), and B_OK_Clicked validates the entry, then Set_Data
 * writes it back. Set_Data keys its update on L_Prodcode, so it depends on Get_Data having filled
 * that label first. Both database methods share the static Common_Data.RetryCnt to retry
 * themselves recursively.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using MySqlConnector;

namespace TelveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_Inven3_FixProd : ContentPage
    {
        int e_box, e_boxbulk, e_bulk;
        int sum_all;

        /// <summary>
        /// l_loc and l_barcode are stored in labels because Get_Data later reads L_Loc.Text and
        /// L_Barcode.Text as its query keys.
        /// </summary>
        public View_Inven3_FixProd(string l_loc, string l_barcode)
        {
            InitializeComponent();

            // Only the first digit of the round is used, so for round 41 this looks up the
            // application resource "ButColor4", the same as round 4.
            Resources["DynamicColor"] = Application.Current.Resources[$"ButColor{Common_Data.Selected_Num.ToString().Substring(0, 1)}"];

            // The title uses the same first digit, so rounds 3 and 31 show the same heading.
            L_Title.Text = $"{Common_Data.Selected_Num.ToString().Substring(0, 1)} 차 품목 확정";
            L_Loc.Text = l_loc;
            L_Barcode.Text = l_barcode;
        }
        /// <summary>
        /// Loads the row for this location and barcode in the selected warehouse and fills the
        /// comparison labels according to the round. Its result is only visible through the page's
        /// labels and the L_Prodcode value that Set_Data later relies on.
        /// </summary>
        public async void Get_Data()
        {
            string query = string.Empty;
            // The inner select restricts seni_inven_3 to the selected warehouse before the left
            // join to c_product; location and barcode are then filtered on the joined rows, so a
            // row whose product is missing from c_product has a null barcode and cannot match.
            query = $"SELECT idx, location, q1,q2,q3,user1,user2,user3,prodname, " +
                $"b.barcode, b.prodcode, b.brand, b.maincategory, b.speccode, b.koreaname, b.shape, " +
                $"a.q4, a.user4 " +
                $"FROM(" +
                $"SELECT idx, location, prodcode, q1, user1, q2, user2, q3, user3, wdate, q4, USER4 FROM seni_inven_3 WHERE warehouse = @warehouse)a " +
                $"LEFT JOIN c_product b ON a.prodcode = b.prodcode WHERE location = @location AND barcode = @barcode ";

            MySqlConnection conn = new MySqlConnection(Common_Data.connStr);   // 틀
            // A second connection is needed because the first one still has rdr open while the
            // round-4 branch runs its extra query, and a MySQL connection allows only one open
            // reader at a time.
            MySqlConnection conn2 = new MySqlConnection(Common_Data.connStr);   // 틀
            try
            {
                conn.Open();    // 공간 확인, 공간 열기

                MySqlCommand cmd = new MySqlCommand(query, conn);    // 공간에 있는 문 열기
                cmd.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);
                cmd.Parameters.AddWithValue("@location", L_Loc.Text);
                cmd.Parameters.AddWithValue("@barcode", L_Barcode.Text);
                MySqlDataReader rdr = cmd.ExecuteReader(); // 데이터 읽어오기

                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        // Column 0 of row 2 always starts with the first-round count; rounds 4 and
                        // 41 overwrite it below with the system quantity.
                        L_R2C0Q.Text = rdr["q1"].ToString();
                        L_R2C0W.Text = rdr["user1"].ToString();

                        switch (Common_Data.Selected_Num)
                        {
                            case 3:
                                // In round 3 an existing third count means the item is finished,
                                // so the page shows an alert, hides the OK button, resets the
                                // retry counter and stops reading.
                                if (String.IsNullOrEmpty(rdr["q3"].ToString()))
                                {
                                    L_R2C1Q.Text = rdr["q2"].ToString();
                                    L_R2C1W.Text = rdr["user2"].ToString();
                                }
                                else
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("작업이 완료된 품목입니다.");
                                    B_OK.IsVisible = false;
                                    Common_Data.RetryCnt = 0;
                                    conn.Close();
                                    return;
                                }
                                break;
                            // Round 31 shows the second and third counts side by side so the user
                            // can compare them before confirming a new value.
                            case 31:
                                L_R2C1Q.Text = rdr["q2"].ToString();
                                L_R2C1W.Text = rdr["user2"].ToString();

                                L_R2C2Q.Text = rdr["q3"].ToString();
                                L_R2C2W.Text = rdr["user3"].ToString();
                                break;
                            case 4:
                            // Rounds 4 and 41 put all four earlier counts in row 3, then reuse row
                            // 2 for the per-product totals from seni_inven_4.
                            case 41:
                                F_R3C0.IsVisible = true;
                                L_R3C0Q.Text = rdr["q1"].ToString();
                                L_R3C0W.Text = rdr["user1"].ToString();
                                F_R3C1.IsVisible = true;
                                L_R3C1Q.Text = rdr["q2"].ToString();
                                L_R3C1W.Text = rdr["user2"].ToString();
                                F_R3C2.IsVisible = true;
                                L_R3C2Q.Text = rdr["q3"].ToString();
                                L_R3C2W.Text = rdr["user3"].ToString();
                                F_R3C3.IsVisible = true;
                                L_R3C3Q.Text = rdr["q4"].ToString();
                                L_R3C3W.Text = rdr["user4"].ToString();
                                // conn2 is opened once per row read from rdr and closed after its
                                // reader is drained, so it can be reopened for the next row.
                                conn2.Open();
                                MySqlCommand cmd2 = new MySqlCommand("SELECT * FROM seni_inven_4 WHERE prodcode = @prodcode AND warehouse = @warehouse ", conn2);
                                cmd2.Parameters.AddWithValue("@prodcode", rdr["prodcode"].ToString());
                                cmd2.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);
                                MySqlDataReader rdr2 = cmd2.ExecuteReader();
                                if (rdr2.HasRows)
                                {
                                    while (rdr2.Read())
                                    {
                                        // Row 2 becomes system quantity, the q3 column of
                                        // seni_inven_4, and def4, which Set_Data keeps as the
                                        // system quantity minus the summed fourth-round counts.
                                        L_R2C0Q.Text = rdr2["systemq"].ToString();

                                        L_R2C1Q.Text = rdr2["q3"].ToString();
                                        L_R2C2Q.Text = rdr2["def4"].ToString();
                                    }
                                }
                                conn2.Close();
                                break;
                        }

                        L_Brand.Text = rdr["brand"].ToString();
                        L_Maincategory.Text = rdr["maincategory"].ToString();
                        L_Prodcode.Text = rdr["prodcode"].ToString();
                        L_Barcode.Text = rdr["barcode"].ToString();
                        L_Speccode.Text = rdr["speccode"].ToString();
                        L_Prodname.Text = rdr["prodname"].ToString();
                        L_Koreaname.Text = rdr["koreaname"].ToString();
                        // The image lookup is awaited inside the read loop, so each row waits for
                        // its image before the next row is read.
                        I_Img.Source = await Common_Data.Get_Image(rdr["shape"].ToString());
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("데이터가 없습니다.");
                }

                // Resetting the shared counter after a successful pass keeps a later failure from
                // starting with retries already used up.
                Common_Data.RetryCnt = 0;
                conn.Close();    // 공간 닫기   
            }
            catch (Exception err)
            {
                // conn2 is closed first because the failure may have happened while the round-4
                // query had it open.
                conn2.Close();
                // Starting from zero, failures at counts 0 to 10 each retry, so there are 11
                // retries; the twelfth failure (count 11) replaces the main page with the error
                // page.
                if (Common_Data.RetryCnt > 10)
                {
                    conn.Close();
                    Common_Data.RetryCnt = 0;

                    Console.WriteLine("err : " + err.ToString());

                    bool network = Common_Data.Network_Check();
                    // The error page receives the network-check result, the reflected type and
                    // method name, and the exception text with single quotes turned into spaces.
                    Application.Current.MainPage = new NavigationPage(new ErrorPage(network, $"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}", err.ToString().Replace("'", " ")));
                }
                else
                {
                    conn.Close();

                    Common_Data.RetryCnt += 1;
                    // The retry is not awaited, so this call returns while the new attempt runs on
                    // its own.
                    Get_Data();
                }
            }
        }

        /// <summary>
        /// Writes set_str as the current round's confirmed count for this product, location and
        /// warehouse, and in round 4 recomputes the product's shortage in seni_inven_4.
        /// </summary>
        public void Set_Data(string set_str)
        {
            string query = string.Empty;

            // Rounds 3 and 31 write the q3 and USER3 columns and rounds 4 and 41 write q4 and
            // USER4, each together with the current user's Uid.
            switch (Common_Data.Selected_Num)
            {
                case 3:
                case 31:
                    query = $"UPDATE seni_inven_3 SET q3 = @set_str, USER3 = @uid  WHERE prodcode = @prodcode AND location = @location AND warehouse = @warehouse ";
                    break;
                case 4:
                case 41:
                    query = $"UPDATE seni_inven_3 SET q4 = @set_str, USER4 = @uid  WHERE prodcode = @prodcode AND location = @location AND warehouse = @warehouse ";
                    break;
            }

            MySqlConnection conn = new MySqlConnection(Common_Data.connStr);   // 틀

            try
            {
                conn.Open();    // 공간 확인, 공간 열기

                MySqlCommand cmd = new MySqlCommand(query, conn);    // 공간에 있는 문 열기
                cmd.Parameters.AddWithValue("@set_str", set_str);
                cmd.Parameters.AddWithValue("@uid", Common_Data.Uid);
                cmd.Parameters.AddWithValue("@prodcode", L_Prodcode.Text);
                cmd.Parameters.AddWithValue("@location", L_Loc.Text);
                cmd.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);
                MySqlDataReader rdr = cmd.ExecuteReader(); // 데이터 읽어오기


                // The log call runs after the update has been sent, so it records the table,
                // round, location, product and value that were written.
                LogActivity.Log("UPDATE", "seni_inven_3", Common_Data.Selected_Num, L_Loc.Text, L_Prodcode.Text, set_str);

                if (Common_Data.Selected_Num.Equals(4) || Common_Data.Selected_Num.Equals(41))
                {
                    // The first reader must be closed before conn can run the second command.
                    rdr.Close();
                    // def4 is systemq minus the sum of q4 over every location of this product in
                    // the warehouse, with null counts taken as 0, and def4cost multiplies that gap
                    // by the product's price; for example systemq 100 with counts of 40 and 55
                    // gives def4 5, and a price of 1200 gives def4cost 6000.
                    query = $"UPDATE seni_inven_4 SET user = @uid, def4 = systemq - (SELECT SUM(IFNULL(q4, 0)) FROM seni_inven_3 WHERE prodcode = @prodcode AND warehouse = @warehouse), " +
                          $"def4cost = (SELECT price FROM c_product WHERE prodcode = @prodcode) * (systemq - (SELECT SUM(IFNULL(q4, 0)) FROM seni_inven_3 WHERE prodcode = @prodcode AND warehouse = @warehouse)) WHERE prodcode = @prodcode AND warehouse = @warehouse ";
                    cmd = new MySqlCommand(query, conn);    // 공간에 있는 문 열기
                    cmd.Parameters.AddWithValue("@uid", Common_Data.Uid);
                    cmd.Parameters.AddWithValue("@prodcode", L_Prodcode.Text);
                    cmd.Parameters.AddWithValue("@warehouse", Common_Data.SelectedWH_Name);
                    rdr = cmd.ExecuteReader(); // 데이터 읽어오기

                    LogActivity.Log("UPDATE", "seni_inven_4", Common_Data.Selected_Num, L_Loc.Text, L_Prodcode.Text, set_str);
                }

                // As in Get_Data, the shared retry counter is cleared only once every statement
                // has run.
                Common_Data.RetryCnt = 0;
                conn.Close();

            }
            catch (Exception err)
            {
                // Uses the same 11-retry limit as Get_Data; a retry reruns the whole method,
                // including the first update.
                if (Common_Data.RetryCnt > 10)
                {
                    conn.Close();
                    Common_Data.RetryCnt = 0;

                    Console.WriteLine("err : " + err.ToString());
                    bool network = Common_Data.Network_Check();
                    Application.Current.MainPage = new NavigationPage(new ErrorPage(network, $"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}", err.ToString().Replace("'", " ")));
                }
                else
                {
                    conn.Close();

                    Common_Data.RetryCnt += 1;
                    Set_Data(set_str);
                }
            }
        }

        /// <summary>
        /// Runs only when ValidityCheck passes, asks for confirmation as the round requires, then
        /// saves the parsed number and closes the page.
        /// </summary>
        async void B_OK_Clicked(System.Object sender, System.EventArgs e)
        {
            bool isValid = false;
            int l_int = 0;

            if (ValidityCheck())
            {
                switch (Common_Data.Selected_Num)
                {
                    case 3:
                    case 31:
                        // The value saved is the parsed integer, not the raw text, so an entry
                        // such as "007" is stored as "7"; text that does not parse leaves isValid
                        // false and nothing is saved.
                        if (Int32.TryParse(L_Q.Text, out l_int))
                        {
                            // When a third count already exists, the dialog shows the old and new
                            // figures and saving depends on the user's choice.
                            if (!String.IsNullOrEmpty(L_R2C2Q.Text) && !String.IsNullOrEmpty(L_Q.Text))
                            {
                                isValid = await DisplayAlert(Common_Data.GetAppName, "3차 확정 수량 " + L_R2C2Q.Text + " 개를 " + L_Q.Text + " 개로 입력합니다. \r\n확정하시겠습니까?", "확정", "취소");

                            }
                            else if (String.IsNullOrEmpty(L_R2C2Q.Text) && !String.IsNullOrEmpty(L_Q.Text))
                            {
                                // With no earlier third count, the entry is accepted without a
                                // confirmation dialog.
                                isValid = true;
                            }
                        }
                        break;
                    case 4:
                    case 41:
                        // Fourth-round entries always go through a confirmation dialog that shows
                        // the new quantity.
                        if (Int32.TryParse(L_Q.Text, out l_int) && !String.IsNullOrEmpty(L_Q.Text))
                        {
                            isValid = await DisplayAlert(Common_Data.GetAppName, "4차 확정 수량 " + L_Q.Text + " 개로 입력합니다. \r\n확정하시겠습니까?", "확정", "취소");
                        }
                        break;
                }

                if (isValid)
                {
                    // Set_Data is synchronous, so the page is popped only after the update and any
                    // retries or error page have run.
                    Set_Data(l_int.ToString());
                    await Navigation.PopAsync();
                }
            }
        }

        /// <summary>
        /// Lays out the grid for the current round, hiding every count frame first so that only the
        /// frames of the selected round are left visible.
        /// </summary>
        public void make_page()
        {
            // All eight frames are reset here, so anything Get_Data made visible is hidden again
            // if this method runs after it.
            F_R2C0.IsVisible = false;
            F_R2C1.IsVisible = false;
            F_R2C2.IsVisible = false;
            F_R2C3.IsVisible = false;
            F_R3C0.IsVisible = false;
            F_R3C1.IsVisible = false;
            F_R3C2.IsVisible = false;
            F_R3C3.IsVisible = false;

            switch (Common_Data.Selected_Num)
            {
                // Round 3 shows two tall frames for rounds 1 and 2, and the OK button spans
                // columns 2 and 3 in the space a third frame would take.
                case 3:
                    B_OK.SetValue(Grid.RowSpanProperty, 2);
                    B_OK.SetValue(Grid.ColumnProperty, 2);
                    B_OK.SetValue(Grid.ColumnSpanProperty, 2);

                    F_R2C0.IsVisible = true;
                    F_R2C0.SetValue(Grid.RowSpanProperty, 2);
                    L_R2C0.Text = "1차";
                    L_R2C0Q.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));

                    F_R2C1.IsVisible = true;
                    F_R2C1.SetValue(Grid.RowSpanProperty, 2);
                    L_R2C1.Text = "2차";
                    L_R2C1Q.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                    break;
                // Round 31 adds the third-round frame, so the OK button shrinks to column 3 alone.
                case 31:     // 조사 3차
                    B_OK.SetValue(Grid.RowSpanProperty, 2);
                    B_OK.SetValue(Grid.ColumnProperty, 3);
                    B_OK.SetValue(Grid.ColumnSpanProperty, 1);

                    F_R2C0.IsVisible = true;
                    F_R2C0.SetValue(Grid.RowSpanProperty, 2);
                    L_R2C0.Text = "1차";
                    L_R2C0Q.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));

                    F_R2C1.IsVisible = true;
                    F_R2C1.SetValue(Grid.RowSpanProperty, 2);
                    L_R2C1.Text = "2차";
                    L_R2C1Q.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));

                    F_R2C2.IsVisible = true;
                    F_R2C2.SetValue(Grid.RowSpanProperty, 2);
                    L_R2C2.Text = "3차";
                    L_R2C2Q.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                    break;
                // Round 4 turns row 2 into a summary of system quantity, total counted and their
                // difference, on grey backgrounds with white text.
                case 4:     // 조사 4차
                    F_R2C0.IsVisible = true;
                    F_R2C0.BackgroundColor = Color.Gray;
                    F_R2C1.IsVisible = true;
                    F_R2C1.BackgroundColor = Color.DarkGray;
                    F_R2C2.IsVisible = true;
                    F_R2C2.BackgroundColor = Color.Gray;

                    B_OK.IsVisible = true;
                    B_OK.SetValue(Grid.RowProperty, 2);
                    B_OK.SetValue(Grid.RowSpanProperty, 2);
                    B_OK.SetValue(Grid.ColumnProperty, 3);
                    B_OK.SetValue(Grid.ColumnSpanProperty, 1);

                    F_R3C0.IsVisible = true;
                    F_R3C1.IsVisible = true;
                    F_R3C2.IsVisible = true;

                    F_LQ.IsVisible = true;
                    F_LQ.BackgroundColor = Color.LightPink;

                    L_R2C0.Text = "전산";
                    L_R2C0.TextColor = Color.White;
                    L_R2C0Q.TextColor = Color.White;
                    L_R2C1.Text = "실사전체-클릭";
                    L_R2C1.TextColor = Color.White;
                    L_R2C1Q.TextColor = Color.White;
                    L_R2C2.Text = "전산-실사총";
                    L_R2C2.TextColor = Color.White;
                    L_R2C2Q.TextColor = Color.White;

                    // The worker-name labels are hidden because the row 2 summary values are
                    // per-product totals rather than one person's count.
                    L_R2C0W.IsVisible = false;
                    L_R2C1W.IsVisible = false;
                    L_R2C2W.IsVisible = false;

                    L_R3C0.Text = "1차";
                    L_R3C1.Text = "2차";
                    L_R3C2.Text = "3차";

                    // Round 4 hides the fourth-round column in row 3, while Get_Data shows it
                    // again for round 4, so whichever of the two runs last decides whether it
                    // appears.
                    F_R3C3.IsVisible = false;
                    break;
                // Round 41 matches round 4 except that the fourth-round column in row 3 stays
                // visible and labelled.
                case 41:     // 조사 4차
                    F_R2C0.IsVisible = true;
                    F_R2C0.BackgroundColor = Color.Gray;
                    F_R2C1.IsVisible = true;
                    F_R2C1.BackgroundColor = Color.DarkGray;
                    F_R2C2.IsVisible = true;
                    F_R2C2.BackgroundColor = Color.Gray;

                    B_OK.IsVisible = true;
                    B_OK.SetValue(Grid.RowProperty, 2);
                    // The OK button spans one row here instead of two, so it does not overlap the
                    // fourth-round column that round 41 keeps visible.
                    B_OK.SetValue(Grid.RowSpanProperty, 1);
                    B_OK.SetValue(Grid.ColumnProperty, 3);
                    B_OK.SetValue(Grid.ColumnSpanProperty, 1);

                    F_R3C0.IsVisible = true;
                    F_R3C1.IsVisible = true;
                    F_R3C2.IsVisible = true;
                    F_R3C3.IsVisible = true;

                    F_LQ.IsVisible = true;
                    F_LQ.BackgroundColor = Color.LightPink;

                    L_R2C0.Text = "전산";
                    L_R2C0.TextColor = Color.White;
                    L_R2C0Q.TextColor = Color.White;
                    L_R2C1.Text = "실사전체-클릭";
                    L_R2C1.TextColor = Color.White;
                    L_R2C1Q.TextColor = Color.White;
                    L_R2C2.Text = "전산-실사총";
                    L_R2C2.TextColor = Color.White;
                    L_R2C2Q.TextColor = Color.White;

                    L_R2C0W.IsVisible = false;
                    L_R2C1W.IsVisible = false;
                    L_R2C2W.IsVisible = false;

                    L_R3C0.Text = "1차";
                    L_R3C1.Text = "2차";
                    L_R3C2.Text = "3차";
                    L_R3C3.Text = "4차";
                    break;
            }
        }
    }
}

/*
 * Edits the stored quantity of one inventory row identified by its idx. The constructor sets the
 * colour and title from Common_Data's selection, then calls Get_Data, which reads the row joined
 * with product details into the labels and clears the complete flag when the location is marked
 * finished. The three entries feed Check_Entry, which recomputes the total shown in L_Q.
 * Update_Clicked validates and then writes L_Q.Text to the table chosen by the first digit of
 * Selected_Num. Both database methods share Common_Data.RetryCnt: they retry by calling themselves
 * and show ErrorPage once the count passes 10.
 */
using MySqlConnector;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveRa
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class Update_Inven : ContentPage
  {
    public int Index;

    /// <summary>
    /// Last parsed box count, per-box count and loose count. Check_Entry keeps them between calls
    /// and combines them into sum_all.
    /// </summary>
    int e_box;
    int e_boxbulk;
    int e_bulk;
    int sum_all;
    /// <summary>
    /// Stays true unless Get_Data reads a complete value of "1". While it is false, Update_Clicked
    /// refuses to write.
    /// </summary>
    public bool complete = true;

    public Update_Inven(int p_idx)
    {
      InitializeComponent();

      // The resource key uses the first digit of Selected_Num, so a Selected_Num starting with 2
      // picks ButColor2.
      this.Resources["DynamicColor"] = Application.Current.Resources["ButColor" + Common_Data.Selected_Num.ToString().Substring(0, 1)];

      L_Title.Text = Common_Data.Selected_Num.ToString().Substring(0, 1) + "차 - " + Common_Data.Selected_Location + " 품목 수정";
      L_Loc.Text = Common_Data.Selected_Location.ToString();
      Index = p_idx;
      Get_Data();
    }

    public async void Get_Data()
    {
      var query = string.Empty;

      // A leading 3 selects seni_inven_3 and its q3 column. That branch returns a literal '0' as
      // complete, so rows read this way never lock the page.
      if (Common_Data.Selected_Num.ToString().Substring(0, 1) == "3")
      {
        query = "SELECT a.q3 as quantity, a.prodcode, b.prodname, b.maincategory, b.brand, b.barcode, b.speccode, b.shape, b.koreaname, '0' as complete " +
                "FROM (SELECT prodcode, q3 FROM seni_inven_3 WHERE idx = @idx ) a " +
                "LEFT JOIN c_product b " +
                "ON a.prodcode = b.prodcode ";
      }
      else
      {
        // The whole Selected_Num is appended to the column name. For example, Selected_Num 1 reads
        // c.complete1 from the location joined via a.location.
        query = "SELECT a.quantity, a.prodcode, b.prodname, b.maincategory, b.brand, b.barcode, b.speccode, b.shape, b.koreaname, c.complete" + Common_Data.Selected_Num.ToString() + " as complete " +
                "FROM (SELECT prodcode, quantity, location FROM seni_inven_1_2 WHERE idx = @idx ) a " +
                "LEFT JOIN c_product b " +
                "ON a.prodcode = b.prodcode " +
                "LEFT JOIN c_mainlocation c ON a.location = c.location ";

      }

      MySqlConnection conn = new MySqlConnection(Common_Data.connStr);

      try
      {
        conn.Open();

        MySqlCommand cmd = new MySqlCommand(query, conn);
        cmd.Parameters.AddWithValue("@idx", Index);
        MySqlDataReader reader = cmd.ExecuteReader();

        if (reader.HasRows)
        {
          Common_Data.Selected_Barcode = Common_Data.Search_Barcode;
          // Each returned row overwrites the labels, so if several rows match, the last one stays
          // shown.
          while (reader.Read())
          {
            L_CurrentQ.Text = reader["quantity"].ToString();
            L_Brand.Text = reader["brand"].ToString();
            L_Maincategory.Text = reader["maincategory"].ToString();
            L_Prodcode.Text = reader["prodcode"].ToString();
            L_Speccode.Text = reader["speccode"].ToString();
            L_Prodname.Text = reader["prodname"].ToString();
            L_Koreaname.Text = reader["koreaname"].ToString();
            I_Img.Source = await Common_Data.Get_Image(reader["shape"].ToString());
            L_Barcode.Text = reader["barcode"].ToString();

            if (reader["complete"].ToString().Equals("1"))
            {
              complete = false;
            }
          }
        }

        Common_Data.RetryCnt = 0;
        conn.Close();
      }
      catch (Exception ex)
      {
        // With RetryCnt starting at 0, failures raise it to 11 across eleven retries. A twelfth
        // failure takes this branch and replaces the whole navigation stack with ErrorPage.
        if (Common_Data.RetryCnt > 10)
        {
          conn.Close();
          Common_Data.RetryCnt = 0;
          Console.WriteLine("err : " + ex.ToString());
          bool check = Common_Data.Network_Check();
          Application.Current.MainPage = new NavigationPage(new ErrorPage(check, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name
                                                                              , ex.ToString().Replace("'", " "), null, null));
        }

        else
        {
          conn.Close();
          Common_Data.RetryCnt += 1;
          // Retries recursively without awaiting. The count is shared through Common_Data, so a
          // success anywhere resets it for both methods.
          Get_Data();
        }

      }
    }
    public void Entry_Unfocused(object sender, FocusEventArgs e)
    {
      Check_Entry(sender);
    }

    private void E_Box_Completed(object sender, EventArgs e)
    {
      Check_Entry(sender);
    }

    /// <summary>
    /// Handles both unfocus and Completed for any of the three entries. A non-numeric sender is
    /// cleared and refocused, and only a valid sender causes the non-empty fields to be reparsed.
    /// </summary>
    public void Check_Entry(object sender)
    {
      bool valid = false;

      if (!string.IsNullOrEmpty(((Entry)sender).Text))
      {
        if (Int32.TryParse(((Entry)sender).Text, out _) == false)
        {
          DependencyService.Get<IMessage>().ShortAlert("올바른 숫자를 입력해주세요.");
          ((Entry)sender).Text = string.Empty;
          ((Entry)sender).Focus();
        }
        else
        {
          valid = true;
        }
      }

      if (valid)
      {
        if (!string.IsNullOrEmpty(E_Box.Text))
        {
          e_box = int.Parse(E_Box.Text);
        }
        if (!string.IsNullOrEmpty(E_BoxBulk.Text))
        {
          e_boxbulk = int.Parse(E_BoxBulk.Text);
        }
        if (!string.IsNullOrEmpty(E_Bulk.Text))
        {
          e_bulk = int.Parse(E_Bulk.Text);
        }
      }
      else
      {
        // When the sender is empty, only empty fields are zeroed. Non-empty fields keep whatever
        // value was parsed before.
        if (string.IsNullOrEmpty(E_Box.Text))
        {
          e_box = 0;
        }
        if (string.IsNullOrEmpty(E_BoxBulk.Text))
        {
          e_boxbulk = 0;
        }
        if (string.IsNullOrEmpty(E_Bulk.Text))
        {
          e_bulk = 0;
        }
      }

      // For example, 3 boxes of 12 plus 5 loose gives 3 * 12 + 5 = 41, which is shown in L_Q and
      // later written as the quantity.
      sum_all = e_box * e_boxbulk + e_bulk;
      L_Q.Text = sum_all.ToString();
    }

    /// <summary>
    /// Box count and per-box count must be given together or not at all. Loose count alone is
    /// accepted. Each rejection alerts and focuses the field to fill in.
    /// </summary>
    public bool ValidityCheck()
    {
      bool valid = false;

      if (string.IsNullOrEmpty(E_Box.Text) && string.IsNullOrEmpty(E_BoxBulk.Text) && string.IsNullOrEmpty(E_Bulk.Text))
      {
        DependencyService.Get<IMessage>().ShortAlert("수량을 입력해주세요.");
        E_Box.Focus();
        return valid;
      }
      else if (!string.IsNullOrEmpty(E_Box.Text) && string.IsNullOrEmpty(E_BoxBulk.Text))
      {
        DependencyService.Get<IMessage>().ShortAlert("박스 입수량을 입력해주세요.");
        E_BoxBulk.Focus();
        return valid;
      }
      else if (string.IsNullOrEmpty(E_Box.Text) && !string.IsNullOrEmpty(E_BoxBulk.Text))
      {
        DependencyService.Get<IMessage>().ShortAlert("박스 수량을 입력해주세요.");
        E_Box.Focus();
        return valid;
      }
      else if (string.IsNullOrEmpty(L_Q.Text))
      {
        DependencyService.Get<IMessage>().ShortAlert("수량을 입력해주세요.");
        E_BoxBulk.Focus();
        return valid;
      }
      else
      {
        valid = true;
      }
      return valid;
    }

    async void Update_Clicked(System.Object sender, System.EventArgs e)
    {
      ((Button)sender).IsEnabled = false;

      activityIndicator.IsRunning = true;

      var query = string.Empty;

      if (Common_Data.Selected_Num.ToString().Substring(0, 1) == "3")
      {
        query = "UPDATE seni_inven_3 SET q3 = @quantity, user3 = @uid WHERE idx = @idx";
      }
      else
      {
        query = "UPDATE seni_inven_1_2 SET quantity = @quantity, user = @uid WHERE idx = @idx";
      }

      // ValidityCheck runs before complete is tested, so on a locked location a validation alert
      // can still appear ahead of the lock alert.
      if (ValidityCheck() && complete)
      {
        MySqlConnection conn = new MySqlConnection(Common_Data.connStr);
        bool updated = false;

        try
        {
          conn.Open();

          MySqlCommand cmd = new MySqlCommand(query, conn);
          cmd.Parameters.AddWithValue("@quantity", L_Q.Text);
          cmd.Parameters.AddWithValue("@uid", Common_Data.Uid);
          cmd.Parameters.AddWithValue("@idx", Index);

          cmd.ExecuteReader();
          // Marks that the UPDATE has run. Any later exception then goes to ErrorPage instead of
          // retrying, so the write is not repeated.
          updated = true;
          LogActivity.Log("UPDATE", "seni_inven_", Common_Data.Selected_Num, L_Loc.Text, L_Prodcode.Text, L_Q.Text);
          Device.BeginInvokeOnMainThread(() =>
          {
            DependencyService.Get<IMessage>().ShortAlert("수정했습니다.");
          });

          await Navigation.PopAsync();

          Common_Data.RetryCnt = 0;
          conn.Close();
        }
        catch (Exception ex)
        {
          if (Common_Data.RetryCnt > 10 || updated)
          {
            conn.Close();
            Common_Data.RetryCnt = 0;
            Console.WriteLine("err : " + ex.ToString());
            bool check = Common_Data.Network_Check();
            Application.Current.MainPage = new NavigationPage(new ErrorPage(check, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name
                                                                                , ex.ToString().Replace("'", " "), null, null));
          }

          else
          {
            conn.Close();
            Common_Data.RetryCnt += 1;
            // Returns straight after the recursive call, leaving that call to re-enable the button
            // and stop the indicator.
            Update_Clicked(sender, e);
            return;
          }
        }

      }
      else if (!complete)
      {
        // Three one-second waits pass before the lock alert, and only then are the button and
        // indicator restored.
        await Task.Delay(Common_Data.Delay_1sec);
        await Task.Delay(Common_Data.Delay_1sec);
        await Task.Delay(Common_Data.Delay_1sec);
        DependencyService.Get<IMessage>().ShortAlert("완료된 위치바코드로 수정불가합니다.");
      }


      ((Button)sender).IsEnabled = true;

      activityIndicator.IsRunning = false;
    }

    protected override bool OnBackButtonPressed()
    {
      // Pops this page itself and returns true, so the platform does not run its default back
      // handling as well.
      Navigation.PopAsync();
      return true;
    }

    protected override void OnDisappearing()
    {
      base.OnDisappearing();
    }
    protected override void OnAppearing()
    {
      base.OnAppearing();

      // Focus on the loose-count entry is posted to the main thread and requested 50 ms later, not
      // directly within OnAppearing.
      Device.BeginInvokeOnMainThread(async () =>
      {
        await Task.Delay(50);
        E_Bulk.Focus();
      });
    }
  }
}

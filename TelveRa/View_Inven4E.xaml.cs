/*
 * Shows, in pages of 50, the inventory rows whose system quantity is nonzero, whose counted
 * quantity is null and whose q3 is zero, for the selected warehouse, filtered by a search text and
 * shown in CV_Inven. Get_Data_User is the single loader: every event handler resets or advances
 * PageIndex and l_sortstr, then calls it. Get_Data_User refreshes the totals labels, appends one
 * page to in_list, and sets RemainingItemsThreshold to -1 once a later page comes back empty,
 * which stops further paging. PageIndex, l_sortstr, b_location and l_RIT are shared by all
 * handlers.
 */
using TelveRa.CommonPage;
using TelveRa.ModelCS;
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveRa {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class View_Inven4E : ContentPage {
		/// <summary>
		/// Rows are appended page by page and cleared by each handler that restarts from page 0.
		/// </summary>
		public ObservableCollection<Model_Inven> in_list = new ObservableCollection<Model_Inven>();
		/// <summary>
		/// One toggle shared by all sort columns: false makes the next column click sort ascending,
		/// true descending.
		/// </summary>
		public bool b_location;
		/// <summary>
		/// Zero-based page number that sets the LIMIT offset; every handler sets it to 0 before the
		/// first load.
		/// </summary>
		public Int32 PageIndex = -1;
		/// <summary>
		/// Threshold restored on CV_Inven after loading: 5 while pages keep returning rows, -1 to
		/// stop paging.
		/// </summary>
		public int l_RIT = 5;
		/// <summary>
		/// Appended verbatim into the page query before LIMIT.
		/// </summary>
		public string l_sortstr = "ORDER BY wdate DESC ";

		public View_Inven4E () {
			InitializeComponent();

			// The first character of Selected_Num prefixes the title and picks the matching
			// "ButColor" resource for DynamicColor.
			L_Title.Text =
			Common_Data.Selected_Num.ToString().Substring(0,1) +
			"차 계산 후 전산에만 있는 품목 리스트";

			Resources[ "DynamicColor" ] = Application.Current.Resources[ "ButColor" +
			Common_Data.Selected_Num.ToString().Substring( 0,1 ) ];
		}
		
		private async void B_Scan_Clicked ( object sender, EventArgs e ) {
			( sender as Button ).IsEnabled = false;
			activityIndicator.IsRunning = true;
			// The search box is emptied before scanning, so a barcode picked up by OnAppearing
			// replaces any earlier text.
			E_List.Text = string.Empty;

			await Navigation.PushAsync( new ScanPage() );

			( sender as Button ).IsEnabled = true;
			activityIndicator.IsRunning = false;
		}

		private void B_Check_Clicked ( object sender, EventArgs e) {
			( sender as Button ).IsEnabled = false;
			activityIndicator.IsRunning = true;
			PageIndex = 0;
			in_list.Clear();
			
			// A null text becomes "" here, though the loader also maps null to empty.
			if ( string.IsNullOrEmpty( E_List.Text ) ) {
				E_List.Text = "";
			}

			Get_Data_User( E_List.Text );
			( sender as Button ).IsEnabled = true;
			activityIndicator.IsRunning = false;
		}
		
		/// <summary>
		/// Runs two queries on one connection, closing the first reader before the second command
		/// executes: a totals row for the labels, then one page of detail rows. The search text
		/// matches category, name or barcode as a substring; an empty string matches every non-null
		/// value.
		/// </summary>
		public void Get_Data_User ( string l_str ) {
			string l_sql1 = string.Empty;
			string l_sql2 = string.Empty;

			l_sql1 = 
			"SELECT FORMAT(count(prodcode),'#,###') AS Tprod, " +
			"FORMAT(sum(systemq),'#,###') AS T1c, " +
			"FORMAT(SUM(def4cost),'#,###') AS T2c " +
			"FROM seni_inven_4 WHERE systemq <> 0 AND quantity IS NULL " +
			"AND q3 = 0 AND warehouse = @warehouse ";

			l_sql2 =
			"SELECT a.systemq AS c1, a.def4cost AS c2, b.maincategory AS c3, b.prodname AS c4, " +
			"b.prodcode AS c5, b.barcode AS c6 FROM seni_inven_4 a " +
			"LEFT JOIN c_product b ON a.prodcode = b.prodcode " +
			"WHERE(a.systemq <> 0 AND a.quantity IS NULL AND q3 = 0) " +
			"AND (b.maincategory LIKE CONCAT('%', @search, '%') OR b.prodname LIKE CONCAT('%', @search, '%') " +
			"OR b.barcode LIKE CONCAT('%', @search, '%')) " +
			"AND (warehouse = @warehouse) " + l_sortstr + 
			"LIMIT " + ( PageIndex * 50 ).ToString() + ", 50 ";

			MySqlConnection conn = new MySqlConnection(Common_Data.connStr);
			// Row count before this call, used on failure to drop any rows this attempt had
			// already added.
			int l_cnt = in_list.Count;

			try {
				conn.Open();
				MySqlDataReader Reader;
				
				MySqlCommand cmd1 = new MySqlCommand( l_sql1, conn );
				cmd1.Parameters.AddWithValue( "@warehouse", Common_Data.SelectedWH_Name ?? string.Empty );
				Reader = cmd1.ExecuteReader();

				while ( Reader.Read() ) {
					L_Tprod.Text = Reader[ "Tprod" ].ToString();
					L_T1c.Text = Reader[ "T1c" ].ToString();
					L_T2c.Text = Reader[ "T2c" ].ToString();

					// FORMAT keeps the minus sign, so a negative total turns red and any other
					// total turns blue.
					if ( !string.IsNullOrEmpty( L_T2c.Text ) ) {
						if ( L_T2c.Text.Substring( 0, 1 ).Equals( "-" ) ) {
							L_T2c.TextColor = Color.Red;
						} else {
							L_T2c.TextColor = Color.Blue;
						}
					}
				}
				Reader.Close();

				MySqlCommand command2 = new MySqlCommand( l_sql2, conn );
				command2.Parameters.AddWithValue( "@search", l_str ?? string.Empty );
				command2.Parameters.AddWithValue( "@warehouse", Common_Data.SelectedWH_Name ?? string.Empty );
				Reader = command2.ExecuteReader();

				if ( Reader.HasRows ) {
					while ( Reader.Read() ) {
						int l_c1 = 0;
						int l_c2 = 0;

						// Values that fail to parse as Int32 are stored as 0.
						if ( !Int32.TryParse( Reader[ "c1" ].ToString(), out l_c1 ) ) {
							l_c1 = 0;
						}

						if ( !Int32.TryParse( Reader[ "c2" ].ToString(), out l_c2 ) ) {
							l_c2 = 0;
						}

						in_list.Add( new Model_Inven( null, null, l_c1,
							Reader[ "c4" ].ToString(), Reader[ "c5" ].ToString(), l_c2, 0,
							null, null, null, null, 0, 0, null, null,
							Reader[ "c6" ].ToString(), null, Reader[ "c3" ].ToString(),
							null, null, null ) );
						l_RIT = 5;
					}
				} else if ( PageIndex > 0 ) {
					l_RIT = -1;
				}
				
				CV_Inven.ItemsSource = in_list;
				CV_Inven.RemainingItemsThreshold = l_RIT;
				Common_Data.RetryCnt = 0;
				conn.Close();

			} catch ( Exception err ) {
				// RetryCnt starts at 0 after a success, so the method recurses through counts 1 to
				// 11 and replaces the main page with ErrorPage on the twelfth consecutive failure.
				if ( Common_Data.RetryCnt > 10 ) {
					conn.Close();
					Common_Data.RetryCnt = 0;
					Console.WriteLine( "err : " + err.ToString() );

					bool l_net_check = Common_Data.Network_Check();
							
					// Single quotes in the error text are replaced by spaces before it is passed
					// on.
					Application.Current.MainPage = new NavigationPage( new ErrorPage( l_net_check,
					System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." +
					System.Reflection.MethodBase.GetCurrentMethod().Name,
					err.ToString().Replace( "'", " " ), null, null ) );

				} else {
					conn.Close();
					while ( in_list.Count > l_cnt ) in_list.RemoveAt( in_list.Count - 1 );
					Common_Data.RetryCnt++;
					Get_Data_User( l_str );
				}
			}

			return;
		}
		
		private async void CV_Inven_RemainingItemsThresholdReached(object sender, EventArgs e) {
			// Does nothing while the threshold is -1. The threshold is -1 after an empty later
			// page and while a column sort reloads.
			if ( CV_Inven.RemainingItemsThreshold != -1 ) {
				activityIndicator.IsRunning = true;
				await Task.Delay( Common_Data.Delay_1sec );
				PageIndex++;
				
				Get_Data_User( E_List.Text );

				activityIndicator.IsRunning = false;
			}
			return;
		}

		public void Clear_Sorting () {
			B_CVL1.BackgroundColor = Color.Gainsboro;
			B_CVL2.BackgroundColor = Color.Gainsboro;
			B_CVL3.BackgroundColor = Color.Gainsboro;
			B_CVL4.BackgroundColor = Color.Gainsboro;
			B_CVL5.BackgroundColor = Color.Gainsboro;
			B_CVL6.BackgroundColor = Color.Gainsboro;

			B_CVL1.Text = "전산수량";
			B_CVL2.Text = "차이금액";
			B_CVL3.Text = "대분류";
			B_CVL4.Text = "품목명";
			B_CVL5.Text = "품목코드";
			B_CVL6.Text = "바코드";
			return;
		}

		private async void B_CVL_Clicked ( object sender, EventArgs e ) {
			string l_str = string.Empty;
			PageIndex = 0;
			in_list.Clear();
			// Keeps the threshold handler from loading page 1 while the list is being rebuilt.
			CV_Inven.RemainingItemsThreshold = -1;

			// The caption is read before Clear_Sorting resets all captions, and the switch below
			// matches on it.
			string b_name = ( sender as Button ).Text;
			( sender as Button ).IsEnabled = false;
			
			if ( !activityIndicator.IsRunning ) {
				activityIndicator.IsRunning = true;
				await Task.Delay( Common_Data.Delay_msec );
			}
			Clear_Sorting();

			switch ( b_name ) {
				case "전산수량":
					B_CVL1.BackgroundColor = Color.DarkGray;
					l_str = "c1";
					break;
				case "차이금액":
					B_CVL2.BackgroundColor = Color.DarkGray;
					l_str = "c2";
					break;
				case "대분류":
					B_CVL3.BackgroundColor = Color.DarkGray;
					l_str = "c3";
					break;
				case "품목명":
					B_CVL4.BackgroundColor = Color.DarkGray;
					l_str = "c4";
					break;
				case "품목코드":
					B_CVL5.BackgroundColor = Color.DarkGray;
					l_str = "c5";
					break;
				case "바코드":
					B_CVL6.BackgroundColor = Color.DarkGray;
					l_str = "c6";
					break;
			}

			// The toggle is shared, so switching to another column continues the alternation:
			// ascending, descending, ascending.
			if ( b_location ) {
				l_sortstr = "ORDER BY " + l_str.ToString() + " DESC ";
				b_location = false;
			} else {
				l_sortstr = "ORDER BY " + l_str.ToString() + " ASC ";
				b_location = true;
			}

			Get_Data_User( E_List.Text );
			activityIndicator.IsRunning = false;

			( sender as Button ).IsEnabled = true;
			CV_Inven.RemainingItemsThreshold = l_RIT;
		}

		private void RefreshView_Refreshing ( object sender, EventArgs e ) {
			Ref_View.IsRefreshing = true;
			in_list.Clear();
			Clear_Sorting();
			// Pull-to-refresh restores the default newest-first order and clears column
			// highlights.
			l_sortstr = "ORDER BY wdate DESC ";
			PageIndex = 0;
			Get_Data_User( E_List.Text );
			Ref_View.IsRefreshing = false;
		}

		/// <summary>
		/// Returning true suppresses the default back handling; the page pops itself after clearing
		/// the stored barcode.
		/// </summary>
		protected override bool OnBackButtonPressed () {
			Common_Data.Selected_Barcode = "";
			Navigation.PopAsync();
			return true;
		}
		
		protected override void OnDisappearing () {
			base.OnDisappearing();

			return;
		}

		/// <summary>
		/// Runs on every appearance, including the return from ScanPage: a non-empty
		/// Selected_Barcode becomes the search text, then the list reloads from page 0.
		/// </summary>
		protected override void OnAppearing () {
			base.OnAppearing();

			Common_Data.Search_Barcode = Common_Data.Selected_Barcode;

			if ( !string.IsNullOrEmpty( Common_Data.Search_Barcode ) ) {
				E_List.Text = Common_Data.Search_Barcode;
			}

			PageIndex = 0;
			in_list.Clear();
			Get_Data_User( E_List.Text );

			return;
		}
	}
}

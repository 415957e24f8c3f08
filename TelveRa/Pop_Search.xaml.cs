using System;
using System.Collections.Generic;
using System.Linq;
using TelveRa.ModelCS;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Pop_Search : Popup
    {
        public Pop_Search(string p_searchstr)
        {
            InitializeComponent();
            E_Search.Text = p_searchstr;
            // Places the cursor after any pre-filled text, and at position 0 when the text is
            // null.
            E_Search.CursorPosition = E_Search.Text?.Length ?? 0;

            // With an empty starting query the list stays unfilled until the user types.
            if (!string.IsNullOrEmpty(p_searchstr))
            {
                CV_ProductList.ItemsSource = SearchStr(E_Search.Text);
            }
        }

        void E_Search_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            CV_ProductList.ItemsSource = SearchStr(E_Search.Text);
        }

        private IEnumerable<Model_Inven> SearchStr(string searchText)
        {
            // The query is uppercased before the substring match against M_SearchStr, and ToList
            // fixes the results at that moment. An empty query matches every product, so clearing
            // the box lists them all.
            return LoginPage.product_list.Where(f => f.M_SearchStr.Contains(searchText.ToUpper())).ToList();
        }

        void CV_ProductList_SelectionChanged(System.Object sender, Xamarin.Forms.SelectionChangedEventArgs e)
        {
            if (CV_ProductList.SelectedItem != null)
            {
                // Clears the pending search barcode and stores the chosen item's barcode in the
                // shared Common_Data fields.
                Common_Data.Search_Barcode = string.Empty;
                Common_Data.Selected_Barcode = (CV_ProductList.SelectedItem as Model_Inven).M_Barcode.ToString();
                // The popup closes with an empty result, so the selection is carried only through
                // Common_Data.
                Dismiss("");
            }
        }
    }
}

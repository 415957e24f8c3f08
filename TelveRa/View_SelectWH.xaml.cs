/*
 * Shows the warehouse names copied from LoginPage.G_Snames in a list, narrows it as the user
 * types, and on a pick stores the name in Common_Data.SelectedWH_Name and the "LastWH" preference
 * before calling LogoutActivity.Logout().
 */
using TelveRa.ModelCS;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_SelectWH : ContentPage
    {
        /// <summary>
        /// Full unfiltered name list; the search handler always filters from this, not from the
        /// list currently shown.
        /// </summary>
        List<string> wh_list = new List<string>();

        public View_SelectWH()
        {
            InitializeComponent();

            Get_WarehouseName();
        }

        public void Get_WarehouseName()
        {
            try
            {
                LV_WareHouse.SelectedItem = null;
                // Clearing first keeps repeated calls from adding the names twice.
                wh_list.Clear();

                for (int i = 0; i < LoginPage.G_Snames.Count; i++)
                {
                    wh_list.Add(LoginPage.G_Snames[i]);
                }
                
                LV_WareHouse.ItemsSource = wh_list;
               
            }

            catch (Exception ex)
            {
                Console.WriteLine("err : " + ex.ToString());
                // On failure the whole app moves to an error page, given the network check result,
                // this method's full name and the exception text with single quotes turned into
                // spaces.
                bool networkconnect = Common_Data.Network_Check();
                Application.Current.MainPage = new NavigationPage(new ErrorPage(networkconnect, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString().Replace("'", " ")));
            }

        }

        private void E_WareHouse_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Null text counts as empty, so clearing the box shows every name; lowercasing both
            // sides makes "ab" match "Main AB".
            string search = (e.NewTextValue ?? string.Empty).ToLower();
            LV_WareHouse.ItemsSource = wh_list.Where(f => f.ToLower().Contains(search)).ToList();
        }

        private void LV_WareHouse_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                // Resetting the selection lets the same row be picked again; it re-raises this
                // event with a null item, which the check above skips.
                LV_WareHouse.SelectedItem = null;
                Common_Data.SelectedWH_Name = e.SelectedItem.ToString();

                Xamarin.Essentials.Preferences.Set("LastWH", Common_Data.SelectedWH_Name);

                LogoutActivity.Logout();
            }

        }

    }
}

/*
 * Handles the quantity part of the page: three entry boxes are parsed into box count, units per
 * box and loose units, and the total is shown in L_Q. Entry unfocus and completion both call
 * Check_Entry, and ValidityCheck checks which boxes are filled. Tapping opens a location popup,
 * and OnAppearing reloads data each time the page shows.
 */
using System;
using MySqlConnector;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;

namespace TelveRa
{
    public partial class View_Inven3_FixProd : ContentPage
    {
        private async void Tapped_AllLoc(object sender, EventArgs e)
        {
            // The tap does nothing unless the frame is enabled and Selected_Num's text starts with
            // "4".
            if (F_R2C1.IsEnabled.Equals(true) && Common_Data.Selected_Num.ToString().Substring(0, 1).Equals("4"))
            {
                // Disabling the frame while the popup is open blocks repeated taps from opening a
                // second popup until it closes.
                F_R2C1.IsEnabled = false;
                await Navigation.ShowPopupAsync(new Pop_AllLoc(L_Prodcode.Text, L_R2C0Q.Text, L_R2C2Q.Text));
                F_R2C1.IsEnabled = true;
            }
        }

        /// <summary>
        /// Uses only the sender's text to decide the path. On valid input all three non-empty boxes
        /// are parsed again. Otherwise only empty boxes are reset to 0, and filled boxes keep their
        /// last parsed values.
        /// </summary>
        public void Check_Entry(object sender)
        {
            bool chk_entry = false;
            if (!(string.IsNullOrEmpty((sender as Entry).Text)))
            {
                if (!(int.TryParse((sender as Entry).Text, out _)))
                {
                    DependencyService.Get<IMessage>().ShortAlert("올바른 숫자를 입력해주세요.");
                    (sender as Entry).Text = string.Empty;
                    (sender as Entry).Focus();
                }
                else
                {
                    chk_entry = true;
                }
            }
            if (chk_entry)
            {
                if (!string.IsNullOrEmpty(E_Box.Text))
                {
                    e_box = Int32.Parse(E_Box.Text);
                }
                if (!string.IsNullOrEmpty(E_BoxBulk.Text))
                {
                    e_boxbulk = Int32.Parse(E_BoxBulk.Text);
                }
                if (!string.IsNullOrEmpty(E_Bulk.Text))
                {
                    e_bulk = Int32.Parse(E_Bulk.Text);
                }
            }
            else
            {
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
            // Example: 3 boxes of 20 units plus 5 loose units gives 3 * 20 + 5 = 65.
            sum_all = e_box * e_boxbulk + e_bulk;
            L_Q.Text = sum_all.ToString();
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
        /// The order of checks matters. Loose units alone pass, but a box count without units per
        /// box, or the reverse, fails before L_Q is checked.
        /// </summary>
        public bool ValidityCheck()
        {
            bool chkresult = false;
            if (string.IsNullOrEmpty(E_Box.Text) && string.IsNullOrEmpty(E_BoxBulk.Text) && string.IsNullOrEmpty(E_Bulk.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("수량을 입력해주세요.");
                E_Box.Focus();
            }
            else if (!string.IsNullOrEmpty(E_Box.Text) && string.IsNullOrEmpty(E_BoxBulk.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("박스 입수량을 입력해주세요.");
                E_BoxBulk.Focus();
            }
            else if (string.IsNullOrEmpty(E_Box.Text) && !string.IsNullOrEmpty(E_BoxBulk.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("박스 수량을 입력해주세요.");
                E_Box.Focus();
            }
            else if (string.IsNullOrEmpty(L_Q.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("수량을 입력하세요");
            }
            else
            {
                chkresult = true;
            }
            return chkresult;
        }



        /// <summary>
        /// Returning true stops the default back handling, so the page closes only through its own
        /// PopAsync call.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // 뒤로가기버튼 막는곳
            Navigation.PopAsync();
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The retry counter is reset before Get_Data runs, and make_page runs after it.
            Common_Data.RetryCnt = 0;
            Get_Data();
            make_page();
        }
    }
}

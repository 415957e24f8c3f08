/*
 * Builds this page's whole view tree in code, with no XAML. The page is a header bar over a grid
 * split 40:60. The upper part holds the location, three numeric entries, the done button and two
 * red quantity labels. The lower part shows item details and an image. The entries, quantity
 * labels and detail labels are kept in fields. The button and every entry are wired to the page's
 * update, unfocus and completion handlers.
 */
using System;
using MySqlConnector;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace TelveRa
{
    public partial class Update_Inven : ContentPage
    {
        private Label L_Title;
        private Label L_Loc;
        private Entry E_Box;
        private Entry E_BoxBulk;
        private Entry E_Bulk;
        private Label L_Q;
        private Label L_CurrentQ;
        /// <summary>
        /// Shares the title's grid cell across all three columns and is input-transparent, so it
        /// overlays the title without blocking touches.
        /// </summary>
        private ActivityIndicator activityIndicator;
        private Label L_Brand;
        private Label L_Maincategory;
        private Image I_Img;
        private Label L_Prodcode;
        private Label L_Barcode;
        private Label L_Speccode;
        private Label L_Prodname;
        private Label L_Koreaname;

        /// <summary>
        /// Must run before any field is read, since every view field stays null until it is
        /// assigned here; the resource lookups throw if a key is missing from the application
        /// resources.
        /// </summary>
        private void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);

            var Root_lay = new StackLayout();
            Root_lay.Margin = (Thickness)Application.Current.Resources["PageMargin"];

            var This_Header_lay = new StackLayout { VerticalOptions = LayoutOptions.Start };

            var TForm_Header = new HeaderNavigationBar();

            This_Header_lay.Children.Add(TForm_Header);
            Root_lay.Children.Add(This_Header_lay);

            var Grid_Total_Print = new Grid();

            Grid_Total_Print.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Star) });

            Grid_Total_Print.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Star) });

            var Print_lay = new StackLayout();
            Print_lay.Margin = (Thickness)Application.Current.Resources["PopMarginB"];

            var Common_lay = new Grid();

            Common_lay.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.2, GridUnitType.Star) });

            Common_lay.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3.5, GridUnitType.Star) });
            Common_lay.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4, GridUnitType.Star) });
            Common_lay.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4, GridUnitType.Star) });

            L_Title = new Label { StyleId = "L_Title", HorizontalTextAlignment = TextAlignment.Center };
            L_Title.SetDynamicResource(VisualElement.BackgroundColorProperty, "DynamicColor");
            L_Title.TextColor = (Color)Application.Current.Resources["UPTitleColor"];
            Common_lay.Children.Add(L_Title, 0, 3, 0, 1);

            var L_LocTitle = MakeCaption("위치");
            L_LocTitle.TextColor = (Color)Application.Current.Resources["UPTitleColor"];

            L_Loc = new Label
            {
                StyleId = "L_Loc",
                TextColor = Color.Blue,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var Location_Frame = MakeFrame(L_LocTitle, L_Loc);
            Common_lay.Children.Add(Location_Frame, 0, 3, 1, 2);

            E_Box = MakeEntry("E_Box", "박스 수량");
            var Product_Frame = MakeFrame(MakeCaption("계산-박스수"), E_Box);
            Common_lay.Children.Add(Product_Frame, 0, 1, 2, 3);

            E_BoxBulk = MakeEntry("E_BoxBulk", "입수량");
            var BoxBulk_Frame = MakeFrame(MakeCaption("계산-입수량"), E_BoxBulk);
            Common_lay.Children.Add(BoxBulk_Frame, 1, 2, 2, 3);

            E_Bulk = MakeEntry("E_Bulk", "단품 수량");
            var Bulk_Frame = MakeFrame(MakeCaption("계산-단품수"), E_Bulk);
            Common_lay.Children.Add(Bulk_Frame, 2, 3, 2, 3);

            var Update_Button = new Button();
            Update_Button.Text = "완료";
            Update_Button.Clicked += Update_Clicked;
            Update_Button.CornerRadius = 5;

            Common_lay.Children.Add(Update_Button, 0, 1, 3, 4);

            L_Q = MakeQtyLabel("L_Q");
            var CheckQty_Frame = MakeFrame(MakeCaption("실사 수량"), L_Q);
            Common_lay.Children.Add(CheckQty_Frame, 1, 2, 3, 4);

            L_CurrentQ = MakeQtyLabel("L_CurrentQ");
            var CurrentQty_Frame = MakeFrame(MakeCaption("입력된 수량"), L_CurrentQ);
            Common_lay.Children.Add(CurrentQty_Frame, 2, 3, 3, 4);

            activityIndicator = new ActivityIndicator { StyleId = "activityIndicator", IsRunning = false, InputTransparent = true };
            Common_lay.Children.Add(activityIndicator, 0, 3, 0, 1);

            Print_lay.Children.Add(Common_lay);
            Grid_Total_Print.Children.Add(Print_lay, 0, 0);

            var View_Total_lay = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, Spacing = 0 };

            var Grid_Total_View = new Grid();

            Grid_Total_View.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Grid_Total_View.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            Grid_Total_View.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            Grid_Total_View.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            Grid_Total_View.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            Grid_Total_View.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            Grid_Total_View.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });

            var L_Info = new Label
            {
                Text = "품목정보",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = (Double)Application.Current.Resources["InputHeight"],
                MinimumHeightRequest = (Double)Application.Current.Resources["InputHeight"]
            };
            L_Info.SetDynamicResource(VisualElement.BackgroundColorProperty, "DynamicColor");
            Grid_Total_View.Children.Add(L_Info, 0, 4, 0, 1);

            var Brand_frame = new Frame { BorderColor = Color.Transparent };
            var Brand_lay = new StackLayout();

            L_Brand = new Label { StyleId = "L_Brand" };
            L_Brand.HorizontalTextAlignment = TextAlignment.Center;
            L_Brand.VerticalTextAlignment = TextAlignment.Center;

            Brand_lay.Children.Add(L_Brand);

            L_Maincategory = new Label { StyleId = "L_Maincategory" };
            L_Maincategory.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
            L_Maincategory.HorizontalTextAlignment = TextAlignment.Center;
            L_Maincategory.VerticalTextAlignment = TextAlignment.Center;

            Brand_lay.Children.Add(L_Maincategory);

            Brand_frame.Content = Brand_lay;
            Grid_Total_View.Children.Add(Brand_frame, 0, 4, 1, 2);

            I_Img = new Image { StyleId = "I_Img" };
            I_Img.Aspect = Aspect.AspectFit;
            I_Img.HeightRequest = (Double)Application.Current.Resources["PImageSize"];
            I_Img.MinimumHeightRequest = (Double)Application.Current.Resources["PImageSize"];

            Grid_Total_View.Children.Add(I_Img, 0, 2, 2, 5);

            L_Prodcode = MakeValueLabel("L_Prodcode");
            Grid_Total_View.Children.Add(MakeFrame(MakeCaption("품목코드"), L_Prodcode), 2, 4, 2, 3);

            L_Barcode = MakeValueLabel("L_Barcode");
            Grid_Total_View.Children.Add(MakeFrame(MakeCaption("바코드"), L_Barcode), 2, 4, 3, 4);

            L_Speccode = MakeValueLabel("L_Speccode");
            Grid_Total_View.Children.Add(MakeFrame(MakeCaption("제조사코드"), L_Speccode), 2, 4, 4, 5);

            L_Prodname = MakeValueLabel("L_Prodname");
            Grid_Total_View.Children.Add(MakeFrame(MakeCaption("품목명"), L_Prodname), 0, 4, 5, 6);

            L_Koreaname = MakeValueLabel("L_Koreaname");
            Grid_Total_View.Children.Add(MakeFrame(MakeCaption("한글명"), L_Koreaname), 0, 4, 6, 7);

            View_Total_lay.Children.Add(Grid_Total_View);

            Grid_Total_Print.Children.Add(View_Total_lay, 0, 1);

            Root_lay.Children.Add(Grid_Total_Print);


            Content = Root_lay;
        }

        /// <summary>
        /// Gives every framed section the same small bold heading.
        /// </summary>
        private static Label MakeCaption(string text)
        {
            return new Label
            {
                Text = text,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
        }

        private static Label MakeValueLabel(string styleId)
        {
            return new Label
            {
                StyleId = styleId,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
        }

        private static Label MakeQtyLabel(string styleId)
        {
            return new Label
            {
                StyleId = styleId,
                Text = "입력수량",
                TextColor = Color.Red,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Beige
            };
        }

        /// <summary>
        /// All three entries get the same Unfocused and Completed handlers, so E_Box_Completed also
        /// fires for E_BoxBulk and E_Bulk.
        /// </summary>
        private Entry MakeEntry(string styleId, string placeholder)
        {
            var entry = new Entry
            {
                StyleId = styleId,
                Placeholder = placeholder,
                HorizontalTextAlignment = TextAlignment.Center,
                Keyboard = Keyboard.Numeric
            };
            entry.Unfocused += Entry_Unfocused;
            entry.Completed += E_Box_Completed;
            return entry;
        }

        /// <summary>
        /// Stacks the caption, a 2-unit rule and the value, with the rule and the border both using
        /// the TopColor1 resource.
        /// </summary>
        private static Frame MakeFrame(Label caption, View value)
        {
            var Topline = new BoxView
            {
                Color = (Color)Application.Current.Resources["TopColor1"],
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.Fill
            };

            var Var_Lay = new StackLayout();
            Var_Lay.Children.Add(caption);
            Var_Lay.Children.Add(Topline);
            Var_Lay.Children.Add(value);

            return new Frame
            {
                BorderColor = (Color)Application.Current.Resources["TopColor1"],
                Content = Var_Lay
            };
        }
    }
}

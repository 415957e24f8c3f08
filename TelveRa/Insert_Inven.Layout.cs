/*
 * Builds the item-entry page entirely in code. An upper input grid holds a location block, three
 * numeric quantity entries, a count label and two buttons that share the Insert_Clicked handler. A
 * lower product grid shows brand, image, codes and names. The two grids split the height 40/60
 * under a header bar. Controls that need later access are kept in fields, and small static helpers
 * read app resources and build captioned frames.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace TelveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Insert_Inven : ContentPage
    {
        Label L_InsertTitle;
        Label L_Loc;
        Entry E_Box;
        Entry E_BoxBulk;
        Entry E_Bulk;
        Label L_Q;
        Button B_OKThan;
        /// <summary>
        /// The indicator sits over the title row across three columns and is input-transparent, so
        /// taps pass through it to the controls beneath.
        /// </summary>
        ActivityIndicator activityIndicator;
        Label L_Brand;
        Label L_Maincategory;
        Image I_Img;
        Label L_Prodcode;
        Label L_Barcode;
        Label L_Speccode;
        Label L_Prodname;
        Label L_Koreaname;

        private void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            On<iOS>().SetUseSafeArea(true);

            #region 입력 영역

            L_InsertTitle = new Label
            {
                Text = " 차 품목 입력",
                TextColor = GetStaticResource<Color>("UPTitleColor"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            L_InsertTitle.SetDynamicResource(VisualElement.BackgroundColorProperty, "DynamicColor");
            Grid.SetRow(L_InsertTitle, 0);
            Grid.SetColumn(L_InsertTitle, 0);
            Grid.SetColumnSpan(L_InsertTitle, 3);

            Label locCaption = CreateCaption("위치");
            locCaption.TextColor = GetStaticResource<Color>("UPTitleColor");
            L_Loc = new Label
            {
                TextColor = Color.Blue,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Frame locFrame = CreateFrame(1, 0, 3, locCaption, CreateLine(), L_Loc);

            E_Box = CreateQtyEntry("박스 수량");
            Frame boxFrame = CreateFrame(2, 0, 1, CreateCaption("계산-박스수"), CreateLine(), E_Box);

            E_BoxBulk = CreateQtyEntry("입수량");
            Frame boxBulkFrame = CreateFrame(2, 1, 1, CreateCaption("계산-입수량"), CreateLine(), E_BoxBulk);

            E_Bulk = CreateQtyEntry("단품 수량");
            Frame bulkFrame = CreateFrame(2, 2, 1, CreateCaption("계산-단품수"), CreateLine(), E_Bulk);

            Button insertButton = new Button { Text = "완료", CornerRadius = 5 };
            insertButton.Clicked += Insert_Clicked;
            Grid.SetRow(insertButton, 3);
            Grid.SetColumn(insertButton, 0);

            L_Q = new Label
            {
                Text = "입력수량",
                TextColor = Color.Red,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Beige
            };
            Frame qtyFrame = CreateFrame(3, 1, 1, CreateCaption("실사 수량"), CreateLine(), L_Q);

            B_OKThan = new Button { Text = "완료후 스캔", CornerRadius = 5 };
            B_OKThan.Clicked += Insert_Clicked;
            Grid.SetRow(B_OKThan, 3);
            Grid.SetColumn(B_OKThan, 2);

            activityIndicator = new ActivityIndicator { IsRunning = false, InputTransparent = true };
            Grid.SetRow(activityIndicator, 0);
            Grid.SetColumn(activityIndicator, 0);
            Grid.SetColumnSpan(activityIndicator, 3);

            Grid inputGrid = new Grid
            {
                RowDefinitions = { StarRow(1.2), StarRow(3.5), StarRow(4), StarRow(4) }
            };
            inputGrid.Children.Add(L_InsertTitle);
            inputGrid.Children.Add(locFrame);
            inputGrid.Children.Add(boxFrame);
            inputGrid.Children.Add(boxBulkFrame);
            inputGrid.Children.Add(bulkFrame);
            inputGrid.Children.Add(insertButton);
            inputGrid.Children.Add(qtyFrame);
            inputGrid.Children.Add(B_OKThan);
            inputGrid.Children.Add(activityIndicator);

            StackLayout inputLayout = new StackLayout
            {
                Margin = GetStaticResource<Thickness>("PopMarginB"),
                Children = { inputGrid }
            };
            Grid.SetRow(inputLayout, 0);

            #endregion

            #region 품목정보 영역

            Label infoTitle = new Label
            {
                Text = "품목정보",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = GetStaticResource<double>("InputHeight"),
                MinimumHeightRequest = GetStaticResource<double>("InputHeight")
            };
            infoTitle.SetDynamicResource(VisualElement.BackgroundColorProperty, "DynamicColor");
            Grid.SetRow(infoTitle, 0);
            Grid.SetRowSpan(infoTitle, 1);
            Grid.SetColumn(infoTitle, 0);
            Grid.SetColumnSpan(infoTitle, 4);

            L_Brand = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            L_Maincategory = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Frame brandFrame = CreateFrame(1, 0, 4, L_Brand, L_Maincategory);
            brandFrame.BorderColor = Color.Transparent;

            I_Img = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = GetStaticResource<double>("PImageSize"),
                MinimumHeightRequest = GetStaticResource<double>("PImageSize")
            };
            Grid.SetRow(I_Img, 2);
            Grid.SetRowSpan(I_Img, 3);
            Grid.SetColumn(I_Img, 0);
            Grid.SetColumnSpan(I_Img, 2);

            L_Prodcode = CreateValueLabel();
            Frame prodcodeFrame = CreateFrame(2, 2, 2, CreateCaption("품목코드"), CreateLine(), L_Prodcode);

            L_Barcode = CreateValueLabel();
            Frame barcodeFrame = CreateFrame(3, 2, 2, CreateCaption("바코드"), CreateLine(), L_Barcode);

            L_Speccode = CreateValueLabel();
            Frame speccodeFrame = CreateFrame(4, 2, 2, CreateCaption("제조사코드"), CreateLine(), L_Speccode);

            L_Prodname = CreateValueLabel();
            Frame prodnameFrame = CreateFrame(5, 0, 4, CreateCaption("품목명"), CreateLine(), L_Prodname);

            L_Koreaname = CreateValueLabel();
            Frame koreanameFrame = CreateFrame(6, 0, 4, CreateCaption("한글명"), CreateLine(), L_Koreaname);

            Grid productGrid = new Grid
            {
                RowDefinitions = { StarRow(1), StarRow(2), StarRow(2), StarRow(2), StarRow(2), StarRow(2), StarRow(2) }
            };
            productGrid.Children.Add(infoTitle);
            productGrid.Children.Add(brandFrame);
            productGrid.Children.Add(I_Img);
            productGrid.Children.Add(prodcodeFrame);
            productGrid.Children.Add(barcodeFrame);
            productGrid.Children.Add(speccodeFrame);
            productGrid.Children.Add(prodnameFrame);
            productGrid.Children.Add(koreanameFrame);

            StackLayout productLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = { productGrid }
            };
            Grid.SetRow(productLayout, 1);

            #endregion

            Grid mainGrid = new Grid
            {
                RowDefinitions = { StarRow(40), StarRow(60) }
            };
            mainGrid.Children.Add(inputLayout);
            mainGrid.Children.Add(productLayout);

            StackLayout header = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Children = { new HeaderNavigationBar() }
            };

            Content = new StackLayout
            {
                Margin = GetStaticResource<Thickness>("PageMargin"),
                Children = { header, mainGrid }
            };
        }

        private static T GetStaticResource<T>(string key)
        {
            // Application.Current must already exist. A missing key or a value of another type
            // throws here instead of falling back to a default.
            return (T)Application.Current.Resources[key];
        }

        private static RowDefinition StarRow(double value)
        {
            // Star heights are shares of the space. The input rows 1.2, 3.5, 4 and 4 total 12.7,
            // so the title row gets about 9%.
            return new RowDefinition { Height = new GridLength(value, GridUnitType.Star) };
        }

        private static Label CreateCaption(string text)
        {
            return new Label
            {
                Text = text,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
        }

        private static Label CreateValueLabel()
        {
            return new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
        }

        private static BoxView CreateLine()
        {
            return new BoxView
            {
                Color = GetStaticResource<Color>("TopColor1"),
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.Fill
            };
        }

        /// <summary>
        /// Children stack in argument order. For example, CreateFrame(2, 0, 1, caption, line,
        /// E_Box) puts the box-count frame at row 2, column 0, spanning one column.
        /// </summary>
        private static Frame CreateFrame(int row, int column, int columnSpan, params View[] children)
        {
            StackLayout layout = new StackLayout();
            foreach (View child in children)
            {
                layout.Children.Add(child);
            }

            Frame frame = new Frame
            {
                BorderColor = GetStaticResource<Color>("TopColor1"),
                Content = layout
            };
            Grid.SetRow(frame, row);
            // Every frame built here spans exactly one row.
            Grid.SetRowSpan(frame, 1);
            Grid.SetColumn(frame, column);
            Grid.SetColumnSpan(frame, columnSpan);
            return frame;
        }

        private Entry CreateQtyEntry(string placeholder)
        {
            Entry entry = new Entry
            {
                Placeholder = placeholder,
                HorizontalTextAlignment = TextAlignment.Center,
                Keyboard = Keyboard.Numeric
            };
            // All three quantity entries attach these same two handlers, so the handlers receive
            // the specific entry as sender.
            entry.Unfocused += Entry_Unfocused;
            entry.Completed += E_Box_Completed;
            return entry;
        }
    }
}

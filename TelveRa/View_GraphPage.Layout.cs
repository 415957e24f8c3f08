/*
 * Builds the graph page's view tree in code: a header bar above a grid split 30:70 between a
 * summary area and a chart area. The summary area holds a title and captioned value frames; the
 * chart area holds a chart bound to "Chart", progress frames, three radio options and a reload
 * button. Value labels are kept in fields and start with fixed text. Colors and the page margin
 * come from application resources.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using MySqlConnector;
using Microcharts;
using Microcharts.Forms;
using SkiaSharp;
using iOSPage = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace TelveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View_GraphPage : ContentPage
    {
        private Label L_Title, L_T1, L_T2, L_T3, L_P1, L_P2, L_P3, L_P4, L_P5, L_R1, L_R2, L_R3, L_R4;
        private ActivityIndicator activityIndicator;
        private ChartView MC_View;
        private RadioButton R_B1, R_B2, R_B3;
        private Button B_Reload;

        /// <summary>
        /// R_B1 is checked after its CheckedChanged handler is attached, so RB_Reload_Clicked runs
        /// while the page is being built.
        /// </summary>
        private void InitializeComponent()
        {
            L_Title = new Label();
            L_T1 = new Label();
            L_T2 = new Label();
            L_T3 = new Label();
            L_P1 = new Label();
            L_P2 = new Label();
            L_P3 = new Label();
            L_P4 = new Label();
            L_P5 = new Label();
            activityIndicator = new ActivityIndicator();
            MC_View = new ChartView();
            L_R1 = new Label();
            L_R2 = new Label();
            L_R3 = new Label();
            L_R4 = new Label();
            R_B1 = new RadioButton();
            R_B2 = new RadioButton();
            R_B3 = new RadioButton();
            B_Reload = new Button();

            NavigationPage.SetHasNavigationBar(this, false);
            SetValue(iOSPage.UseSafeAreaProperty, true);

            var root = new StackLayout
            {
                Margin = FromResources<Thickness>("PageMargin")
            };

            var header = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start
            };
            header.Children.Add(new HeaderNavigationBar());
            root.Children.Add(header);

            var mainGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(30, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(70, GridUnitType.Star) }
                }
            };

            var summaryStack = new StackLayout();
            Grid.SetRow(summaryStack, 0);

            var summaryGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(5, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(3, GridUnitType.Star) }
                }
            };

            L_Title.Text = "TelveRa 현황 보기";
            L_Title.FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label));
            L_Title.FontAttributes = FontAttributes.Bold;
            L_Title.HorizontalTextAlignment = TextAlignment.Center;
            L_Title.VerticalTextAlignment = TextAlignment.Center;
            Grid.SetRow(L_Title, 0);
            Grid.SetColumn(L_Title, 0);
            Grid.SetColumnSpan(L_Title, 5);
            summaryGrid.Children.Add(L_Title);

            L_T1.Text = "22년11월01일 11:00:00 AM";
            L_T1.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            summaryGrid.Children.Add(CreateInfoFrame("시작 작업시간", L_T1, 1, 0, 2));

            L_T2.Text = "22년11월02일 11:00:00 AM";
            L_T2.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            summaryGrid.Children.Add(CreateInfoFrame("마지막 작업시간", L_T2, 1, 2, 2));

            L_T3.Text = "01일 00:00:00";
            L_T3.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            summaryGrid.Children.Add(CreateInfoFrame("작업시간", L_T3, 1, 4, 1));

            L_P1.Text = "10명";
            summaryGrid.Children.Add(CreateInfoFrame("1차 작업인원", L_P1, 2, 0, 1));

            L_P2.Text = "10명";
            summaryGrid.Children.Add(CreateInfoFrame("2차 작업인원", L_P2, 2, 1, 1));

            L_P3.Text = "10명";
            summaryGrid.Children.Add(CreateInfoFrame("3차 작업인원", L_P3, 2, 2, 1));

            L_P4.Text = "10명";
            summaryGrid.Children.Add(CreateInfoFrame("4차 작업인원", L_P4, 2, 3, 1));

            L_P5.Text = "40명";
            summaryGrid.Children.Add(CreateInfoFrame("전체참여인원", L_P5, 2, 4, 1));

            activityIndicator.IsRunning = false;
            Grid.SetRow(activityIndicator, 0);
            Grid.SetRowSpan(activityIndicator, 2);
            Grid.SetColumn(activityIndicator, 0);
            Grid.SetColumnSpan(activityIndicator, 5);
            activityIndicator.InputTransparent = true;
            summaryGrid.Children.Add(activityIndicator);

            summaryStack.Children.Add(summaryGrid);
            mainGrid.Children.Add(summaryStack);

            var chartFrame = new Frame
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(chartFrame, 1);

            var chartGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(6, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                }
            };

            MC_View.SetBinding(ChartView.ChartProperty, new Binding("Chart"));
            MC_View.VerticalOptions = LayoutOptions.FillAndExpand;
            MC_View.Margin = new Thickness(0, 10, 0, 0);
            Grid.SetRow(MC_View, 0);
            Grid.SetColumn(MC_View, 0);
            Grid.SetColumnSpan(MC_View, 4);
            chartGrid.Children.Add(MC_View);

            L_R1.Text = "20/1700";
            chartGrid.Children.Add(CreateInfoFrame("1차 진행/전체", L_R1, 1, 0, 1));

            L_R2.Text = "20/1700";
            chartGrid.Children.Add(CreateInfoFrame("2차 진행/전체", L_R2, 1, 1, 1));

            L_R3.Text = "20/1700";
            chartGrid.Children.Add(CreateInfoFrame("3차 진행/전체", L_R3, 1, 2, 1));

            L_R4.Text = "20/1700";
            chartGrid.Children.Add(CreateInfoFrame("4차 진행/전체", L_R4, 1, 3, 1));

            var optionFrame = new Frame
            {
                BorderColor = FromResources<Color>("TopColor1")
            };
            Grid.SetRow(optionFrame, 2);
            Grid.SetRowSpan(optionFrame, 1);
            Grid.SetColumn(optionFrame, 0);
            Grid.SetColumnSpan(optionFrame, 4);

            var optionGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            R_B1.CheckedChanged += RB_Reload_Clicked;
            R_B1.Content = "주소";
            R_B1.HorizontalOptions = LayoutOptions.Center;
            R_B1.IsChecked = true;
            Grid.SetRow(R_B1, 0);
            Grid.SetColumn(R_B1, 0);
            R_B1.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(RadioButton));
            R_B1.TextColor = Color.Black;
            optionGrid.Children.Add(R_B1);

            R_B2.CheckedChanged += RB_Reload_Clicked;
            R_B2.Content = "전산 품목";
            R_B2.HorizontalOptions = LayoutOptions.Center;
            Grid.SetRow(R_B2, 0);
            Grid.SetColumn(R_B2, 1);
            R_B2.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(RadioButton));
            R_B2.TextColor = Color.Black;
            optionGrid.Children.Add(R_B2);

            R_B3.CheckedChanged += RB_Reload_Clicked;
            R_B3.Content = "전산 수량";
            R_B3.HorizontalOptions = LayoutOptions.Center;
            Grid.SetRow(R_B3, 0);
            Grid.SetColumn(R_B3, 2);
            R_B3.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(RadioButton));
            R_B3.TextColor = Color.Black;
            optionGrid.Children.Add(R_B3);

            var optionStack = new StackLayout();
            optionStack.Children.Add(optionGrid);
            optionFrame.Content = optionStack;
            chartGrid.Children.Add(optionFrame);

            B_Reload.Text = "새로고침";
            B_Reload.Clicked += B_Reload_Clicked;
            Grid.SetRow(B_Reload, 3);
            Grid.SetColumn(B_Reload, 0);
            Grid.SetColumnSpan(B_Reload, 4);
            chartGrid.Children.Add(B_Reload);

            var chartStack = new StackLayout();
            chartStack.Children.Add(chartGrid);
            chartFrame.Content = chartStack;
            mainGrid.Children.Add(chartFrame);

            root.Children.Add(mainGrid);
            Content = root;
        }

        private static Frame CreateInfoFrame(string caption, Label valueLabel, int row, int column, int columnSpan)
        {
            var captionLabel = new Label
            {
                Text = caption,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };

            var line = new BoxView
            {
                Color = FromResources<Color>("TopColor1"),
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.Fill
            };

            // Changes the caller's label so its value is centred and fills the height left below
            // the caption and line.
            valueLabel.HorizontalTextAlignment = TextAlignment.Center;
            valueLabel.VerticalTextAlignment = TextAlignment.Center;
            valueLabel.VerticalOptions = LayoutOptions.FillAndExpand;

            var content = new StackLayout();
            content.Children.Add(captionLabel);
            content.Children.Add(line);
            content.Children.Add(valueLabel);

            var frame = new Frame
            {
                BorderColor = FromResources<Color>("TopColor1"),
                Content = content
            };
            // Row span is always 1. For example, the start-time frame takes row 1, columns 0 to 1.
            Grid.SetRow(frame, row);
            Grid.SetRowSpan(frame, 1);
            Grid.SetColumn(frame, column);
            Grid.SetColumnSpan(frame, columnSpan);
            return frame;
        }

        private static T FromResources<T>(string key)
        {
            // The cast throws if the stored value is not a T.
            return (T)Application.Current.Resources[key];
        }
    }
}

// Stand-in for Xamarin.Forms.Core: the views and layouts the pages use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get; set; } = Color.Default;
        public double FontSize { get; set; } = 14;
        public FontAttributes FontAttributes { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
    }

    public class Entry : View
    {
        string text;
        public string Text
        {
            get => text;
            set
            {
                string old = text;
                text = value;
                if (old != value) TextChanged?.Invoke(this, new TextChangedEventArgs(old, value));
            }
        }
        public string Placeholder { get; set; }
        public Color PlaceholderColor { get; set; } = Color.Default;
        public Color TextColor { get; set; } = Color.Default;
        public int MaxLength { get; set; } = int.MaxValue;
        public bool IsPassword { get; set; }
        public Keyboard Keyboard { get; set; } = Keyboard.Default;
        public ClearButtonVisibility ClearButtonVisibility { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
        public int CursorPosition { get; set; }
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler Completed;
        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class Button : View
    {
        public string Text { get; set; }
        public Color TextColor { get; set; } = Color.Default;
        public int CornerRadius { get; set; }
        public event EventHandler Clicked;
        public void SendClicked() { if (IsEnabled) Clicked?.Invoke(this, EventArgs.Empty); }
    }

    public abstract class ImageSource
    {
        /// <summary>
        /// A null sourceAssembly is stored as null here, so ToString on the result then throws;
        /// Xamarin.Forms falls back to the calling assembly.
        /// </summary>
        public static ImageSource FromResource(string resource, Assembly sourceAssembly) => new StreamImageSource { Resource = resource, Assembly = sourceAssembly };
        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };
    }

    public sealed class StreamImageSource : ImageSource
    {
        public string Resource { get; set; }
        public Assembly Assembly { get; set; }
        /// <summary>
        /// This override is stub-only: it gives the resource name, or "(blank)" when the assembly
        /// has no such manifest resource. Xamarin.Forms' StreamImageSource loads the resource as a
        /// stream and does not describe it this way.
        /// </summary>
        public override string ToString() => Assembly.GetManifestResourceInfo(Resource) != null ? Resource : "(blank)";
    }

    public sealed class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }
        public override string ToString() => Uri.ToString();
    }

    public class Image : View
    {
        public ImageSource Source { get; set; }
        public Aspect Aspect { get; set; }
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get; set; }
    }

    public class BoxView : View
    {
        public Color Color { get; set; } = Color.Default;
    }

    public class Slider : View
    {
        double value;
        public double Minimum { get; set; }
        public double Maximum { get; set; } = 1;
        public double Value
        {
            get => value;
            set
            {
                double old = this.value;
                this.value = Math.Min(Maximum, Math.Max(Minimum, value));
                if (old != this.value) ValueChanged?.Invoke(this, new ValueChangedEventArgs(old, this.value));
            }
        }
        public event EventHandler<ValueChangedEventArgs> ValueChanged;
    }

    [ContentProperty(nameof(Content))]
    public class RadioButton : View
    {
        bool isChecked;
        public object Content { get; set; }
        public double FontSize { get; set; } = 14;
        public Color TextColor { get; set; } = Color.Default;
        public bool IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                if (value && Parent != null)
                    foreach (RadioButton other in Parent.LogicalChildren.OfType<RadioButton>().Where(r => r != this && r.IsChecked).ToList()) other.IsChecked = false;
                CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(value));
            }
        }
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
    }

    [ContentProperty(nameof(Children))]
    public class Layout<T> : View where T : View
    {
        ElementCollection<T> children;
        public Thickness Padding { get; set; }
        public ElementCollection<T> Children => children ?? (children = CreateChildren());
        internal virtual ElementCollection<T> CreateChildren() => new ElementCollection<T>(this);
        public override IEnumerable<Element> LogicalChildren => Children;
    }

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get; set; }
        public double Spacing { get; set; } = 6;
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.Create("Row", typeof(int));
        public static readonly BindableProperty ColumnProperty = BindableProperty.Create("Column", typeof(int));
        public static readonly BindableProperty RowSpanProperty = BindableProperty.Create("RowSpan", typeof(int), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.Create("ColumnSpan", typeof(int), 1);

        public List<RowDefinition> RowDefinitions { get; set; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; set; } = new List<ColumnDefinition>();
        public double ColumnSpacing { get; set; } = 6;
        public new GridChildren Children => (GridChildren)base.Children;
        internal override ElementCollection<View> CreateChildren() => new GridChildren(this);

        public static void SetRow(BindableObject view, int value) => view.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject view, int value) => view.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject view, int value) => view.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(BindableObject view, int value) => view.SetValue(ColumnSpanProperty, value);

        public sealed class GridChildren : ElementCollection<View>
        {
            internal GridChildren(Grid owner) : base(owner) { }

            public void Add(View view, int left, int top)
            {
                SetColumn(view, left);
                SetRow(view, top);
                Add(view);
            }

            /// <summary>
            /// No range checks are made here: with right 2 and left 2 the column span becomes 0,
            /// and a right below left gives a negative span. Xamarin.Forms throws
            /// ArgumentOutOfRangeException for these cases.
            /// </summary>
            public void Add(View view, int left, int right, int top, int bottom)
            {
                SetColumnSpan(view, right - left);
                SetRowSpan(view, bottom - top);
                Add(view, left, top);
            }
        }
    }

    [ContentProperty(nameof(Content))]
    public class ContentView : View
    {
        View content;
        public Thickness Padding { get; set; }
        public View Content { get => content; set => content = Adopt(value); }
        public override IEnumerable<Element> LogicalChildren => content == null ? Enumerable.Empty<Element>() : new Element[] { content };
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), Color.Default);
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public float CornerRadius { get; set; }
        public bool HasShadow { get; set; }
    }

    public class ScrollView : ContentView
    {
        public ScrollOrientation Orientation { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
    }

    public class RefreshView : ContentView
    {
        bool isRefreshing;
        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                bool start = value && !isRefreshing;
                isRefreshing = value;
                if (start) Refreshing?.Invoke(this, EventArgs.Empty);
            }
        }
        public event EventHandler Refreshing;
    }

    public abstract class ItemsView : View
    {
        IEnumerable itemsSource;
        List<Element> rows;
        object selectedItem;

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= ItemsChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged now) now.CollectionChanged += ItemsChanged;
                rows = null;
            }
        }

        public object SelectedItem
        {
            get => selectedItem;
            set
            {
                object old = selectedItem;
                selectedItem = value;
                if (!Equals(old, value)) OnSelectedItemChanged(old, value);
            }
        }

        internal abstract void OnSelectedItemChanged(object oldItem, object newItem);
        internal virtual Element CreateRow(object item) => null;
        void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => rows = null;

        public IList<object> Items => itemsSource?.Cast<object>().ToList() ?? new List<object>();

        /// <summary>
        /// Xamarin.Forms has no such list. Here each item gets one row from CreateRow, built on
        /// first read. The list is dropped when ItemsSource is set or its collection raises
        /// CollectionChanged, and the next read rebuilds it. Null rows stay in this list but are
        /// left out of LogicalChildren.
        /// </summary>
        public IReadOnlyList<Element> Rows
        {
            get
            {
                if (rows == null) rows = Items.Select(item => Adopt(CreateRow(item))).ToList();
                return rows;
            }
        }

        public override IEnumerable<Element> LogicalChildren => rows?.Where(r => r != null) ?? Enumerable.Empty<Element>();
    }

    public class CollectionView : ItemsView
    {
        public DataTemplate ItemTemplate { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public object EmptyView { get; set; }
        public int RemainingItemsThreshold { get; set; } = -1;
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public event EventHandler RemainingItemsThresholdReached;

        public void SendRemainingItemsThresholdReached() => RemainingItemsThresholdReached?.Invoke(this, EventArgs.Empty);

        internal override Element CreateRow(object item)
        {
            if (ItemTemplate == null) return null;
            var row = (Element)ItemTemplate.CreateContent();
            row.BindingContext = item;
            return row;
        }

        internal override void OnSelectedItemChanged(object oldItem, object newItem) =>
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(
                oldItem == null ? new object[0] : new[] { oldItem }, newItem == null ? new object[0] : new[] { newItem }));
    }

    public class ListView : ItemsView
    {
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        internal override void OnSelectedItemChanged(object oldItem, object newItem) =>
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(newItem, Items.IndexOf(newItem)));
    }
}

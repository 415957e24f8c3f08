// Stand-in for Xamarin.Forms.Core: value types, enums, event arguments, Device, DependencyService.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public readonly struct Color
    {
        public Color(double r, double g, double b, double a = 1) { R = r; G = g; B = b; A = a; }
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        /// <summary>
        /// A four-digit "#ARGB" string is not expanded in this stub: "#F00F" parses as 0xF00F,
        /// giving R 0, G 0xF0/255, B 0x0F/255 and A 1, unlike Xamarin.Forms, which accepts #ARGB.
        /// Any text that is not hexadecimal makes uint.Parse throw.
        /// </summary>
        public static Color FromHex(string hex)
        {
            hex = hex.TrimStart('#');
            if (hex.Length == 3) hex = string.Concat(hex.Select(c => new string(c, 2)));
            uint v = uint.Parse(hex, NumberStyles.HexNumber);
            double Part(int shift) => ((v >> shift) & 0xFF) / 255.0;
            return new Color(Part(16), Part(8), Part(0), hex.Length == 8 ? Part(24) : 1);
        }

        public static readonly Color Default = new Color(-1, -1, -1, -1);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color Black = FromHex("#000000");
        public static readonly Color White = FromHex("#FFFFFF");
        public static readonly Color Red = FromHex("#FF0000");
        public static readonly Color Blue = FromHex("#0000FF");
        public static readonly Color DarkBlue = FromHex("#00008B");
        public static readonly Color RoyalBlue = FromHex("#4169E1");
        public static readonly Color Yellow = FromHex("#FFFF00");
        public static readonly Color Gray = FromHex("#808080");
        public static readonly Color DarkGray = FromHex("#A9A9A9");
        public static readonly Color LightGray = FromHex("#D3D3D3");
        public static readonly Color Gainsboro = FromHex("#DCDCDC");
        public static readonly Color Tomato = FromHex("#FF6347");
        public static readonly Color LightPink = FromHex("#FFB6C1");
        public static readonly Color Beige = FromHex("#F5F5DC");
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public readonly struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }
        public static implicit operator Thickness(double uniform) => new Thickness(uniform);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public readonly struct GridLength
    {
        public GridLength(double value, GridUnitType type = GridUnitType.Absolute) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double absolute) => new GridLength(absolute);
    }

    public sealed class RowDefinition { public GridLength Height { get; set; } = GridLength.Star; }
    public sealed class ColumnDefinition { public GridLength Width { get; set; } = GridLength.Star; }

    public readonly struct LayoutOptions
    {
        LayoutOptions(int alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public int Alignment { get; }
        public bool Expands { get; }
        public static readonly LayoutOptions Start = new LayoutOptions(0, false);
        public static readonly LayoutOptions Center = new LayoutOptions(1, false);
        public static readonly LayoutOptions End = new LayoutOptions(2, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(3, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(0, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(1, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(2, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(3, true);
    }

    public sealed class Keyboard
    {
        public static Keyboard Default { get; } = new Keyboard();
        public static Keyboard Text { get; } = new Keyboard();
        public static Keyboard Numeric { get; } = new Keyboard();
        public static Keyboard Url { get; } = new Keyboard();
    }

    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum TextAlignment { Start, Center, End }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum ClearButtonVisibility { Never, WhileEditing }
    public enum SelectionMode { None, Single, Multiple }
    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }
    public enum DependencyFetchTarget { GlobalInstance, NewInstance }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions options) { XamlCompilationOptions = options; }
        public XamlCompilationOptions XamlCompilationOptions { get; }
    }

    public sealed class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public sealed class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public sealed class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IReadOnlyList<object> previousSelection, IReadOnlyList<object> currentSelection) { PreviousSelection = previousSelection; CurrentSelection = currentSelection; }
        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    public sealed class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public sealed class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public sealed class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(double oldValue, double newValue) { OldValue = oldValue; NewValue = newValue; }
        public double OldValue { get; }
        public double NewValue { get; }
    }

    public static class Device
    {
        public static void BeginInvokeOnMainThread(Action action) => DeviceHost.Post(action);

        /// <summary>
        /// This stub returns fixed sizes and ignores targetElementType, whereas Xamarin.Forms asks
        /// the platform, so the real values depend on the device and on the element type.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Caption: return 12;
                case NamedSize.Body: case NamedSize.Subtitle: return 16;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementor) { Implementor = implementor; }
        public Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly List<Assembly> assemblies = new List<Assembly>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        internal static void Register(Assembly assembly) { if (!assemblies.Contains(assembly)) assemblies.Add(assembly); }
        internal static void Reset() { assemblies.Clear(); instances.Clear(); }

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            Type implementor = assemblies.SelectMany(a => a.GetCustomAttributes<DependencyAttribute>())
                .Select(d => d.Implementor).FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
            if (implementor == null) return null;
            if (fetchTarget == DependencyFetchTarget.NewInstance) return (T)Activator.CreateInstance(implementor);
            if (!instances.TryGetValue(typeof(T), out object instance)) instances[typeof(T)] = instance = Activator.CreateInstance(implementor);
            return (T)instance;
        }
    }

    public static class Forms
    {
        /// <summary>
        /// Only the assembly of the activity's type is registered for DependencyService lookups,
        /// and the bundle is ignored; Xamarin.Forms' Android Init scans the loaded assemblies for
        /// their attributes.
        /// </summary>
        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle) => DependencyService.Register(activity.GetType().Assembly);
    }
}

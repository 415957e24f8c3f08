// Stand-in for Xamarin.Forms.Core: bindable objects, the element tree, bindings and resources.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    public sealed class BindableProperty
    {
        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public object DefaultValue { get; private set; }
        internal Action<BindableObject, object, object> Changed;

        internal static BindableProperty Create(string name, Type returnType, object defaultValue = null, Action<BindableObject, object, object> changed = null)
        {
            if (defaultValue == null && returnType.IsValueType) defaultValue = Activator.CreateInstance(returnType);
            return new BindableProperty { PropertyName = name, ReturnType = returnType, DefaultValue = defaultValue, Changed = changed };
        }
    }

    public sealed class Binding
    {
        public Binding(string path) { Path = path; }
        public string Path { get; set; }
        public string StringFormat { get; set; }

        /// <summary>
        /// Only a single property name or "." is read here, not a dotted path as in Xamarin.Forms;
        /// a property that is not found reads as null.
        /// </summary>
        internal object Read(object context)
        {
            object value = Path == "." ? context : context.GetType().GetProperty(Path)?.GetValue(context);
            return StringFormat == null ? value : string.Format(StringFormat, value);
        }
    }

    public class BindableObject
    {
        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, Binding> bindings = new Dictionary<BindableProperty, Binding>();
        readonly Dictionary<BindableProperty, string> dynamicKeys = new Dictionary<BindableProperty, string>();
        object context;
        bool hasContext;

        public object GetValue(BindableProperty property) => values.TryGetValue(property, out object value) ? value : property.DefaultValue;

        public void SetValue(BindableProperty property, object value)
        {
            object old = GetValue(property);
            values[property] = value;
            if (!Equals(old, value)) property.Changed?.Invoke(this, old, value);
        }

        public object BindingContext
        {
            get => hasContext ? context : (this as Element)?.Parent?.BindingContext;
            set { context = value; hasContext = true; Refresh(); }
        }

        public void SetBinding(BindableProperty property, Binding binding)
        {
            bindings[property] = binding;
            ApplyBindings();
        }

        public void SetDynamicResource(BindableProperty property, string key)
        {
            dynamicKeys[property] = key;
            ApplyDynamicResources();
        }

        /// <summary>
        /// Bindings are read only when this runs (on SetBinding, a new BindingContext or a new
        /// Parent) and never written back; unlike Xamarin.Forms, nothing listens for
        /// PropertyChanged on the source, and there are no two-way bindings.
        /// </summary>
        internal void ApplyBindings()
        {
            object source = BindingContext;
            if (source == null) return;
            foreach (KeyValuePair<BindableProperty, Binding> b in bindings)
                SetValue(b.Key, XamlLoader.ConvertValue(b.Value.Read(source), b.Key.ReturnType, b.Key.PropertyName));
        }

        internal void ApplyDynamicResources()
        {
            foreach (KeyValuePair<BindableProperty, string> d in dynamicKeys.ToList())
                if (ResourceDictionary.TryFind(this as Element, d.Value, out object value))
                    SetValue(d.Key, XamlLoader.ConvertValue(value, d.Key.ReturnType, d.Key.PropertyName));
        }

        internal virtual void Refresh()
        {
            ApplyBindings();
            ApplyDynamicResources();
        }
    }

    public class Element : BindableObject
    {
        Element parent;
        public string StyleId { get; set; }

        public Element Parent
        {
            get => parent;
            set { parent = value; Refresh(); }
        }

        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        internal override void Refresh()
        {
            base.Refresh();
            foreach (Element child in LogicalChildren.ToList()) child.Refresh();
        }

        internal T Adopt<T>(T child) where T : Element
        {
            if (child != null) child.Parent = this;
            return child;
        }

        public Page FindPage()
        {
            for (Element e = this; e != null; e = e.Parent)
                if (e is Page page) return page;
            return null;
        }
    }

    public class ElementCollection<T> : Collection<T> where T : Element
    {
        readonly Element owner;
        internal ElementCollection(Element owner) { this.owner = owner; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); owner.Adopt(item); }
        protected override void SetItem(int index, T item) { base.SetItem(index, item); owner.Adopt(item); }
    }

    public sealed class ResourceDictionary
    {
        readonly Dictionary<string, object> entries = new Dictionary<string, object>();
        internal Element Owner;

        public object this[string key]
        {
            get => entries.TryGetValue(key, out object value) ? value : throw new KeyNotFoundException("The resource '" + key + "' is not present in the dictionary.");
            set { entries[key] = value; Owner?.Refresh(); }
        }

        public bool TryGetValue(string key, out object value) => entries.TryGetValue(key, out value);

        internal static bool TryFind(Element element, string key, out object value)
        {
            // Looks in each ancestor's own dictionary and then in the application's, with no
            // merged dictionaries as Xamarin.Forms has.
            for (Element e = element; e != null; e = e.Parent)
                if (e is VisualElement v && v.HasResources && v.Resources.TryGetValue(key, out value)) return true;
            value = null;
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out value);
        }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), Color.Default);
        ResourceDictionary resources;

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        /// <summary>
        /// These are plain properties here, not bindable ones as in Xamarin.Forms, so they cannot
        /// be bound and changing them raises no change callback.
        /// </summary>
        public bool IsVisible { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
        public bool InputTransparent { get; set; }
        public double HeightRequest { get; set; } = -1;
        public double WidthRequest { get; set; } = -1;
        public double MinimumHeightRequest { get; set; } = -1;
        public double MinimumWidthRequest { get; set; } = -1;
        public double Opacity { get; set; } = 1;
        public double Rotation { get; set; }
        public double RotationX { get; set; }
        public double RotationY { get; set; }
        public double Scale { get; set; } = 1;
        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        internal bool HasResources => resources != null;
        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary { Owner = this });
            set { resources = value; value.Owner = this; Refresh(); }
        }

        public INavigation Navigation
        {
            get
            {
                for (Element e = this; e != null; e = e.Parent)
                    if (e is NavigationPage navigationPage) return navigationPage.Navigator;
                return Application.Current?.ModalNavigator;
            }
        }

        /// <summary>
        /// Always reports success, whatever the element's visibility or IsEnabled, and the focused
        /// element is tracked in DeviceHost.Focused.
        /// </summary>
        public bool Focus()
        {
            VisualElement old = DeviceHost.Focused;
            if (old == this) return true;
            DeviceHost.Focused = this;
            old?.Unfocused?.Invoke(old, new FocusEventArgs(old, false));
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (DeviceHost.Focused != this) return;
            DeviceHost.Focused = null;
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }
    }

    public class View : VisualElement
    {
        public Thickness Margin { get; set; }
        public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
        public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
        public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
    }

    public interface IGestureRecognizer { }

    public sealed class TapGestureRecognizer : IGestureRecognizer
    {
        public int NumberOfTapsRequired { get; set; } = 1;
        public event EventHandler Tapped;
        /// <summary>
        /// NumberOfTapsRequired is ignored: each call counts as a completed tap.
        /// </summary>
        public void SendTapped(View sender) => Tapped?.Invoke(sender, EventArgs.Empty);
    }

    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public sealed class DataTemplate
    {
        readonly Func<object> create;
        internal DataTemplate(Func<object> create) { this.create = create; }
        public object CreateContent() => create();
    }

    public static class ViewExtensions
    {
        /// <summary>
        /// Both methods jump straight to the end value and ignore length, whereas Xamarin.Forms
        /// animates over that many milliseconds.
        /// </summary>
        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250)
        {
            view.Scale = scale;
            return Task.FromResult(true);
        }

        public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250)
        {
            view.Rotation = rotation;
            return Task.FromResult(true);
        }
    }
}

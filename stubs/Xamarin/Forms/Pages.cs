// Stand-in for Xamarin.Forms.Core: pages, navigation, dialogs and the application.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.PlatformConfiguration;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        Task PushAsync(Page page);
        Task<Page> PopAsync();
        Task PopToRootAsync();
        Task PushModalAsync(Page page);
    }

    public class Page : VisualElement
    {
        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;
        internal void SendAppearing() => OnAppearing();
        internal void SendDisappearing() => OnDisappearing();

        public bool SendBackButtonPressed()
        {
            if (OnBackButtonPressed()) return true;
            INavigation navigation = Navigation;
            if (navigation.NavigationStack.Count < 2 || navigation.NavigationStack.Last() != this) return false;
            navigation.PopAsync();
            return true;
        }

        public async Task DisplayAlert(string title, string message, string cancel) =>
            await DeviceHost.Show(new Dialog { Title = title, Message = message, Cancel = cancel });

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel) =>
            await DeviceHost.Show(new Dialog { Title = title, Message = message, Accept = accept, Cancel = cancel }) != null;

        /// <summary>
        /// In this stub, placeholder, maxLength and keyboard are accepted but ignored, unlike
        /// Xamarin.Forms, which passes them to the prompt dialog it shows.
        /// </summary>
        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "") =>
            DeviceHost.Show(new Dialog { Title = title, Message = message, Accept = accept, Cancel = cancel, Text = initialValue, IsPrompt = true });

        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => new PlatformElementConfiguration<T, Page>(this);
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        View content;
        public View Content { get => content; set => content = Adopt(value); }
        public override IEnumerable<Element> LogicalChildren => content == null ? Enumerable.Empty<Element>() : new Element[] { content };
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.Create("HasNavigationBar", typeof(bool), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.Create("HasBackButton", typeof(bool), true);
        readonly List<Page> stack = new List<Page>();
        internal readonly INavigation Navigator;

        public NavigationPage(Page root)
        {
            Navigator = new StackNavigator(this);
            stack.Add(Adopt(root));
        }

        public Page CurrentPage => stack.Last();
        public override IEnumerable<Element> LogicalChildren => stack;
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

        sealed class StackNavigator : INavigation
        {
            readonly NavigationPage owner;
            public StackNavigator(NavigationPage owner) { this.owner = owner; }
            public IReadOnlyList<Page> NavigationStack => owner.stack.ToList();
            public Task PushModalAsync(Page page) => Application.Current.ModalNavigator.PushModalAsync(page);

            /// <summary>
            /// This stub's PushAsync adds the page and returns an already completed task, whereas
            /// in Xamarin.Forms the task finishes only after the platform has shown the page,
            /// animated by default.
            /// </summary>
            public Task PushAsync(Page page)
            {
                owner.stack.Add(owner.Adopt(page));
                Application.Current?.UpdateShown();
                return Task.CompletedTask;
            }

            public Task<Page> PopAsync()
            {
                if (owner.stack.Count < 2) return Task.FromResult<Page>(null);
                Page page = owner.stack.Last();
                owner.stack.RemoveAt(owner.stack.Count - 1);
                Application.Current?.UpdateShown();
                return Task.FromResult(page);
            }

            public Task PopToRootAsync()
            {
                owner.stack.RemoveRange(1, owner.stack.Count - 1);
                Application.Current?.UpdateShown();
                return Task.CompletedTask;
            }
        }
    }

    public class Application : Element
    {
        Page mainPage, shown;
        readonly List<Page> modals = new List<Page>();
        internal readonly INavigation ModalNavigator;

        public Application()
        {
            Current = this;
            ModalNavigator = new ModalNavigation(this);
        }

        public static Application Current { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public IReadOnlyList<Page> ModalStack => modals;

        public Page MainPage
        {
            get => mainPage;
            set
            {
                mainPage = value;
                modals.Clear();
                UpdateShown();
            }
        }

        public Page ShownPage => shown;

        /// <summary>
        /// Quit here only sets DeviceHost.QuitRequested, while Xamarin.Forms asks the platform to
        /// close the application.
        /// </summary>
        public void Quit() => DeviceHost.QuitRequested = true;
        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }
        internal void SendStart() => OnStart();
        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();

        internal void UpdateShown()
        {
            if (DeviceHost.App != this) return;
            Page top = modals.Count > 0 ? modals.Last() : mainPage;
            while (top is NavigationPage navigationPage) top = navigationPage.CurrentPage;
            if (top == shown) return;
            Page old = shown;
            shown = top;
            if (old != null && DeviceHost.Focused?.FindPage() == old) DeviceHost.Focused = null;
            old?.SendDisappearing();
            top?.SendAppearing();
        }

        sealed class ModalNavigation : INavigation
        {
            readonly Application owner;
            public ModalNavigation(Application owner) { this.owner = owner; }
            public IReadOnlyList<Page> NavigationStack => owner.modals.ToList();
            public Task PushAsync(Page page) => throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            public Task PopToRootAsync() => throw new InvalidOperationException("PopToRootAsync is not supported globally on Android, please use a NavigationPage.");

            public Task PushModalAsync(Page page)
            {
                owner.modals.Add(page);
                owner.UpdateShown();
                return Task.CompletedTask;
            }

            public Task<Page> PopAsync()
            {
                if (owner.modals.Count == 0) return Task.FromResult<Page>(null);
                Page page = owner.modals.Last();
                owner.modals.Remove(page);
                owner.UpdateShown();
                return Task.FromResult(page);
            }
        }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public interface IConfigPlatform { }
    public sealed class iOS : IConfigPlatform { }

    public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        TElement Element { get; }
    }

    internal sealed class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        public PlatformElementConfiguration(TElement element) { Element = element; }
        public TElement Element { get; }
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.Create("UseSafeArea", typeof(bool));

        public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValue(UseSafeAreaProperty, value);

        public static IPlatformElementConfiguration<iOS, Xamarin.Forms.Page> SetUseSafeArea(this IPlatformElementConfiguration<iOS, Xamarin.Forms.Page> config, bool value)
        {
            SetUseSafeArea(config.Element, value);
            return config;
        }
    }
}

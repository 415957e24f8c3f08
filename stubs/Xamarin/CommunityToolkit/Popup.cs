// Stand-in for Xamarin.CommunityToolkit: the popup that the phone shows over the page.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(Content))]
    public class Popup : VisualElement
    {
        View content;
        public View Content { get => content; set => content = Adopt(value); }
        /// <summary>
        /// Size is only stored here; nothing lays the popup out by it.
        /// </summary>
        public Size Size { get; set; }
        public bool IsLightDismissEnabled { get; set; } = true;
        public override IEnumerable<Element> LogicalChildren => content == null ? Enumerable.Empty<Element>() : new Element[] { content };
        public void Dismiss(object result) => DeviceHost.ClosePopup(result);
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class NavigationExtensions
    {
        public static Task<object> ShowPopupAsync(this INavigation navigation, UI.Views.Popup popup) => DeviceHost.ShowPopup(popup);
    }
}

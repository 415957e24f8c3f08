// Stand-in for the Android device under Xamarin: what the device shows (toasts, dialogs, popups, opened
// addresses) and does (its main loop, storage), set and read by the phone (stubs/Phone).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Xamarin
{
    public sealed class Dialog
    {
        public string Title, Message, Accept, Cancel, Text;
        public bool IsPrompt;
        internal TaskCompletionSource<string> Answer = new TaskCompletionSource<string>();
        public void Close(string answer) { DeviceHost.Dialogs.Remove(this); Answer.SetResult(answer); }
    }

    public static class DeviceHost
    {
        public static Action<Action> Post;
        public static Application App;
        public static string DataDir = System.IO.Path.GetTempPath();
        public static readonly List<string> Toasts = new List<string>();
        public static readonly List<string> Opened = new List<string>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static Popup Popup;
        public static VisualElement Focused;
        public static bool QuitRequested;
        static TaskCompletionSource<object> popupResult;

        public static void Reset()
        {
            App = null; Popup = null; Focused = null; QuitRequested = false;
            Toasts.Clear(); Opened.Clear(); Dialogs.Clear();
            DependencyService.Reset();
            Essentials.DeviceInfo.Platform = Essentials.DevicePlatform.Unknown;
        }

        internal static Task<string> Show(Dialog dialog)
        {
            Dialogs.Add(dialog);
            return dialog.Answer.Task;
        }

        internal static Task<object> ShowPopup(Popup popup)
        {
            Popup = popup;
            popupResult = new TaskCompletionSource<object>();
            return popupResult.Task;
        }

        public static void ClosePopup(object result)
        {
            Popup = null;
            popupResult?.TrySetResult(result);
        }
    }
}

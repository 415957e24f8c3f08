// Stand-in for Mono.Android and Xamarin.Forms.Platform.Android: activities started on the phone's main
// loop, toasts put on its screen, and the Forms activity that hands the app to the phone.
using System;

namespace Android.OS
{
    public sealed class Bundle { }
}

namespace Android.Content
{
    public class Context { }

    public sealed class Intent
    {
        public Intent(Context context, Type type) { Type = type; }
        public Type Type { get; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Sensor = 4 }

    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // Xamarin.Android copies the resource ids of referenced libraries here; the app references none.
        public static void UpdateIdValues() { }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public static class Application
    {
        public static Content.Context Context { get; } = new Content.Context();
    }

    public class Activity : Content.Context
    {
        protected virtual void OnCreate(OS.Bundle savedInstanceState) { }
        protected virtual void OnResume() { }

        public void StartActivity(Content.Intent intent) => Xamarin.DeviceHost.Post(() => Launch(intent.Type));

        /// <summary>
        /// Calls OnCreate with a null bundle and then OnResume; Android also calls OnStart between
        /// these two, which this stub has no method for.
        /// </summary>
        public static void Launch(Type type)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.OnCreate(null);
            activity.OnResume();
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short, Long }

    public sealed class Toast
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        /// <summary>
        /// The context and duration are ignored, and Show only adds the text to the phone's list of
        /// toasts.
        /// </summary>
        public static Toast MakeText(Content.Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Xamarin.DeviceHost.Toasts.Add(text);
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            DeviceHost.App = application;
            application.SendStart();
            application.UpdateShown();
        }
    }
}

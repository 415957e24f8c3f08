using Android.App;
using Android.Widget;
using TelveRa.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(MessageAndroid))]
namespace TelveRa.Droid
{
    /// <summary>
    /// The Dependency attribute registers this class, so DependencyService.Get&lt;IMessage&gt;()
    /// returns these toasts on Android.
    /// </summary>
    public class MessageAndroid : IMessage
    {
        public void LongAlert(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Long).Show();
        }

        public void ShortAlert(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Short).Show();
        }
    }
}

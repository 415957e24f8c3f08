/*
 * Acts as the app's launcher screen, shown with the splash theme, and opens MainActivity after a
 * set delay; NoHistory keeps it off the back stack.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace TelveRa.Droid
{
    [Activity(Label = "담소세니2", Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true, ScreenOrientation = ScreenOrientation.Sensor, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Runs on every resume, so each return to this screen schedules another delayed
            // launch.
            Task startupWork = new Task(() => { SimulateStartup(); });
            startupWork.Start();
        }

        async Task SimulateStartup()
        {
            // The wait length comes from Common_Data.Delay_msec and runs on a thread-pool task,
            // not the UI thread.
            await Task.Delay(Common_Data.Delay_msec);
            StartActivity(new Intent(Application.Context, typeof(MainActivity)));
        }
    }
}

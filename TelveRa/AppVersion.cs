/*
 * Holds the application's version string as a single shared static field.
 */
namespace TelveRa
{
    public static class AppVersion
    {
        static public string CurVersion = "2.1.1";
    }
}

namespace TelveRa
{
    /// <summary>
    /// An empty subclass that App uses as the Android start page.
    /// </summary>
    public class Android_Login : LoginPage
    {
    }
}

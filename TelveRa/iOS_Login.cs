namespace TelveRa
{
    public class iOS_Login : LoginPage
    {
    }
}

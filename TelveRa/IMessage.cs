namespace TelveRa
{
    /// <summary>
    /// Implemented per platform and obtained through DependencyService.Get; used for brief notices
    /// that need no answer.
    /// </summary>
    public interface IMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}

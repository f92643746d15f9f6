namespace TorveDor.Survey.ViewModels
{
    /// <summary>
    /// The popup that offers e-mail addresses to send a signed document to.
    /// </summary>
    public interface IEmailBrowserViewModel
    {
    }
}

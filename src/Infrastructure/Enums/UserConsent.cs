namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    /// <summary>
    /// Answer to the privacy policy. Decline is first: it is the state before the user has
    /// chosen, in which the privacy popup may not be closed.
    /// </summary>
    public enum UserConsent
    {
        Decline,
        Agree,
        Disagree
    }
}

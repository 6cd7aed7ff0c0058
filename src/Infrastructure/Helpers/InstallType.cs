namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers
{
    /// <summary>
    /// Which WebView2 runtime channel is installed, if any.
    /// </summary>
    public enum InstallType
    {
        NotInstalled,
        WebView2,
        EdgeChromiumDev,
        EdgeChromiumBeta,
        EdgeChromiumCanary
    }
}

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.RestClient
{
    /// <summary>
    /// How requests reach the network: directly (Basic), through the system default proxy with
    /// the user's credentials, or through a manually set proxy.
    /// </summary>
    public enum ConnectionType
    {
        Basic,
        DefaultCredentials,
        Proxy
    }
}

namespace Lannolia.OutlookDesktopAddIn
{
    /// <summary>
    /// Methods that are exposed at Ribbon level
    /// </summary>
    public interface ILannoliaRibbon
    {
        /// <summary>
        /// Enables the Lannolia button
        /// </summary>
        void EnableLannoliaButton();

        /// <summary>
        /// Disables the Lannolia button
        /// </summary>
        void DisableLannoliaButton();

        /// <summary>
        /// Logs that the plugin was opened
        /// </summary>
        void LogPluginOpenEvent();
    }
}

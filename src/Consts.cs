/*
 * Shared constant values: timeouts and delays in milliseconds, page sizes, width limits, fixed
 * strings and setting names. These are const fields, so their values are compiled into every call
 * site, and changing one means rebuilding all code that reads it.
 */
namespace Lannolia.OutlookDesktopAddIn
{
    public static class Consts
    {
        /// <summary>
        /// One second in milliseconds, so for example 5 * Second gives 5000.
        /// </summary>
        internal const int Second = 1000;
        public const uint DefaultPageSize = 50;
        /// <summary>
        /// 60000 ms, which is 60 * Second, or one minute.
        /// </summary>
        public const int DefaultRefreshDelayTimeMilliseconds = 60000;
        public const string LoginUriForNetworkAvailability = "https://app.example";

        /// <summary>
        /// 40000 ms, which is 40 seconds.
        /// </summary>
        internal const int DefaultRestClientTimeout = 40000;

        /// <summary>
        /// Items to load ahead of time, a fixed count of 4.
        /// </summary>
        internal const int AmountOfCollectionItemsToPreLoad = 4;

        public const string PluginInitializationEvent = "Plugin initialization";

        public const string ShowLoginPageEvent = "Show login page";

        public const string ShowCRMLoginPageEvent = "Show CRM login page";

        public const string AssetInsertionEvent = "Insert an asset";

        public const string SendMailItemWithLannoliaLinksEvent = "Send mail item with lannolia links";

        public const string SendMailItemWithoutLannoliaLinksEvent = "Send mail item without lannolia links";

        public const string LoadChannelsTabEvent = "Load channels tab";

        public const string LoadRecentTabEvent = "Load recent tab";

        public const string LoadCollectionsTabEvent = "Load collections tab";

        public const string LoadUploadsTabEvent = "Load uploads tab";

        public const string SearchAndLoadFirstPageEvent = "Search and load first page";

        public const string LoginPageLoadingEvent = "Login page loading";

        public const string OpenChannelEvent = "Open channel";

        public const string OpenFolderEvent = "Open folder";

        public const string OpenSmartFolderEvent = "Open smart folder";

        public const string OpenPhotoAlbumEvent = "Open photo album";

        public const string OpenCollectionEvent = "Open collection";

        public const string TemplateChannelType = "template";
        public const string Version14 = "1.4.0.0";
        public const string SpecialHighlightCharacter = ";#sprtr#;";
        /// <summary>
        /// An int, while DefaultPageSize above is a uint, so combining the two needs a cast.
        /// </summary>
        public const int DefaultSearchPageSize = 10;

        /// <summary>
        /// Width fractions between 0.23 and 0.50. On a 1920-pixel width, for example, they give
        /// 441.6 and 960 pixels.
        /// </summary>
        public const double PluginMinWidthPercentage = 0.23;
        public const double PluginMaxWidthPercentage = 0.50;
        public const string ShowcasePropertyName = "ShowcaseProperty";
        public const string ShowcaseIdPropertyName = "LannoliaShowcaseId";

        /// <summary>
        /// Each setting name below is the same text as its constant's identifier.
        /// </summary>
        public const string ProxyUsername = "ProxyUsername";
        public const string ProxyPassword = "ProxyPassword";
        public const string ProxyUseManual = "ProxyUseManual";
        public const string ProxyUseDefault = "ProxyUseDefault";
        public const string ProxyUrl = "ProxyUrl";
        public const string InstalledUsing = "InstalledUsing";
        
        public const string CrmRequestFailedError = "Crm token refresh failed. Relogin required.";
        
        public const double AssetImageSize = 49;
        
        public const string ThreeDimensionalType = "3d-model";
        
        public const string ExitExperienceChannelMessage = "EXIT_CHANNEL";
        
        public const string Lead = "lead";
        public const string Contact = "contact";
        
        public const string StatusCodeKey = "statusCode";
        public const string TagsWithoutCategoryId = "TAGS_WITHOUT_CATEGORY";
        
        /// <summary>
        /// 500 ms, half of Second.
        /// </summary>
        public const int DebounceTime = 500; // in milliseconds
    }
}

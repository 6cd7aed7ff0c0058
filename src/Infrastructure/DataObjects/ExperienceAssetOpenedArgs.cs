namespace Lannolia.OutlookDesktopAddIn.Infrastructure.DataObjects
{
    public class ExperienceAssetOpenedArgs
    {
        /// <summary>
        /// Gets or sets the link.
        /// </summary>
        /// <value>
        /// The link.
        /// </value>
        public string Link { get; set; }
    }
}

/*
 * Channel as returned by the API, with its background, cover, logo, root node, template and flags.
 * Properties without JsonProperty bind by name, which Newtonsoft matches case-insensitively on
 * read. Setting CoverFocalPoint parses it into the X and Y coordinates.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    public class ChannelGetResponse
    {
        #region Private fields

        private string _coverFocalPoint;

        #endregion

        /// <summary>
        /// The JSON field named background fills this Background property.
        /// </summary>
        [JsonProperty("background")]
        public DownloadUrlModel Background { get; set; }
        public DownloadUrlModel Cover { get; set; }
        public string Href { get; set; }
        public string Id { get; set; }
        public bool IsPersonal { get; set; }
        public bool IsHidden { get; set; }
        public string Name { get; set; }
        public string ResourceType { get; set; }
        public RootChannelNodeModel RootChannelNode { get; set; }
        public LogoModel Logo { get; set; }
        public string LogoPosition { get; set; }
        public string Type { get; set; }
        public string Template { get; set; }
        public TemplateAsset CurrentTemplateAsset { get; set; }
        public double CoverFocalPointX { get; set; }
        public double CoverFocalPointY { get; set; }
        public string CoverFocalPoint
        {
            get => _coverFocalPoint;
            set
            {
                _coverFocalPoint = value;
                // A null value is stored but leaves the earlier coordinates as they were.
                if (_coverFocalPoint != null)
                {
                    SetCoordinates();
                    
                }
            }
        }

        /// <summary>
        /// Splits on '/' and parses each half with the invariant culture, so "0.5/0.25" gives X 0.5
        /// and Y 0.25 whatever the user's decimal separator. Any failure is caught, and X may then
        /// already be updated while Y keeps its previous value.
        /// </summary>
        private void SetCoordinates()
        {
            try
            {
                CoverFocalPointX = Convert.ToDouble(_coverFocalPoint.Split('/')[0], CultureInfo.InvariantCulture);
                CoverFocalPointY = Convert.ToDouble(_coverFocalPoint.Split('/')[1], CultureInfo.InvariantCulture);
            }
            catch
            {
            }
        }
    }
}

/*
 * Organization settings: feature switches, privacy policy URL and the pieces of a privacy notice.
 * The notice is a leading text followed by links, each with its own text and a trailing text.
 * ToString joins these pieces into one plain string.
 */
using System.Collections.Generic;
using System.Text;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Organization
{
    public class OrganizationModel
    {
        public bool ShowPrivacyLink { get; set; }
        public string PrivacyPolicyLeadingText { get; set; }
        public List<LinkContent> Links { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string PrivacyPolicyUrl { get; set; }
        public bool UrlAssetsEnabled { get; set; }
        public bool ThreeDimensionalAssetsEnabled { get; set; }
        public bool PersonalContentEnabled { get; set; }
        public bool ContentTagCategoriesEnabled { get; set; }
        public bool PluginEmailSharing { get; set; }
        public bool SearchV3Enabled { get; set; }



        /// <summary>
        /// Builds a plain-text notice from the leading text plus each link's LinkText and
        /// TextAfterLink, in list order. The Link URLs are left out. For example, "Read our " with
        /// one link whose texts are "policy" and "." gives "Read our policy.".
        /// </summary>
        public override string ToString()
        {
            // A null leading text starts the builder empty, so the result can be an empty string.
            var result = new StringBuilder(PrivacyPolicyLeadingText);
            // With no link list, only the leading text is returned.
            if (Links == null)
                return result.ToString();
            foreach (var link in Links)
            {
                result.Append(link.LinkText);
                result.Append(link.TextAfterLink);
            }
            return result.ToString();
        }
        /// <summary>
        /// One segment of the privacy notice: a target URL, the text shown for it and the text that
        /// follows it.
        /// </summary>
        public class LinkContent
        {
            public string Link { get; set; }
            public string LinkText { get; set; }
            public string TextAfterLink { get; set; }

            /// <summary>
            /// Created once and shared by every caller, with every field null.
            /// </summary>
            public static LinkContent Default { get; } = new LinkContent();
        }
    }
}

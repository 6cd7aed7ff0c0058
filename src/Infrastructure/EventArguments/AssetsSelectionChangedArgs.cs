/*
 * Carries the list of asset ids after a selection change. The given list is stored as is, not
 * copied.
 */
using System.Collections.Generic;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments
{
    public class AssetsSelectionChangedArgs
    {
        public AssetsSelectionChangedArgs(List<string> assetIds)
        {
            AssetIds = assetIds;
        }

        public List<string> AssetIds { get; set; }
    }
}

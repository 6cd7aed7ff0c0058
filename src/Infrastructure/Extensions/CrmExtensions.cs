/*
 * Helpers over CrmCheckedModel selections. They detect a lead chosen together with a selected
 * contact or a related-to choice, find another selected entity of a given type, count the selected
 * entities of a type, and append the None entry. Lead detection compares Entity.Type with "lead"
 * and tolerates a null model or entity.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Properties;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions
{
    public static class CrmExtensions
    {
        public static bool IsLeadSelectedAfterContacts(this CrmCheckedModel crmCheckedModel, ObservableCollection<CrmCheckedModel> crmObjects)
        {
            // True only when this item is a lead and at least one item in the collection is
            // selected with type "contact".
            return IsLead(crmCheckedModel) && crmObjects.Any(p => p.IsSelected && p.Entity.Type == "contact");
        }

        public static bool IsLeadSelectedAfterRelatedTo(this CrmCheckedModel crmCheckedModel, bool isRelatedToSelected, bool isNoneSelected)
        {
            return IsLead(crmCheckedModel) && isRelatedToSelected && !isNoneSelected;
        }

        public static CrmCheckedModel GetPastSelectedEntity(this List<CrmCheckedModel> crmCheckedModels, string currentEntityId, string entityType)
        {
            // Skips the entity with currentEntityId so that a different selected entity of the
            // type is found, and falls back to CrmCheckedModel.Default instead of null.
            return crmCheckedModels.FirstOrDefault(i => i.Entity.Type == entityType && i.IsSelected && i.Entity.Id != currentEntityId) ?? CrmCheckedModel.Default;
        }

        public static int GetSelectedEntitiesCount(this List<CrmCheckedModel> crmCheckedModels, string entityType)
        {
            return crmCheckedModels.Count(i => i.Entity.Type == entityType && i.IsSelected);
        }

        public static List<CrmCheckedModel> AddNone(this List<CrmCheckedModel> crmCheckedModels)
        {
            // None is added only when something is selected and no item of None's type exists yet,
            // so repeated calls add it at most once; the list is changed in place and the same
            // instance is returned.
            if (crmCheckedModels.Any(i => i.IsSelected))
            {
                if (!crmCheckedModels.Exists(i => i.Entity.Type == CrmCheckedModel.None.Entity.Type))
                {
                    // Inserting at Count appends None at the end.
                    crmCheckedModels.Insert(crmCheckedModels.Count, CrmCheckedModel.None);
                }
            }

            return crmCheckedModels;
        }

        public static bool IsNone(this CrmCheckedModel crmCheckedModel)
        {
            // The type is compared with the lowercased None resource; a null Entity gives false.
            return crmCheckedModel.Entity?.Type == Resources.None.ToLower();
        }

        private static bool IsLead(this CrmCheckedModel crmCheckedModel)
        {
            return crmCheckedModel?.Entity?.Type == "lead";
        }
    }
}

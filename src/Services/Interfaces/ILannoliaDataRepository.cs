/*
 * Declares local persistence for add-in state: the last chosen theme, device id and user device,
 * files still processing, pending showcase models and owners, and the new-version dismissal count
 * and last released version. Each group has save or add, get, and usually remove methods.
 */
using System.Collections.Generic;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
   public interface ILannoliaDataRepository
   {
      string GetLastThemeId();
      void SaveLastThemeId(string themeId);
      string GetDeviceId();
      string GetUserDevice();
      void SaveDeviceIdAndUserModel(string deviceId, string userDevice);
      void AddProcessingFile(IdNameModel file);
      /// <summary>
      /// Removal is keyed by a ticket id string, while AddProcessingFile takes a whole IdNameModel.
      /// </summary>
      void RemoveProcessingFile(string ticketId);
      void ClearProcessingFiles();
      List<IdNameModel> GetAllProcessingFiles();
      /// <summary>
      /// Removal is keyed by showcase id, while AddShowcaseModel stores a whole ShowcaseModel.
      /// </summary>
      void RemoveShowcaseFinalizationModel(string showcaseId);
      List<ShowcaseModel> GetShowcaseModels();
      void AddShowcaseModel(ShowcaseModel showcaseModel);
      void SaveDismissesNewVersionCount(int count);
      /// <summary>
      /// Returns int?, so callers must handle null as a separate case from a saved count of zero.
      /// </summary>
      int? GetDismissesNewVersionCount();
      void SaveLastReleasedVersion(string newReleasedVersion);
      string GetLastReleasedVersion();
      void SaveShowcaseOwner(ShowcaseOwner showcaseOwner);
      List<ShowcaseOwner> GetShowcaseOwners();
      void RemoveShowcaseOwner(string showcaseId);
   }
}

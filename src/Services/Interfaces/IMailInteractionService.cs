/*
 * Declares the operations on the active mail window through its MailItemInspectorWrapper: starting
 * and ending an edit, inserting a privacy policy link for an organization and a Lannolia link into
 * the body, building link strings for a showcase's collection or asset, reading a MailItem's
 * recipients as RecipientModel values, and opening a new mail window from an argument object.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Collections;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Organization;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface IMailInteractionService
    {
        MailItemInspectorWrapper ActiveWindowInspectorWrapper { get; }
        void StartEditing();
        void EndEditing();
        void AddPrivacyPolicyLinkToMailBody(OrganizationModel organizationModel);
        void AddLannoliaLinkToMailBody(LannoliaLink lannoliaLink);
        string GetLinkForCollection(ShowcaseModel showcaseModel, CollectionModel collectionModel);
        string GetLinkForAsset(ShowcaseModel showcaseModel, ShowcaseAssetModel showcaseAssetModel);
        List<RecipientModel> GetRecipientModelsFromMail(MailItem mailItem);
        void OpenNewEmailWindow(OpenNewEmailWindowArg openNewEmailWindowArg);
    }
}

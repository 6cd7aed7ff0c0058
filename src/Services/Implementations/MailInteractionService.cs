/*
 * Connects view model actions to Outlook and Word. Each editing or insert call finds the active
 * mail window's inspector wrapper, gets its Word document through the mail item service, and hands
 * that document to the Word document service. Inserts stop with an Info log when there is no
 * document. The service also builds share links for assets and collections, turns a mail's
 * recipients into recipient models marked internal or external, and opens new mail windows with
 * optional attachments.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Collections;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Organization;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class MailInteractionService : IMailInteractionService
    {
        private readonly IWordDocumentService _wordDocumentService;
        private readonly IMailItemService _mailItemService;
        private readonly ILannoliaApiLogicService _lannoliaApiLogicService;
        private readonly ILoggerService _loggerService;

        public MailInteractionService(IWordDocumentService wordDocumentService, IMailItemService mailItemService,
            ILannoliaApiLogicService lannoliaApiLogicService, ILoggerService loggerService)
        {
            _wordDocumentService = wordDocumentService;
            _mailItemService = mailItemService;
            _lannoliaApiLogicService = lannoliaApiLogicService;
            _loggerService = loggerService;
        }

        /// <summary>
        /// Read anew on every access, so each call works on the window active at that moment; it is
        /// null when the add-in object is not set.
        /// </summary>
        public MailItemInspectorWrapper ActiveWindowInspectorWrapper => Globals.ThisAddIn?.GetOrCreateCurrentWrapper(false);

        public void StartEditing()
        {
            // Unlike the insert methods, this editing pair passes the document on without a null
            // check.
            _wordDocumentService.StartEditing(GetActiveDocument());
        }

        public void EndEditing()
        {
            _wordDocumentService.EndEditing(GetActiveDocument());
        }

        public void AddLannoliaLinkToMailBody(LannoliaLink lannoliaLink)
        {
            var document = GetActiveDocument();
            if (document == null)
            {
                _loggerService.Log("No mail body to add the link to", LogLevel.Info);
                return;
            }

            _wordDocumentService.InsertLannoliaLink(document, lannoliaLink);
        }

        public void AddPrivacyPolicyLinkToMailBody(OrganizationModel organizationModel)
        {
            var document = GetActiveDocument();
            if (document == null)
            {
                _loggerService.Log("No mail body to add the privacy policy to", LogLevel.Info);
                return;
            }

            // The share URL comes from the showcase of the active window's wrapper, which is
            // looked up again here; with no wrapper it is null.
            _wordDocumentService.InsertCustomPrivacyPolicyLink(document, ActiveWindowInspectorWrapper?.CurrentShowcase.ShareUrl, organizationModel);
        }

        public string GetLinkForAsset(ShowcaseModel showcaseModel, ShowcaseAssetModel showcaseAssetModel)
        {
            var link = $"{showcaseModel.ShareUrl}?id={showcaseAssetModel.AssetId}";
            if (showcaseAssetModel.HasLockedPages)
            {
                // The link stands for every page of the locked range: itself plus this many more.
                link += $"&lockedPagesCount={showcaseAssetModel.RangeEnd - showcaseAssetModel.RangeStart}";
            }

            return link;
        }

        public string GetLinkForCollection(ShowcaseModel showcaseModel, CollectionModel collectionModel)
        {
            return $"{showcaseModel.ShareUrl}?id={collectionModel?.Id}&isCollection=true";
        }

        public List<RecipientModel> GetRecipientModelsFromMail(MailItem mailItem)
        {
            var recipientModels = new List<RecipientModel>();
            // A null mail or recipient list yields an empty list, never null.
            if (mailItem?.Recipients == null)
            {
                return recipientModels;
            }

            var userEmail = _lannoliaApiLogicService.UserEmail;
            var userDomain = userEmail.IsNullOrEmpty()
                ? null
                : userEmail.Substring(userEmail.LastIndexOf("@", StringComparison.Ordinal) + 1);

            foreach (Recipient recipient in mailItem.Recipients)
            {
                var emailAddress = recipient.Address;
                // Recipients without an address are left out of the result.
                if (emailAddress.IsNullOrEmpty())
                {
                    continue;
                }

                var name = recipient.Name;
                string firstName = null;
                string lastName = null;
                // A name equal to the address is not split. Otherwise the name splits at the first
                // space into at most two parts: "Mary Ann Lee" gives first name "Mary" and last
                // name "Ann Lee", and a single word leaves the last name null.
                if (name.IsNotNullOrEmpty() && name != emailAddress)
                {
                    var nameParts = name.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                    firstName = nameParts.Length > 0 ? nameParts[0] : null;
                    lastName = nameParts.Length > 1 ? nameParts[1] : null;
                }

                recipientModels.Add(new RecipientModel
                {
                    EmailAddress = emailAddress,
                    FirstName = firstName,
                    LastName = lastName,
                    Origin = $"Lannolia For Outlook {AssemblyHelper.GetCurrentAssemblyVersion()}",
                    IsExternalEmail = userDomain == null || !emailAddress.EndsWith("@" + userDomain, StringComparison.OrdinalIgnoreCase)
                });
            }

            return recipientModels;
        }

        public void OpenNewEmailWindow(OpenNewEmailWindowArg openNewEmailWindowArg)
        {
            var mailItem = (MailItem)Globals.ThisAddIn.Application.CreateItem(OlItemType.olMailItem);
            mailItem.To = openNewEmailWindowArg.AddressTo;
            mailItem.Subject = openNewEmailWindowArg.Subject;
            mailItem.Body = openNewEmailWindowArg.Body;

            // A path that cannot be attached is logged as a warning and skipped, so the other
            // attachments and the window still appear.
            if (openNewEmailWindowArg.IncludeAttachments && openNewEmailWindowArg.AttachmentPaths != null)
            {
                foreach (var attachmentPath in openNewEmailWindowArg.AttachmentPaths)
                {
                    try
                    {
                        mailItem.Attachments.Add(attachmentPath);
                    }
                    catch (System.Exception exception)
                    {
                        _loggerService.Log($"Could not attach {attachmentPath}", exception, LogLevel.Warn);
                    }
                }
            }

            mailItem.Display();
        }

        private Document GetActiveDocument()
        {
            var inspectorWrapper = ActiveWindowInspectorWrapper;
            // Without a wrapper there is no document; otherwise the mail item service gets it from
            // the wrapper's inspector and its inline-response flag.
            return inspectorWrapper == null
                ? null
                : _mailItemService.GetWordDocument(inspectorWrapper.Inspector, inspectorWrapper.IsInlineResponse);
        }
    }
}

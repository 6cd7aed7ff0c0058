/*
 * Declares the operations that edit a Word Document through Office interop. It inserts Lannolia
 * and privacy-policy links, removes the privacy policy, replaces or removes links by URL, and
 * lists all hyperlinks. StartEditing and EndEditing are declared as a pair around such edits.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Organization;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
   public interface IWordDocumentService
   {
      void InsertLannoliaLink(Document wordDocument, LannoliaLink lannoliaLink);
      void InsertCustomPrivacyPolicyLink(Document wordDocument, string showcaseUrl, OrganizationModel organizationModel);
      /// <summary>
      /// The flag and range let the removal treat replies and forwards separately, using the Range
      /// of the replied or forwarded item.
      /// </summary>
      void RemovePrivacyPolicy(Document wordDocument, bool isReplyOrForward, Range rangeOfReplyOrForwardItem);
      void StartEditing(Document wordDocument);
      void EndEditing(Document wordDocument);
      void ReplaceLink(Document wordDocument, string oldLink, string newLink);
      void RemoveLink(Document wordDocument, string url);
      List<string> GetAllHyperlinks(Document document);
   }
}

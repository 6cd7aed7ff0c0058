/*
 * Edits an Outlook message body through the Word object model. It inserts a formatted hyperlink at
 * the cursor, writes a privacy-policy block above a quoted "From:" header or at the end, and
 * finds, replaces or removes hyperlinks. Most work runs through the shared Application.Selection,
 * so methods move it, insert at it and sometimes restore it, and the order of those moves matters.
 * Inserted links and policy text are later recognised by font attributes alone, so the same values
 * appear in both the writing and the searching code. StartEditing and EndEditing bracket edits by
 * switching screen updating off and on. The two insert methods catch every exception, report it to
 * telemetry and log it instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;

using Microsoft.Office.Interop.Word;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Organization;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class WordDocumentService : IWordDocumentService
    {
        private readonly ILoggerService _loggerService;
        private readonly ITelemetryService _telemetryService;

        /// <summary>
        /// Compared against Font.Bold, where Word uses 0 for not bold. FontsAreTheSame checks this
        /// constant rather than the TextFormat's Bold flag.
        /// </summary>
        private const int BoldStyle = 0;

        public WordDocumentService(ILoggerService loggerService, ITelemetryService telemetryService)
        {
            _loggerService = loggerService;
            _telemetryService = telemetryService;
        }

        public void InsertLannoliaLink(Document wordDocument, LannoliaLink lannoliaLink)
        {
            try
            {
                // When the cursor sits in or just after a link-formatted run, it moves forward to
                // the next space and starts a new paragraph, so the new link does not join the old
                // one's text.
                if (CursorIsInsideOrNearLannoliaLink(wordDocument))
                {
                    wordDocument.Application.Selection.MoveUntil(' ');
                    wordDocument.Application.Selection.TypeParagraph();
                }

                // Character 11 is Word's manual line break, so the link starts on its own line
                // without a new paragraph.
                wordDocument.Application.Selection.TypeText(Convert.ToChar(11).ToString());

                var textLinkFormat = GetLannoliaLinkFormat();

                InsertTextHyperLink(
                    wordDocument,
                    lannoliaLink.Url,
                    lannoliaLink.Title,
                    textLinkFormat);

                // Collapses the selection to its end, so the check below and any paragraph break
                // happen after the inserted link.
                var endPos = wordDocument.Application.Selection.End;
                wordDocument.Application.Selection.SetRange(endPos, endPos);

                // A paragraph break is added unless another link-formatted run follows after some
                // whitespace.
                if (!LannoliaLinkIsNext(wordDocument))
                {
                    wordDocument.Application.Selection.TypeParagraph();
                }
            }
            catch (Exception exception)
            {
                _telemetryService.Notify(exception);
                _loggerService.Log(exception, LogLevel.Error);
            }
        }

        public void InsertCustomPrivacyPolicyLink(Document wordDocument, string showcaseUrl, OrganizationModel organizationModel)
        {
            try
            {
                // An empty range at position 0 is searched forward for "From:". On success,
                // Find.Execute redefines rangeFrom to the match, marking where quoted reply or
                // forward content begins.
                Range rangeFrom = wordDocument.Range(0, 0);
                Find findObjectFrom = rangeFrom.Find;
                object findTextFrom = "From:";
                object replaceWithFrom = Type.Missing;

                var foundFrom = findObjectFrom.Execute(
                        findTextFrom, Type.Missing,
                        Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing,
                        Type.Missing, ref replaceWithFrom,
                        Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing,
                        Type.Missing);

                // Any earlier policy block is removed first, and the search is limited to the text
                // before "From:" when that header is found.
                RemovePrivacyPolicy(wordDocument, foundFrom, rangeFrom);

                // The user's selection is captured so it can be restored after the insertion moves
                // the shared Selection.
                var selectionRange = wordDocument.Application.Selection.Range;
                // Example: with "From:" starting at 120, the block is inserted at 119, just before
                // it; without a match it goes at Content.End.
                var insertionIndex = foundFrom ? rangeFrom.Start - 1 : wordDocument.Content.End;
                InsertCustomPrivacyPolicyAtIndex(wordDocument, insertionIndex, organizationModel);
                wordDocument.Application.Selection.SetRange(selectionRange.Start, selectionRange.End);
            }
            catch (Exception exception)
            {
                _telemetryService.Notify(exception);
                _loggerService.Log(exception, LogLevel.Error);
            }
        }

        public void EndEditing(Document wordDocument)
        {
            if (wordDocument != null)
            {
                wordDocument.Application.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// Rewrites the address of every hyperlink whose address matches exactly; the display text
        /// is left as it was.
        /// </summary>
        public void ReplaceLink(Document wordDocument, string oldLink, string newLink)
        {
            foreach (Microsoft.Office.Interop.Word.Hyperlink link in wordDocument.Hyperlinks)
            {
                if (link.Address == oldLink)
                {
                    link.Address = newLink;
                }
            }
        }

        public void RemoveLink(Document wordDocument, string url)
        {
            // The hyperlinks are copied into a list first, so deleting link text does not alter
            // the collection being iterated.
            foreach (Hyperlink link in wordDocument.Hyperlinks.Cast<Hyperlink>().ToList())
            {
                if (string.Equals(link.Address, url))
                {
                    var textToDisplay = link.TextToDisplay;
                    // Only text equal to the link's display text within the link's own range is
                    // removed.
                    FindAndRemoveText(link.Range, textToDisplay);
                }
            }
        }

        public List<string> GetAllHyperlinks(Document wordDocument)
        {
            if (wordDocument == null)
            {
                return new List<string>();
            }

            try
            {
                // Collects the address of every hyperlink in the main content. On any exception
                // the error is logged and an empty list is returned.
                return wordDocument.Range(wordDocument.Content.Start, wordDocument.Content.End)
                                             .Hyperlinks.Cast<Hyperlink>()
                                             .Select(hyperlink => hyperlink.Address)
                                             .ToList();
            }
            catch (Exception exception)
            {
                _loggerService.Log(exception, LogLevel.Error);
                return new List<string>();
            }
        }

        /// <summary>
        /// Turns off redraw for the whole Word application, not just this document, until
        /// EndEditing turns it back on; a null document is ignored.
        /// </summary>
        public void StartEditing(Document wordDocument)
        { 
            if (wordDocument != null)
            {
                wordDocument.Application.ScreenUpdating = false;
            }
        }

        public void RemovePrivacyPolicy(Document wordDocument, bool isReplyOrForward, Range rangeOfReplyOrForwardItem)
        {
            var searchRangeStart = wordDocument.Content.Start;
            // For a reply or forward, the search stops at the start of the "From:" match, so
            // policy text in the quoted messages below stays untouched; otherwise the whole
            // content is searched.
            var searchRangeEnd = isReplyOrForward ? rangeOfReplyOrForwardItem.Start : wordDocument.Content.End;

            RemoveCustomPrivacyPolicyFromRange(wordDocument.Range(searchRangeStart, searchRangeEnd));
        }

        /// <summary>
        /// Steps right over whitespace one character at a time, counting the steps and stopping
        /// before the last content character. It returns true only if at least one step was taken
        /// and a link-formatted run is at or just before the new position. The cursor then moves
        /// back by the count. Example: two spaces before a link gives a count of 2 and true; a link
        /// directly at the cursor gives 0 and false.
        /// </summary>
        private bool LannoliaLinkIsNext(Document wordDocument)
        {
            var foundEmptyCharacter = false;
            var emptyCharacterIndexStart = 0;

            while (string.IsNullOrWhiteSpace(wordDocument.Application.Selection.Text) &&
                   wordDocument.Application.Selection.Range.End < wordDocument.Content.End - 1)
            {
                wordDocument.Application.Selection.MoveRight(WdUnits.wdCharacter);
                emptyCharacterIndexStart++;
            }

            if (CursorIsInsideOrNearLannoliaLink(wordDocument) && emptyCharacterIndexStart > 0)
            {
                foundEmptyCharacter = true;
            }

            wordDocument.Application.Selection.MoveLeft(WdUnits.wdCharacter, emptyCharacterIndexStart);

            return foundEmptyCharacter;
        }

        /// <summary>
        /// Used both to format inserted links and to recognise them at the cursor, so changing a
        /// value here also changes which existing runs are detected.
        /// </summary>
        private static TextFormat GetLannoliaLinkFormat()
        {
            return new TextFormat
            {
                Size = 10,
                Bold = false,
                FontName = "Arial",
                UnderlineStyle = WdUnderline.wdUnderlineSingle
            };
        }

        /// <summary>
        /// Compares the font at the cursor and one character to its left. MoveLeft returns how far
        /// it actually moved (0 at the document start), and MoveRight uses that count to restore
        /// the position.
        /// </summary>
        private bool CursorIsInsideOrNearLannoliaLink(Document wordDocument)
        {
            if (wordDocument.Application.Selection == null) return false;
            var textFont = wordDocument.Application.Selection.Font;
            var linkFormat = GetLannoliaLinkFormat();

            var foundLannoliaLinkAtCursor = FontsAreTheSame(textFont, linkFormat);

            var moved = wordDocument.Application.Selection.MoveLeft(WdUnits.wdCharacter, 1);

            var foundLannoliaLinkBeforeCursor = FontsAreTheSame(wordDocument.Application.Selection.Font, linkFormat);

            wordDocument.Application.Selection.MoveRight(WdUnits.wdCharacter, moved);

            return foundLannoliaLinkAtCursor || foundLannoliaLinkBeforeCursor;
        }

        /// <summary>
        /// A selection spanning mixed formatting makes Word report undefined values, which fail
        /// these comparisons; any COM exception also yields false.
        /// </summary>
        private static bool FontsAreTheSame(Font textFont, TextFormat linkFormat)
        {
            try
            {
                return textFont.Size == linkFormat.Size
                       && textFont.Bold == BoldStyle
                       && textFont.Underline == linkFormat.UnderlineStyle
                       && textFont.Name == linkFormat.FontName;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void InsertCustomPrivacyPolicyAtIndex(Document wordDocument, int insertionIndex, OrganizationModel organizationModel)
        {
            wordDocument.Application.Selection.SetRange(insertionIndex, insertionIndex);
            // Normalises the paragraph marks before the block to exactly four, leaving the
            // Selection after them.
            InsertTwoLinesAtEndOfEmailText(wordDocument, insertionIndex);

            // The block begins here, and each run below is formatted from its own start to the
            // current selection end.
            var privacyPolicyRangeStart = wordDocument.Application.Selection.Range.End;

            var leadingText = organizationModel.PrivacyPolicyLeadingText;
            var leadingTextLength = leadingText.IsNullOrEmpty() ? 0 : leadingText.Length;
            if (!string.IsNullOrEmpty(leadingText))
            {
                wordDocument.Application.Selection.Range.InsertAfter(leadingText);
            }
            // The cursor is advanced past the inserted text by its length: with the selection at
            // 200 and 30 characters of leading text, it is set to 230.
            var selectionIndex = wordDocument.Application.Selection.Range.End + leadingTextLength;
            wordDocument.Application.Selection.SetRange(selectionIndex, selectionIndex);

            // Size, name, bold and colour here must match what RemoveCustomPrivacyPolicyFromRange
            // searches for, or a later insertion cannot remove this block.
            var rangeOfPrivacyText = wordDocument.Range(privacyPolicyRangeStart, wordDocument.Application.Selection.Range.End);
            SetTextColorForPrivacyText(rangeOfPrivacyText);
            rangeOfPrivacyText.Font.Size = 9;
            rangeOfPrivacyText.Font.Name = "Calibri";
            rangeOfPrivacyText.Font.Bold = 0;
            rangeOfPrivacyText.Font.Underline = WdUnderline.wdUnderlineNone;

            // With no links, the block consists of the leading text alone.
            if (organizationModel.Links == null) return;

            // Each link is written as a hyperlink followed by trailing text, both in policy
            // format. Underline is cleared only on the trailing text, so hyperlinks keep Word's
            // own underline.
            foreach (var link in organizationModel.Links)
            {
                var linkSelectionIndex = wordDocument.Application.Selection.Range.End;
                wordDocument.Application.Selection.SetRange(linkSelectionIndex, linkSelectionIndex);
                privacyPolicyRangeStart = wordDocument.Application.Selection.Range.End;
                InsertTextHyperLink(wordDocument, link.Link, link.LinkText);
                var rangeOfPrivacyTextForLink = wordDocument.Range(privacyPolicyRangeStart, wordDocument.Application.Selection.Range.End);
                SetTextColorForPrivacyText(rangeOfPrivacyTextForLink);
                rangeOfPrivacyTextForLink.Font.Size = 9;
                rangeOfPrivacyTextForLink.Font.Name = "Calibri";
                rangeOfPrivacyTextForLink.Font.Bold = 0;

                // TextAfterLink must be non-null; its length advances the cursor the same way as
                // the leading text.
                var textAfterLinkLength = link.TextAfterLink.Length;
                linkSelectionIndex = wordDocument.Application.Selection.Range.End;
                wordDocument.Application.Selection.SetRange(linkSelectionIndex, linkSelectionIndex);
                privacyPolicyRangeStart = wordDocument.Application.Selection.Range.End;
                wordDocument.Application.Selection.Range.InsertAfter(link.TextAfterLink);
                selectionIndex = wordDocument.Application.Selection.Range.End + textAfterLinkLength;
                wordDocument.Application.Selection.SetRange(selectionIndex, selectionIndex);

                var rangeOfPrivacyTextAfterLink = wordDocument.Range(privacyPolicyRangeStart, wordDocument.Application.Selection.Range.End);
                SetTextColorForPrivacyText(rangeOfPrivacyTextAfterLink);
                rangeOfPrivacyTextAfterLink.Font.Size = 9;
                rangeOfPrivacyTextAfterLink.Font.Name = "Calibri";
                rangeOfPrivacyTextAfterLink.Font.Bold = 0;
                rangeOfPrivacyTextAfterLink.Font.Underline = WdUnderline.wdUnderlineNone;
            }
        }

        /// <summary>
        /// FindTextColorForPrivacyText searches for this same RGB value, so the two must change
        /// together. If setting it throws, the text falls back to the gray-25 colour index.
        /// </summary>
        private static void SetTextColorForPrivacyText(Range rangeText)
        {
            try
            {
                rangeText.Font.TextColor.RGB = 10066329;
            }
            catch (Exception)
            {
                //Set the font color as grey if the user's theme is using ThemeColorAutomatic(-4105) (white/black(white) arial 10)
                rangeText.Font.ColorIndex = WdColorIndex.wdGray25;
            }
        }

        /// <summary>
        /// Adds the colour to the search's font criteria. If that throws, the search relies on
        /// size, name and bold only and may match more text.
        /// </summary>
        private static void FindTextColorForPrivacyText(Range rangeText)
        {
            try
            {
                rangeText.Find.Font.TextColor.RGB = 10066329;
            }
            catch (Exception)
            {
                // we still want to remove the lannolia-link
                // we cannot search for it since we don't know what theme the user is using
            }
        }

        /// <summary>
        /// Counts the paragraph marks ('\r') that end the message text before any "From:", then
        /// deletes the surplus or types the missing ones so there are exactly four. Example: text
        /// ending in six marks loses two just before insertionIndex; text ending in one gets three
        /// typed.
        /// </summary>
        private void InsertTwoLinesAtEndOfEmailText(Document wordDocument, int insertionIndex)
        {
            var emailThread = wordDocument.Content.Text;

            var fromIndex = emailThread.IndexOf("From:", StringComparison.Ordinal);
            if (fromIndex != -1)
            {
                emailThread = emailThread.Substring(0, fromIndex);
            }

            var trimmedEmailThread = emailThread.TrimEnd('\r');
            var CRsAtEndOfText = emailThread.Length - trimmedEmailThread.Length;
            var numberOfRequiredCRs = 4;

            RemoveUnnecessaryCarriageReturns(wordDocument, insertionIndex, CRsAtEndOfText, numberOfRequiredCRs);
            InsertRequiredCarrageReturns(wordDocument, numberOfRequiredCRs, CRsAtEndOfText);
        }

        private void InsertRequiredCarrageReturns(Document wordDocument, int numberOfRequiredCRs, int CRsAtEndOfText)
        {
            var numberOfCRstoInsert = numberOfRequiredCRs - CRsAtEndOfText;

            if (numberOfCRstoInsert > 0)
            {
                for (var i = 0; i < numberOfCRstoInsert; i++)
                {
                    wordDocument.Application.Selection.TypeParagraph();
                }
            }
        }

        private void RemoveUnnecessaryCarriageReturns(Document wordDocument, int insertionIndex, int CRsAtEndOfText, int numberOfRequiredCRs)
        {
            if (CRsAtEndOfText > numberOfRequiredCRs)
            {
                wordDocument.Range(insertionIndex - (CRsAtEndOfText - numberOfRequiredCRs), insertionIndex).Delete(Type.Missing, Type.Missing);
            }
        }

        /// <summary>
        /// Searches for empty text with only the policy formatting set, so each match is a run in
        /// that format. The ninth Execute argument is Format, and matchCase fills it. findInRange
        /// and searchRange are the same Range object: Execute moves it onto each match, the
        /// duplicate deletes that match, and collapsing past it lets the next search continue.
        /// Whitespace-only matches are left in place.
        /// </summary>
        private static void RemoveCustomPrivacyPolicyFromRange(Range searchRange)
        {
            var missing = Type.Missing;
            object forward = WdCollapseDirection.wdCollapseEnd;
            var findInRange = searchRange;
            var matchCase = true;

            FindTextColorForPrivacyText(findInRange);
            findInRange.Find.Font.Size = 9;
            findInRange.Find.Font.Name = "Calibri";
            findInRange.Find.Font.Bold = 0;
            bool found;
            do
            {
                found = findInRange.Find.Execute(string.Empty, missing, missing, missing, missing, missing, missing, missing, matchCase, missing, missing, missing, missing, missing, missing);

                if (found && !string.IsNullOrWhiteSpace(findInRange.Text))
                {
                    var tmpRange = findInRange.Duplicate;
                    findInRange.Collapse(ref forward);
                    findInRange.End = searchRange.End;
                    tmpRange.End = findInRange.End;
                    tmpRange.Delete(missing, missing);
                }
            }
            while (found);
        }

        /// <summary>
        /// Word's Find text is limited to 255 characters, so longer text is replaced with nothing
        /// in 255-character pieces. After each success the range end grows by the piece length, and
        /// the first miss returns false. Example: 600 characters gives pieces of 255, 255 and 90.
        /// The second loop then moves the start back 255 for each piece but the last, here 510.
        /// </summary>
        private static bool FindAndRemoveText(Range searchRange, string textToFind)
        {
            if (textToFind.Length <= 255)
            {
                return ReplaceText255(searchRange, textToFind, string.Empty);
            }

            var lenghtOfTextToFind = textToFind.Length;
            var numberOfPartitionedTexts = lenghtOfTextToFind / 255;

            for (var i = 0; i <= numberOfPartitionedTexts; i++)
            {
                var lengthOfCurrentTextSet = lenghtOfTextToFind - (i * 255);
                lengthOfCurrentTextSet = lengthOfCurrentTextSet <= 255 ? lengthOfCurrentTextSet : 255;
                var subText = textToFind.Substring(i * 255, lengthOfCurrentTextSet);

                if (ReplaceText255(searchRange, subText, string.Empty))
                {
                    searchRange.MoveEnd(WdUnits.wdCharacter, lengthOfCurrentTextSet);
                }
                else
                {
                    return false;
                }
            }

            for (var i = 0; i <= numberOfPartitionedTexts; i++)
            {
                var extraStartLetterstoMove = lenghtOfTextToFind - (i * 255) <= 255 ? 0 : 255;
                searchRange.MoveStart(WdUnits.wdCharacter, -extraStartLetterstoMove);
            }

            return true;
        }

        /// <summary>
        /// CR-LF pairs become ^l, Word's code for a manual line break in Find text. Formatting
        /// criteria are cleared so an earlier formatted search cannot restrict the match. The
        /// eleventh Execute argument, Replace, is set to replace all.
        /// </summary>
        private static bool ReplaceText255(Range searchRange, string textToFind, string replaceText)
        {
            if (textToFind.Length > 255 || replaceText.Length > 255)
            {
                throw new ArgumentException("Text to find or replace text is too long (over 255 characters)");
            }

            searchRange.Find.ClearFormatting();
            searchRange.Find.Text = textToFind.Replace("\r\n", "^l");
            searchRange.Find.Replacement.ClearFormatting();
            searchRange.Find.Replacement.Text = replaceText;
            var replace = WdReplace.wdReplaceAll;

            var missing = Type.Missing;
            return searchRange.Find.Execute(missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, replace, missing, missing, missing, missing);
        }

        /// <summary>
        /// Adds a hyperlink over the current Selection range with no subaddress or screen tip.
        /// rangeStart is taken before the add, and rangeEnd is one less than the selection end
        /// after it. That span gets the optional format; without one, Word's default hyperlink
        /// formatting remains.
        /// </summary>
        private static void InsertTextHyperLink(Document wordDocument, string url, string title, TextFormat textFormat = null)
        {
            object linkAddress = url;
            object subAddress = null;
            object rangeStart = wordDocument.Application.Selection.Range.End;
            object textToDisplay = title;

            wordDocument.Hyperlinks.Add(wordDocument.Application.Selection.Range, ref linkAddress, ref subAddress, ref subAddress, ref textToDisplay, Type.Missing);

            object rangeEnd = wordDocument.Application.Selection.Range.End - 1;

            if (textFormat != null)
            {
                var range = wordDocument.Range(ref rangeStart, ref rangeEnd);
                range.Font.Bold = textFormat.Bold ? 1 : 0;
                range.Font.Size = textFormat.Size;
                range.Font.Underline = textFormat.UnderlineStyle;
                range.Font.Name = textFormat.FontName;
            }
        }
    }
}

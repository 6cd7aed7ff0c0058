/*
 * Declares storage of MailDraft objects: a settable current draft, SaveDraft, and lookup and
 * removal by draft id.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface IDraftsRepository
    {
        MailDraft CurrentDraft { get; set; }
        void SaveDraft();
        MailDraft GetDraftById(string draftId);
        void RemoveDraft(string draftId);
    }
}

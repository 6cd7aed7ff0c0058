/*
 * Declares the top-level CRM view model contract. It holds one persons picker and one
 * related-objects picker, and exposes checkbox, login, loading, panel-visibility and column-width
 * state. It offers awaitable operations to load CRM data, refresh an expired token and toggle the
 * CRM checkbox for a mail item, plus methods to open either popup, adjust state from recipients
 * and a domain, and clean up.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lannolia.OutlookDesktopAddIn.ViewModel.Crm
{
    public interface ICrmViewModel
    {
        bool IsLoadingField { get; set; }
        ICrmPersonsViewModel CrmPersonsViewModel { get; set;}
        ICrmRelatedObjectsViewModel CrmRelatedObjectsViewModel { get; set; }
        CrmInstance CurrentCrmInstance { get; set; }
        string CrmCheckboxLabel { get; set;}
        bool IsCrmChecked { get; set; }
        bool PersonObjectsEnabled { get; }
        bool RelatedObjectsEnabled { get; }
        bool IsLoggedIn { get; set; }
        bool IsCrmPanelVisible { get;}
        bool IsNoneSelected { get; set; }
        bool IsLoadingData { get; }
        /// <summary>
        /// Fully qualified because this file does not import System.Windows.Input.
        /// </summary>
        System.Windows.Input.ICommand ChangeCrmPanelVisibilityCommand { get; }
        CrmObjectsBaseViewModel CrmPopupViewModel { get; }
        string PersonObjectsColumnWidth { get; set; }
        bool CrmEnabled { get; set; }
        bool IsCrmVisible { get; }
        bool IsCrmManuallyChecked { get; set;}
        bool IsRelatedToSelected { get; set; }
        
        /// <summary>
        /// mailDraft defaults to null, so the method can be called with no argument.
        /// </summary>
        Task GetCrmData(MailDraft mailDraft = null);
        Task RefreshTokenIfExpired();
        Task ToggleCrmCheckbox(IMailItemWrapper mailItemWrapper, bool currentCrmCheckboxValue);
        void OpenPersonObjectsPopup();
        void ModifyCrmStateBasedOnRecipients(List<RecipientModel> recipients, string domain);
        void Cleanup();
        void OpenRelatedObjectsPopup();
    }

}

/*
 * Declares a privacy-policy consent view model with the policy text, URL and title, commands for
 * agree, disagree, log out and cancel, a recorded UserConsent, and a Close event.
 */
using System;
using System.Windows.Input;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;

namespace Lannolia.OutlookDesktopAddIn.ViewModel
{
   public interface IPrivacyPolicyViewModel
   {
      event EventHandler Close;

      ICommand OpenPrivacyPolicyLinkCommand { get; }
      string PrivacyPolicy { get; }
      string PrivacyPolicyUrl { get; set; }
      string PrivacyPolicyTitle { get; set; }
      ICommand DisagreeCommand { get; set; }
      ICommand AgreeCommand { get; set; }
      ICommand LogOutCommand { get; set; }
      ICommand CancelCommand { get; set; }
      /// <summary>
      /// Settable and typed by the UserConsent enum, which holds the user's answer.
      /// </summary>
      UserConsent UserConsent { get; set; }

      void OpenPrivacyPolicyLinkCommandExecuted();
   }
}

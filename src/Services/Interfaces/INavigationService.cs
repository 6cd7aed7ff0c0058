/*
 * Contract for opening the add-in's landing, login, main and organization views; OpenMainView has
 * no default for isInlineMode here, so callers must pass it.
 */
using System;
using GalaSoft.MvvmLight;

namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface INavigationService
    {
        void OpenLandingView();
        void OpenLoginView(string organization, string salesForceUri, bool isCrmLogin = false);
        void OpenMainView(Guid scopeId, bool isInlineMode);
        void OpenOrganizationView();
    }
}

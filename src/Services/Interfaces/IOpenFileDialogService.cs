namespace Lannolia.OutlookDesktopAddIn.Services.Interfaces
{
    public interface IOpenFileDialogService
    {
        /// <summary>
        /// Lets the user pick files to upload; null when the dialog is cancelled.
        /// </summary>
        string[] OpenFiles();
    }
}

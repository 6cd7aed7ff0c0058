using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations
{
    public class OpenFileDialogService : IOpenFileDialogService
    {
        public string[] OpenFiles()
        {
            using (var openFileDialog = new System.Windows.Forms.OpenFileDialog { Multiselect = true })
            {
                // null when the user cancels: the upload tab skips the upload on null.
                return openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK
                    ? openFileDialog.FileNames
                    : null;
            }
        }
    }
}

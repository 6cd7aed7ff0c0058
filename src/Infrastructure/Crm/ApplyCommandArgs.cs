/*
 * Holds two boolean flags passed along when a command is applied.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Crm
{
    public class ApplyCommandArgs
    {
        public bool IsDraft { get; set; }

        public bool ApplyManually { get; set; }
    }
}

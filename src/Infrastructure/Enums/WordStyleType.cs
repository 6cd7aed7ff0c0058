/*
 * Style of a word; Normal (0) is the default.
 */
namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    public enum WordStyleType
    {
        Normal,
        Bold
    }
}

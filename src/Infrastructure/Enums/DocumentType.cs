namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Enums
{
    /// <summary>
    /// File extensions that get their own document icon; parsed case-insensitively from the
    /// extension, so the member names are the extensions.
    /// </summary>
    public enum DocumentType
    {
        Xls,
        Xlsx,
        Ibooks,
        Pdf,
        Ppt,
        Pptx,
        Epub,
        Dwg
    }
}

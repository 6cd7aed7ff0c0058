namespace Lannolia.OutlookDesktopAddIn
{
    using Microsoft.Office.Core;
    using Office = Microsoft.Office.Core;
    using Outlook = Microsoft.Office.Interop.Outlook;
    
    
    /// <summary>
    ///ThisAddIn 
    ///</summary>
    public partial class ThisAddIn
    {
    }
}

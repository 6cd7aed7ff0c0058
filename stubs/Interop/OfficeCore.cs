// Stand-in for the Office shared interop assembly (office.dll, namespace Microsoft.Office.Core): only the
// enums and interfaces the add-in names, with only the members it calls. The objects behind LanguageSettings,
// COMAddIns and COMAddIn come with the Outlook stand-in (OutlookStandIn.cs); the ribbon objects (IRibbonUI,
// IRibbonControl) are given by the host, as Office gives them.
using System.Collections;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Core
{
    public enum MsoCTPDockPositionRestrict
    {
        msoCTPDockPositionRestrictNone = 0,
        msoCTPDockPositionRestrictNoChange = 1
    }

    public enum MsoAppLanguageID
    {
        msoLanguageIDUI = 2
    }

    public interface LanguageSettings
    {
        [IndexerName("LanguageID")]
        int this[MsoAppLanguageID Id] { get; }
    }

    public interface COMAddIn
    {
        string Description { get; }
    }

    public interface COMAddIns : IEnumerable
    {
        int Count { get; }
    }

    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();

        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }

        object Context { get; }
    }
}

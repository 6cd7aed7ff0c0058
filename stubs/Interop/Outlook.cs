// Stand-in for the Outlook primary interop assembly (Microsoft.Office.Interop.Outlook): the interfaces, event
// interfaces, delegates and enums of the Outlook object model, with only the members the add-in calls. The
// working objects behind them (what Outlook itself does) are in OutlookStandIn.cs.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        /// <summary>
        /// Only the mail kind is defined in this stub; the Outlook interop enum also has
        /// appointment, contact, task and other item kinds.
        /// </summary>
        olMailItem = 0
    }

    public enum OlMailRecipientType
    {
        olOriginator = 0,
        olTo = 1,
        olCC = 2,
        olBCC = 3
    }

    public enum OlAttachmentType
    {
        /// <summary>
        /// Only by-value attachments are defined here; the interop enum also has olByReference,
        /// olEmbeddeditem and olOLE.
        /// </summary>
        olByValue = 1
    }

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public delegate void InspectorEvents_10_CloseEventHandler();

    public delegate void ItemEvents_10_PropertyChangeEventHandler(string Name);

    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);

    public delegate void ExplorerEvents_10_InlineResponseEventHandler(object Item);

    public delegate void ExplorerEvents_10_InlineResponseCloseEventHandler();

    public interface _Application
    {
        string Version { get; }

        string ProductCode { get; }

        Microsoft.Office.Core.LanguageSettings LanguageSettings { get; }

        Microsoft.Office.Core.COMAddIns COMAddIns { get; }

        Inspectors Inspectors { get; }

        Explorers Explorers { get; }

        Explorer ActiveExplorer();

        Inspector ActiveInspector();

        object CreateItem(OlItemType ItemType);

        void Quit();
    }

    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;
    }

    // ComImport with CoClass so that `new Application()` compiles, as with the real interop assembly; it
    // creates an ApplicationClass, which attaches to the running Outlook stand-in.
    [ComImport]
    [Guid("00063001-0000-0000-C000-000000000046")]
    [CoClass(typeof(ApplicationClass))]
    public interface Application : _Application, ApplicationEvents_11_Event
    {
    }

    public interface _Inspectors : IEnumerable
    {
        int Count { get; }
    }

    public interface InspectorsEvents_Event
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface Inspectors : _Inspectors, InspectorsEvents_Event
    {
    }

    public interface _Inspector
    {
        object CurrentItem { get; }

        object WordEditor { get; }
    }

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public interface Inspector : _Inspector, InspectorEvents_10_Event
    {
    }

    public interface ExplorersEvents_Event
    {
        event ExplorersEvents_NewExplorerEventHandler NewExplorer;
    }

    /// <summary>
    /// Here Explorers has only the NewExplorer event, while the interop Explorers also has Count,
    /// Item and Add.
    /// </summary>
    public interface Explorers : ExplorersEvents_Event
    {
    }

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;

        event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;
    }

    // ActiveInlineResponse and ActiveInlineResponseWordEditor are read by reflection (as the add-in does);
    // they are public properties of the working ExplorerStandIn.
    public interface Explorer : ExplorerEvents_10_Event
    {
    }

    /// <summary>
    /// This _MailItem has only the members listed; the interop interface has many more, such as
    /// Reply, Forward and Close, and calls to those do not compile against this stub.
    /// </summary>
    public interface _MailItem
    {
        string EntryID { get; }

        string MessageClass { get; }

        string Subject { get; set; }

        string To { get; set; }

        string CC { get; set; }

        string BCC { get; set; }

        string Body { get; set; }

        string HTMLBody { get; set; }

        Recipients Recipients { get; }

        Attachments Attachments { get; }

        PropertyAccessor PropertyAccessor { get; }

        bool Sent { get; }

        int Size { get; }

        bool Saved { get; }

        void Display([Optional] object Modal);

        void Save();

        void Send();
    }

    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_PropertyChangeEventHandler PropertyChange;
    }

    public interface MailItem : _MailItem, ItemEvents_10_Event
    {
    }

    public interface Recipients : IEnumerable
    {
        int Count { get; }

        Recipient Add(string Name);

        bool ResolveAll();
    }

    public interface Recipient
    {
        string Address { get; }

        string Name { get; }

        int Type { get; set; }
    }

    public interface Attachments : IEnumerable
    {
        int Count { get; }

        Attachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName);
    }

    public interface Attachment
    {
        string FileName { get; }

        string DisplayName { get; }
    }

    public interface PropertyAccessor
    {
        void SetProperty(string SchemaName, object Value);
    }
}

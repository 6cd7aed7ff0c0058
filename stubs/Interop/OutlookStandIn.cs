// Stand-in for Outlook itself (the running application behind the Outlook interop assembly): the working
// objects behind the interfaces in Outlook.cs, doing what Outlook does for what the add-in uses. A new mail
// window raises Inspectors.NewInspector, a new explorer window Explorers.NewExplorer, MailItem.Send() raises Application.ItemSend and honours Cancel,
// closing a window raises its Close event, recipients and subject changes raise PropertyChange, and
// Inspector.WordEditor is the document the host gave the window. The host program drives it through the few
// public members marked "Host:".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    // Host: implemented by the host's Word document when the mail body lives in it; MailItem.Body and
    // HTMLBody then read and write that document while the mail is open.
    public interface IMailBodyDocument
    {
        string Body { get; set; }

        string HTMLBody { get; set; }
    }

    // Outlook's application object. `new ApplicationClass()` (and so `new Application()`) attaches to the
    // running Outlook stand-in, or starts one when none runs; Quit() ends it.
    public class ApplicationClass : Application
    {
        private static readonly object RunningSync = new object();
        private static OutlookSession _running;
        private readonly OutlookSession _session;

        public ApplicationClass()
        {
            lock (RunningSync)
            {
                _session = _running ?? (_running = new OutlookSession());
            }
        }

        // The object model version this stand-in follows (Outlook 2016 and later report 16).
        public string Version => "16.0.0.0";

        // An Office product code in Office's format, whose platform digit is that of the running process.
        public string ProductCode => "{90160000-000F-0000-" + (Environment.Is64BitProcess ? "1" : "0") + "000-0000000FF1CE}";

        public LanguageSettings LanguageSettings => new LanguageSettingsStandIn();

        public COMAddIns COMAddIns => _session.AddIns;

        public Inspectors Inspectors => _session.Inspectors;

        public Explorers Explorers => _session.Explorers;

        public Explorer ActiveExplorer() => _session.Explorer;

        public Inspector ActiveInspector()
        {
            lock (_session.Sync)
            {
                return _session.ActiveInspector;
            }
        }

        public object CreateItem(OlItemType ItemType) => new MailItemStandIn(_session);

        // Closes every window without saving (raising their Close events), then ends this Outlook.
        public void Quit()
        {
            foreach (var explorer in _session.Explorers.Snapshot())
            {
                explorer.CloseInlineResponse(false);
            }

            foreach (var inspector in _session.Inspectors.Snapshot())
            {
                inspector.CloseWindow(false);
            }

            lock (RunningSync)
            {
                if (_running == _session)
                {
                    _running = null;
                }
            }
        }

        public event ApplicationEvents_11_ItemSendEventHandler ItemSend
        {
            add { lock (_session.Sync) _session.ItemSend += value; }
            remove { lock (_session.Sync) _session.ItemSend -= value; }
        }

        // Host: gives the Word document for a mail window the add-in opens itself (MailItem.Display()).
        public Func<MailItem, object> WordDocumentFactory
        {
            get => _session.WordDocumentFactory;
            set => _session.WordDocumentFactory = value;
        }

        // Host: the user opens a new mail window holding wordDocument; raises Inspectors.NewInspector.
        public InspectorStandIn CreateMailWindow(object wordDocument) => _session.OpenWindow(new MailItemStandIn(_session), wordDocument);

        // Host: the user reopens a saved draft (one of Drafts) in a window holding wordDocument.
        public InspectorStandIn OpenMailWindow(MailItem draft, object wordDocument) => _session.OpenWindow((MailItemStandIn)draft, wordDocument);

        // Host: the user opens another explorer window, which becomes the active one; raises Explorers.NewExplorer.
        public Explorer OpenExplorer() => _session.Explorers.Open();

        // Host: the user starts an inline reply in the active explorer's reading pane; raises Explorer.InlineResponse.
        public MailItem CreateInlineResponse(object wordDocument) => _session.Explorer.Open(new MailItemStandIn(_session), wordDocument);

        // Host: the mails sent so far.
        public IReadOnlyList<MailItem> SentItems
        {
            get { lock (_session.Sync) return _session.SentItems.ToArray(); }
        }

        // Host: the saved, unsent mails.
        public IReadOnlyList<MailItem> Drafts
        {
            get { lock (_session.Sync) return _session.Drafts.ToArray(); }
        }

        // Host: lists a loaded COM add-in in COMAddIns.
        public void AddComAddIn(string description) => _session.AddIns.Add(description);
    }

    // The state of one running Outlook, shared by every ApplicationClass made while it runs.
    internal sealed class OutlookSession
    {
        internal readonly object Sync = new object();
        internal readonly List<MailItemStandIn> SentItems = new List<MailItemStandIn>();
        internal readonly List<MailItemStandIn> Drafts = new List<MailItemStandIn>();
        internal readonly COMAddInsStandIn AddIns = new COMAddInsStandIn();
        internal readonly InspectorsStandIn Inspectors;
        internal readonly ExplorersStandIn Explorers;
        internal ExplorerStandIn Explorer;
        internal ApplicationEvents_11_ItemSendEventHandler ItemSend;
        internal InspectorStandIn ActiveInspector;
        internal Func<MailItem, object> WordDocumentFactory;

        internal OutlookSession()
        {
            Inspectors = new InspectorsStandIn(this);
            Explorers = new ExplorersStandIn(this);
            Explorer = Explorers.Open();
        }

        // Raises ItemSend and tells whether a handler cancelled the send.
        internal bool RaiseItemSend(MailItem item)
        {
            ApplicationEvents_11_ItemSendEventHandler handler;
            lock (Sync)
            {
                handler = ItemSend;
            }

            var cancel = false;
            handler?.Invoke(item, ref cancel);
            return cancel;
        }

        internal InspectorStandIn OpenWindow(MailItemStandIn item, object wordDocument)
        {
            if (item.Sent)
            {
                throw new InvalidOperationException("The item has been moved or deleted.");
            }

            if (item.Inspector != null)
            {
                item.Inspector.Activate();
                return item.Inspector;
            }

            var inspector = new InspectorStandIn(this, item);
            item.Inspector = inspector;
            inspector.WordEditor = wordDocument;
            Inspectors.Add(inspector);
            Inspectors.RaiseNewInspector(inspector);
            inspector.Activate();
            return inspector;
        }
    }

    internal sealed class InspectorsStandIn : Inspectors
    {
        private readonly OutlookSession _session;
        private readonly List<InspectorStandIn> _open = new List<InspectorStandIn>();

        internal InspectorsStandIn(OutlookSession session)
        {
            _session = session;
        }

        public int Count
        {
            get { lock (_session.Sync) return _open.Count; }
        }

        public IEnumerator GetEnumerator() => Snapshot().GetEnumerator();

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        internal InspectorStandIn[] Snapshot()
        {
            lock (_session.Sync)
            {
                return _open.ToArray();
            }
        }

        internal void Add(InspectorStandIn inspector)
        {
            lock (_session.Sync)
            {
                _open.Add(inspector);
            }
        }

        internal void Remove(InspectorStandIn inspector)
        {
            lock (_session.Sync)
            {
                _open.Remove(inspector);
                if (_session.ActiveInspector == inspector)
                {
                    _session.ActiveInspector = _open.LastOrDefault();
                }
            }
        }

        internal void RaiseNewInspector(Inspector inspector) => NewInspector?.Invoke(inspector);
    }

    // The open explorer windows; the last opened is the active one.
    internal sealed class ExplorersStandIn : Explorers
    {
        private readonly OutlookSession _session;
        private readonly List<ExplorerStandIn> _open = new List<ExplorerStandIn>();

        internal ExplorersStandIn(OutlookSession session)
        {
            _session = session;
        }

        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        internal ExplorerStandIn[] Snapshot()
        {
            lock (_session.Sync)
            {
                return _open.ToArray();
            }
        }

        internal ExplorerStandIn Open()
        {
            var explorer = new ExplorerStandIn();
            lock (_session.Sync)
            {
                _open.Add(explorer);
                _session.Explorer = explorer;
            }

            NewExplorer?.Invoke(explorer);
            return explorer;
        }
    }

    // One mail window: CurrentItem is its mail, WordEditor the document the host gave it.
    public class InspectorStandIn : Inspector
    {
        private readonly OutlookSession _session;
        private readonly MailItemStandIn _item;
        private object _wordEditor;
        private bool _closing;

        internal InspectorStandIn(OutlookSession session, MailItemStandIn item)
        {
            _session = session;
            _item = item;
        }

        public object CurrentItem => _item;

        // Host: settable; the mail body then lives in the new document (when it is an IMailBodyDocument).
        public object WordEditor
        {
            get => _wordEditor;
            set
            {
                _wordEditor = value;
                _item.AttachDocument(value);
            }
        }

        public event InspectorEvents_10_CloseEventHandler Close;

        // Host: brings this window to the front; Application.ActiveInspector() then returns it.
        public void Activate()
        {
            lock (_session.Sync)
            {
                _session.ActiveInspector = this;
            }
        }

        // Host: the user closes the window, saving the mail as a draft first when saveChanges; raises Close.
        public void CloseWindow(bool saveChanges)
        {
            if (_closing || _item.Inspector != this)
            {
                return;
            }

            _closing = true;
            if (saveChanges)
            {
                _item.Save();
            }

            Close?.Invoke();
            _item.DetachDocument();
            _item.Inspector = null;
            _session.Inspectors.Remove(this);
        }
    }

    // An explorer window, holding at most one inline reply in its reading pane.
    public class ExplorerStandIn : Explorer
    {
        internal ExplorerStandIn()
        {
        }

        // The inline reply being written (a MailItem) or null; the add-in reads it by reflection, as on Outlook.
        public object ActiveInlineResponse { get; private set; }

        // The Word document of the inline reply or null; the add-in reads it by reflection, as on Outlook.
        public object ActiveInlineResponseWordEditor { get; private set; }

        public event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;

        public event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;

        // Host: the user closes the inline reply, saving it as a draft first when saveChanges; raises InlineResponseClose.
        public void CloseInlineResponse(bool saveChanges)
        {
            if (!(ActiveInlineResponse is MailItemStandIn item))
            {
                return;
            }

            if (saveChanges)
            {
                item.Save();
            }

            InlineResponseClose?.Invoke();
            item.DetachDocument();
            ActiveInlineResponse = null;
            ActiveInlineResponseWordEditor = null;
        }

        internal MailItem Open(MailItemStandIn item, object wordDocument)
        {
            CloseInlineResponse(false);
            item.AttachDocument(wordDocument);
            ActiveInlineResponse = item;
            ActiveInlineResponseWordEditor = wordDocument;
            InlineResponse?.Invoke(item);
            return item;
        }
    }

    // A mail. It gets an EntryID, a Size and Saved = true when saved; Send() raises ItemSend and, unless a
    // handler cancels, marks it sent and closes its window.
    public class MailItemStandIn : MailItem
    {
        private readonly OutlookSession _session;
        private readonly RecipientsStandIn _recipients;
        private readonly AttachmentsStandIn _attachments = new AttachmentsStandIn();
        private readonly PropertyAccessorStandIn _propertyAccessor = new PropertyAccessorStandIn();
        private IMailBodyDocument _document;
        private string _subject = string.Empty;
        private string _body = string.Empty;
        private string _html;
        private string _entryId;
        private int _size;
        private bool _saved;

        internal MailItemStandIn(OutlookSession session)
        {
            _session = session;
            _recipients = new RecipientsStandIn(this);
        }

        internal InspectorStandIn Inspector { get; set; }

        public string EntryID => _entryId;

        public string MessageClass => "IPM.Note";

        public string Subject
        {
            get => _subject;
            set
            {
                _subject = value ?? string.Empty;
                Changed("Subject");
            }
        }

        public string To
        {
            get => _recipients.Names(OlMailRecipientType.olTo);
            set => _recipients.Replace(OlMailRecipientType.olTo, value);
        }

        public string CC
        {
            get => _recipients.Names(OlMailRecipientType.olCC);
            set => _recipients.Replace(OlMailRecipientType.olCC, value);
        }

        public string BCC
        {
            get => _recipients.Names(OlMailRecipientType.olBCC);
            set => _recipients.Replace(OlMailRecipientType.olBCC, value);
        }

        public string Body
        {
            get => _document != null ? _document.Body : _body;
            set
            {
                if (_document != null)
                {
                    _document.Body = value;
                }
                else
                {
                    _body = value ?? string.Empty;
                    _html = null;
                }

                Changed("Body");
            }
        }

        public string HTMLBody
        {
            get => _document != null ? _document.HTMLBody : _html ?? TextToHtml(_body);
            set
            {
                if (_document != null)
                {
                    _document.HTMLBody = value;
                }
                else
                {
                    _html = value ?? string.Empty;
                    _body = HtmlToText(_html);
                }

                Changed("HTMLBody");
            }
        }

        public Recipients Recipients => _recipients;

        public Attachments Attachments => _attachments;

        public PropertyAccessor PropertyAccessor => _propertyAccessor;

        public bool Sent { get; private set; }

        public int Size => _size;

        public bool Saved => _saved;

        public event ItemEvents_10_PropertyChangeEventHandler PropertyChange;

        // Opens the mail in a window (document from ApplicationClass.WordDocumentFactory), or brings its window to the front.
        public void Display([Optional] object Modal)
        {
            var factory = _session.WordDocumentFactory;
            _session.OpenWindow(this, Inspector == null ? factory?.Invoke(this) : null);
        }

        public void Save()
        {
            if (Sent)
            {
                throw new InvalidOperationException("The item has been moved or deleted.");
            }

            _entryId = _entryId ?? Guid.NewGuid().ToString("N").ToUpperInvariant();
            _size = ComputeSize();
            _saved = true;
            lock (_session.Sync)
            {
                if (!_session.Drafts.Contains(this))
                {
                    _session.Drafts.Add(this);
                }
            }
        }

        public void Send()
        {
            if (Sent)
            {
                throw new InvalidOperationException("The item has been moved or deleted.");
            }

            if (_recipients.Count == 0)
            {
                throw new InvalidOperationException("There must be at least one name or contact group in the To, Cc, or Bcc box.");
            }

            if (_session.RaiseItemSend(this))
            {
                return;
            }

            Sent = true;
            _size = ComputeSize();
            lock (_session.Sync)
            {
                _session.Drafts.Remove(this);
                _session.SentItems.Add(this);
            }

            if (Inspector != null)
            {
                Inspector.CloseWindow(false);
            }
            else
            {
                _session.Explorers.Snapshot().FirstOrDefault(e => e.ActiveInlineResponse == this)?.CloseInlineResponse(false);
            }
        }

        // Host: the value a property was given through PropertyAccessor.SetProperty, or null.
        public object GetProperty(string schemaName) => _propertyAccessor.Get(schemaName);

        internal void Changed(string name)
        {
            _saved = false;
            PropertyChange?.Invoke(name);
        }

        // The body moves into the document (when it is an IMailBodyDocument) while the mail is open in it.
        internal void AttachDocument(object document)
        {
            DetachDocument();
            if (!(document is IMailBodyDocument bodyDocument))
            {
                return;
            }

            if (_html != null)
            {
                bodyDocument.HTMLBody = _html;
            }
            else if (_body.Length > 0)
            {
                bodyDocument.Body = _body;
            }

            _document = bodyDocument;
        }

        internal void DetachDocument()
        {
            if (_document == null)
            {
                return;
            }

            _html = _document.HTMLBody;
            _body = _document.Body ?? HtmlToText(_html);
            _document = null;
        }

        private int ComputeSize()
        {
            var text = new StringBuilder(MessageClass).Append(_subject).Append(HTMLBody);
            foreach (Recipient recipient in _recipients)
            {
                text.Append(recipient.Name).Append(recipient.Address);
            }

            return Encoding.UTF8.GetByteCount(text.ToString()) + _attachments.TotalBytes;
        }

        private static string TextToHtml(string text)
        {
            var lines = (text ?? string.Empty).Replace("\r\n", "\n").Split('\n').Select(WebUtility.HtmlEncode);
            return "<html><body>" + string.Join("<br>", lines) + "</body></html>";
        }

        private static string HtmlToText(string html)
        {
            var text = Regex.Replace(html ?? string.Empty, @"<br\s*/?>|</p>|</div>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<head.*?</head>|<style.*?</style>|<[^>]*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return WebUtility.HtmlDecode(text).Trim();
        }
    }

    internal sealed class RecipientsStandIn : Recipients
    {
        private readonly MailItemStandIn _item;
        private readonly List<RecipientStandIn> _list = new List<RecipientStandIn>();

        internal RecipientsStandIn(MailItemStandIn item)
        {
            _item = item;
        }

        public int Count
        {
            get { lock (_list) return _list.Count; }
        }

        public IEnumerator GetEnumerator() => Snapshot().GetEnumerator();

        public Recipient Add(string Name)
        {
            var recipient = new RecipientStandIn(this, Name, OlMailRecipientType.olTo);
            lock (_list)
            {
                _list.Add(recipient);
            }

            TypeChanged(recipient.Type);
            return recipient;
        }

        // A recipient resolves when its address is an e-mail address (this stand-in has no address book).
        public bool ResolveAll() => Snapshot().All(r => r.Address.Contains("@"));

        internal string Names(OlMailRecipientType type) =>
            string.Join("; ", Snapshot().Where(r => r.Type == (int)type).Select(r => r.Name));

        // Setting To, CC or BCC replaces the recipients of that kind with the ';'-separated entries.
        internal void Replace(OlMailRecipientType type, string value)
        {
            var entries = (value ?? string.Empty).Split(';').Select(e => e.Trim()).Where(e => e.Length > 0);
            lock (_list)
            {
                _list.RemoveAll(r => r.Type == (int)type);
                _list.AddRange(entries.Select(e => new RecipientStandIn(this, e, type)));
            }

            TypeChanged((int)type);
        }

        // Recipient changes are reported under the field names "TO", "CC" and "BCC" (those the add-in listens for).
        internal void TypeChanged(int type) =>
            _item.Changed(type == (int)OlMailRecipientType.olCC ? "CC" : type == (int)OlMailRecipientType.olBCC ? "BCC" : "TO");

        private RecipientStandIn[] Snapshot()
        {
            lock (_list)
            {
                return _list.ToArray();
            }
        }
    }

    // "Name <address>" gives both; a bare entry is both the name and the address.
    internal sealed class RecipientStandIn : Recipient
    {
        private readonly RecipientsStandIn _owner;
        private int _type;

        internal RecipientStandIn(RecipientsStandIn owner, string entry, OlMailRecipientType type)
        {
            _owner = owner;
            _type = (int)type;
            entry = (entry ?? string.Empty).Trim();
            var match = Regex.Match(entry, @"^(.*?)\s*<([^>]+)>$");
            Address = match.Success ? match.Groups[2].Value.Trim() : entry;
            Name = match.Success && match.Groups[1].Value.Trim('"', ' ').Length > 0 ? match.Groups[1].Value.Trim('"', ' ') : Address;
        }

        public string Address { get; }

        public string Name { get; }

        public int Type
        {
            get => _type;
            set
            {
                _type = value;
                _owner.TypeChanged(value);
            }
        }
    }

    // Attached files are copied when added, as Outlook does.
    internal sealed class AttachmentsStandIn : Attachments
    {
        private readonly List<AttachmentStandIn> _list = new List<AttachmentStandIn>();

        public int Count
        {
            get { lock (_list) return _list.Count; }
        }

        internal int TotalBytes
        {
            get { lock (_list) return _list.Sum(a => a.Content.Length); }
        }

        public IEnumerator GetEnumerator()
        {
            lock (_list)
            {
                return _list.ToArray().GetEnumerator();
            }
        }

        public Attachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName)
        {
            if (!(Source is string path))
            {
                throw new ArgumentException("Only files can be attached.", nameof(Source));
            }

            var attachment = new AttachmentStandIn(Path.GetFileName(path), DisplayName as string, File.ReadAllBytes(path));
            lock (_list)
            {
                _list.Add(attachment);
            }

            return attachment;
        }
    }

    internal sealed class AttachmentStandIn : Attachment
    {
        internal AttachmentStandIn(string fileName, string displayName, byte[] content)
        {
            FileName = fileName;
            DisplayName = displayName ?? fileName;
            Content = content;
        }

        public string FileName { get; }

        public string DisplayName { get; }

        internal byte[] Content { get; }
    }

    internal sealed class PropertyAccessorStandIn : PropertyAccessor
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public void SetProperty(string SchemaName, object Value)
        {
            lock (_values)
            {
                _values[SchemaName] = Value;
            }
        }

        internal object Get(string schemaName)
        {
            lock (_values)
            {
                return _values.TryGetValue(schemaName, out var value) ? value : null;
            }
        }
    }

    // Outlook's UI language is the one the machine was installed with.
    internal sealed class LanguageSettingsStandIn : LanguageSettings
    {
        [IndexerName("LanguageID")]
        public int this[MsoAppLanguageID Id] => CultureInfo.InstalledUICulture.LCID;
    }

    internal sealed class COMAddInsStandIn : COMAddIns
    {
        private readonly List<COMAddInStandIn> _list = new List<COMAddInStandIn>();

        public int Count
        {
            get { lock (_list) return _list.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            lock (_list)
            {
                return _list.ToArray().GetEnumerator();
            }
        }

        internal void Add(string description)
        {
            lock (_list)
            {
                _list.Add(new COMAddInStandIn(description));
            }
        }
    }

    internal sealed class COMAddInStandIn : COMAddIn
    {
        internal COMAddInStandIn(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }
}

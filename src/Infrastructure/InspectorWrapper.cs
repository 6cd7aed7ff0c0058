/*
 * Wraps an Outlook inspector so a subclass can clean up when the window closes and listeners
 * learn, by Id, which wrapper closed. The constructor subscribes to the inspector's Close event;
 * InspectorClose unsubscribes, runs the virtual Close hook, then raises Closed. GetWrapperFor
 * builds wrappers only for inline responses and items of message class "IPM.Note".
 */
using Lannolia.OutlookDesktopAddIn.ViewModel;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Reflection;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
  public abstract class InspectorWrapper
  {
    public event InspectorWrapperClosedEventHandler Closed;
    private bool? _isGlobalThisAddInTaskPaneVisible;
    public Guid Id { get; set; }
    public Inspector Inspector { get; private set; }

    public bool? IsGlobalThisAddInTaskPaneVisible
    {
      get
      {
        // A set value takes precedence; while it is null, the add-in task pane's current
        // visibility is read instead, giving null if the add-in or pane is missing.
        return this._isGlobalThisAddInTaskPaneVisible ?? Globals.ThisAddIn?.TaskPane?.Visible;
      }
      set
      {
        this._isGlobalThisAddInTaskPaneVisible = value;
      }
    }

    protected InspectorWrapper(Inspector inspector, Guid id)
    {
      Id = id;
      Inspector = inspector;
      // An inline response in the reading pane has no inspector of its own.
      if (inspector != null)
      {
        ((InspectorEvents_10_Event)inspector).Close += InspectorClose;
      }
    }

    protected virtual void Close()
    {
    }

    protected void InspectorClose()
    {
      if (Inspector != null)
      {
        ((InspectorEvents_10_Event)Inspector).Close -= InspectorClose;
      }

      Close();
      Closed?.Invoke(Id);
    }

    public static MailItemInspectorWrapper GetWrapperFor(Inspector inspector, bool isInlineResponse = false)
    {
      var messageClass = string.Empty;
      if (!isInlineResponse)
      {
        dynamic currentItem = inspector.CurrentItem;
        // Read by reflection because CurrentItem may be any Outlook item type; any class other
        // than "IPM.Note" yields no wrapper.
        messageClass = currentItem.GetType().InvokeMember("MessageClass", BindingFlags.GetProperty, null, inspector.CurrentItem, null);
      }

      if (isInlineResponse || messageClass == "IPM.Note")
      {
        ViewModelLocator.WaitUntilInitialized();

        var id = Guid.NewGuid();
        // The same new id keys the factory lookup and becomes the wrapper's Id, which Closed later
        // reports.
        return ViewModelLocator.Resolve<IMailItemInspectorWrapperFactory>(id).Create(inspector, isInlineResponse, id);
      }

      return null;
    }
  }
}

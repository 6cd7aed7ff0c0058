/*
 * Declares type-equivalent copies of the Office tools task-pane interfaces. A
 * CustomTaskPaneCollection builds a pane by Add from a Windows Forms UserControl and a title,
 * optionally tied to a window, and Remove detaches it again. The returned pane exposes its hosted
 * control, a docking restriction, its width, its visibility and a change event. Both interfaces
 * are IDisposable.
 */
namespace Microsoft.Office.Tools {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Microsoft.Office.Core;
    using System.Reflection;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The GUID together with TypeIdentifier lets the runtime match this declaration to the real
    /// task-pane type, so objects created by the host can be cast to it.
    /// </summary>
    [ComImport]
    [Guid("881B42FD-484D-4494-8500-779DE4E4AAC1")]
    [TypeIdentifier]
    public interface CustomTaskPane : System.IDisposable {
        
        UserControl Control { get; }
        
        MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }
        
        int Width { get; set; }
        
        bool Visible { get; set; }
        
        /// <summary>
        /// Raised whenever Visible flips, whether code sets it or the user closes the pane.
        /// </summary>
        event EventHandler VisibleChanged;
    }
    
    [ComImport]
    [Guid("c3a84bf1-e95b-4d23-952d-59e35673958e")]
    [DefaultMemberAttribute("Item")]
    [TypeIdentifier]
    public interface CustomTaskPaneCollection : System.Collections.Generic.IEnumerable<CustomTaskPane>, System.Collections.IEnumerable, System.IDisposable
    {
        /// <exclude/>
        void BeginInit();
        
        /// <exclude/>
        void EndInit();

        /// <exclude/>
        CustomTaskPane Add(UserControl control, string title);
        
        /// <exclude/>
        CustomTaskPane Add(UserControl control, string title, object window);

        /// <exclude/>
        bool Remove(CustomTaskPane customTaskPane);
    }
}


namespace Microsoft.Office.Tools {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// For internal use only.
    /// </summary>
    [ComImport]
    [Guid("857D6117-1E7B-422B-A9E3-F907304C709A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface Factory {
        
        /// <summary>
        /// For internal use only. See the Factory class.
        /// </summary>
        Microsoft.Office.Tools.Ribbon.RibbonFactory GetRibbonFactory();
        
        /// <summary>
        /// For internal use only. See the Factory class.
        /// </summary>
        CustomTaskPaneCollection CreateCustomTaskPaneCollection(System.IServiceProvider serviceProvider, IHostItemProvider hostItemProvider, string primaryCookie, string identifier, object containerComponent);
    }
}

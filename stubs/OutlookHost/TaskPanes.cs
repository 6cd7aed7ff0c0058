// Stand-in for the VSTO runtime's Factory and custom task panes (Microsoft.Office.Tools): a pane holds the
// add-in's control for one window (mail window or explorer), with a title, width, docking restriction and a
// visibility that raises VisibleChanged. The host lists the panes in its state output.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Lannolia.Stubs.OutlookHost
{
    [StandsFor("Microsoft.Office.Tools.Factory")]
    public sealed class HostFactory
    {
        public HostTaskPaneCollection Panes { get; } = new HostTaskPaneCollection();

        // The ribbon designer's factory: the add-in builds its ribbon from XML, so there is none.
        public object GetRibbonFactory() => null;

        public HostTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent) => Panes;
    }

    [StandsFor("Microsoft.Office.Tools.CustomTaskPaneCollection")]
    public sealed class HostTaskPaneCollection : IEnumerable
    {
        private readonly List<HostTaskPane> _panes = new List<HostTaskPane>();

        public IReadOnlyList<HostTaskPane> Panes => _panes.ToArray();

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public HostTaskPane Add(UserControl control, string title) => Add(control, title, null);

        public HostTaskPane Add(UserControl control, string title, object window)
        {
            var pane = new HostTaskPane(control, title, window);
            _panes.Add(pane);
            return pane;
        }

        public bool Remove(HostTaskPane customTaskPane)
        {
            customTaskPane.Dispose();
            return _panes.Remove(customTaskPane);
        }

        public IEnumerator GetEnumerator() => _panes.ToArray().GetEnumerator();

        public void Dispose()
        {
            foreach (var pane in _panes.ToArray())
            {
                Remove(pane);
            }
        }
    }

    [StandsFor("Microsoft.Office.Tools.CustomTaskPane")]
    public sealed class HostTaskPane
    {
        private bool _visible;

        public HostTaskPane(UserControl control, string title, object window)
        {
            Control = control;
            Title = title;
            Window = window;
        }

        public UserControl Control { get; }

        public string Title { get; }

        public object Window { get; }

        public object DockPositionRestrict { get; set; }

        public int Width { get; set; }

        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    VisibleChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler VisibleChanged;

        public void Dispose()
        {
            VisibleChanged = null;
        }
    }
}

// A plain stand-in for the CAD program's palette window (ZwSoft.ZwCAD.Windows.PaletteSet),
// written for building and running the plug-in without the CAD program. It is not the CAD
// program's code: it is an ordinary Windows Forms window with a tab per palette added, that
// keeps the names and shapes of the real API the plug-in uses.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZwSoft.ZwCAD.Windows
{
    /// <summary>The sides a palette set may dock to. <see cref="None"/> means floating.</summary>
    [Flags]
    public enum DockSides
    {
        None = 0,
        Left = 0x1000,
        Top = 0x2000,
        Right = 0x4000,
        Bottom = 0x8000,
    }

    /// <summary>How a palette set's window looks. Here only <see cref="ShowCloseButton"/> has an effect.</summary>
    [Flags]
    public enum PaletteSetStyles
    {
        ShowAutoHideButton = 0x2,
        ShowPropertiesMenu = 0x4,
        ShowCloseButton = 0x8,
    }

    /// <summary>What happened to a palette set, as told by <see cref="PaletteSet.StateChanged"/>.</summary>
    public enum StateEventIndex
    {
        Hide = 0,
        Show = 1,
    }

    public class PaletteSetStateEventArgs : EventArgs
    {
        public PaletteSetStateEventArgs(StateEventIndex state)
        {
            NewState = state;
        }

        public StateEventIndex NewState { get; }
    }

    public delegate void PaletteSetStateEventHandler(object sender, PaletteSetStateEventArgs e);

    /// <summary>The palette set's window has moved or changed size.</summary>
    public class PaletteSetMoveEventArgs : EventArgs
    {
    }

    public delegate void PaletteSetMoveEventHandler(object sender, PaletteSetMoveEventArgs e);

    public delegate void PaletteSetDestroyEventHandler(object sender, EventArgs e);

    /// <summary>
    /// A window of palettes, one tab each. Closing it with its close button only hides it, as a
    /// CAD palette does; it is destroyed when its window is disposed or the application exits.
    /// </summary>
    public class PaletteSet
    {
        private readonly Form _form;
        private readonly TabControl _tabs;
        private bool _ready;
        private bool _destroyed;

        public PaletteSet(string name, Guid toolID)
        {
            _tabs = new TabControl { Dock = DockStyle.Fill };
            _form = new Form
            {
                Text = name,
                FormBorderStyle = FormBorderStyle.SizableToolWindow,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                Location = new Point(100, 100),
                Size = new Size(300, 500),
            };
            _form.Controls.Add(_tabs);

            _form.Move += (s, e) => RaiseMoved();
            _form.Resize += (s, e) => RaiseMoved();
            _form.FormClosing += OnFormClosing;
            _form.FormClosed += (s, e) => Destroy();
            // Application.Exit under Mono disposes the window without raising FormClosed.
            _form.Disposed += (s, e) => Destroy();
            _ready = true;
        }

        public PaletteSetStyles Style
        {
            set { _form.ControlBox = (value & PaletteSetStyles.ShowCloseButton) != 0; }
        }

        public Size MinimumSize
        {
            set { _form.MinimumSize = value; }
        }

        /// <summary>Where the palette set would dock. Only stored: the window stays where it is.</summary>
        public DockSides Dock { get; set; }

        public Point Location
        {
            get { return _form.Location; }
            set { _form.Location = value; }
        }

        public Size Size
        {
            get { return _form.Size; }
            set
            {
                // Kept no smaller than MinimumSize, which Mono does not enforce on its own.
                var min = _form.MinimumSize;
                _form.Size = new Size(Math.Max(value.Width, min.Width), Math.Max(value.Height, min.Height));
            }
        }

        public bool Visible
        {
            get { return !_destroyed && _form.Visible; }
            set
            {
                if (_destroyed || _form.Visible == value) return;
                _form.Visible = value;
                StateChanged?.Invoke(this,
                    new PaletteSetStateEventArgs(value ? StateEventIndex.Show : StateEventIndex.Hide));
            }
        }

        /// <summary>Raised when the window is shown or hidden, by code or by its close button.</summary>
        public event PaletteSetStateEventHandler StateChanged;

        /// <summary>Raised when the window is moved or resized, by the user or by code.</summary>
        public event PaletteSetMoveEventHandler PaletteSetMoved;

        /// <summary>Raised once, just before the window goes for good.</summary>
        public event PaletteSetDestroyEventHandler PaletteSetDestroy;

        /// <summary>Adds a tab holding <paramref name="control"/>.</summary>
        public void Add(string name, Control control)
        {
            var page = new TabPage(name);
            page.Controls.Add(control);
            _tabs.TabPages.Add(page);
        }

        /// <summary>Selects the tab at <paramref name="index"/>, in the order the tabs were added.</summary>
        public void Activate(int index)
        {
            _tabs.SelectedIndex = index;
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // The application going away closes the window for good; anything else (the close
            // button) only hides it.
            if (_destroyed || e.CloseReason == CloseReason.ApplicationExitCall
                || e.CloseReason == CloseReason.WindowsShutDown
                || e.CloseReason == CloseReason.TaskManagerClosing)
            {
                return;
            }
            e.Cancel = true;
            Visible = false;
        }

        private void RaiseMoved()
        {
            if (!_ready || _destroyed) return;
            PaletteSetMoved?.Invoke(this, new PaletteSetMoveEventArgs());
        }

        private void Destroy()
        {
            if (_destroyed) return;
            // Raised while the window still exists, so handlers can read its placement.
            PaletteSetDestroy?.Invoke(this, EventArgs.Empty);
            _destroyed = true;
        }
    }
}

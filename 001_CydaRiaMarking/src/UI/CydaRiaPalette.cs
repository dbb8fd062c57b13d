using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.Windows;
using Application = ZwSoft.ZwCAD.ApplicationServices.Core.Application;

namespace CydaRia.Marking.UI
{
    /// <summary>
    /// One palette in CydaRia, over a tabbed control with a tab per role,
    /// so every command can be found in one window.
    /// </summary>
    public static class CydaRiaPalette
    {
        /// <summary>
        /// Keep this value unchanged from run to run, so the host sees the palette set as the same
        /// one each time.
        /// </summary>
        private static readonly System.Guid PaletteGuid =
            new System.Guid("5B0F3C1E-9C8E-4C61-9A3F-2E1D7A6B4C10");

        private static PaletteSet _palette;

        public const string Name = "CydaRia";

        /// <summary>
        /// The tabs a module brings, keyed by the tab's title. A module
        /// registers its tab here rather than owning its own palette, so that
        /// the modules in play stay in one window.
        /// </summary>
        private static readonly Dictionary<string, Control> _tabs =
            new Dictionary<string, Control>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Func<Control>> _factories =
            new Dictionary<string, Func<Control>>(StringComparer.OrdinalIgnoreCase);

        // Tabs in the order they were added to the palette, so a tab's index
        // on the palette can be found by its title.
        private static readonly List<string> _order = new List<string>();

        /// <summary>
        /// Register a tab that the palette should carry. Offering the same
        /// title again replaces its factory; a tab already on the palette stays.
        /// </summary>
        public static void RegisterTab(string tabName, Func<Control> factory)
        {
            _factories[tabName] = factory;
            // Once the palette exists, a new tab goes on at once. Before that it waits for
            // EnsurePalette.
            if (_palette != null && !_tabs.ContainsKey(tabName)) AddTab(tabName);
        }

        /// <summary>
        /// Reopen the palette at startup, but only if the user left it open
        /// last time.
        /// </summary>
        private static string _startupTab;

        public static void ShowOnStartup(string tabName)
        {
            // _quitHooked makes this safe to call again from EnsurePalette without subscribing
            // twice.
            HookQuit();
            if (!WasVisible()) return;

            // Defer until the document manager is up. Showing the palette while
            // the application is still initialising throws before any document
            // is current.
            _startupTab = tabName;
            Application.Idle += OnStartupIdle;
        }

        private static void OnStartupIdle(object sender, EventArgs e)
        {
            // Unsubscribed first, so this runs only on the first idle.
            Application.Idle -= OnStartupIdle;
            try
            {
                // With no document open here, the palette is not shown this session and there is
                // no retry.
                if (Application.DocumentManager.MdiActiveDocument != null)
                {
                    Show(_startupTab);
                }
            }
            catch (System.Exception)
            {
            }
        }

        private static bool WasVisible()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(PlacementKey))
                    return !(key?.GetValue(VisibleValue) is int v) || v != 0;
            }
            catch (System.Exception)
            {
                // A registry that cannot be read also counts as visible.
                return true;
            }
        }

        private static void SaveVisible(bool visible)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(PlacementKey))
                    key.SetValue(VisibleValue, visible ? 1 : 0, RegistryValueKind.DWord);
            }
            catch (System.Exception)
            {
            }
        }

        private const string VisibleValue = "Visible";

        /// <summary>
        /// Turned on by QuitWillStart / BeginQuit, turned off if the quit is
        /// aborted. Without it StateChanged reads the application going away
        /// as the user closing the palette.
        /// </summary>
        private static bool _quitting;
        private static bool _quitHooked;

        private static void HookQuit()
        {
            if (_quitHooked) return;
            _quitHooked = true;
            Application.QuitWillStart += (s, e) => _quitting = true;
            Application.BeginQuit += (s, e) => _quitting = true;
            Application.QuitAborted += (s, e) => _quitting = false;
        }

        private static void OnStateChanged(PaletteSetStateEventArgs e)
        {
            // Placement is saved even while quitting; only the visible flag is skipped.
            SavePlacement();

            if (_quitting) return;

            // Remember whether the user left the palette open.
            if (e.NewState == StateEventIndex.Show) SaveVisible(true);
            else if (e.NewState == StateEventIndex.Hide
                && Application.DocumentManager.Count > 0)
            {
                SaveVisible(false);
            }
        }

        // ----- Placement, so the palette reopens where it was left -----

        private const string PlacementKey = @"Software\CydaRia\Palette";
        private const DockSides DefaultDock = DockSides.Left;
        private static bool _placementApplied;

        /// <summary>Open the palette at the named tab, creating it on first use.</summary>
        public static Control Show(string tabName)
        {
            EnsurePalette();

            // A tab whose factory is known but is not on the palette yet is
            // added now.
            if (!_tabs.ContainsKey(tabName) && _factories.ContainsKey(tabName))
                AddTab(tabName);

            // This is shown before _placementApplied is set, so events raised here do not
            // overwrite the stored placement with defaults.
            _palette.Visible = true;
            if (!_placementApplied)
            {
                // Applied once, the first time the palette is shown rather than
                // when it is created.
                _placementApplied = true;
                ApplyPlacement();
            }

            if (_tabs.TryGetValue(tabName, out var tab))
            {
                var i = IndexOf(tabName);
                // The index comes from _order, which follows the order tabs were added to the
                // palette.
                if (i >= 0) _palette.Activate(i);
                return tab;
            }
            return null;
        }

        public static Control GetTab(string tabName) =>
            _tabs.TryGetValue(tabName, out var tab) ? tab : null;

        private static void EnsurePalette()
        {
            if (_palette != null) return;

            _palette = new PaletteSet(Name, PaletteGuid)
            {
                Style = PaletteSetStyles.ShowPropertiesMenu | PaletteSetStyles.ShowAutoHideButton
                    | PaletteSetStyles.ShowCloseButton,
                MinimumSize = new Size(260, 400),
            };
            // Add the tabs already registered.
            foreach (var name in _factories.Keys) AddTab(name);

            HookQuit();
            _palette.StateChanged += (s, e) => OnStateChanged(e);

            // Moving the palette raises this rather than StateChanged, so the
            // placement is saved here too.
            _palette.PaletteSetMoved += (s, e) => SavePlacement();
            _palette.PaletteSetDestroy += (s, e) => SavePlacement();
        }

        private static void ApplyPlacement()
        {
            try
            {
                var dock = DefaultDock;
                Rectangle? bounds = null;

                using (var key = Registry.CurrentUser.OpenSubKey(PlacementKey))
                {
                    if (key != null)
                    {
                        if (Enum.TryParse(key.GetValue("Dock") as string, out DockSides d))
                            dock = d;

                        if (dock == DockSides.None)
                        {
                            // Missing values fall back to int.MinValue or 0 and are rejected
                            // below. A value not stored as a DWORD makes the cast throw; that is
                            // caught, and the palette's dock is left as it was.
                            var x = (int)key.GetValue("X", int.MinValue);
                            var y = (int)key.GetValue("Y", int.MinValue);
                            var w = (int)key.GetValue("Width", 0);
                            var h = (int)key.GetValue("Height", 0);
                            if (x != int.MinValue && y != int.MinValue && w > 0 && h > 0)
                                bounds = new Rectangle(x, y, w, h);
                        }
                    }
                }

                if (dock == DockSides.None)
                {
                    // Floating palettes must be DockSides.None or a previously set
                    // size/location is overridden by the default dock.
                    _palette.Dock = DockSides.None;
                    // Bounds that overlap no screen's working area are ignored, and the palette
                    // floats where the host puts it.
                    if (bounds.HasValue && IsOnScreen(bounds.Value))
                    {
                        _palette.Location = bounds.Value.Location;
                        _palette.Size = bounds.Value.Size;
                    }
                }
                else
                {
                    _palette.Dock = dock;
                }
            }
            catch (System.Exception)
            {
                // A bad registry value should not stop the palette opening.
            }
        }

        /// <summary>Public so the palette's own move/resize events can persist without waiting for a dock change.</summary>
        public static void SavePlacement()
        {
            // Nothing is saved until the stored placement has been applied, so events raised while
            // the palette is being created cannot overwrite it.
            if (_palette == null || !_placementApplied) return;
            try
            {
                var dock = _palette.Dock;
                using (var key = Registry.CurrentUser.CreateSubKey(PlacementKey))
                {
                    // Saved as the enum name and read back with Enum.TryParse. A name that does
                    // not parse gives DefaultDock.
                    key.SetValue("Dock", dock.ToString());
                    if (dock == DockSides.None)
                    {
                        // Position and size are stored only when floating. A docked palette leaves
                        // the old floating values as they are.
                        key.SetValue("X", _palette.Location.X, RegistryValueKind.DWord);
                        key.SetValue("Y", _palette.Location.Y, RegistryValueKind.DWord);
                        key.SetValue("Width", _palette.Size.Width, RegistryValueKind.DWord);
                        key.SetValue("Height", _palette.Size.Height, RegistryValueKind.DWord);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        private static bool IsOnScreen(Rectangle r)
        {
            foreach (var screen in Screen.AllScreens)
                if (screen.WorkingArea.IntersectsWith(r)) return true;
            return false;
        }

        private static void AddTab(string tabName)
        {
            // The factory must be registered, or the lookup throws. Callers check _factories or
            // _tabs first, so each tab is built once.
            var control = _factories[tabName]();
            control.Dock = DockStyle.Fill;
            _palette.Add(tabName, control);
            // _tabs and _order must be updated together, because IndexOf relies on _order matching
            // the palette's tab order.
            _tabs[tabName] = control;
            _order.Add(tabName);
        }

        private static int IndexOf(string tabName) =>
            _order.FindIndex(n => string.Equals(n, tabName, StringComparison.OrdinalIgnoreCase));
    }
}

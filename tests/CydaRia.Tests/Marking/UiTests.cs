/*
 * Tests the palette that hosts registered tabs and keeps its bounds and visibility under a
 * per-user registry key. Also tests the prompt that offers states as keywords, using state names
 * as given.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CydaRia.Base.Model;
using CydaRia.Marking.UI;
using Microsoft.Win32;
using Xunit;
using Core = ZwSoft.ZwCAD.ApplicationServices.Core;

namespace CydaRia.Tests.Marking
{
    public class UiTests
    {
        private const string Key = @"Software\CydaRia\Palette";

        [Fact]
        public void PaletteOpensWhereItWasLeftAndRemembersBeingClosed()
        {
            // The key is removed first so values left by earlier runs cannot change the expected
            // bounds.
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
            {
                key.SetValue("Dock", "None");
                key.SetValue("X", 40, RegistryValueKind.DWord);
                key.SetValue("Y", 50, RegistryValueKind.DWord);
                key.SetValue("Width", 300, RegistryValueKind.DWord);
                key.SetValue("Height", 450, RegistryValueKind.DWord);
            }
            using (new Drawing())
            {
                CydaRiaPalette.RegisterTab("Oznakowanie", () => new Label());

                // Show builds the tab from the registered factory and opens the palette at the
                // stored floating bounds.
                Control tab = CydaRiaPalette.Show("Oznakowanie");
                Assert.Same(tab, CydaRiaPalette.GetTab("Oznakowanie"));
                Form form = tab.FindForm();
                Assert.True(form.Visible);
                Assert.Equal(new Rectangle(40, 50, 300, 450), form.Bounds);

                // Moving the form writes the new position to the registry straight away.
                form.Location = new Point(70, 80);
                Assert.Equal(70, Registry.CurrentUser.OpenSubKey(Key).GetValue("X"));

                // Closing hides the form and records it as closed, so ShowOnStartup does not
                // reopen it when idle fires.
                form.Close();
                Assert.False(form.Visible);
                CydaRiaPalette.ShowOnStartup("Oznakowanie");
                Core.Application.OnIdle();
                Assert.False(form.Visible);

                // Once Visible is 1, ShowOnStartup shows the palette on the next idle, not at the
                // call.
                Registry.CurrentUser.CreateSubKey(Key).SetValue("Visible", 1, RegistryValueKind.DWord);
                CydaRiaPalette.ShowOnStartup("Oznakowanie");
                Core.Application.OnIdle();
                Assert.True(form.Visible);
                form.Dispose();
            }
        }

        [Fact]
        public void StatesAreOfferedAsKeywords()
        {
            var none = new Dictionary<string, string>();
            var states = new StatesCatalog(new[] { new State("Projekt", none), new State("Zone B", none), new State("-", none) });
            // The answers, in order: ZoneB picks 'Zone B' without its space, an empty answer takes
            // the default (the first state), S2 picks '-', and ESC gives null.
            using (var d = new Drawing("ZoneB", "", "S2", "ESC"))
            {
                var provider = new KeywordStateProvider(d.Doc.Editor, states, "\nStan");
                Assert.Equal("Zone B", provider.GetState().Name);
                Assert.Equal("Projekt", provider.GetState().Name);
                Assert.Equal("-", provider.GetState().Name);
                Assert.Null(provider.GetState());
                // The prompt lists the state names as given and shows the default in angle
                // brackets.
                Assert.Contains("Stan [Projekt/Zone B/-] <Projekt>: ZoneB", d.Output.ToString());

                var single = new StatesCatalog(new[] { new State("Jedyny", none) });
                d.Answer("ESC");
                // With a single state it is returned even though the queued answer is ESC.
                Assert.Equal("Jedyny", new KeywordStateProvider(d.Doc.Editor, single, "\nStan").GetState().Name);
            }
        }
    }
}

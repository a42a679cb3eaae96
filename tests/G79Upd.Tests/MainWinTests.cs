/*
 * Drives the main window against a fresh device folder. It checks that both MIDI menus list the
 * second device, opens the ports through the menu and waits for a note to reach the log. After the
 * window closes, it checks that the in port opens again.
 */
using System.Linq;
using System.Windows.Forms;
using WinMM.Midi;
using Xunit;

namespace G79Upd.Tests
{
	public class MainWinTests
	{
		[Fact]
		public void LogsANoteFromTheOpenedPortAndClosesItWithTheWindow()
		{
			string dir = TMidiTests.NewDeviceFolder();
			using ( MainWin win = new MainWin() )
			{
				win.Show();
				// Index 1 is the "MIDI" menu; its items 0, 1 and 2 are In, Out and Open.
				Menu midi = win.Menu.MenuItems[1];
				Assert.Equal("Stub MIDI In 2", midi.MenuItems[0].MenuItems[1].Text.TrimEnd('\0'));
				Assert.Equal("Stub MIDI Out 2", midi.MenuItems[1].MenuItems[1].Text.TrimEnd('\0'));
				midi.MenuItems[2].PerformClick();
				TMidiTests.Write(dir, "midi-in-1", 0x90, 0x3C, 0x40);
				TextBox log = win.Controls.OfType<TextBox>().Single();
				Assert.True(TMidiTests.Pump(() => log.Text.Contains("90 3C 40")));
				win.Close();
			}
			// A zero from this open shows that closing the window released the port.
			using ( TMidi midi = new TMidi() )
			{
				Assert.Equal(0, midi.OpenMidiIn());
				midi.CloseMidiIn();
			}
		}
	}
}

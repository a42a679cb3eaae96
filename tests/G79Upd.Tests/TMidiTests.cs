/*
 * Tests TMidi against a device folder named by the WINMM_STUB_DIR environment variable. Each
 * device is a file: bytes appended to "midi-in-N" arrive as input, and output is read back from
 * "midi-out-N", where N is the device index plus one. Pump runs the message loop, because input is
 * delivered only while messages are being processed. Tests run one at a time because the variable
 * and the devices belong to the whole process.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using WinMM.Midi;
using Xunit;

// The stand-in's devices are shared by the whole process
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace G79Upd.Tests
{
	/// <summary>
	/// TMidi's jobs through the winmm stand-in; each test has its own device folder.
	/// </summary>
	public class TMidiTests : IDisposable
	{
		private string FDir;
		private TMidi FMidi;

		public TMidiTests()
		{
			// The folder is set before TMidi is created, so the new instance uses it.
			FDir = NewDeviceFolder();
			FMidi = new TMidi();
		}

		public void Dispose()
		{
			FMidi.Dispose();
		}

		internal static string NewDeviceFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			// Every test creates a new folder, so files from earlier tests are not read.
			Environment.SetEnvironmentVariable("WINMM_STUB_DIR", dir);
			return dir;
		}

		/// <summary>
		/// Runs the message loop until done is true or two seconds pass.
		/// </summary>
		internal static bool Pump(Func<bool> done)
		{
			// Two seconds is the limit; after it the loop stops waiting.
			DateTime end = DateTime.Now.AddSeconds(2);
			while ( !done() && DateTime.Now < end )
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
			// Checked once more, so false means the condition never held within the limit.
			return done();
		}

		internal static void Write(string dir, string name, params byte[] data)
		{
			// Append keeps earlier bytes, so later writes queue behind them.
			using ( FileStream f = new FileStream(Path.Combine(dir, name), FileMode.Append) ) f.Write(data, 0, data.Length);
		}

		private byte[] Read(string name)
		{
			string path = Path.Combine(FDir, name);
			// A device that was never written reads as an empty array.
			return File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
		}

		[Fact]
		public void DevicesAreListedAndChosenInTheMenu()
		{
			Assert.Equal(new object[] { "Stub MIDI In 1", "Stub MIDI In 2" }, Array.ConvertAll(FMidi.MidiInNames.ToArray(), n => (object)((string)n).TrimEnd('\0')));
			Assert.Equal("Stub MIDI Out 2", ((string)FMidi.MidiOutNames[1]).TrimEnd('\0'));
			MenuItem menu = new MenuItem();
			int clicks = 0;
			FMidi.OnMidiInMenuClick += delegate { clicks++; };
			FMidi.MidiInMenu = menu;
			Assert.Equal(2, menu.MenuItems.Count);
			// The first device is checked by default; clicking the second moves the check and
			// fires the click event once.
			Assert.True(menu.MenuItems[0].Checked);
			menu.MenuItems[1].PerformClick();
			Assert.False(menu.MenuItems[0].Checked);
			Assert.True(menu.MenuItems[1].Checked);
			Assert.Equal(1, clicks);
			Assert.Equal(0, FMidi.OpenMidiIn());
			// Both items stay disabled while the in port is open and are enabled again by
			// CloseMidiIn.
			Assert.False(menu.MenuItems[0].Enabled || menu.MenuItems[1].Enabled);
			FMidi.CloseMidiIn();
			Assert.True(menu.MenuItems[0].Enabled && menu.MenuItems[1].Enabled);
		}

		[Fact]
		public void ReceivesShortAndLongMessagesWithThru()
		{
			string notes = "";
			byte[] sysex = null;
			// The handler keeps note 0x3D from being echoed
			FMidi.OnData += delegate(int stat, int d1, int d2, ref bool canThru) { notes += string.Format("{0:X2}{1:X2}{2:X2} ", stat, d1, d2); canThru = d1 != 0x3D; };
			FMidi.OnLong += delegate(byte[] data, int len) { sysex = data; };
			FMidi.Thru = true;
			// Index 1 selects the "-2" files.
			Assert.Equal(0, FMidi.OpenMidiIn(1));
			Assert.Equal(0, FMidi.OpenMidiOut(1));
			// Without a queued buffer the SysEx block would not arrive; 64 bytes holds its 4
			// bytes.
			Assert.Equal(0, FMidi.AddBuf(64));
			Write(FDir, "midi-in-2", 0x90, 0x3C, 0x40, 0x90, 0x3D, 0x40, 0xF0, 0x43, 0x10, 0xF7);
			Assert.True(Pump(() => sysex != null));
			Assert.Equal("903C40 903D40 ", notes);
			Assert.Equal(new byte[] { 0xF0, 0x43, 0x10, 0xF7 }, sysex);
			Assert.Equal(new byte[] { 0x90, 0x3C, 0x40 }, Read("midi-out-2"));
		}

		[Fact]
		public void SendWritesTheBytesToTheOutPort()
		{
			Assert.Equal(0, FMidi.OpenMidiOut(0));
			Assert.Equal(0, FMidi.Send(new byte[] { 0xF0, 0x7E, 0x01, 0xF7 }, 4));
			Assert.Equal(new byte[] { 0xF0, 0x7E, 0x01, 0xF7 }, Read("midi-out-1"));
		}

		[Fact]
		public void OnOpenCanKeepInputStoppedUntilStart()
		{
			int notes = 0;
			FMidi.OnOpen += delegate(ref bool autoStart) { autoStart = false; };
			FMidi.OnData += delegate(int stat, int d1, int d2, ref bool canThru) { notes++; };
			Assert.Equal(0, FMidi.OpenMidiIn(0));
			Write(FDir, "midi-in-1", 0x80, 0x3C, 0x00);
			// With autoStart false the note stays pending until Start.
			Assert.False(Pump(() => notes > 0));
			Assert.Equal(0, FMidi.Start());
			Assert.True(Pump(() => notes > 0));
		}

		[Fact]
		public void DisposeClosesTheOpenPorts()
		{
			Assert.Equal(0, FMidi.OpenMidiIn(0));
			Assert.Equal(0, FMidi.OpenMidiOut(0));
			Assert.Equal(0, FMidi.AddBuf(64));
			// Both ports can be reopened by a second instance, which shows that Dispose released
			// them.
			FMidi.Dispose();
			using ( TMidi other = new TMidi() )
			{
				Assert.Equal(0, other.OpenMidiIn(0));
				Assert.Equal(0, other.OpenMidiOut(0));
			}
		}

		[Fact]
		public void ErrorsAreReturned()
		{
			// Index 5 is past the two listed devices and returns code 2.
			Assert.Equal(2, FMidi.OpenMidiIn(5));
			// With no out port open, Send returns 0 but writes no file.
			Assert.Equal(0, FMidi.Send(new byte[] { 0xF0, 0xF7 }, 2));
			Assert.Empty(Directory.GetFiles(FDir));
		}
	}
}

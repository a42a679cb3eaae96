/*
 * A window that opens MIDI in and out ports through TMidi, logs each incoming short message as
 * three hex bytes and each SysEx block as spaced hex, and sends a chosen file's bytes to the out
 * port. Open opens In, queues one 4096-byte receive buffer, then opens Out. Each non-empty long
 * message queues a fresh buffer so that receiving continues. Closing the window closes both ports.
 */
using System;
using System.IO;
using System.Windows.Forms;
using WinMM.Midi;

namespace G79Upd
{
	/// <summary>
	/// メインウィンドウ
	/// </summary>
	public class MainWin : System.Windows.Forms.Form
	{
		// Size of one receive buffer for long messages
		private const int BUF_SIZE = 4096;

		/// <summary>
		/// Passed to TMidi's constructor and disposed in Dispose.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private TMidi FMidi;
		/// <summary>
		/// Its check mark is the state copied into FMidi.Thru on each click.
		/// </summary>
		private MenuItem FThruMenu;
		private TextBox FLog;

		public MainWin()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			FMidi = new TMidi(components);
			FMidi.OnData += new TMidi.EvOnData(MidiData);
			FMidi.OnLong += new TMidi.EvOnLong(MidiLong);

			// Menu
			MenuItem midiInMenu = new MenuItem("In");
			MenuItem midiOutMenu = new MenuItem("Out");
			FThruMenu = new MenuItem("Thru", new EventHandler(ThruClick));
			Menu = new MainMenu(new MenuItem[] {
				new MenuItem("File", new MenuItem[] {
					new MenuItem("Send...", new EventHandler(SendClick)) }),
				new MenuItem("MIDI", new MenuItem[] {
					midiInMenu,
					midiOutMenu,
					new MenuItem("Open", new EventHandler(OpenClick)),
					new MenuItem("Close", new EventHandler(CloseClick)),
					FThruMenu }) });
			FMidi.MidiInMenu = midiInMenu;
			FMidi.MidiOutMenu = midiOutMenu;

			// Picture and log
			PictureBox picture = new PictureBox();
			picture.Image = Properties.Resources.midi;
			picture.SizeMode = PictureBoxSizeMode.AutoSize;
			picture.Dock = DockStyle.Top;
			FLog = new TextBox();
			FLog.Multiline = true;
			FLog.ReadOnly = true;
			FLog.ScrollBars = ScrollBars.Vertical;
			FLog.Dock = DockStyle.Fill;
			Controls.Add(FLog);
			Controls.Add(picture);
			Text = "G79Upd";
		}

		private void Log(string text)
		{
			FLog.AppendText(text + Environment.NewLine);
		}

		private void SendClick(object sender, EventArgs e)
		{
			// A zero MidiOut is taken as no open port, so no file is read.
			if ( FMidi.MidiOut == 0 )
			{
				Log("MIDI Out is not open");
				return;
			}
			using ( OpenFileDialog dialog = new OpenFileDialog() )
			{
				dialog.Filter = "SysEx (*.syx)|*.syx|All files (*.*)|*.*";
				if ( dialog.ShowDialog(this) != DialogResult.OK ) return;
				// The whole file goes out as one block; a 4-byte F0 7E 01 F7 file logs "4 bytes
				// sent".
				byte[] data = File.ReadAllBytes(dialog.FileName);
				int rc = FMidi.Send(data, data.Length);
				if ( rc == 0 ) Log(data.Length + " bytes sent");
				else Log("Send: error " + rc);
			}
		}

		private void OpenClick(object sender, EventArgs e)
		{
			// A failed In skips the buffer, but Out is still tried.
			int rc = FMidi.OpenMidiIn();
			if ( rc != 0 ) Log("MIDI In: error " + rc);
			// Queue a receive buffer so that SysEx arrives
			else FMidi.AddBuf(BUF_SIZE);
			rc = FMidi.OpenMidiOut();
			if ( rc != 0 ) Log("MIDI Out: error " + rc);
		}

		private void CloseClick(object sender, EventArgs e)
		{
			FMidi.CloseMidiIn();
			FMidi.CloseMidiOut();
		}

		private void ThruClick(object sender, EventArgs e)
		{
			FThruMenu.Checked = !FThruMenu.Checked;
			FMidi.Thru = FThruMenu.Checked;
		}

		private void MidiData(int stat, int d1, int d2, ref bool canThru)
		{
			// Note 0x90 0x3C 0x40 logs as "90 3C 40", the text the window test waits for.
			Log(string.Format("{0:X2} {1:X2} {2:X2}", stat, d1, d2));
		}

		private void MidiLong(byte[] data, int len)
		{
			// A buffer handed back empty by a reset holds no message
			if ( len == 0 ) return;
			// Only the first len bytes are shown; "F0-43-10-F7" becomes "F0 43 10 F7".
			Log(BitConverter.ToString(data, 0, len).Replace('-', ' '));
			// A filled buffer is consumed, so queue a new one
			FMidi.AddBuf(BUF_SIZE);
		}

		protected override void OnClosed(EventArgs e)
		{
			// Both ports are released here, so a later TMidi can open them again.
			CloseClick(this, e);
			base.OnClosed(e);
		}
	}
}

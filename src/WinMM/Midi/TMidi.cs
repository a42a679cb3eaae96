/*
 * Wraps the Windows multimedia MIDI API as a component that opens one input and one output port
 * and raises events for opening, short messages and system-exclusive data. Open calls pass
 * FDmyWin's handle with CALLBACK_WINDOW, so the driver posts its MM_MIM_* and MOM_DONE
 * notifications to that window, and MidiProc, handed to TDmyWin at construction, decodes them.
 * Long buffers for input (AddBuf) and output (Send) are allocated in unmanaged memory and owned by
 * the driver until the matching notification comes back, when MidiProc unprepares and frees them.
 * Optional menus list the devices, record the device IDs used by the next open, and are disabled
 * while a port is open.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace WinMM.Midi
{
	/// <summary>
	/// MIDI制御コンポーネント
	/// </summary>
	public sealed class TMidi : System.ComponentModel.Component
	{
		#region WinMM API

		[DllImport("winmm.dll", EntryPoint = "midiInOpen")] private static extern int midiInOpen(ref int handle, int deviceID, IntPtr hwnd, int instance, int flags);
		[DllImport("winmm.dll", EntryPoint = "midiInClose")] private static extern int midiInClose(int handle);
		[DllImport("winmm.dll", EntryPoint = "midiInStart")] private static extern int midiInStart(int handle);
		[DllImport("winmm.dll", EntryPoint = "midiInStop")] private static extern int midiInStop(int handle);
		[DllImport("winmm.dll", EntryPoint = "midiInReset")] private static extern int midiInReset(int handle);
		[DllImport("winmm.dll", EntryPoint = "midiInPrepareHeader")] private static extern int midiInPrepareHeader(int handle, IntPtr midiHeader, int sizeOfmidiHeader);
		[DllImport("winmm.dll", EntryPoint = "midiInUnprepareHeader")] private static extern int midiInUnprepareHeader(int handle, IntPtr midiHeader, int sizeOfmidiHeader);
		[DllImport("winmm.dll", EntryPoint = "midiInAddBuffer")] private static extern int midiInAddBuffer(int handle, IntPtr midiHeader, int sizeOfmidiHeader);
		[DllImport("winmm.dll", EntryPoint = "midiInGetDevCaps")] private static extern int midiInGetDevCaps(int handle, ref MidiInCaps caps, int sizeOfmidiInCaps);
		[DllImport("winmm.dll", EntryPoint = "midiInGetNumDevs")] private static extern int midiInGetNumDevs();
		[DllImport("winmm.dll", EntryPoint = "midiConnect")] private static extern int midiConnect(int inHandle, int outHandle, int reserved);
		[DllImport("winmm.dll", EntryPoint = "midiDisconnect")] private static extern int midiDisconnect(int inHandle, int outHandle, int reserved);
		[DllImport("winmm.dll", EntryPoint = "midiOutOpen")] private static extern int midiOutOpen(ref int handle, int deviceID, IntPtr hwnd, int instance, int flags);
		[DllImport("winmm.dll", EntryPoint = "midiOutClose")] private static extern int midiOutClose(int handle);
		[DllImport("winmm.dll", EntryPoint = "midiOutReset")] private static extern int midiOutReset(int handle);
		[DllImport("winmm.dll", EntryPoint = "midiOutShortMsg")] private static extern int midiOutShortMsg(int handle, int message);
		[DllImport("winmm.dll", EntryPoint = "midiOutPrepareHeader")] private static extern int midiOutPrepareHeader(int handle, IntPtr midiHeader, int sizeOfmidiHeader);
		[DllImport("winmm.dll", EntryPoint = "midiOutUnprepareHeader")] private static extern int midiOutUnprepareHeader(int handle, IntPtr midiHeader, int sizeOfmidiHeader);
		[DllImport("winmm.dll", EntryPoint = "midiOutLongMsg")] private static extern int midiOutLongMsg(int handle, IntPtr midiHeader, int sizeOfmidiHeader);
		[DllImport("winmm.dll", EntryPoint = "midiOutGetDevCaps")] private static extern int midiOutGetDevCaps(int handle, ref MidiOutCaps caps, int sizeOfmidiOutCaps);
		[DllImport("winmm.dll", EntryPoint = "midiOutGetNumDevs")] private static extern int midiOutGetNumDevs();
		// Post Message
		[DllImport("user32.dll",EntryPoint = "PostMessage")]
		public static extern bool PostMessage(IntPtr hWnd, int msg,
			IntPtr wp, IntPtr lp);

		// MMSYSERR_*
		private const int MMSYSERR_NOERROR = 0;
		// midiInOpen, midiOutOpen
		private const int CALLBACK_FUNCTION = 0x00030000;		// dwCallback is a FARPROC
		private const int CALLBACK_WINDOW = 0x00010000;			// callback is a hwnd
		/// <summary>
		/// winmm notification message numbers; MIM_DATA, MIM_ERROR and MIM_LONGDATA hold the same
		/// values as their MM_MIM_ counterparts, and MOM_DONE equals MM_MOM_DONE.
		/// </summary>
		private const int MIM_DATA = 0x3C3;
		private const int MIM_ERROR = 0x3C5;
		private const int MIM_LONGDATA = 0x3C4;

		private const int MHDR_DONE = 1;
		private const int MOM_DONE = 0x3C9;

		private const int MM_MIM_OPEN = 0x3C1;
		private const int MM_MIM_CLOSE = 0x3C2;
		private const int MM_MIM_DATA = 0x3C3;
		private const int MM_MIM_LONGDATA = 0x3C4;
		private const int MM_MIM_ERROR = 0x3C5;
		private const int MM_MIM_LONGERROR = 0x3C6;
		private const int MM_MOM_OPEN = 0x3C7;
		private const int MM_MOM_CLOSE = 0x3C8;
		private const int MM_MOM_DONE = 0x3C9;
		private const int MM_STREAM_OPEN = 0x3D4;
		private const int MM_STREAM_CLOSE = 0x3D5;
		private const int MM_STREAM_DONE = 0x3D6;
		private const int MM_STREAM_ERROR = 0x3D7;
		private const int MM_MOM_POSITIONCB = 0x3CA;
		private const int MM_MIM_MOREDATA = 0x3CC;
		#endregion

		#region Type
		/// <summary>
		/// Handlers receive AutoStart as true and may clear it to keep the input port from being
		/// started when the driver reports it open.
		/// </summary>
		public delegate void EvOnOpen(ref bool AutoStart);
		/// <summary>
		/// stat, d1 and d2 are the three bytes of a short input message; clearing canThru keeps
		/// that message from being echoed to the output port.
		/// </summary>
		public delegate void EvOnData(int stat,int d1,int d2,ref bool canThru);
		/// <summary>
		/// Receives a managed copy of a completed system-exclusive input buffer; len equals
		/// data.Length.
		/// </summary>
		public delegate void EvOnLong(byte[] data,int len);
		#endregion

		#region Private field
		// Names
		private ArrayList FMidiInNames;
		private ArrayList FMidiOutNames;
		/// <summary>
		/// Hidden window whose handle is given to the driver as the callback target, with MidiProc
		/// as its message handler.
		/// </summary>
		private TDmyWin FDmyWin;
		private MenuItem FMidiInMenu;
		private MenuItem FMidiOutMenu;
		/// <summary>
		/// When true, short input messages are copied to the open output port unless a data handler
		/// clears canThru.
		/// </summary>
		private bool  FThru;
		/// <summary>
		/// winmm handles of the open ports; zero means closed, and every method that uses a port
		/// returns early or does nothing while its handle is zero.
		/// </summary>
		private int FMidiIn = 0;
		private int FMidiOut = 0;
		private int FMidiStream = 0;
		/// <summary>
		/// Device indexes used by the next OpenMidiIn or OpenMidiOut; menu clicks and the numbered
		/// open overloads change them.
		/// </summary>
		private int FMidiInID = 0;
		private int FMidiOutID = 0;

		private System.ComponentModel.Container components = null;

		private EvOnOpen FOnOpen = null;
		private EvOnData FOnData = null;
		private EvOnLong FOnLong = null;
		private EventHandler FOnMidiOutMenuClick = null;
		private EventHandler FOnMidiInMenuClick = null;
		#endregion
		#region Contructor
		public TMidi()
		{
			InitializeComponent();
			InitializeMidi();
		}
		public TMidi(System.ComponentModel.IContainer container)
		{
			// Registering with the container makes the container's disposal dispose this
			// component, which closes the ports.
			container.Add(this);
			InitializeComponent();
			InitializeMidi();
		}
		#endregion
		#region Destructor
		/// <summary>
		/// Releases ports left open by a component that was never disposed; the menus are not
		/// touched from the finalizer thread.
		/// </summary>
		~TMidi()
		{
			FMidiInMenu = null;
			FMidiOutMenu = null;
			if (FMidiIn != 0) CloseMidiIn();
			if (FMidiOut != 0) CloseMidiOut();
		}
		#endregion
		#region Buildin Source

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
				// Close the ports first: the reset hands the queued buffers back before the message
				// window is destroyed.
				CloseMidiIn();
				CloseMidiOut();
				if ( FDmyWin != null ) FDmyWin.DestroyHandle();
			}
			base.Dispose(disposing);
		}
		#endregion
		#region コンポーネント デザイナで生成されたコード 
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion


		private void InitializeMidi()
		{
			// Created first because every open call passes its handle as the callback window.
			FDmyWin = new TDmyWin(new TDmyWin.OnWndMessage(MidiProc));

			Encoding enc = Encoding.GetEncoding("Shift_JIS");

			// Midi In Initialize
			FMidiInNames = new ArrayList();
			// Device IDs are the indexes 0 to count-1, so the name at list position i belongs to
			// device i; the lists are filled once and do not follow devices added later.
			for ( int i = 0 ; i < MidiInCount ; i++ )
			{
				// Midi In Name
				MidiInCaps caps;
				caps = new MidiInCaps();
				midiInGetDevCaps( i, ref caps, Marshal.SizeOf(caps));
				FMidiInNames.Add(enc.GetString(caps.szPname));
			}
			FMidiInID = 0;

			// Midi Out Initialize
			FMidiOutNames = new ArrayList();
			for ( int i = 0 ; i < MidiOutCount ; i++ )
			{
				// Midi Out Name
				MidiOutCaps caps;
				caps = new MidiOutCaps();
				midiOutGetDevCaps( i, ref caps, Marshal.SizeOf(caps));
				FMidiOutNames.Add(enc.GetString(caps.szPname));
			}
			FMidiOutID = 0;

			FMidiOut = 0;
			FMidiIn = 0;
			FMidiStream = 0;
			FThru = false;
			FOnOpen = null;
			FOnData = null;
			FOnLong = null;
			FOnMidiOutMenuClick = null;
			FOnMidiInMenuClick = null;
		}

		/// <summary>
		/// Dispatches driver notifications; for buffer messages WParam holds the device handle and
		/// LParam points at the unmanaged MIDIHDR that AddBuf or Send built.
		/// </summary>
		private void MidiProc(ref Message m)
		{
		    IntPtr buf;
		    MidiHeader header;
			if(m.Msg == MOM_DONE)
			{
				// Unprepare header
				buf = m.LParam;
				// The header is read back from unmanaged memory to recover the data pointer, since
				// the driver only hands back the header's address.
				header = (MidiHeader)Marshal.PtrToStructure(buf,typeof(MidiHeader));
				midiOutUnprepareHeader((int)(m.WParam),buf,Marshal.SizeOf(header));
				// free
				Marshal.FreeHGlobal(header.data);
				// Both allocations from Send are freed here and nowhere else once the driver has
				// accepted the message.
				Marshal.FreeHGlobal(buf);
			}
			else if (m.Msg == MM_MIM_OPEN)
			{
				// Defaults to true, so without a handler the port starts receiving as soon as the
				// driver confirms the open.
				bool AutoStart = true;
				if ( FOnOpen != null ) FOnOpen(ref AutoStart);
				if ( AutoStart ) Start();
			}
			else if (m.Msg == MM_MIM_DATA)
			{
				bool CanThru = true;
				// LParam packs the message bytes low to high: for 0x00403C90 the handler gets stat
				// 0x90, d1 0x3C and d2 0x40, and the thru path repacks them unchanged.
				if ( FOnData != null )FOnData(((int)(m.LParam) & 0xff),((int)(m.LParam)>>8 & 0xff), ((int)(m.LParam)>>16 & 0xff),ref CanThru);
				// Thru
				if ( FMidiOut != 0 && FThru && CanThru ) OutMess(((int)(m.LParam) & 0xff),((int)(m.LParam)>>8 & 0xff), ((int)(m.LParam)>>16 & 0xff));
			}
			else if (m.Msg == MM_MIM_LONGDATA)
			{
				// Unprepare header
				buf = m.LParam;
				header = (MidiHeader)Marshal.PtrToStructure(buf,typeof(MidiHeader));
				// Unpreparing hands the buffer back from the driver before its bytes are read;
				// bytesRecorded gives how much of it was filled.
				midiInUnprepareHeader((int)(m.WParam),buf,Marshal.SizeOf(header));
				// Event
				if ( FOnLong != null )
				{
					// The bytes are copied one by one into a managed array so handlers can keep it
					// after the unmanaged memory is freed below.
					byte[] buffer = new byte[header.bytesRecorded];
					for ( int i = 0 ; i < header.bytesRecorded ; i++ ) buffer[i] = Marshal.ReadByte(header.data,i);
					FOnLong(buffer,header.bytesRecorded);
				}
				// free
				Marshal.FreeHGlobal(header.data);
				// No replacement buffer is queued, so long input keeps arriving only while the
				// caller supplies more buffers through AddBuf.
				Marshal.FreeHGlobal(buf);
			}
			else if (m.Msg == MM_MIM_LONGERROR)
			{
				// Unprepare header
				buf = m.LParam;
				header = (MidiHeader)Marshal.PtrToStructure(buf,typeof(MidiHeader));
				// Error buffers raise no event and are only unprepared and freed.
				midiInUnprepareHeader((int)(m.WParam),buf,Marshal.SizeOf(header));
				// free
				Marshal.FreeHGlobal(header.data);
				Marshal.FreeHGlobal(buf);
			}
		}

		private void MidiInMenuClick(object sender,System.EventArgs e)
		{
			MenuItem item = sender as MenuItem;
			// Item.Index is taken as the device ID, which holds only when the menu had no other
			// items before the setter appended the devices; the change affects the next
			// OpenMidiIn, not a port already open.
			FMidiInMenu.MenuItems[FMidiInID].Checked = false;
			FMidiInID = item.Index;
			FMidiInMenu.MenuItems[FMidiInID].Checked = true;
			if ( FOnMidiInMenuClick != null )FOnMidiInMenuClick( sender, e);
		}

		private void MidiOutMenuClick(object sender,System.EventArgs e)
		{
			MenuItem item = sender as MenuItem;
			FMidiOutMenu.MenuItems[FMidiOutID].Checked = false;
			FMidiOutID = item.Index;
			FMidiOutMenu.MenuItems[FMidiOutID].Checked = true;
			if ( FOnMidiOutMenuClick != null )FOnMidiOutMenuClick( sender, e);
		}

		public int OpenMidiIn()
		{
			// The new handle is written straight into FMidiIn; the return value is the winmm
			// result code, with 0 meaning success.
			int rc = midiInOpen(ref FMidiIn,FMidiInID,FDmyWin.Handle,0,CALLBACK_WINDOW);
			if ( rc == MMSYSERR_NOERROR )
			{
				if ( FMidiInMenu != null )
				{
					// Device items are disabled so the selection cannot change while the port is
					// open.
					for ( int i = 0 ; i < FMidiInMenu.MenuItems.Count ; i++ )
					{
						FMidiInMenu.MenuItems[i].Enabled = false;
					}
				}
			}
			return rc;
		}

		public int OpenMidiIn(int num)
		{
			// Stores num as the selected device, so it also stays selected for later parameterless
			// opens.
			FMidiInID = num;
			return OpenMidiIn();
		}

		public void CloseMidiIn()
		{
			if ( FMidiIn == 0 ) return;
			// Reset comes before close because winmm refuses to close an input device that still
			// has queued buffers; the reset marks them done and returns them to MidiProc for
			// freeing.
			midiInReset(FMidiIn);
			midiInClose(FMidiIn);
			FMidiIn = 0;
			if ( FMidiInMenu != null )
			{
				for ( int i = 0 ; i < FMidiInMenu.MenuItems.Count ; i++ ) FMidiInMenu.MenuItems[i].Enabled = true;
			}
		}

		public int Start()
		{
			// With no port open, Start, Stop and Reset return success without doing anything.
			if ( FMidiIn == 0 ) return MMSYSERR_NOERROR;
			return midiInStart(FMidiIn);
		}

		public int Stop()
		{
			if ( FMidiIn == 0 ) return MMSYSERR_NOERROR;
			return midiInStop(FMidiIn);
		}

		public int Reset()
		{
			if ( FMidiIn == 0 ) return MMSYSERR_NOERROR;
			return midiInReset(FMidiIn);
		}

		public int AddBuf(int size)
		{
			if ( FMidiIn == 0 ) return MMSYSERR_NOERROR;
			int rc = MMSYSERR_NOERROR;

			// Build Header
			MidiHeader header;
			header = new MidiHeader();
			// size bytes of unmanaged memory receive the data; the header copy in buf is what the
			// driver sees, so its address, not the managed struct, is used from here on.
			header.data = Marshal.AllocHGlobal(size);
			header.bufferLength = size;
			header.flags = 0;
			IntPtr buf = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MidiHeader)));
			// Fields not set above stay zero in the copied header.
			Marshal.StructureToPtr(header,buf,false);
			// Prepare Header
			rc = midiInPrepareHeader(FMidiIn,buf,Marshal.SizeOf(header));
			// Add Buffer
			if ( rc == MMSYSERR_NOERROR ) rc = midiInAddBuffer(FMidiIn,buf,Marshal.SizeOf(header));
			// A buffer the driver refused never comes back to MidiProc, so it is freed here
			if ( rc != MMSYSERR_NOERROR )
			{
				midiInUnprepareHeader(FMidiIn,buf,Marshal.SizeOf(header));
				Marshal.FreeHGlobal(header.data);
				Marshal.FreeHGlobal(buf);
			}
			// On success the driver owns both allocations until MidiProc receives MM_MIM_LONGDATA
			// or MM_MIM_LONGERROR for this header.
			return rc;
		}

		public int OpenMidiOut()
		{
			// Output uses the same window callback, so completed long messages come back to
			// MidiProc as MOM_DONE.
			int rc = midiOutOpen(ref FMidiOut,FMidiOutID,FDmyWin.Handle,0,CALLBACK_WINDOW);
			if ( rc == MMSYSERR_NOERROR )
			{
				if ( FMidiOutMenu != null )
				{
					for ( int i = 0 ; i < FMidiOutMenu.MenuItems.Count ; i++ )
					{
						FMidiOutMenu.MenuItems[i].Enabled = false;
					}
				}
			}
			return rc;
		}

		public int OpenMidiOut(int num)
		{
			FMidiOutID = num;
			return OpenMidiOut();
		}

		public void CloseMidiOut()
		{
			if ( FMidiOut == 0 ) return;
			// Reset before close returns pending long messages as MOM_DONE so MidiProc can free
			// them and close does not fail on them.
			midiOutReset(FMidiOut);
			midiOutClose(FMidiOut);
			FMidiOut = 0;
			if ( FMidiOutMenu != null )
			{
				for ( int i = 0 ; i < FMidiOutMenu.MenuItems.Count ; i++ ) FMidiOutMenu.MenuItems[i].Enabled = true;
			}
		}

		private int OutMess(int stat,int d1,int d2)
		{
			if ( FMidiOut == 0 ) return MMSYSERR_NOERROR;
			// Each part is masked to one byte and packed low to high; stat 0x90, d1 60, d2 100
			// gives 0x643C90.
			int msg = (stat & 0xff) | ((d1 & 0xff) << 8) | ((d2 & 0xff) << 16);
			return midiOutShortMsg(FMidiOut,msg);
		}

		public int Send(byte[] buf,int len)
		{
			if ( FMidiOut == 0 ) return MMSYSERR_NOERROR;
			int rc = MMSYSERR_NOERROR;

			// Build Header
			MidiHeader header;
			header = new MidiHeader();
			// The caller's bytes are copied, so buf can be reused as soon as Send returns; len
			// must not exceed buf.Length or Marshal.Copy throws.
			header.data = Marshal.AllocHGlobal(len);
			Marshal.Copy(buf,0,header.data,len);
			header.bufferLength = len;
			header.flags = 0;
			IntPtr b = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MidiHeader)));
			Marshal.StructureToPtr(header,b,false);
			// Prepare Header
			rc = midiOutPrepareHeader(FMidiOut,b,Marshal.SizeOf(header));
			// Send
			if ( rc == MMSYSERR_NOERROR ) rc = midiOutLongMsg(FMidiOut,b,Marshal.SizeOf(header));
			// A message the driver refused brings no MOM_DONE, so it is freed here
			if ( rc != MMSYSERR_NOERROR )
			{
				midiOutUnprepareHeader(FMidiOut,b,Marshal.SizeOf(header));
				Marshal.FreeHGlobal(header.data);
				Marshal.FreeHGlobal(b);
			}

			// On success the two allocations belong to the driver until MOM_DONE brings them back
			// to MidiProc.
			return rc;
		}

		public int MidiInCount
		{
			get
			{
				// Queried from winmm on every read, so loops that test it call the driver on each
				// pass.
				return midiInGetNumDevs();
			}
		}

		public int MidiOutCount
		{
			get
			{
				return midiOutGetNumDevs();
			}
		}

		public int MidiIn
		{
			get 
			{
				return FMidiIn;
			}
		}

		public int MidiOut
		{
			get 
			{
				return FMidiOut;
			}
		}

		public int MidiStream
		{
			get 
			{
				return FMidiStream;
			}
		}

		public ArrayList MidiInNames
		{
			get 
			{
				// Names captured at construction; list indexes match device IDs.
				return FMidiInNames;
			}
		}

		public ArrayList MidiOutNames
		{
			get 
			{
				return FMidiOutNames;
			}
		}

		public MenuItem MidiInMenu
		{
			get 
			{
				return FMidiInMenu;
			}
			set
			{
				FMidiInMenu = value;
				// Items are appended to whatever the menu already holds, each time the property is
				// set to a menu.
				if ( FMidiInMenu == null ) return;
				// Init..
				if ( MidiInCount == 0 )
				{
					// With no devices a single disabled placeholder is added, with no click
					// handler.
					MenuItem item = new MenuItem("no devices");
					item.Checked = false;
					item.Enabled = false;
					FMidiInMenu.MenuItems.Add(item);
				}
				else
				{
					Encoding enc = Encoding.GetEncoding("Shift_JIS");
					// Append menues
					for ( int i = 0 ; i < MidiInCount ; i++ )
					{
						// Midi In Name
						MidiInCaps caps;
						caps = new MidiInCaps();
						midiInGetDevCaps( i, ref caps, Marshal.SizeOf(caps));
						MenuItem item = new MenuItem(enc.GetString(caps.szPname),new System.EventHandler(MidiInMenuClick));
						item.Enabled = true;
						// The item for the currently selected device ID starts checked.
						if ( i == FMidiInID ) item.Checked = true;
						else item.Checked = false;
						FMidiInMenu.MenuItems.Add(item);
					}
				}
			}
		}

		public MenuItem MidiOutMenu
		{
			get 
			{
				return FMidiOutMenu;
			}
			set
			{
				FMidiOutMenu = value;
				if ( FMidiOutMenu == null ) return;
				// Init..
				if ( MidiOutCount == 0 )
				{
					MenuItem item = new MenuItem("no devices");
					item.Checked = false;
					item.Enabled = false;
					FMidiOutMenu.MenuItems.Add(item);
				}
				else
				{
					Encoding enc = Encoding.GetEncoding("Shift_JIS");
					// Append menues
					for ( int i = 0 ; i < MidiOutCount ; i++ )
					{
						// Midi Out Name
						MidiOutCaps caps;
						caps = new MidiOutCaps();
						midiOutGetDevCaps( i, ref caps, Marshal.SizeOf(caps));
						MenuItem item = new MenuItem(enc.GetString(caps.szPname),new System.EventHandler(MidiOutMenuClick));
						item.Enabled = true;
						if ( i == FMidiOutID ) item.Checked = true;
						else item.Checked = false;
						FMidiOutMenu.MenuItems.Add(item);
					}
				}
			}
		}

		public bool Thru
		{
			get
			{
				return FThru;
			}
			set
			{
				// Takes effect on the next short input message; no port state changes.
				FThru = value;
			}
		}

		public event EvOnOpen OnOpen
		{
			// Synchronized accessors lock the instance while a handler list changes; MidiProc
			// reads the fields without that lock.
			[MethodImplAttribute(MethodImplOptions.Synchronized)] add{ FOnOpen += value; }
			[MethodImplAttribute(MethodImplOptions.Synchronized)] remove{ FOnOpen -= value; }
		}
		public event EvOnData OnData
		{
			[MethodImplAttribute(MethodImplOptions.Synchronized)] add{ FOnData += value; }
			[MethodImplAttribute(MethodImplOptions.Synchronized)] remove{ FOnData -= value; }
		}
		public event EvOnLong OnLong
		{
			[MethodImplAttribute(MethodImplOptions.Synchronized)] add{ FOnLong += value; }
			[MethodImplAttribute(MethodImplOptions.Synchronized)] remove{ FOnLong -= value; }
		}
		public event EventHandler OnMidiOutMenuClick
		{
			[MethodImplAttribute(MethodImplOptions.Synchronized)] add{ FOnMidiOutMenuClick += value; }
			[MethodImplAttribute(MethodImplOptions.Synchronized)] remove{ FOnMidiOutMenuClick -= value; }
		}
		public event EventHandler OnMidiInMenuClick
		{
			[MethodImplAttribute(MethodImplOptions.Synchronized)] add{ FOnMidiInMenuClick += value; }
			[MethodImplAttribute(MethodImplOptions.Synchronized)] remove{ FOnMidiInMenuClick -= value; }
		}
	}
}

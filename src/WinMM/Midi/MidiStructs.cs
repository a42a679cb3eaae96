/*
 * Sequential layouts of the winmm MIDIINCAPS, MIDIOUTCAPS and MIDIHDR records, marshalled field by
 * field to match their native order.
 */
using System;
using System.Runtime.InteropServices;

namespace WinMM.Midi
{
	/// <summary>
	/// MIDIINCAPS (ANSI)
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct MidiInCaps
	{
		/// <summary>
		/// Manufacturer and product identifiers.
		/// </summary>
		public short wMid;
		public short wPid;
		public int vDriverVersion;
		/// <summary>
		/// The device name is a fixed 32-byte ANSI field, so a shorter name carries trailing NULs;
		/// the tests trim '\0' before comparing.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] szPname;
		public int dwSupport;
	}

	/// <summary>
	/// MIDIOUTCAPS (ANSI)
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct MidiOutCaps
	{
		public short wMid;
		public short wPid;
		public int vDriverVersion;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] szPname;
		public short wTechnology;
		public short wVoices;
		public short wNotes;
		public short wChannelMask;
		public int dwSupport;
	}

	/// <summary>
	/// MIDIHDR; pointer-sized fields keep Marshal.SizeOf equal to the native size.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct MidiHeader
	{
		/// <summary>
		/// Pointer to the unmanaged buffer of bufferLength bytes.
		/// </summary>
		public IntPtr data;
		public int bufferLength;
		/// <summary>
		/// The number of bytes of the buffer that hold data.
		/// </summary>
		public int bytesRecorded;
		public IntPtr user;
		public int flags;
		public IntPtr next;
		public IntPtr reserved;
		public int offset;
		/// <summary>
		/// Eight pointer-sized reserved slots that complete the native size.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public IntPtr[] reservedArray;
	}
}

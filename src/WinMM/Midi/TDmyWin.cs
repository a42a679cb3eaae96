using System;
using System.Windows.Forms;

namespace WinMM.Midi
{
	/// <summary>
	/// MIDIドライバのメッセージを受け取る非表示ウィンドウ
	/// </summary>
	internal class TDmyWin : NativeWindow
	{
		public delegate void OnWndMessage(ref Message m);

		private OnWndMessage FOnWndMessage;

		public TDmyWin(OnWndMessage proc)
		{
			FOnWndMessage = proc;
			CreateParams cp = new CreateParams();
			// Mono refuses a window without a caption.
			cp.Caption = "TDmyWin";
			CreateHandle(cp);
		}

		protected override void WndProc(ref Message m)
		{
			FOnWndMessage(ref m);
			base.WndProc(ref m);
		}

		public override void DestroyHandle()
		{
			// Mono's X11 driver takes every window for a control's and throws on a NativeWindow;
			// the window is left to the process's end there.
			try
			{
				base.DestroyHandle();
			}
			catch (InvalidCastException)
			{
			}
		}
	}
}

/*
 * Runs the Windows Forms app on an STA thread, with MainWin as its main form.
 */
using System;
using System.Windows.Forms;

namespace G79Upd
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainWin());
		}
	}
}

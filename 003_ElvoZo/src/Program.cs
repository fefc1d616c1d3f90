/*
 * Entry point that enables visual styles and runs the Main form on an STA thread.
 */
using System;
using System.Windows.Forms;

using ElvoZo.Sys;

namespace ElvoZo
{
	static class Program
	{
		[STAThread]
		static void Main ()
		{
			Application.EnableVisualStyles ();
			Application.SetCompatibleTextRenderingDefault (false);

			Application.Run (new Main ());
		}
	}
}

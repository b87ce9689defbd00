/*
 * Runs the terminal window as the single-threaded application's form.
 */
using System;
using System.Windows.Forms;

namespace SerialTerminal
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
		}
	}
}

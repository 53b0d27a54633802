/*
 * Starts the Navigator by running its main form until that form closes.
 */
using System;
using System.Windows.Forms;

namespace Navigator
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

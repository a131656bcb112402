/*
 * Creates the main window, stores it in FormShow.Value, then runs it.
 */
using System;
using System.Windows.Forms;

namespace SimpleLifeSimulation
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			FormShow.Value = new FormShow();
			Application.Run(FormShow.Value);
		}
	}
}

/*
 * Starts the shared stopwatch and AutoController before building the main window, then tries to
 * restore a licence session, shows any error in a message, and runs the window's message loop.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using App;

namespace SydeDex
{
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			frmLogin.GlobalTimer = Stopwatch.StartNew();
			frmLogin.GAuto = new AutoController();
			frmMain mainForm = new frmMain();
			string error;
			if (!SessionManager.TryBootstrap(out error))
			{
				GameHelper.ShowAccountMessage(error, Application.ProductName, null, 8000);
			}
			Application.Run(mainForm);
		}
	}
}

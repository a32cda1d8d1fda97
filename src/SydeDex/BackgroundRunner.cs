using System;
using System.Windows.Forms;
using SydeDex.Forms;

namespace SydeDex
{
	public class BackgroundRunner
	{
		public static BackgroundRunner Instance = new BackgroundRunner();

		/// <summary>
		/// Runs a new hotkey window, bound to the current account, on the calling thread until it
		/// is closed.
		/// </summary>
		public void OpenHotKeyForm()
		{
			Application.Run(new frmHotKey { myAccount = frmLogin.GAuto.CurrentAuto });
		}
	}
}

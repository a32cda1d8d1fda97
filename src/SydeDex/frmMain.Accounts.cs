using System;
using System.Windows.Forms;
using App;
using Automation;

namespace SydeDex
{
	public partial class frmMain : Form
	{
		/// <summary>
		/// Shows one row per account in lvAllAccounts (Tag = ProcessID, text = the character's name).
		/// </summary>
		private void RefreshAccountList()
		{
			throw new NotImplementedException("Game client and accounts");
		}

		private void OnAccountSelected(object sender, EventArgs e)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void LaunchGameProcesses(int count)
		{
			throw new NotImplementedException("Game client and accounts");
		}
	}
}

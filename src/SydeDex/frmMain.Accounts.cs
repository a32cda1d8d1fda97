using System;
using System.Windows.Forms;
using App;
using Automation;

namespace SydeDex
{
	public partial class frmMain : Form
	{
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

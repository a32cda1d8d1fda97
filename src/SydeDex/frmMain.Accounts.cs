using System;
using System.Windows.Forms;
using App;
using Automation;

namespace SydeDex
{
	public partial class frmMain : Form
	{
		public void LaunchGameProcesses(int count)
		{
			throw new NotImplementedException("Game client and accounts");
		}
	}
}

using System;
using System.Windows.Forms;
using Automation;

namespace SydeDex.Forms
{
	public class frmAutoPK : Form
	{
		public QuestBot myAccount;
	}
}

using System;
using System.Windows.Forms;
using Automation;

namespace SydeDex.Forms
{
	public class frmCheDo : Form
	{
		public QuestBot myAccount;
	}
}

using System;
using System.Windows.Forms;
using Automation;

namespace SydeDex.Forms
{
	public class frmScheduler : Form
	{
		public QuestBot myAccount;
	}
}

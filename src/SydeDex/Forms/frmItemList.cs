using System;
using System.Windows.Forms;
using Automation;

namespace SydeDex.Forms
{
	public class frmItemList : Form
	{
		public int DialogMode;
		public QuestBot account;
	}
}

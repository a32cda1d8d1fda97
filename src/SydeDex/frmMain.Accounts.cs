using System;
using System.Collections.Generic;
using System.Windows.Forms;
using App;
using App.Core;
using Automation;
using Native;

namespace SydeDex
{
	public partial class frmMain : Form
	{
		/// <summary>
		/// Shows one row per account in lvAllAccounts (Tag = ProcessID, text = the character's name).
		/// Callable from any thread; the selected rows stay selected.
		/// </summary>
		public void RefreshAccountList()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(this.RefreshAccountList));
				return;
			}
			List<int> selected = new List<int>();
			foreach (ListViewItem item in this.lvAllAccounts.SelectedItems)
			{
				selected.Add((int)item.Tag);
			}
			this.lvAllAccounts.Items.Clear();
			foreach (QuestBot account in frmLogin.GAuto.AllAutoAccounts)
			{
				ListViewItem row = new ListViewItem(account.Myself.Name);
				row.Tag = account.Target.ProcessID;
				this.lvAllAccounts.Items.Add(row);
				row.Selected = selected.Contains(account.Target.ProcessID);
			}
		}

		/// <summary>
		/// Selecting an account's row makes it the current account and shows its settings.
		/// </summary>
		private void OnAccountSelected(object sender, EventArgs e)
		{
			if (this.lvAllAccounts.SelectedItems.Count <= 0)
			{
				return;
			}
			int processId = (int)this.lvAllAccounts.SelectedItems[0].Tag;
			foreach (QuestBot account in frmLogin.GAuto.AllAutoAccounts)
			{
				if (account.Target.ProcessID == processId)
				{
					frmLogin.GAuto.CurrentAuto = account;
				}
			}
			this.ShowCurrentAccount();
		}

		/// <summary>
		/// Starts count game clients and makes an account of each, as far as the licence's account
		/// cap allows.
		/// </summary>
		public void LaunchGameProcesses(int count)
		{
			for (int i = 0; i < count; i++)
			{
				if (LaunchAccount() == null)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Starts a game client and makes an account of it while fewer accounts run than the
		/// licence allows (SessionManager.GetMaxAccountsAllowed). Past the cap nothing is launched,
		/// the user is told that the feature is off, and the result is null.
		/// </summary>
		public static QuestBot LaunchAccount()
		{
			if (frmLogin.GAuto.AllAutoAccounts.Count >= SessionManager.GetMaxAccountsAllowed())
			{
				GameHelper.ShowAccountMessage(langDisableTinhNang, Application.ProductName, null, 5000);
				return null;
			}
			return MemoryReader.AttachClient(GameClient.Launch());
		}
	}
}

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using App;
using Automation;
using Localization;

namespace SydeDex.Forms
{
	/// <summary>
	/// Schedules a task flip (CauNguyen, Q1 or YTO) for the account it is bound to at a date and
	/// time. When the time comes and the account has scheduling on (its cboxScheduler), its
	/// DatLichFlag is set and the main window flips the task once, with every licence check of a
	/// click on the task's box. Closing the window only hides it, so the schedule keeps running.
	/// </summary>
	public class frmScheduler : ReusedForm
	{
		private class Entry
		{
			public QuestBot Account;
			public int Task;
			public DateTime At;
		}

		private QuestBot account;
		private readonly List<Entry> entries = new List<Entry>();
		private ComboBox cboTask = new ComboBox();
		private DateTimePicker dtpAt = new DateTimePicker();
		private Button btnAdd = new Button();
		private ListBox lbEntries = new ListBox();
		private Timer timer = new Timer();

		public frmScheduler()
		{
			FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
			this.cboTask.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cboTask.Width = 200;
			this.cboTask.Items.AddRange(new object[] { StringTable.CauNguyenTip(), SydeDex.frmMain.langAutoQ1, SydeDex.frmMain.langAutoYTO });
			this.cboTask.SelectedIndex = 0;
			this.dtpAt.Format = DateTimePickerFormat.Custom;
			this.dtpAt.CustomFormat = "dd/MM/yyyy HH:mm";
			this.btnAdd.Text = "+";
			this.btnAdd.Click += this.OnAddClick;
			this.lbEntries.Width = 300;
			panel.Controls.AddRange(new Control[] { this.cboTask, this.dtpAt, this.btnAdd, this.lbEntries });
			this.Controls.Add(panel);
			this.ClientSize = new System.Drawing.Size(320, 260);
			this.timer.Interval = 1000;
			this.timer.Tick += this.OnTimerTick;
			this.timer.Start();
		}

		public QuestBot myAccount
		{
			get { return account; }
			set
			{
				account = value;
				if (account != null)
				{
					this.Text = account.Myself.Name;
				}
			}
		}

		private void OnAddClick(object sender, EventArgs e)
		{
			if (account != null)
			{
				entries.Add(new Entry { Account = account, Task = cboTask.SelectedIndex, At = dtpAt.Value });
				ShowEntries();
			}
		}

		/// <summary>
		/// Each entry that is due is dropped and runs once, for an account still in the list with
		/// scheduling on.
		/// </summary>
		private void OnTimerTick(object sender, EventArgs e)
		{
			List<Entry> due = entries.FindAll(entry => entry.At <= DateTime.Now);
			if (due.Count == 0)
			{
				return;
			}
			entries.RemoveAll(due.Contains);
			ShowEntries();
			foreach (Entry entry in due)
			{
				if (entry.Account.Myself.IsScheduled && frmLogin.GAuto.AllAutoAccounts.Contains(entry.Account))
				{
					SydeDex.frmMain.frmMainInstance.RunScheduledTask(entry.Account, entry.Task);
				}
			}
		}

		private void ShowEntries()
		{
			lbEntries.Items.Clear();
			foreach (Entry entry in entries)
			{
				lbEntries.Items.Add(entry.Account.Myself.Name + " " + cboTask.Items[entry.Task] + " " + entry.At.ToString("dd/MM/yyyy HH:mm"));
			}
		}
	}
}

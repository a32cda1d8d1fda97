using System;
using System.Windows.Forms;
using Automation;

namespace SydeDex.Forms
{
	/// <summary>
	/// While this window has the keyboard, the chosen function key flips Q1 for the account it is
	/// bound to: its HotkeyFlag is set and the main window's ToggleQ1 runs, with every licence
	/// check of a click on the Q1 box.
	/// </summary>
	public class frmHotKey : Form
	{
		public QuestBot myAccount;
		private ComboBox cboKey = new ComboBox();

		public frmHotKey()
		{
			this.cboKey.DropDownStyle = ComboBoxStyle.DropDownList;
			for (Keys key = Keys.F1; key <= Keys.F12; key++)
			{
				this.cboKey.Items.Add(key);
			}
			this.cboKey.SelectedIndex = 0;
			this.cboKey.Location = new System.Drawing.Point(12, 12);
			this.Controls.Add(this.cboKey);
			this.KeyPreview = true;
			this.KeyDown += this.OnHotKeyDown;
			this.ClientSize = new System.Drawing.Size(230, 50);
		}

		protected override void OnLoad(EventArgs e)
		{
			if (this.myAccount != null)
			{
				this.Text = this.myAccount.Myself.Name;
			}
			base.OnLoad(e);
		}

		private void OnHotKeyDown(object sender, KeyEventArgs e)
		{
			if (this.myAccount != null && e.KeyCode == (Keys)this.cboKey.SelectedItem)
			{
				QuestBot auto = this.myAccount;
				auto.MyFlag.HotkeyFlag = true;
				// This window runs on its own thread; the toggle runs on the main window's.
				SydeDex.frmMain.frmMainInstance.Invoke(new Action(() => SydeDex.frmMain.frmMainInstance.ToggleQ1(auto)));
				e.Handled = true;
			}
		}
	}
}

/*
 * One check box mirrors the bound account's Myself.IsPK and writes each user change straight back
 * to it; closing only hides the window.
 */
using System;
using System.Windows.Forms;
using Automation;

namespace SydeDex.Forms
{
	/// <summary>
	/// Turns PK on or off for the account it is bound to (Myself.IsPK).
	/// </summary>
	public class frmAutoPK : ReusedForm
	{
		private QuestBot account;
		private bool loading;
		private CheckBox cboxPK = new CheckBox();

		public frmAutoPK()
		{
			this.cboxPK.Text = SydeDex.frmMain.langPKEnable;
			this.cboxPK.AutoSize = true;
			this.cboxPK.Location = new System.Drawing.Point(12, 12);
			this.cboxPK.CheckedChanged += this.OnPKCheckedChanged;
			this.Controls.Add(this.cboxPK);
			this.ClientSize = new System.Drawing.Size(230, 50);
		}

		public QuestBot myAccount
		{
			get { return account; }
			set
			{
				account = value;
				if (account != null)
				{
					// Setting Checked below raises CheckedChanged, and this flag keeps that echo
					// from writing the value just read back onto the account.
					loading = true;
					this.Text = account.Myself.Name;
					this.cboxPK.Checked = account.Myself.IsPK;
					loading = false;
				}
			}
		}

		private void OnPKCheckedChanged(object sender, EventArgs e)
		{
			if (!loading && account != null)
			{
				account.Myself.IsPK = this.cboxPK.Checked;
			}
		}
	}
}

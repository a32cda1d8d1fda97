using System;
using System.Windows.Forms;
using Automation;

namespace SydeDex.Forms
{
	/// <summary>
	/// Lists one page of the account's bag, each used slot with its item and count: DialogMode 6
	/// the items (slots 0-29), DialogMode 7 the materials (slots 30-59).
	/// </summary>
	public class frmItemList : Form
	{
		public int DialogMode;
		public QuestBot account;
		private ListView lvItems = new ListView();

		public frmItemList()
		{
			this.lvItems.View = View.Details;
			this.lvItems.Columns.Add("", 50);
			this.lvItems.Columns.Add("", 200);
			this.lvItems.Columns.Add("", 60);
			this.lvItems.FullRowSelect = true;
			this.lvItems.Dock = DockStyle.Fill;
			this.Controls.Add(this.lvItems);
			this.ClientSize = new System.Drawing.Size(330, 400);
		}

		protected override void OnLoad(EventArgs e)
		{
			this.Text = this.account.Myself.Name;
			int first = (this.DialogMode - 6) * 30;
			for (int i = first; i < first + 30; i++)
			{
				Native.InventoryItem item = this.account.MyInventory.AllItems[i];
				if (item.ItemName != string.Empty && item.ItemCount > 0)
				{
					ListViewItem row = this.lvItems.Items.Add(i.ToString());
					row.SubItems.Add(item.ItemName);
					row.SubItems.Add(item.ItemCount.ToString());
				}
			}
			base.OnLoad(e);
		}
	}
}

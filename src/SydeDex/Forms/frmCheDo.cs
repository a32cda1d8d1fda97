/*
 * Edits an account's crafting settings in place. Binding an account through myAccount fills the
 * item and level lists for its game version and copies every stored value into the controls; any
 * later user change runs SaveSettings, which writes all nine values back to account.Settings. The
 * loading flag keeps control events raised during binding from writing half-loaded values back.
 */
using System;
using System.Windows.Forms;
using App;
using Automation;
using Localization;

namespace SydeDex.Forms
{
	/// <summary>
	/// The crafting settings that QuestBot.ProcessCraftingQuest reads, for the account it is
	/// bound to: the item, the level, the forge's map, what to do when done, and the numbers (how
	/// many to buy, how many good items finish the run, the least stars, lines and line value).
	/// </summary>
	public class frmCheDo : ReusedForm
	{
		private QuestBot account;
		private bool loading;
		private ComboBox cboItemCheDo = new ComboBox();
		private ComboBox cboCheDoDTD = new ComboBox();
		private ComboBox cboCheDoMap = new ComboBox();
		private ComboBox cboCheDoXong = new ComboBox();
		private NumericUpDown numCheDoSLmua = new NumericUpDown();
		private NumericUpDown numCheDoAmount = new NumericUpDown();
		private NumericUpDown numCheDoSao = new NumericUpDown();
		private NumericUpDown numCheDoDong = new NumericUpDown();
		private NumericUpDown numCheDoChiSo = new NumericUpDown();
		private ToolTip toolTip = new ToolTip();

		public frmCheDo()
		{
			FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
			foreach (ComboBox cbo in new ComboBox[] { cboItemCheDo, cboCheDoDTD, cboCheDoMap, cboCheDoXong })
			{
				// The lists are drop-down only, so each Text is one of its items or empty, and
				// SaveSettings stores exactly that text.
				cbo.DropDownStyle = ComboBoxStyle.DropDownList;
				cbo.Width = 200;
				cbo.SelectedIndexChanged += this.SaveSettings;
				panel.Controls.Add(cbo);
			}
			foreach (NumericUpDown num in new NumericUpDown[] { numCheDoSLmua, numCheDoAmount, numCheDoSao, numCheDoDong, numCheDoChiSo })
			{
				// Minimum stays at its default of 0, so each number runs from 0 to 9999, and any
				// stored value loaded into it must fall in that range.
				num.Maximum = 9999;
				num.ValueChanged += this.SaveSettings;
				panel.Controls.Add(num);
			}
			// The map choices are boxed ints, so binding matches the stored int by value and
			// SaveSettings can unbox the selection straight back to int.
			cboCheDoMap.Items.AddRange(new object[] { 0, 1, 2, 186 });
			cboCheDoXong.Items.AddRange(new object[] { StringTable.bmp(), StringTable.bmQ(), StringTable.bmR(), StringTable.bmS() });
			this.toolTip.SetToolTip(numCheDoSao, SydeDex.frmMain.langItemStars);
			this.toolTip.SetToolTip(numCheDoDong, SydeDex.frmMain.langItemLines);
			this.Controls.Add(panel);
			this.ClientSize = new System.Drawing.Size(230, 300);
		}

		/// <summary>
		/// Binding an account shows its settings: the item and level names are those of its game
		/// version (sub-version 12 has its own).
		/// </summary>
		public QuestBot myAccount
		{
			get { return account; }
			set
			{
				account = value;
				if (account == null)
				{
					return;
				}
				// Set before the lists are cleared, since clearing and reselecting fire
				// SelectedIndexChanged and ValueChanged; without it SaveSettings would store empty
				// texts over the account's saved choices.
				loading = true;
				// Sub-version 12 gets its own item names and level prefix; every other version
				// shares the second set.
				bool sub12 = account.Target.SubVersion == 12;
				cboItemCheDo.Items.Clear();
				cboItemCheDo.Items.AddRange(sub12
					? new object[] { StringTable.bmD(), StringTable.bmE(), StringTable.bmF(), StringTable.bmG(), StringTable.bmH(), StringTable.bmI(), StringTable.bmJ(), StringTable.bmK(), StringTable.bmL(), StringTable.bmM(), StringTable.bmm(), StringTable.bmN(), StringTable.bmn(), StringTable.bmO(), StringTable.bmo(), StringTable.bmP() }
					: new object[] { StringTable.bmc(), StringTable.bmd(), StringTable.bme(), StringTable.bmf(), StringTable.bmg(), StringTable.bmh(), StringTable.bmi(), StringTable.bmj(), StringTable.bmk(), StringTable.bml(), StringTable.Bgs(), StringTable.BgT(), StringTable.Bgt(), StringTable.BgU(), StringTable.Bgu(), StringTable.BgV() });
				// ProcessCraftingQuest reads the level as this prefix and a number from 3 to 10.
				cboCheDoDTD.Items.Clear();
				for (int level = 3; level <= 10; level++)
				{
					cboCheDoDTD.Items.Add((sub12 ? StringTable.bmC() : StringTable.bmb()) + level);
				}
				this.Text = account.Myself.Name;
				cboItemCheDo.SelectedItem = account.Settings.cboItemCheDo;
				cboCheDoDTD.SelectedItem = account.Settings.cboCheDoDTD;
				cboCheDoMap.SelectedItem = account.Settings.cboCheDoMap;
				cboCheDoXong.SelectedItem = account.Settings.cboCheDoXong;
				numCheDoSLmua.Value = account.Settings.numCheDoSLmua;
				numCheDoAmount.Value = account.Settings.numCheDoAmount;
				numCheDoSao.Value = account.Settings.numCheDoSao;
				numCheDoDong.Value = account.Settings.numCheDoDong;
				numCheDoChiSo.Value = account.Settings.numCheDoChiSo;
				loading = false;
			}
		}

		/// <summary>
		/// Runs on every change to any control and rewrites all nine settings, not just the one
		/// that changed, so the account holds what the window shows.
		/// </summary>
		private void SaveSettings(object sender, EventArgs e)
		{
			if (loading || account == null)
			{
				return;
			}
			BotSettings settings = account.Settings;
			settings.cboItemCheDo = cboItemCheDo.Text;
			settings.cboCheDoDTD = cboCheDoDTD.Text;
			// With no map chosen, the stored map is kept, because unboxing a null selection to int
			// would throw.
			if (cboCheDoMap.SelectedItem != null)
			{
				settings.cboCheDoMap = (int)cboCheDoMap.SelectedItem;
			}
			settings.cboCheDoXong = cboCheDoXong.Text;
			// Each value lies between 0 and 9999, so it fits an int.
			settings.numCheDoSLmua = (int)numCheDoSLmua.Value;
			settings.numCheDoAmount = (int)numCheDoAmount.Value;
			settings.numCheDoSao = (int)numCheDoSao.Value;
			settings.numCheDoDong = (int)numCheDoDong.Value;
			settings.numCheDoChiSo = (int)numCheDoChiSo.Value;
		}
	}
}

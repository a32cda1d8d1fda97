using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using App;
using Automation;
using Localization;
using SymeTia_Auto_None.Properties;

namespace SydeDex
{
	public partial class frmMain : Form
	{
		public static frmMain frmMainInstance;
		private bool isPopulatingUI;

		/// <summary>
		/// Shows the account list and the current account's settings in the controls.
		/// </summary>
		private void RefreshUI()
		{
			this.RefreshAccountList();
			this.ShowCurrentAccount();
		}

		private void ShowCurrentAccount()
		{
			QuestBot auto = frmLogin.GAuto.CurrentAuto;
			if (auto == null)
			{
				return;
			}
			// The handlers write only from a focused control or outside this flag, so filling the
			// controls for another account does not write back.
			isPopulatingUI = true;
			try
			{
				leftX.Text = auto.Settings.TKCLeftX.ToString();
				leftY.Text = auto.Settings.TKCLeftY.ToString();
				RightX.Text = auto.Settings.TKCRightX.ToString();
				RightY.Text = auto.Settings.TKCRightY.ToString();
				cboxPetList.Checked = auto.Settings.cboxPetList;
				cboxNhatHop.Checked = auto.Settings.cboxNhatHop;
				cboxNhanHop.Checked = auto.Settings.cboxNhanHop;
				cboxBRXaPhu.Checked = auto.Settings.cboxBRXaPhu;
				cboxBRTLC.Checked = auto.Settings.cboxBRTLC;
				cboxDongMon.Checked = auto.Settings.cboxDongMon;
				cboxChatSavedMsg.Checked = auto.Settings.cboxChatSavedMsg;
				cboxChoParty.Checked = auto.Settings.cboxChoParty;
				cboxNMUutienboc.Checked = auto.Settings.cboxNMUutienboc;
				cboxYTOGiaHan.Checked = frmLogin.GAuto.Settings.cboxYTOGiaHan;
				cboxScheduler.Checked = auto.Myself.IsScheduled;
				cboxCauNguyen.Checked = auto.Myself.isCauNguyen;
				cboxIsDoatBaoRuong.Checked = auto.Myself.isDoatBaoRuong;
				cboxIsQ1.Checked = auto.Myself.IsQ1;
				cboxIsYTO.Checked = auto.Myself.isYTO;
				cboxIsCheDo.Checked = auto.Myself.IsCheDo;
				cboxGiamDinh.Checked = auto.Myself.isGiamDinh;
				cboxIsTrungAc.Checked = auto.Myself.IsTrungAc;
				cboxLuyenKim.Checked = auto.Myself.IsLuyenKim;
				cboxIsXayDung.Checked = auto.Myself.IsXayDung;
				cboxThuHoach.Checked = auto.Myself.isThuHoach;
				cboxIsBachHoaDuyen.Checked = auto.Myself.isBonHoa;
				cboxTuMuaBan.Checked = auto.Settings.cboxTuMuaBan;
				cboxVutDoKhiFull.Checked = auto.Settings.cboxVutDoKhiFull;
				cboxSkillOnOff.Checked = auto.Settings.cboxSkillOnOff;
				cboxGiuVuKhi.Checked = auto.Settings.cboxGiuVuKhi;
				cboItemTuHuy.Checked = auto.Settings.cboItemTuHuy;
				cboxVeThanhHetBNM.Checked = auto.Settings.cboxVeThanhHetBNM;
				cboxVeThanhHetThucAn.Checked = auto.Settings.cboxVeThanhHetThucAn;
				cboxFullThungVT.Checked = auto.Settings.cboxFullThungVE;
				cboxNhatTuyetDungIm.Checked = auto.Settings.cboxNhatTuyetDungIm;
				numBHDBanKinh.Value = auto.Settings.numBHDBanKinh;
				numHPPercent.Value = auto.Settings.numVeThanhHP;
				numMPPercent.Value = auto.Settings.numVeThanhMP;
				txtToaDoX.Text = ((int)auto.Settings.CenterX).ToString();
				txtToaDoY.Text = ((int)auto.Settings.CenterY).ToString();
				cboQ12Xong.SelectedItem = auto.Settings.cboQ12Xong;
				cboLocDuoc.Text = auto.Settings.cboLocDuoc;
				// The treasure map is kept as a map id and chosen by its name in the game data.
				cboBaoRuongMap.Items.Clear();
				cboBaoRuongMap.Items.AddRange(frmLogin.MyBases.Select(map => (object)map.Name).ToArray());
				cboBaoRuongMap.Text = GameHelper.GetMapName(auto.Settings.cboBaoRuongMap);
				ShowSkillList(lvSkillPlay, auto.Settings.SkillPlayList);
				ShowSkillList(lvSkillPK, auto.Settings.SkillPKList);
				ShowSkillList(lvSkillBuff, auto.Settings.SkillBuffList);
				RefreshUseItemList();
				ShowGroup(groupBaoRuong, btnBaoRuongExpand, auto.Myself.groupBaoRuongExpanded, 62, cboBaoRuongMap, label34);
				ShowGroup(groupQSM, btnPHLMExpand, auto.Myself.groupQSMExpanded, 60);
				ShowGroup(groupMuaDo, btnMuaDoExpand, auto.Myself.groupMuaDoExpanded, 205, cboItemMua, numItemMua, btnItemMuaThem);
				ShowGroup(groupItemUse, btnItemUseExpand, auto.Myself.groupUseItemExpanded, 205, cboItemUse, numItemUse, btnItemUse);
				ShowGroup(groupYTO, btnYTOExtend, auto.Myself.YTOGroupExpanded, 49, btnYTO1h, btnYTO3h, btnDiCanTro);
			}
			finally
			{
				isPopulatingUI = false;
			}
		}

		/// <summary>
		/// One row per skill, "number. name", checked when the skill is enabled.
		/// </summary>
		private static void ShowSkillList(ListView listview, NotifyingList<SkillEntry> skills)
		{
			listview.Items.Clear();
			for (int i = 0; i < skills.Count; i++)
			{
				listview.Items.Add((i + 1) + ". " + skills[i].SkillItem.Name).Checked = skills[i].IsEnabled;
			}
		}

		/// <summary>
		/// The same heights, inner controls and images that the group's own toggle sets.
		/// </summary>
		private static void ShowGroup(GroupBox group, Button button, bool expanded, int height, params Control[] inner)
		{
			group.Height = expanded ? height : 19;
			foreach (Control control in inner)
			{
				control.Visible = expanded;
			}
			button.Image = expanded ? Resources.collapse : Resources.expand;
		}

		public frmMain()
		{
			this.InitializeComponent();
			this.SetupToolTips();
			this.StartSessionTimer();
			frmMainInstance = this;
		}

		/// <summary>
		/// Starts the vendor trip of the selling cycle at once.
		/// </summary>
		public void BuySupplies(QuestBot auto)
		{
			auto.Myself.isBanDoChoNPC = true;
			auto.Myself.sellItemFlag = 1;
		}

		/// <summary>
		/// One task at a time: every task flag is turned off, and the caller sets the one it starts
		/// from the result.
		/// </summary>
		public bool ClearPhuBanFlags(QuestBot h)
		{
			h.Myself.isCauNguyen = false;
			h.Myself.isDoatBaoRuong = false;
			h.Myself.IsQ1 = false;
			h.Myself.IsQ2 = false;
			h.Myself.isYTO = false;
			h.Myself.IsCheDo = false;
			h.Myself.IsLuyenKim = false;
			h.Myself.IsXayDung = false;
			h.Myself.IsTrungAc = false;
			h.Myself.isThuHoach = false;
			h.Myself.isBonHoa = false;
			return true;
		}

		/// <summary>
		/// "12. name" gives "name": the row number that ShowSkillList puts before a skill name is
		/// dropped.
		/// </summary>
		public static string ConvertIndexToNonIndex(string text)
		{
			return Regex.Replace(text, @"^\d+\. ", "");
		}

		public void RefreshUseItemList()
		{
			lvItemUse.Items.Clear();
			if (frmLogin.GAuto.CurrentAuto == null)
			{
				return;
			}
			foreach (ItemToUse item in frmLogin.GAuto.CurrentAuto.Settings.ListItemToUse)
			{
				lvItemUse.Items.Add(item.Name).SubItems.Add(item.DelaySeconds.ToString());
			}
		}

		/// <summary>
		/// Sets the current account's AI mode (0 DANHQUANHDIEM, 1 NHIEMVU, 2 THUONGNHAN). A mode is
		/// taken only where the session allows its tab; the trader mode also needs a free trader
		/// slot.
		/// </summary>
		public void SwitchMode(int modeIndex)
		{
			QuestBot auto = frmLogin.GAuto.CurrentAuto;
			if (auto == null)
			{
				return;
			}
			BotBase.AIMode2 mode = (BotBase.AIMode2)modeIndex;
			if ((mode == BotBase.AIMode2.NHIEMVU && !SessionManager.CanUseNhiemVuTab())
				|| (mode == BotBase.AIMode2.THUONGNHAN && (!SessionManager.CanUseThuongNhanTab()
				|| CountMatchingAccounts(auto, StringTable.TraderLicenseKind()) >= frmLogin.GAuto.Settings.Account.MyLicense.CountSlots(StringTable.TraderLicenseKind()))))
			{
				notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, langDisableTinhNang, ToolTipIcon.Info);
				return;
			}
			auto.Settings.AIMode = mode;
		}

		/// <summary>
		/// The three task boxes whose toggles take a QuestBot. Filling the boxes for an account
		/// does not run them, even when the account has a scheduled or hotkey flag pending.
		/// </summary>
		private void OnCauNguyenCheckedChanged(object sender, EventArgs e)
		{
			if (!isPopulatingUI)
			{
				ToggleCauNguyenTask(frmLogin.GAuto.CurrentAuto);
			}
		}

		private void OnQ1CheckedChanged(object sender, EventArgs e)
		{
			if (!isPopulatingUI)
			{
				ToggleQ1(frmLogin.GAuto.CurrentAuto);
			}
		}

		private void OnYtoCheckedChanged(object sender, EventArgs e)
		{
			if (!isPopulatingUI)
			{
				ToggleYtoMode(frmLogin.GAuto.CurrentAuto);
			}
		}

		/// <summary>
		/// Flips a task for the scheduler (0 CauNguyen, 1 Q1, 2 YTO) through its toggle, which
		/// takes DatLichFlag in place of a click on its box.
		/// </summary>
		public void RunScheduledTask(QuestBot auto, int task)
		{
			auto.MyFlag.DatLichFlag = true;
			if (task == 0)
			{
				ToggleCauNguyenTask(auto);
			}
			else if (task == 1)
			{
				ToggleQ1(auto);
			}
			else
			{
				ToggleYtoMode(auto);
			}
		}
	}
}

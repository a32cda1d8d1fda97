using System;
using System.Windows.Forms;
using App;
using Automation;
using Localization;

namespace SydeDex
{
	public partial class frmMain : Form
	{
		/// <summary>
		/// The task boxes of the routines that RunSelectedRoutines runs, switched as
		/// OnDoatBaoRuongToggled switches its task. No start or stop text exists for these tasks,
		/// so the notice carries the box's own hint.
		/// </summary>
		private void OnRoutineTaskToggled(object sender, EventArgs e)
		{
			CheckBox cbox = sender as CheckBox;
			QuestBot auto = this.AccountOfFocusedBox(cbox);
			if (auto == null || !SessionManager.CanUseNhiemVuTab())
			{
				return;
			}
			ref bool task = ref this.TaskFlag(auto.Myself, cbox);
			task = !task;
			this.lvAllAccounts.Focus();
			if (task)
			{
				task = this.ClearPhuBanFlags(auto);
				auto.IsAIEnabled = true;
				auto.Myself.Status = BotBase.PlayerStatus.IDLE;
				auto.Settings.AIMode = BotBase.AIMode2.NHIEMVU;
				auto.Myself.MoveAcrossMap = false;
				auto.Myself.MoveLongTrigger = false;
				auto.Myself.IsLongMove = false;
				auto.Myself.QuestStep = 0;
			}
			else
			{
				auto.MoveTo((int)auto.Myself.PosX, (int)auto.Myself.PosY);
				auto.Myself.Status = BotBase.PlayerStatus.IDLE;
				auto.IsAIEnabled = false;
			}
			this.notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, this.TaskHint(cbox), ToolTipIcon.Info);
		}

		/// <summary>
		/// The flag each box switches: the flower event's box, cboxIsBachHoaDuyen, pollinates.
		/// </summary>
		private ref bool TaskFlag(PlayerState myself, CheckBox box)
		{
			if (box == this.cboxIsTrungAc) return ref myself.IsTrungAc;
			if (box == this.cboxLuyenKim) return ref myself.IsLuyenKim;
			if (box == this.cboxIsXayDung) return ref myself.IsXayDung;
			if (box == this.cboxThuHoach) return ref myself.isThuHoach;
			return ref myself.isBonHoa;
		}

		private string TaskHint(CheckBox box)
		{
			if (box == this.cboxIsTrungAc) return langAutoTrungAc;
			if (box == this.cboxLuyenKim) return langAutoLK;
			if (box == this.cboxIsXayDung) return langAutoXD;
			if (box == this.cboxThuHoach) return StringTable.ThuHoachTip();
			return StringTable.BachHoaDuyenTip();
		}

		/// <summary>
		/// The current account while the user works the box itself, null for changes made from
		/// code. A number box's typing goes to its inner edit box, hence ContainsFocus.
		/// </summary>
		private QuestBot AccountOfFocusedBox(object box)
		{
			return ((Control)box).ContainsFocus ? frmLogin.GAuto.CurrentAuto : null;
		}

		/// <summary>
		/// The settings boxes write their setting for the current account, where
		/// SessionManager.EnforceFreeLimits lets the session keep it on.
		/// </summary>
		private void OnSettingCheckedChanged(object sender, EventArgs e)
		{
			CheckBox cbox = sender as CheckBox;
			QuestBot auto = this.AccountOfFocusedBox(cbox);
			if (auto == null)
			{
				return;
			}
			if (((cbox == this.cboxTuMuaBan || cbox == this.cboxVutDoKhiFull || cbox == this.cboItemTuHuy) && !SessionManager.CanUseVatPhamTab())
				|| (cbox == this.cboxSkillOnOff && !SessionManager.CanUseKyNangTab()))
			{
				this.notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, langDisableTinhNang, ToolTipIcon.Info);
				return;
			}
			BotSettings settings = auto.Settings;
			bool on = cbox.Checked;
			if (cbox == this.cboxTuMuaBan) settings.cboxTuMuaBan = on;
			if (cbox == this.cboxVutDoKhiFull) settings.cboxVutDoKhiFull = on;
			if (cbox == this.cboxSkillOnOff) settings.cboxSkillOnOff = on;
			if (cbox == this.cboxGiuVuKhi) settings.cboxGiuVuKhi = on;
			if (cbox == this.cboItemTuHuy) settings.cboItemTuHuy = on;
			if (cbox == this.cboxVeThanhHetBNM) settings.cboxVeThanhHetBNM = on;
			if (cbox == this.cboxVeThanhHetThucAn) settings.cboxVeThanhHetThucAn = on;
			if (cbox == this.cboxFullThungVT) settings.cboxFullThungVE = on;
			if (cbox == this.cboxNhatTuyetDungIm) settings.cboxNhatTuyetDungIm = on;
		}

		private void OnSettingValueChanged(object sender, EventArgs e)
		{
			QuestBot auto = this.AccountOfFocusedBox(sender);
			if (auto != null)
			{
				int value = (int)((NumericUpDown)sender).Value;
				if (sender == this.numBHDBanKinh) auto.Settings.numBHDBanKinh = value;
				if (sender == this.numHPPercent) auto.Settings.numVeThanhHP = value;
				if (sender == this.numMPPercent) auto.Settings.numVeThanhMP = value;
			}
		}

		/// <summary>
		/// The hunting spot's centre: as with OnTkcLeftXTextChanged, text that is not a number
		/// above zero leaves it unchanged.
		/// </summary>
		private void OnSettingTextChanged(object sender, EventArgs e)
		{
			QuestBot auto = this.AccountOfFocusedBox(sender);
			int textInt = 0;
			if (auto != null && int.TryParse(((TextBox)sender).Text, out textInt) && textInt > 0)
			{
				if (sender == this.txtToaDoX) auto.Settings.CenterX = textInt;
				if (sender == this.txtToaDoY) auto.Settings.CenterY = textInt;
			}
		}
	}
}

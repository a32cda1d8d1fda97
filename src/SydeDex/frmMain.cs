/*
 * Writes the main window's control changes into the bot held in frmLogin.GAuto.CurrentAuto, so
 * nearly every handler first checks that a current bot exists. Most setting handlers act only when
 * the sending control has focus, so values set on those controls from code are not written back
 * into the bot. The mode toggles (CauNguyen, DoatBaoRuong, CheDo, GiamDinh, Q1) share one pattern.
 * They flip the mode flag and move focus to lvAllAccounts. On enable they call ClearPhuBanFlags
 * and reset movement and quest state; on disable they move to the current position, go IDLE and
 * turn AI off. CheDo and Q1 also compare how many accounts use the license key against its limit
 * and may open a purchase dialog before enabling.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using SymeTia_Auto_None.Properties;
using Microsoft.VisualBasic;
using SydeDex.Forms;
using App;
using App.Core;
using Automation;
using Localization;

namespace SydeDex
{
	public partial class frmMain : Form
	{
		
		/// <summary>
		/// Flips isCauNguyen for the given bot when cboxCauNguyen has focus or DatLichFlag is set.
		/// DatLichFlag is cleared before the flip, so a flag-driven toggle happens once. Nothing
		/// happens when the nhiem vu tab is not usable or auto is null.
		/// </summary>
		private void ToggleCauNguyenTask(QuestBot auto)
		{
			if(auto!=null)
			{
				if(SessionManager.CanUseNhiemVuTab())
				{
					if(cboxCauNguyen.Focused || auto.MyFlag.DatLichFlag)
					{
						auto.MyFlag.DatLichFlag = false;
						auto.Myself.isCauNguyen = !auto.Myself.isCauNguyen;
						lvAllAccounts.Focus();
						
						if(auto.Myself.isCauNguyen)
						{
							// The mode flag is overwritten with ClearPhuBanFlags' return value, so
							// the mode stays on only if that call returns true.
							auto.Myself.isCauNguyen = ClearPhuBanFlags(auto);
							auto.IsAIEnabled = true;
							auto.Myself.Status = BotBase.PlayerStatus.IDLE;
							auto.Settings.AIMode = BotBase.AIMode2.NHIEMVU;
							auto.Myself.MoveAcrossMap = false;
							auto.Myself.MoveLongTrigger = false;
							auto.Myself.IsLongMove = false;
							// Event and packet state are reset together with actionCounter,
							// QuestStep and NhiemVuFinish, so the run starts again from step 0
							// instead of continuing an earlier one.
							auto.ResetEventState();
							auto.ResetPacket();
							auto.Myself.actionCounter = 0;
							auto.Myself.QuestStep = 0;
							auto.Myself.NhiemVuFinish = false;
							
							notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, langCauNguyenStart, ToolTipIcon.Info);
						}
						else
						{
							// Issues a move to the bot's own current coordinates, truncated to
							// int, before setting IDLE and disabling AI.
							auto.MoveTo((int)auto.Myself.PosX, (int)auto.Myself.PosY);
							auto.Myself.Status = BotBase.PlayerStatus.IDLE;
							auto.IsAIEnabled = false;

							notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, langCauNguyenStop, ToolTipIcon.Info);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Runs BuySupplies on the current bot; with no current bot the click does nothing.
		/// </summary>
		private void ApplyCurrentAccount(object sender, EventArgs e)
		{
			if(frmLogin.GAuto.CurrentAuto != null)
			{
				QuestBot auto = frmLogin.GAuto.CurrentAuto;
				BuySupplies(auto);
			}
		}
		
		private void OnInputProcessCount(object sender, EventArgs e)
		{
			// Asks for a count of game processes, offering StringTable.MoreGameDefault as the
			// default. Empty, non-numeric, zero or negative input is ignored, because a failed
			// TryParse leaves count at 0.
			string input = Interaction.InputBox(langMoreGame, langMoreGame2, StringTable.MoreGameDefault(), -1, -1);
			if(!string.IsNullOrEmpty(input))
			{
				int count = 0;
				int.TryParse(input, out count);
				if(count > 0)
				{
					// The stamp is taken before LaunchGameProcesses runs, so it holds the global
					// timer value at the start of this launch.
					frmLogin.EnumProcessStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
					LaunchGameProcesses(count);
				}
			}
		}
		
		private void OnTkcLeftXTextChanged(object sender, EventArgs e)
		{
			TextBox targetbox = sender as TextBox;
			// Stores the value only when the box has focus and the text parses to a positive
			// integer. For example, "120" sets TKCLeftX to 120, while "0", "-5" or "abc" leave the
			// setting unchanged.
			if(targetbox.Text != string.Empty && targetbox.Focused)
			{
				int textInt = 0;
				int.TryParse(targetbox.Text, out textInt);
				if(textInt > 0 && frmLogin.GAuto.CurrentAuto != null)
				{
					frmLogin.GAuto.CurrentAuto.Settings.TKCLeftX = textInt;
				}
			}
		}
		
		private void OnTkcLeftYTextChanged(object sender, EventArgs e)
		{
			// Same focus and positive-integer rule as the left X handler, applied to TKCLeftY.
			TextBox targetbox = sender as TextBox;
			if(targetbox.Text != string.Empty && targetbox.Focused)
			{
				int textInt = 0;
				int.TryParse(targetbox.Text, out textInt);
				if(textInt > 0 && frmLogin.GAuto.CurrentAuto != null)
				{
					frmLogin.GAuto.CurrentAuto.Settings.TKCLeftY = textInt;
				}
			}
		}
		
		private void OnTkcRightXTextChanged(object sender, EventArgs e)
		{
			// Same rule as the left X handler, applied to TKCRightX.
			TextBox targetbox = sender as TextBox;
			if(targetbox.Text != string.Empty && targetbox.Focused)
			{
				int textInt = 0;
				int.TryParse(targetbox.Text, out textInt);
				if(textInt > 0 && frmLogin.GAuto.CurrentAuto != null)
				{
					frmLogin.GAuto.CurrentAuto.Settings.TKCRightX = textInt;
				}
			}
		}
		
		private void OnTkcRightYTextChanged(object sender, EventArgs e)
		{
			// Same rule as the left X handler, applied to TKCRightY.
			TextBox targetbox = sender as TextBox;
			if(targetbox.Text != string.Empty && targetbox.Focused)
			{
				int textInt = 0;
				int.TryParse(targetbox.Text, out textInt);
				if(textInt > 0 && frmLogin.GAuto.CurrentAuto != null)
				{
					frmLogin.GAuto.CurrentAuto.Settings.TKCRightY = textInt;
				}
			}
		}
		
		/// <summary>
		/// Writes TKCLeftY under the same focus and positive-integer checks as
		/// OnTkcLeftYTextChanged.
		/// </summary>
		private void OnTkcLeftYValueChanged(object sender, EventArgs e)
		{
			TextBox targetbox = sender as TextBox;
			if(targetbox.Text != string.Empty && targetbox.Focused)
			{
				int textInt = 0;
				int.TryParse(targetbox.Text, out textInt);
				if(textInt > 0 && frmLogin.GAuto.CurrentAuto != null)
				{
					frmLogin.GAuto.CurrentAuto.Settings.TKCLeftY = textInt;
				}
			}
		}
		
		private void OnPetListCheckedChanged(object sender, EventArgs e)
		{
			CheckBox target = sender as CheckBox;
			// The focus check means only a change made while the checkbox has focus reaches
			// cboxPetList; setting Checked from code leaves the bot setting alone.
			if(frmLogin.GAuto.CurrentAuto != null && target.Focused)
			{
				frmLogin.GAuto.CurrentAuto.Settings.cboxPetList = target.Checked;
			}
		}
		
		private void OnShowItemListClick(object sender, EventArgs e)
		{
			if(frmLogin.GAuto.CurrentAuto != null)
			{
				// Opens a non-modal item list window in DialogMode 6 bound to the current bot;
				// each click creates a new window.
				frmItemList zForm = new frmItemList{
					DialogMode = 6,
					account = frmLogin.GAuto.CurrentAuto
				};

				zForm.Show();
			}
		}
		
		private void OnTreasureGroupToggleClick(object sender, EventArgs e)
		{
			if(frmLogin.GAuto.CurrentAuto != null && frmLogin.GAuto.CurrentAuto.Myself != null)
			{
				// Switches the treasure group between heights 62 and 19. The expanded state is
				// stored on the bot's Myself, so each bot keeps its own panel state. The map
				// combo, its label and the button image then follow that stored state.
				if(!frmLogin.GAuto.CurrentAuto.Myself.groupBaoRuongExpanded)
				{
					groupBaoRuong.Height = 62;
					frmLogin.GAuto.CurrentAuto.Myself.groupBaoRuongExpanded = !frmLogin.GAuto.CurrentAuto.Myself.groupBaoRuongExpanded;
				}
				else if(frmLogin.GAuto.CurrentAuto.Myself.groupBaoRuongExpanded)
				{
					groupBaoRuong.Height = 19;
					frmLogin.GAuto.CurrentAuto.Myself.groupBaoRuongExpanded = !frmLogin.GAuto.CurrentAuto.Myself.groupBaoRuongExpanded;
				}
				
				cboBaoRuongMap.Visible = frmLogin.GAuto.CurrentAuto.Myself.groupBaoRuongExpanded;
				label34.Visible = frmLogin.GAuto.CurrentAuto.Myself.groupBaoRuongExpanded;
				if(frmLogin.GAuto.CurrentAuto.Myself.groupBaoRuongExpanded)
				{
					btnBaoRuongExpand.Image = Resources.collapse;
				}
				else
				{
					btnBaoRuongExpand.Image = Resources.expand;
				}
			}
		}
		
		private void OnQsmGroupToggleClick(object sender, EventArgs e)
		{
			if(frmLogin.GAuto.CurrentAuto != null && frmLogin.GAuto.CurrentAuto.Myself != null)
			{
				// Same height toggle for the QSM group, between 60 and 19. Here only the button
				// image follows the state, and no child controls are shown or hidden.
				if(!frmLogin.GAuto.CurrentAuto.Myself.groupQSMExpanded)
				{
					groupQSM.Height = 60;
					frmLogin.GAuto.CurrentAuto.Myself.groupQSMExpanded = !frmLogin.GAuto.CurrentAuto.Myself.groupQSMExpanded;
				}
				else if(frmLogin.GAuto.CurrentAuto.Myself.groupQSMExpanded)
				{
					groupQSM.Height = 19;
					frmLogin.GAuto.CurrentAuto.Myself.groupQSMExpanded = !frmLogin.GAuto.CurrentAuto.Myself.groupQSMExpanded;
				}
				if(frmLogin.GAuto.CurrentAuto.Myself.groupQSMExpanded)
				{
					btnPHLMExpand.Image = Resources.collapse;
				}
				else
				{
					btnPHLMExpand.Image = Resources.expand;
				}
			}
		}
		
		private void OnPickUpTreasureCheckedChanged(object sender, EventArgs e)
		{
			CheckBox target = sender as CheckBox;
			if(frmLogin.GAuto.CurrentAuto != null && target.Focused)
			{
				// When XemThoiHan returns false the change is not saved and a disabled-feature
				// balloon is shown. Otherwise cboxNhatHop is saved and NhatHopBaoRuongStamp
				// restarts from the global timer.
				if(!GameHelper.XemThoiHan())
				{
					notifyIcon.ShowBalloonTip(5000, langCharacter + frmLogin.GAuto.CurrentAuto.Myself.Name, langDisableTinhNang, ToolTipIcon.Info);
				}
				else
				{
					frmLogin.GAuto.CurrentAuto.Settings.cboxNhatHop = target.Checked;
					frmLogin.GAuto.CurrentAuto.Myself.NhatHopBaoRuongStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
				}
			}
		}
		
		private void OnReceiveTreasureCheckedChanged(object sender, EventArgs e)
		{
			CheckBox target = sender as CheckBox;
			if(frmLogin.GAuto.CurrentAuto != null && target.Focused)
			{
				frmLogin.GAuto.CurrentAuto.Settings.cboxNhanHop = target.Checked;
			}
		}
		
		/// <summary>
		/// Uses the same toggle pattern as CauNguyen, driven only by focus on cboxIsDoatBaoRuong.
		/// On enable it resets QuestStep but not the event, packet or action state.
		/// </summary>
		private void OnDoatBaoRuongToggled(object sender, EventArgs e)
		{
			if(frmLogin.GAuto.CurrentAuto == null)
			{
				return;
			}
			
			QuestBot auto = frmLogin.GAuto.CurrentAuto;
			
			if(auto!=null)
			{
				if(SessionManager.CanUseNhiemVuTab())
				{
					if(cboxIsDoatBaoRuong.Focused)
					{
						auto.Myself.isDoatBaoRuong = !auto.Myself.isDoatBaoRuong;
						lvAllAccounts.Focus();
						
						if(auto.Myself.isDoatBaoRuong)
						{
							auto.Myself.isDoatBaoRuong = ClearPhuBanFlags(auto);
							auto.IsAIEnabled = true;
							auto.Myself.Status = BotBase.PlayerStatus.IDLE;
							auto.Settings.AIMode = BotBase.AIMode2.NHIEMVU;
							auto.Myself.MoveAcrossMap = false;
							auto.Myself.MoveLongTrigger = false;
							auto.Myself.IsLongMove = false;
							auto.Myself.QuestStep = 0;
							notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, langDBRStart, ToolTipIcon.Info);
						}
						else
						{
							auto.MoveTo((int)auto.Myself.PosX, (int)auto.Myself.PosY);
							auto.Myself.Status = BotBase.PlayerStatus.IDLE;
							auto.IsAIEnabled = false;

							notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, langDBRStop, ToolTipIcon.Info);
						}
					}
				}
				else
				{
					return;
				}
			}
		}
		
		private void OnTreasureMapChanged(object sender, EventArgs e)
		{
			ComboBox CBox = sender as ComboBox;
			if(CBox.Text != string.Empty && CBox.Focused)
			{
				// GetMapIndex turns the combo text into an index; a negative result is not stored.
				int mapIndex = GameHelper.GetMapIndex(CBox.Text);
				if(mapIndex >= 0 && frmLogin.GAuto.CurrentAuto != null)
				{
					frmLogin.GAuto.CurrentAuto.Settings.cboBaoRuongMap = mapIndex;
				}
			}
		}
		
		private void OnTreasureOutOfRangeChanged(object sender, EventArgs e)
		{
			CheckBox target = sender as CheckBox;
			if(frmLogin.GAuto.CurrentAuto != null && target.Focused)
			{
				frmLogin.GAuto.CurrentAuto.Settings.cboxBRXaPhu = target.Checked;
			}
		}
		
		private void OnTreasureTlcChanged(object sender, EventArgs e)
		{
			CheckBox target = sender as CheckBox;
			if(frmLogin.GAuto.CurrentAuto != null && target.Focused)
			{
				frmLogin.GAuto.CurrentAuto.Settings.cboxBRTLC = target.Checked;
			}
		}
		
		private void OnSkillPlayItemCheck(object sender, ItemCheckEventArgs e)
		{
			// isPopulatingUI suppresses ItemCheck events raised while the lists are filled from
			// code, so loading a bot's skills does not rewrite its settings.
			if(isPopulatingUI)
			{
				return;
			}
			else if(frmLogin.GAuto.CurrentAuto != null)
			{
				ListView listview = sender as ListView;
				ApplySkillCheck(e, listview, frmLogin.GAuto.CurrentAuto.Settings.SkillPlayList);
			}
		}
		
		/// <summary>
		/// Finds the skill whose name equals the clicked row's text after ConvertIndexToNonIndex,
		/// and sets IsEnabled from e.NewValue. NewValue is used because ItemCheck fires before the
		/// item's Checked state changes. Every branch breaks after the first match, so only one
		/// entry is changed even if names repeat.
		/// </summary>
		private static void ApplySkillCheck(System.Windows.Forms.ItemCheckEventArgs e, System.Windows.Forms.ListView listview, NotifyingList<SkillEntry> skillIndexList)
		{
			if(listview.Focused == false)
			{
				return;
			}
			
			int index = e.Index;
			ListViewItem item = listview.Items[index];
			QuestBot target = frmLogin.GAuto.CurrentAuto;
			
			for(int i = 0; i<skillIndexList.Count; i++)
			{
				if(skillIndexList[i].SkillItem.Name == ConvertIndexToNonIndex(listview.Items[index].Text))
				{
					if(e.NewValue == CheckState.Checked)
					{
						skillIndexList[i].IsEnabled = true;
					}
					else
					{
						skillIndexList[i].IsEnabled = false;
					}
					
					// Lists are compared by reference, so the list passed in must be the same
					// instance held by the current bot's settings to reach its callback. Any other
					// list still gets IsEnabled changed but fires no callback.
					if(skillIndexList == target.Settings.SkillPlayList)
					{
						target.OnSkillTwoRepeatClicked(skillIndexList, null);
						break;
					}
					else if(skillIndexList == target.Settings.SkillPKList)
					{
						target.OnSkillOneClicked(skillIndexList, null);
						break;
					}
					else if(skillIndexList == target.Settings.SkillBuffList)
					{
						target.OnSkillListRefreshed(skillIndexList, null);
						break;
					}
					else
					{
						break;
					}
				}
			}
		}
		
		private void OnSkillPkItemCheck(object sender, ItemCheckEventArgs e)
		{
			if(isPopulatingUI)
			{
				return;
			}
			else if(frmLogin.GAuto.CurrentAuto != null)
			{
				ListView listview = sender as ListView;
				ApplySkillCheck(e, listview, frmLogin.GAuto.CurrentAuto.Settings.SkillPKList);
			}
		}
		
		private void OnSkillBuffItemCheck(object sender, ItemCheckEventArgs e)
		{
			if(isPopulatingUI)
			{
				return;
			}
			else if(frmLogin.GAuto.CurrentAuto != null)
			{
				ListView listview = sender as ListView;
				ApplySkillCheck(e, listview, frmLogin.GAuto.CurrentAuto.Settings.SkillBuffList);
			}
		}
		
		private void OnRemoveSelectedAccountsClick(object sender, EventArgs e)
		{
			RemoveSelectedAccounts();
		}
		
		private void RemoveSelectedAccounts()
		{
			// With nothing selected the method returns before any work.
			if(lvAllAccounts.SelectedItems.Count <= 0)
			{
				return;
			}
			
			try
			{
				// Collects every index into AllAutoAccounts whose Target.ProcessID matches a
				// selected row's Tag; two accounts sharing a process ID are both collected. The
				// indices are sorted ascending, then AccountRemovalJob.RemoveSelectedIndices runs
				// on a new thread, away from the UI thread.
				AccountRemovalJob runnable = new AccountRemovalJob();
				runnable.indexRemove = new List<int>();
				foreach(ListViewItem selectedItem in lvAllAccounts.SelectedItems)
				{
					for(int i = frmLogin.GAuto.AllAutoAccounts.Count - 1; i >= 0; i--)
					{
						// The cast unboxes the Tag, so a Tag that is not a boxed int throws; the
						// catch below swallows it and no removal thread starts.
						if(frmLogin.GAuto.AllAutoAccounts[i].Target.ProcessID == (int)selectedItem.Tag)
						{
							runnable.indexRemove.Add(i);
						}
					}
				}
				if(runnable.indexRemove.Count <= 0)
				{
					return;
				}
				
				runnable.indexRemove.Sort();
				new Thread(new ThreadStart(runnable.RemoveSelectedIndices)).Start();
			}
			catch(Exception)
			{
			}
		}
		
		private void OnRemoveAccountsClick(object sender, EventArgs e)
		{
			RemoveSelectedAccounts();
		}
		
		/// <summary>
		/// Sets the current bot's QuestStep to 5, moves it to its own position and sets IDLE. AI,
		/// mode flags and counters are left as they are.
		/// </summary>
		private void OnForceQuestStepClick(object sender, EventArgs e)
		{
			if(frmLogin.GAuto.CurrentAuto != null)
			{
				QuestBot auto = frmLogin.GAuto.CurrentAuto;
				if(SessionManager.CanUseNhiemVuTab())
				{
					auto.Myself.QuestStep = 5;
					auto.MoveTo((int)auto.Myself.PosX, (int)auto.Myself.PosY);
					auto.Myself.Status = BotBase.PlayerStatus.IDLE;
				}
			}
		}
		
		private void OnRestartAllClick(object sender, EventArgs e)
		{
			// UIAvailable stays false while every account is reset, from the last index to the
			// first. The form is then hidden for 2000 ms. Thread.Sleep runs on the UI thread, so
			// no window messages are handled during that time.
			frmLogin.GAuto.UIAvailable = false;

			for(int i = frmLogin.GAuto.AllAutoAccounts.Count-1; i>=0; i--)
			{
				MemoryReader.ResetAccount(i, false, false);
			}

			this.Hide();
			Thread.Sleep(2000);
			frmLogin.GAuto.UIAvailable = true;
			this.Show();
		}
		
		private void OnCloseMapCheckedChanged(object sender, EventArgs e)
		{
			CheckBox target = sender as CheckBox;
			if(frmLogin.GAuto.CurrentAuto != null && target.Focused)
			{
				frmLogin.GAuto.CurrentAuto.Settings.cboxDongMon = target.Checked;
			}
		}
		
		private void OnReverseMeridianMenuClick(object sender, EventArgs e)
		{
			// The setting takes the negation of the item's current Checked, then Checked is
			// negated, so both end with the same new value.
			frmLogin.GAuto.Settings.optKinhMachNghichHanh = !dùngKinhMạchNghịchHànhToolStripMenuItem.Checked;
			dùngKinhMạchNghịchHànhToolStripMenuItem.Checked = !dùngKinhMạchNghịchHànhToolStripMenuItem.Checked;
		}
		
		private void OnCheDoClick(object sender, EventArgs e)
		{
			// Clicks within 2000 ms of the last accepted one are ignored. frmCheDo is created once
			// and kept in frmLogin.cheDoForm, and on each accepted click it is pointed at the
			// current bot and shown if hidden.
			if(frmLogin.GlobalTimer.ElapsedMilliseconds - frmLogin.CheDoStamp < 2000)
			{
				return;
			}
			else
			{
				frmLogin.CheDoStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
			}
			
			if(frmLogin.cheDoForm == null)
			{
				frmLogin.cheDoForm =  new SydeDex.Forms.frmCheDo();
			}

			frmLogin.cheDoForm.myAccount = frmLogin.GAuto.CurrentAuto;
			
			if(!frmLogin.cheDoForm.Visible)
			{
				frmLogin.cheDoForm.Show();
			}
		}
		
		/// <summary>
		/// Flips IsCheDo when cboxIsCheDo has focus. Enabling passes an access check, a license
		/// count check that may offer a purchase, and a skill check before the bot state is reset.
		/// Any failing step sets IsCheDo back to false and returns.
		/// </summary>
		public void ToggleCheDo(object sender, EventArgs e)
		{
			if(frmLogin.GAuto.CurrentAuto == null)
			{
				return;
			}
			
			QuestBot auto = frmLogin.GAuto.CurrentAuto;

			if(cboxIsCheDo.Focused)
			{
				auto.Myself.IsCheDo = !auto.Myself.IsCheDo;
				lvAllAccounts.Focus();
				
				if(auto.Myself.IsCheDo)
				{
					// Only for SubVersion 4 or 17, enabling is refused when EnableCheDo is 0 and
					// all three access checks fail; any one passing check lets it continue.
					if(auto.Target.SubVersion == 4 || auto.Target.SubVersion == 17)
					{
						if(frmLogin.GAuto.Settings.EnableCheDo == 0
						   && !GameHelper.XemThoiHan()
						   && !GameHelper.HasCheDoAccess()
						   && !SessionManager.CanUseVatPhamTab())
						{
							auto.Myself.IsCheDo = false;
							notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, langDisableTinhNang, ToolTipIcon.Info);
							return;
						}
					}
					
					bool indexFull = true;
					string HKID = StringTable.CheDoLicenseKey();
					// This starting value is replaced by GetLimit inside the try whenever at least
					// one account is loaded.
					int CheDoAccountsCounting = (frmLogin.GAuto.Settings.CheDoCounts ^ 2013) / 152;
					// The number of accounts already counted against the CheDo license key;
					// reaching the limit clears indexFull.
					int CheDoAccountsCounting2 = CountMatchingAccounts(auto, StringTable.CheDoLicenseKey());

					if(frmLogin.GAuto.AllAutoAccounts.Count>=1)
					{
						try
						{
							CheDoAccountsCounting = frmLogin.GAuto.Settings.Account.MyLicense.GetLimit(HKID);
							
							// With a limit of 3 and 3 matching accounts, indexFull becomes false
							// and the purchase path runs. With 2 matching accounts it stays true
							// and the mode starts directly.
							if(CheDoAccountsCounting2 >= CheDoAccountsCounting)
							{
								indexFull = false;
							}
							
							if(!indexFull)
							{
								if(!frmLogin.GAuto.Settings.ThangCheDo)
								{
									int gia = frmLogin.GAuto.Settings.Account.CraftingPrice;
									int hours = (frmLogin.GAuto.Settings.CheDoDuration ^ 2013) / 152;
									if(frmLogin.CompilingLanguage == StringTable.PrimaryLanguage())
									{
										// In the primary language the price comes from CheDoPrices
										// at the limit's index, falling back to the last entry
										// when limit+1 reaches the list length. For example, with
										// 4 prices and a limit of 5 the entry at index 3 is used.
										// Other languages multiply CraftingPrice by limit+1.
										gia = CheDoAccountsCounting+1 >= frmLogin.GAuto.Settings.CheDoPrices.Count ? frmLogin.GAuto.Settings.CheDoPrices[frmLogin.GAuto.Settings.CheDoPrices.Count-1] : frmLogin.GAuto.Settings.CheDoPrices[CheDoAccountsCounting];
									}
									else if(frmLogin.CompilingLanguage != StringTable.PrimaryLanguage())
									{
										gia = (CheDoAccountsCounting+1)*gia;
									}

									bool b = false;
									// ClampToRemainingTime gets 3600 as a factor and its result is
									// treated as seconds. endTime is now plus that span and
									// appears only in the success message.
									int hoursToInt32 = ClampToRemainingTime(hours, out b, string.Empty, 3600, false);
									TimeSpan timeSpan = TimeSpan.FromSeconds(hoursToInt32);
									DateTime endTime = DateTime.Now.Add(timeSpan);

									// After the purchase dialog the limit is read again. If it now
									// exceeds the matching count, indexFull is restored and the
									// mode can start.
									ShowBuyLicenseDialog(1, 2, HKID, false, false);
									
									if(frmLogin.GAuto.Settings.Account.MyLicense.GetLimit(HKID) > CheDoAccountsCounting2)
									{
										indexFull = true;
									}
									
									if(!indexFull)
									{
										indexFull = false;
										frmLogin.GAuto.Settings.CheDoStatus = 0;
										if(frmLogin.GAuto.Settings.CheDoStatus == 0)
										{
											notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, langCheDoNoGG, ToolTipIcon.Info);
										}
									}
									else
									{
										GameHelper.ShowAccountMessage(langCheDoAdded, auto, new object[]
										{
											CheDoAccountsCounting+ 1,
											gia,
											endTime.ToString()
										});
										indexFull = true;
									}
								}
								else if(frmLogin.GAuto.Settings.ThangCheDo)
								{
									MessageBox.Show(StringTable.CheDoMonthlyMessage(), StringTable.CheDoMonthlyCaption(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
								}
							}
						}
						catch(Exception)
						{
							// On an exception in the license path, indexFull is cleared and an
							// error message shown only when XemThoiHan returns false; otherwise
							// the value from before the exception stands.
							if(!GameHelper.XemThoiHan())
							{
								indexFull = false;
								GameHelper.ShowAccountMessage(langCheDoError, auto, new object[]{
							     });
							}
						}
					}
					
					if(indexFull)
					{
						// When the selected item is one of the six refining items, AllSkills[3]
						// must have ID 46. For any other item, AllSkills[1] and AllSkills[2] must
						// have IDs 48 and 47. A mismatch shows a warning and turns the mode off.
						if(auto.Settings.cboItemCheDo == StringTable.CheDoRefineItem1()
						   || auto.Settings.cboItemCheDo == StringTable.CheDoRefineItem2()
						   || auto.Settings.cboItemCheDo == StringTable.CheDoRefineItem3()
						   || auto.Settings.cboItemCheDo == StringTable.CheDoRefineItem4()
						   || auto.Settings.cboItemCheDo == StringTable.CheDoRefineItem5()
						   || auto.Settings.cboItemCheDo == StringTable.CheDoRefineItem6())
						{
							if(auto.MySkills.AllSkills[3].ID != 46)
							{
								notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, langTinhLuyen1, ToolTipIcon.Info);
								auto.Myself.IsCheDo = false;
								return;
							}
							GameHelper.ShowAccountMessage(langCheDoWarning1, langCheDoWarning2, auto, 5000);
						}
						else if(auto.MySkills.AllSkills[1].ID != 48 || auto.MySkills.AllSkills[2].ID != 47)
						{
							notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, langCheDoWarning3, ToolTipIcon.Info);
							auto.Myself.IsCheDo = false;
							return;
						}
						
						// On success the bot is reset as in the other modes, adding SetSiFlag(1)
						// and clearing itemXinArrayGlobal and actionFlag.
						auto.Myself.IsCheDo = ClearPhuBanFlags(auto);
						auto.IsAIEnabled = true;
						auto.Myself.Status = BotBase.PlayerStatus.IDLE;
						auto.Settings.AIMode = BotBase.AIMode2.NHIEMVU;
						auto.Myself.MoveAcrossMap = false;
						auto.Myself.MoveLongTrigger = false;
						auto.Myself.IsLongMove = false;
						auto.SetSiFlag(1);
						auto.Myself.itemXinArrayGlobal.Clear();
						auto.Myself.actionCounter = 0;
						auto.Myself.NhiemVuFinish = false;
						auto.ResetEventState();
						auto.ResetPacket();
						auto.Myself.QuestStep = 0;
						auto.Myself.actionFlag = 0;
						GameHelper.ShowAccountMessage(langCheDoStart, langCharacter + auto.Myself.Name, auto, 5000);
					}
					else
					{
						// The balloon includes CheDoAccountsCounting, which by now holds the limit
						// read from the license when accounts are loaded.
						notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, langCheDoNoGG2+ CheDoAccountsCounting + langCheDoNoGG3, ToolTipIcon.Info);
						auto.Myself.IsCheDo = false;
						return;
					}
				}
				else
				{
					auto.MoveTo((int)auto.Myself.PosX, (int)auto.Myself.PosY);
					auto.Myself.Status = BotBase.PlayerStatus.IDLE;
					auto.IsAIEnabled = false;
					notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, langCheDoStop, ToolTipIcon.Info);
				}
			}
		}
		
		private void OnIdentifyAllClick(object sender, EventArgs e)
		{
			if(frmLogin.GAuto.CurrentAuto != null)
			{
				QuestBot auto = frmLogin.GAuto.CurrentAuto;
				
				// Calls SetSiFlag(1) on the current bot without touching isGiamDinh, so the
				// checkbox state is left as it was.
				if(SessionManager.CanUseVatPhamTab())
				{
					auto.SetSiFlag(1);
					notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, langGiamDinhAll, ToolTipIcon.Info);
				}
			}
		}
		/// <summary>
		/// Toggles isGiamDinh and sets SiFlag to 1 on enable or 0 on disable. Unlike the quest
		/// modes, it resets no AI or movement state.
		/// </summary>
		private void OnIdentifyToggled(object sender, EventArgs e)
		{
			if(frmLogin.GAuto.CurrentAuto == null)
			{
				return;
			}
			
			QuestBot auto = frmLogin.GAuto.CurrentAuto;
			
			if(auto!=null)
			{
				if(SessionManager.CanUseVatPhamTab())
				{
					if(cboxGiamDinh.Focused)
					{
						auto.Myself.isGiamDinh = !auto.Myself.isGiamDinh;
						lvAllAccounts.Focus();
						
						if(auto.Myself.isGiamDinh)
						{
							auto.SetSiFlag(1);
							notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, langGiamDinh1, ToolTipIcon.Info);
						}
						else
						{
							auto.SetSiFlag(0);
							notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, langGiamDinhOff, ToolTipIcon.Info);
						}
					}
				}
				else
				{
					return;
				}
			}
		}
		
		private void OnDungeonTeamMenuClick(object sender, EventArgs e)
		{
			// Same paired flip of the menu item and its setting as the meridian menu.
			frmLogin.GAuto.Settings.optPhuBanKeoDoi = !phụBảnKéoĐộiToolStripMenuItem.Checked;
			phụBảnKéoĐộiToolStripMenuItem.Checked = !phụBảnKéoĐộiToolStripMenuItem.Checked;
		}
		
		private void OnUseF1SkillMenuClick(object sender, EventArgs e)
		{
			// Same paired flip for optSuDungF1.
			frmLogin.GAuto.Settings.optSuDungF1 = !sửDụngSkillF1ToolStripMenuItem.Checked;
			sửDụngSkillF1ToolStripMenuItem.Checked = !sửDụngSkillF1ToolStripMenuItem.Checked;
		}
		
		private void OnAcceptNewGameMenuClick(object sender, EventArgs e)
		{
			// Same paired flip for optAcceptNewGame.
			frmLogin.GAuto.Settings.optAcceptNewGame = !nhậnGameMớiToolStripMenuItem.Checked;
			nhậnGameMớiToolStripMenuItem.Checked = !nhậnGameMớiToolStripMenuItem.Checked;
		}
		
		/// <summary>
		/// Toggles IsQ1 when cboxIsQ1 has focus or DatLichFlag or HotkeyFlag is set. HotkeyFlag is
		/// cleared at once, and DatLichFlag is cleared on every path after the flip, so a
		/// flag-driven toggle runs once.
		/// </summary>
		public void ToggleQ1(QuestBot auto)
		{
			if (auto != null)
			{
				if (SessionManager.CanUseNhiemVuTab() && (cboxIsQ1.Focused || auto.MyFlag.DatLichFlag || auto.MyFlag.HotkeyFlag))
				{
					auto.MyFlag.HotkeyFlag = false;
					auto.Myself.IsQ1 = !auto.Myself.IsQ1;
					bool enable = auto.Myself.IsQ1;
					lvAllAccounts.Focus();
					
					// Bots whose version family is 356 are refused; IsQ1 and DatLichFlag are reset
					// before returning.
					if(GameHelper.GetVersionFamily(auto.Target.VersionNum) == 356)
					{
						notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, langDisableTinhNang, ToolTipIcon.Info);
						auto.Myself.IsQ1 = false;
						auto.MyFlag.DatLichFlag = false;
						return;
					}
					
					if (auto.Myself.IsQ1)
					{
						string HKID = StringTable.Q1LicenseKey();
						bool quyFull = true;
						int accountLimit = 0;
						int newLimit = 0;
						int otherQ1Count = 0;
						int counting2 = 0;
						int maxAccountsCanDo = accountLimit;
						// accountLimit is the license limit for the Q1 key and counting2 the
						// number of matching accounts; reaching the limit clears quyFull.
						// maxAccountsCanDo copies the limit for the scan below.
						accountLimit = frmLogin.GAuto.Settings.Account.MyLicense.GetLimit(HKID);
						maxAccountsCanDo = accountLimit;
						counting2 = CountMatchingAccounts(auto, HKID);
						
						if (counting2 >= accountLimit)
						{
							quyFull = false;
						}
						
						// The scan runs only when both XemThoiHan and CanUseNhiemVuTab return
						// false. It counts other accounts in Q1 or Q2, by DatabaseID, and clears
						// quyFull once that count reaches the limit. For example, with a limit of
						// 2 the second other account stops it.
						if (!GameHelper.XemThoiHan() && !SessionManager.CanUseNhiemVuTab())
						{
							try
							{
								for (int i = frmLogin.GAuto.AllAutoAccounts.Count - 1; i >= 0; i--)
								{
									if (frmLogin.GAuto.AllAutoAccounts[i].Myself.IsQ1 || frmLogin.GAuto.AllAutoAccounts[i].Myself.IsQ2)
									{
										if (frmLogin.GAuto.AllAutoAccounts[i].Myself.DatabaseID != auto.Myself.DatabaseID)
										{
											otherQ1Count++;
											if (otherQ1Count >= maxAccountsCanDo)
											{
												quyFull = false;
												break;
											}
										}
									}
								}
							}
							catch (Exception)
							{
							}
						}
						
						if (!quyFull)
						{
							// In the secondary language with a limit of exactly 1, no purchase is
							// offered and the mode is refused at once.
							if(frmLogin.CompilingLanguage == StringTable.SecondaryLanguage() && accountLimit == 1)
							{
								auto.Myself.IsQ1 = false;
								auto.MyFlag.DatLichFlag = false;
								notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, StringTable.Q1SingleAccountMessage(), ToolTipIcon.Info);
								return;
							}
							
							// waitMsgBox stays true while the purchase dialog is open and is
							// cleared after the limit is read again.
							auto.MyFlag.waitMsgBox = true;
							// price starts at 2 and becomes Price1HQuest outside the primary
							// language. CalculateQuestCost receives both price and timeSpan by
							// reference before the dialog opens.
							int price = 2;
							if (frmLogin.CompilingLanguage != StringTable.PrimaryLanguage())
							{
								price = frmLogin.GAuto.Settings.Account.Price1HQuest;
							}
							int hours = (frmLogin.GAuto.Settings.Q12TCDuration ^ 1786) / 849;
							bool b = false;
							int hoursToInt32 = ClampToRemainingTime(hours, out b, StringTable.Q12DurationLabel(), 3600, true);
							TimeSpan timeSpan = TimeSpan.FromSeconds((double)hoursToInt32);
							DateTime dateTime2 = DateTime.Now;
							dateTime2 = dateTime2.Add(timeSpan);
							CalculateQuestCost(ref price, ref timeSpan, StringTable.Q12QuanXachTitle());
							ShowBuyLicenseDialog(1, 0, HKID, false, auto.MyFlag.DatLichFlag);
							// quyFull becomes true only if the new limit exceeds counting2, for
							// example when the limit rises from 2 to 3 with 2 matching accounts.
							newLimit = frmLogin.GAuto.Settings.Account.MyLicense.GetLimit(HKID);

							if (newLimit > counting2)
							{
								quyFull = true;
							}
							
							auto.MyFlag.waitMsgBox = false;
						}
						
						auto.MyFlag.DatLichFlag = false;
						
						if (!quyFull)
						{
							auto.Myself.IsQ1 = false;
							notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, langQ12NoGG, ToolTipIcon.Info);
						}
						else if (quyFull)
						{
							// Q1UuTien marks priority accounts up to the limit, using newLimit
							// when the dialog ran and accountLimit otherwise. Scanning from the
							// end, flags on accounts no longer in Q1 are dropped, the rest are
							// counted, and flags past the limit are dropped. This bot's flag was
							// cleared first, so the scan never counts it. Example: limit 2 and one
							// other flagged Q1 account gives a count of 1, so this bot gets the
							// flag.
							int quyCounterAccountToInt32 = 0;
							int quyMaxAccountToInt32 = newLimit != 0 ? newLimit : accountLimit;
							auto.MyFlag.Q1UuTien = false;
							
							for (int j = frmLogin.GAuto.AllAutoAccounts.Count - 1; j >= 0; j--)
							{
								QuestBot auto2 = frmLogin.GAuto.AllAutoAccounts[j];
								if (auto2.MyFlag.Q1UuTien)
								{
									if (!auto2.Myself.IsQ1)
									{
										auto2.MyFlag.Q1UuTien = false;
									}
									else
									{
										quyCounterAccountToInt32++;
									}
									if (quyCounterAccountToInt32 > quyMaxAccountToInt32)
									{
										auto2.MyFlag.Q1UuTien = false;
									}
								}
							}

							if (quyCounterAccountToInt32 < quyMaxAccountToInt32)
							{
								auto.MyFlag.Q1UuTien = true;
							}

							// The reset covers counters, path points, quest stamps, attack
							// exclusions and ResetQuestInfo, so Q1 restarts from its first step.
							auto.Myself.IsQ1 = ClearPhuBanFlags(auto);
							auto.IsAIEnabled = true;
							auto.Myself.trieutapCounter = 0;
							auto.Myself.talkCounter = 0;
							auto.Myself.actionCounter = 0;
							auto.Myself.actionFlag = 0;
							auto.Myself.InMapPathPoints.Clear();
							auto.Myself.InPathPointIndex = 0;
							auto.Myself.indexPPcalc = true;
							auto.MyFlag.xongQstamp = 0L;
							auto.Myself.NhiemVuFinish = false;
							auto.MyFlag.fullQCounter = 0;
							auto.MyFlag.nhanQstamp = 0L;
							auto.MyFlag.xonglinhQ1 = false;
							auto.Myself.PBxong1vong = false;
							auto.MyFlag.sotquaiQ1 = false;
							auto.MyQuai.noAttackArray.Clear();
							GameHelper.ResetQuestInfo(auto, 0, "");
							auto.Myself.Status = BotBase.PlayerStatus.IDLE;
							auto.Settings.AIMode = BotBase.AIMode2.NHIEMVU;
							auto.Myself.MoveAcrossMap = false;
							auto.Myself.MoveLongTrigger = false;
							auto.Myself.IsLongMove = false;
							notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, langQ12Start, ToolTipIcon.Info);
						}
					}
					else
					{
						// Disabling stops the bot in place, turns AI off and clears DatLichFlag,
						// matching the other modes.
						auto.MoveTo((int)auto.Myself.PosX, (int)auto.Myself.PosY);
						auto.Myself.Status = BotBase.PlayerStatus.IDLE;
						auto.IsAIEnabled = false;
						auto.MyFlag.DatLichFlag = false;
						notifyIcon.ShowBalloonTip(5000, langCharacter + auto.Myself.Name, langQ1Stop, ToolTipIcon.Info);
					}
				}
			}
		}
	}
}

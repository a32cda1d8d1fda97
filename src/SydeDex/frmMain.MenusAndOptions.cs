/*
 * Menu, checkbox and button handlers for the main form that read and write the state shared
 * through frmLogin.SymeTia: the current auto account (CurrentAuto), the list of all accounts and
 * the global Settings. Many checkbox and combo handlers copy a value only while the control has
 * focus, so a value set while the control is unfocused is not written back. ToggleYtoMode is the
 * main flow: it checks that the mode may be used, counts licensed slots against other accounts
 * already in that mode, can open a purchase dialog, and then resets the bot's quest state and
 * starts it. The login-profile menu mirrors at most the first 20 saved profiles, and a click
 * queues one of them for login. Several form openers use timestamps read from frmLogin.GlobalTimer
 * to ignore repeated clicks.
 */
using System;
using System.Web;
using System.Linq;
using System.Drawing;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;
using System.Media;
using System.Security.Cryptography;
using System.Management;

using Newtonsoft.Json;
using SymeTia_Auto_None.Properties;
using SydeDex.Forms;
using SydeDex;
using App;
using Automation;
using Native;
using Localization;
using static Localization.StringTable;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;



namespace SydeDex
{
    public partial class frmMain : Form
    {
        #region Tools

      

        /// <summary>
        /// Empties three collections held on frmLogin and the settings' CharInfoBriefBases, all in
        /// memory, and then shows the success message. If any Clear throws, the error message is
        /// shown instead, and collections cleared before the failure stay empty.
        /// </summary>
        private void ClearHashCaches(object sender, EventArgs e)
        {
            //nếu tin hash ko thấy cache file thì xóa hash cũ đi
            try
            {
                //xóa ram trước
                if (frmLogin.HashDB.Count > 0)
                {
                    frmLogin.HashDB.Clear();
                }
                if (frmLogin.MyHashList.Count > 0)
                {
                    frmLogin.MyHashList.Clear();
                }
                if (frmLogin.BlackListHash.Count > 0)
                {
                    frmLogin.BlackListHash.Clear();
                }
                if (frmLogin.SymeTia.Settings.CharInfoBriefBases.Count > 0)
                {
                    frmLogin.SymeTia.Settings.CharInfoBriefBases.Clear();
                }

                GameHelper.ShowMessage(langHashFileDel, null);
            }
            catch (Exception ex)
            {
                GameHelper.ShowMessage(langHashFileError, null);
            }
        }

        /// <summary>
        /// Does nothing without a current account. Otherwise it lowers the ChatRecorded flag and
        /// sets the stored message to BlankText(). Exceptions are swallowed, so a failure between
        /// the two assignments can leave the flag cleared while the old message stays.
        /// </summary>
        private void ResetChatRecord(object sender, EventArgs e)
        {
            QuestBot myAutoAccount = frmLogin.SymeTia.CurrentAuto;

            if (myAutoAccount != null)
            {
                try
                {
                    myAutoAccount.MyFlag.ChatRecorded = false;
                    myAutoAccount.Myself.ChatRecordedMessage = BlankText();
                }
                catch (Exception ex)
                {
                }
            }
        }

        private void ExecuteCurrentAuto(object sender, EventArgs e)
        {
            // The null-conditional call makes this a no-op when no account is selected.
            frmLogin.SymeTia.CurrentAuto?.SendRecordChat();
        }

        private void ChatSavedMsgChanged(object sender, EventArgs e)
        {
            if (frmLogin.SymeTia.CurrentAuto != null)
            {
                CheckBox cbox = sender as CheckBox;
                // Only a change made while the checkbox has focus reaches the account settings, so
                // values loaded into the box for another account are not copied back.
                if (cbox.Focused)
                {
                    frmLogin.SymeTia.CurrentAuto.Settings.cboxChatSavedMsg = cbox.Checked;
                }
            }
        }
        /// <summary>
        /// Flips the account's isYTO flag and acts on the new value. It returns early when the
        /// account is null or the quest tab is unavailable. It also returns early when the call
        /// came neither from the focused cboxIsYTO nor from a scheduled trigger (DatLichFlag).
        /// Turning the mode on goes through the slot checks below and can end with the flag
        /// reverted. Turning it off stops the bot where it stands.
        /// </summary>
        public void ToggleYtoMode(QuestBot h)
        {
            if (h == null || !SessionManager.CanUseNhiemVuTab() || (!cboxIsYTO.Focused && !h.MyFlag.DatLichFlag))
            {
                return;
            }
            
            h.Myself.isYTO = !h.Myself.isYTO;
            // Moving focus away from cboxIsYTO means that a later call reaching here without focus
            // and without DatLichFlag is stopped by the guard above.
            lvAllAccounts.Focus();
            if (h.Myself.isYTO)
            {
                // For target sub-version 4 the mode is refused when the global EnableYTO switch is
                // 0. The flag is reverted and a balloon tip explains why.
                if (h.Target.SubVersion == 4 && frmLogin.SymeTia.Settings.EnableYTO == 0)
                {
                    h.Myself.isYTO = false;
                    this.notifyIcon.ShowBalloonTip(5000, langCharacter + h.Myself.Name, langDisableTinhNang, ToolTipIcon.Info);
                    return;
                }

                string item = YtoLicenseKind();
                bool yToPriceAllow = true; //cho phép treo or date quái
                int hasSlotGG = 0;
                int checkGGOnline = 0;
                // hasSlotGG is the number of slots the license holds for this kind. checkGGOnline
                // counts other accounts, matched by DatabaseID, already in the mode. Example: 2
                // slots and 2 others running gives 2 >= 2, so the request is denied; with 1 other
                // running it is allowed.
                hasSlotGG = frmLogin.SymeTia.Settings.Account.MyLicense.CountSlots(item); //đếm số slot gg đăng ký 
                checkGGOnline = CountMatchingAccounts(h, item); //đếm số gg đang treo or date quái
                if (checkGGOnline>= hasSlotGG)
                {
                    yToPriceAllow = false;
                }


                int dateCounting = 0;
                int numberSlotGG = hasSlotGG;
                // When the remote check is not active, the list of accounts is counted again here,
                // from the end, for accounts other than h with isYTO set. Reaching numberSlotGG
                // denies the request. With 0 slots and no other accounts the loop finds nothing,
                // but the earlier 0 >= 0 test has already denied it. An exception in the loop
                // keeps whatever yToPriceAllow held at that point.
                if (!GameHelper.IsRemoteCheckActive())
                {
                    try
                    {
                        for (int i = frmLogin.SymeTia.AllAutoAccounts.Count - 1; i >= 0; i--)
                        {
                            if (frmLogin.SymeTia.AllAutoAccounts[i].Myself.isYTO && frmLogin.SymeTia.AllAutoAccounts[i].Myself.DatabaseID != h.Myself.DatabaseID)
                            {
                                dateCounting++;
                                if (dateCounting >= numberSlotGG)
                                {
                                    yToPriceAllow = false;
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }



                // The denied path. It either refuses outright or offers a purchase and then counts
                // the slots again.
                if (!yToPriceAllow)
                {
                    // For language B with exactly one slot no purchase is offered. Both the mode
                    // and the scheduled flag are cleared and the slot-full tip is shown.
                    if (frmLogin.CompilingLanguage == LanguageCodeB() && hasSlotGG==1)
                    {
                        h.Myself.isYTO = false; //ko treo
                        h.MyFlag.DatLichFlag = false;
                        this.notifyIcon.ShowBalloonTip(5000, langCharacter + h.Myself.Name, YtoSlotFullTip(), ToolTipIcon.Info);
                        return;
                    }




                    // waitMsgBox stays true for as long as the purchase dialog runs and is lowered
                    // once it returns.
                    h.MyFlag.waitMsgBox = true;
                    bool flag = false;

                    // The base value is 2 for language A; any other language takes Price1HQuest
                    // from the account settings.
                    int periodOfTimeScan = 2;
                    if (frmLogin.CompilingLanguage != LanguageCodeA())
                    {
                        periodOfTimeScan = frmLogin.SymeTia.Settings.Account.Price1HQuest;
                    }

                    // The duration in seconds comes from the stored YTODuration setting, XORed
                    // with 2716 and then divided by 147 in integer arithmetic. It is then passed
                    // through ClampToRemainingTime with a label, 3600 and true.
                    TimeSpan timeSpan = TimeSpan.FromSeconds(ClampToRemainingTime((frmLogin.SymeTia.Settings.YTODuration ^ 2716) / 147, out flag, YtoDurationLabel(), 3600, true));
                    CalculateQuestCost(ref periodOfTimeScan, ref timeSpan, YtoCostLabel());

                    // After the dialog the licensed slots are counted again. Only a count now
                    // greater than the earlier checkGGOnline allows the mode. Example: 1 slot and
                    // 1 other running; buying one more gives 2 > 1, so it is allowed. The local
                    // loop count above is not repeated.
                    ShowBuyLicenseDialog(1, 0, item, false, h.MyFlag.DatLichFlag);
                    if (frmLogin.SymeTia.Settings.Account.MyLicense.CountSlots(item) > checkGGOnline)
                    {
                        yToPriceAllow = true;
                    }
                    h.MyFlag.waitMsgBox = false;
                }





                // The final refusal reverts isYTO and shows the no-slot tip. DatLichFlag is left
                // as it was on this path.
                if (!yToPriceAllow)
                {
                    h.Myself.isYTO = false;
                    this.notifyIcon.ShowBalloonTip(5000, langCharacter + h.Myself.Name, langYTONoGG, ToolTipIcon.Info);
                    return;
                }
                h.MyFlag.DatLichFlag = false;

                if (yToPriceAllow) //nếu có chổ chứa hoặc check xong có thời gian treo hoặc date mới bật auto
                {
                    // The result of ClearPhuBanFlags decides whether the mode stays on. The resets
                    // that follow clear path points, quest step, target, counters and movement
                    // flags and set status IDLE and AI mode NHIEMVU, so quest logic starts again
                    // from the beginning.
                    h.Myself.isYTO = ClearPhuBanFlags(h);
                    h.IsAIEnabled = true;
                    h.Myself.InMapPathPoints.Clear();
                    h.Myself.InPathPointIndex = 0;
                    h.Myself.indexPPcalc = true;
                    h.Myself.actionFlag = 0;
                    h.Myself.QuestStep = 0;
                    h.MyQuai.FirstAttackArray.Clear();
                    h.MyFlag.phubanFlag = 0;
                    h.Myself.NhiemVuQuaiID = -1;
                    h.MyFlag.dosomethingCounter = 0;
                    h.MyFlag.dosomethingFlag = 0;
                    h.MyFlag.YTOCounter = 0;
                    h.Myself.Status = BotBase.PlayerStatus.IDLE;
                    h.Settings.AIMode = BotBase.AIMode2.NHIEMVU;
                    h.Myself.MoveAcrossMap = false;
                    h.Myself.MoveLongTrigger = false;
                    h.Myself.IsLongMove = false;

                    // Action code 29 and the remaining arguments are passed to
                    // GameHelper.PostAction for this account before the start tip is shown.
                    GameHelper.PostAction(h, true, 29, -1, -1, 0);
                    this.notifyIcon.ShowBalloonTip(5000, langCharacter + h.Myself.Name, langYTOStart, ToolTipIcon.Info);
                    return;
                }
            }
            else
            {
                // Stopping issues a move to the character's own current position, truncated to
                // int. It then sets status IDLE and turns AI off.
                h.MoveTo((int)h.Myself.PosX, (int)h.Myself.PosY);
                h.Myself.Status = BotBase.PlayerStatus.IDLE;
                h.IsAIEnabled = false;
                this.notifyIcon.ShowBalloonTip(5000, langCharacter + h.Myself.Name, langYTOStop, ToolTipIcon.Info);
            }
        }
        /// <summary>
        /// Counts accounts other than the given one, matched by DatabaseID, whose state fits the
        /// license kind. The YTO kind needs isYTO, the quest kind needs IsQ1 or IsQ2, the CheDo
        /// kind needs IsCheDo, and the trader kind needs AI mode THUONGNHAN. An unrecognised kind
        /// gives 0. Example: A and B have isYTO and C does not; counting the YTO kind for B gives
        /// 1. On an exception the count reached so far is returned.
        /// </summary>
        public static int CountMatchingAccounts(QuestBot account, string kindOfTimeV2)
        {
            int result = 0;
            try
            {
                for (int i = 0; i < frmLogin.SymeTia.AllAutoAccounts.Count; i++)
                {
                    bool checkingOnlineGG = false;
                    //date quai
                    if (kindOfTimeV2 == YtoLicenseKind() && frmLogin.SymeTia.AllAutoAccounts[i].Myself.isYTO)
                    {
                        checkingOnlineGG = true;
                    }
                    //double, tiej phuot
                    if (kindOfTimeV2 == QuestLicenseKind() && (frmLogin.SymeTia.AllAutoAccounts[i].Myself.IsQ1 || frmLogin.SymeTia.AllAutoAccounts[i].Myself.IsQ2))
                    {
                        checkingOnlineGG = true;
                    }
                    //package
                    if (kindOfTimeV2 == CheDoLicenseKind() && frmLogin.SymeTia.AllAutoAccounts[i].Myself.IsCheDo)
                    {
                        checkingOnlineGG = true;
                    }
                    //auto thuong nhan
                    if (kindOfTimeV2 == TraderLicenseKind() && frmLogin.SymeTia.AllAutoAccounts[i].Settings.AIMode == BotBase.AIMode2.THUONGNHAN)
                    {
                        checkingOnlineGG = true;
                    }



                    if (((frmLogin.SymeTia.AllAutoAccounts[i] != null && frmLogin.SymeTia.AllAutoAccounts[i].Myself != null) && checkingOnlineGG) && frmLogin.SymeTia.AllAutoAccounts[i].Myself.DatabaseID != account.Myself.DatabaseID)
                    {
                        result++;
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                return result;
            }
        }

        private void OnHotKeyClick(object sender, EventArgs e)
        {
            TriggerHotKeyThread();
        }

        /// <summary>
        /// Ignores calls that arrive within 3000 ms of the last accepted one. The stamp is shared
        /// on frmLogin and is updated before the thread starts, so rapid repeat clicks open the
        /// hotkey form only once. The form is opened on a new thread started here.
        /// </summary>
        public static void TriggerHotKeyThread()
        {
            if ((frmLogin.GlobalTimer.ElapsedMilliseconds - frmLogin.HotKeyClickStamp) < 3000)
            {
                return;
            }
            frmLogin.HotKeyClickStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
            new Thread(new ThreadStart(BackgroundRunner.Instance.OpenHotKeyForm)).Start();
        }

        private void ShowProfileForm(object sender, EventArgs e)
        {
            // A single frmGLogin is created on first use and kept on frmLogin, and later clicks
            // show that same instance.
            if (frmLogin.formProfile == null)
            {
                frmLogin.formProfile = new frmGLogin();
            }
            frmLogin.formProfile.Show();
        }

        private void Q12CompletedChanged(object sender, EventArgs e)
        {
            ComboBox item = sender as ComboBox;
            if (item.Focused)
            {
                // Only a change made while the combo is focused is taken. A selection equal to
                // BlankText() is ignored, so the placeholder never overwrites cboQ12Xong.
                string text = item.SelectedItem.ToString();
                if (text != BlankText() && frmLogin.SymeTia.CurrentAuto != null)
                {
                    frmLogin.SymeTia.CurrentAuto.Settings.cboQ12Xong = text;
                }
            }
        }

        /// <summary>
        /// Resets path progress for the current account, but only when the quest tab is available.
        /// Unlike starting the YTO mode, it sets QuestStep to 1 rather than 0 and leaves AI mode
        /// and status unchanged.
        /// </summary>
        private void ResetCurrentPath(object sender, EventArgs e)
        {
            if (frmLogin.SymeTia.CurrentAuto != null)
            {
                QuestBot account = frmLogin.SymeTia.CurrentAuto;
                if (SessionManager.CanUseNhiemVuTab())
                {
                    account.Myself.QuestStep = 1;
                    account.Myself.InMapPathPoints.Clear();
                    account.Myself.InPathPointIndex = 0;
                    account.Myself.indexPPcalc = true;
                    account.MyFlag.phubanFlag = 0;
                }
            }
        }

        private void OpenItemList2(object sender, EventArgs e)
        {
            if (frmLogin.SymeTia.CurrentAuto != null)
            {
                // A new frmItemList in dialog mode 7 is created on every click and is bound to the
                // current account.
                frmItemList iForm = new frmItemList();
                iForm.DialogMode = 7;
                iForm.account = frmLogin.SymeTia.CurrentAuto;
                iForm.Show();
            }
        }

        /// <summary>
        /// The four batch handlers set optLoginCungLuc to 1, 2, 4 or 99 respectively.
        /// </summary>
        private void SetLoginBatch1(object sender, EventArgs e)
        {
            frmLogin.SymeTia.Settings.optLoginCungLuc = 1;
        }

        private void SetLoginBatch2(object sender, EventArgs e)
        {
            frmLogin.SymeTia.Settings.optLoginCungLuc = 2;
        }



        private void SetLoginBatch4(object sender, EventArgs e)
        {
            frmLogin.SymeTia.Settings.optLoginCungLuc = 4;
            
        }

        private void SetLoginBatch99(object sender, EventArgs e)
        {
            frmLogin.SymeTia.Settings.optLoginCungLuc = 99;
        }

        private void ChoPartyChanged(object sender, EventArgs e)
        {
            CheckBox cbox = sender as CheckBox;
            if (frmLogin.SymeTia.CurrentAuto != null && cbox.Focused)
            {
                frmLogin.SymeTia.CurrentAuto.Settings.cboxChoParty = cbox.Checked;
            }
        }

        private void OnEmptyClickOne(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Keeps the profile entries of the auto-login menu in step with ListLoginProfile. The
        /// first two drop-down items are fixed (startIndex 2), and no more than 20 profiles are
        /// shown. Entries are matched on the caption Username, separator, Server. Example: 3
        /// entries and 5 profiles means the 2 missing captions are appended; with 25 profiles the
        /// target is 20.
        /// </summary>
        private void RefreshLoginProfileMenu(object sender, EventArgs e)
        {
            ToolStripMenuItem tsItemParent = tựĐăngNhậpToolStripMenuItem;
            int startIndex = 2;
            int existingListCount = tsItemParent.DropDownItems.Count - startIndex;
            int profileShowCount = Math.Min(20, frmLogin.SymeTia.Settings.ListLoginProfile.Count);
            // Fewer entries than profiles to show: for each of the first profileShowCount profiles
            // whose caption has no entry yet, an entry is appended. Its Tag equals the caption,
            // its Name uses the other separator, and its click opens LoginProfileMenuClick.
            if (existingListCount < profileShowCount)
            {
                for (int i = 0; i < profileShowCount; i++)
                {
                    LoginProfile profile = frmLogin.SymeTia.Settings.ListLoginProfile[i];
                    try
                    {
                        bool isBlank = true;
                        if (tsItemParent.DropDownItems.Count > startIndex)
                        {
                            for (int j = startIndex; j < tsItemParent.DropDownItems.Count; j++)
                            {
                                if (tsItemParent.DropDownItems[j].Text == (profile.Username + ProfileSeparator() + profile.Server))
                                {
                                    isBlank = false;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            isBlank = true;
                        }
                        if (isBlank)
                        {
                            ToolStripMenuItem newTs = new ToolStripMenuItem();
                            newTs.Text = profile.Username;
                            newTs.Text = profile.Username + ProfileSeparator() + profile.Server;
                            newTs.Tag = newTs.Text;
                            newTs.Name = profile.Username + ProfileNameSeparator() + profile.Server;
                            newTs.Click += this.LoginProfileMenuClick;
                            tsItemParent.DropDownItems.Add(newTs);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            // More entries than profiles to show: walking backwards keeps RemoveAt indices valid.
            // An entry is removed only when no profile in the whole list, not just the first 20,
            // has its caption, so entries for profiles beyond the twentieth stay.
            if (existingListCount > profileShowCount)
            {
                try
                {
                    for (int i = tsItemParent.DropDownItems.Count - 1; i >= startIndex; i--)
                    {
                        ToolStripItem ts = tsItemParent.DropDownItems[i];
                        bool isBlank = true;
                        foreach (LoginProfile profile in frmLogin.SymeTia.Settings.ListLoginProfile)
                        {
                            if (ts.Text == (profile.Username + ProfileSeparator() + profile.Server))
                            {
                                isBlank = false;
                                break;
                            }
                        }
                        if (isBlank)
                        {
                            tsItemParent.DropDownItems.RemoveAt(i);
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            // Equal counts with a non-empty list: entries are rewritten in place by position, so
            // the order in the menu follows the order of ListLoginProfile.
            if (existingListCount == profileShowCount && frmLogin.SymeTia.Settings.ListLoginProfile.Count > 0)
            {
                for (int i = 0; i < profileShowCount; i++)
                {
                    int itemIndex = i + startIndex;
                    LoginProfile profile = frmLogin.SymeTia.Settings.ListLoginProfile[i];
                    tsItemParent.DropDownItems[itemIndex].Text = profile.Username + ProfileSeparator() + profile.Server;
                    tsItemParent.DropDownItems[itemIndex].Tag = tsItemParent.DropDownItems[itemIndex].Text;
                    tsItemParent.DropDownItems[itemIndex].Name = profile.Username + ProfileNameSeparator() + profile.Server;
                }
            }
        }

        /// <summary>
        /// Requires the utilities tab, otherwise shows the pro-only message. The caption is matched
        /// against the first profile that is neither handled nor pending. Publishers other than the
        /// two known kinds also need the three server lists to be non-empty. The matching thread is
        /// started on first use, then the profile is queued with -1. Only the first match is acted
        /// on.
        /// </summary>
        private void LoginProfileMenuClick(object sender, EventArgs e)
        {
            if (!SessionManager.CanUseTienIchTab())
            {
                MessageBox.Show(langProOnly);
                return;
            }
            ToolStripMenuItem senderItem;
            if ((senderItem = sender as ToolStripMenuItem) == null || frmLogin.SymeTia.Settings.ListLoginProfile.Count <= 0)
            {
                return;
            }
            // The caption is split on the profile separator and both parts are trimmed to get
            // username and server.
            string[] textParts = senderItem.Text.Split(new string[]
            {
                    ProfileSeparator()
            }, StringSplitOptions.None);
            textParts[0] = textParts[0].Trim();
            textParts[1] = textParts[1].Trim();
            try
            {
                for (int i = 0; i < frmLogin.SymeTia.Settings.ListLoginProfile.Count; i++)
                {
                    LoginProfile profile = frmLogin.SymeTia.Settings.ListLoginProfile[i];
                    if (!profile.IsHandled && !profile.NeedHandle && profile.Username == textParts[0] && profile.Server == textParts[1])
                    {
                        bool isOK = true;
                        string serverKind = profile.NPH;
                        if (serverKind != PublisherKindA() && serverKind != PublisherKindB())
                        {
                            if (frmLogin.VNGServers.Count == 0 || frmLogin.TKServers.Count == 0 || frmLogin.TKMinorServers.Count == 0)
                            {
                                isOK = false;
                            }
                        }
                        if (isOK)
                        {
                            if (frmGLogin.MatchingThread == null)
                            {
                                frmGLogin.StartMatchingThread();
                            }
                            frmGLogin.QueueLogin(profile, -1);
                        }
                        else
                        {
                            MessageBox.Show(langGLoginEmpty, ErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void LocDuocChanged(object sender, EventArgs e)
        {
            ComboBox item = sender as ComboBox;
            // Copies the typed herb choice only while the combo is focused and its text is not the
            // blank value.
            if (frmLogin.SymeTia.CurrentAuto != null && item.Text != BlankText() && item.Focused && item.Text != BlankText())
            {
                frmLogin.SymeTia.CurrentAuto.Settings.cboLocDuoc = item.Text;
            }
        }

        private void OnEmptyClickTwo(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The numeric box is the use delay in seconds. A new name is added only when one is
        /// selected, with a value of at least 1.
        /// </summary>
        private void UpdateItemToUse(object sender, EventArgs e)
        {
            
            if (frmLogin.SymeTia.CurrentAuto == null)
            {
                return;
            }

            // The numeric box value is truncated to int and also serves as the remove signal: 0
            // deletes an existing entry, and a negative value changes nothing.
            int iCount = (int)numItemUse.Value;
            string iName = cboItemUse.SelectedItem as string;
            bool isAdd = true;
            bool isEdit = false;
            int idx = -1;
            int i = -1;
            try
            {
                // Finds the index of the first entry whose Name equals the selected name. A null
                // selection matches only an entry with a null Name.
                foreach (ItemToUse item in frmLogin.SymeTia.CurrentAuto.Settings.ListItemToUse)
                {
                    i++;
                    if (item.Name == iName)
                    {
                        isAdd = false;
                        isEdit = true;
                        idx = i;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Example: "X" absent with value 3 adds X with a 3-second delay; "X" absent with value
            // 0 adds nothing; "X" present with value 0 removes it.
            if (isAdd && !isEdit)
            {
                if (iCount >= 1 && iName != null)
                {
                    try
                    {
                        ItemToUse newIP = new ItemToUse();
                        newIP.Name = iName;
                        newIP.DelaySeconds = (int)numItemUse.Value;
                        frmLogin.SymeTia.CurrentAuto.Settings.ListItemToUse.AddItem(newIP);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            else
            {
                if (isEdit && (idx >= 0))
                {
                    try
                    {
                        if (iCount > 0)
                        {
                            frmLogin.SymeTia.CurrentAuto.Settings.ListItemToUse[idx].DelaySeconds = iCount;
                        }
                        else if (iCount == 0)
                        {
                            frmLogin.SymeTia.CurrentAuto.Settings.ListItemToUse.RemoveAt(idx);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    // Only the edit path notifies the account with the updated list, through
                    // OnActionLeftClicked. The combo list is refreshed on every path.
                    frmLogin.SymeTia.CurrentAuto.OnActionLeftClicked(frmLogin.SymeTia.CurrentAuto.Settings.ListItemToUse, null);
                }
            }
            RefreshUseItemList();
        }

        private void OnItemListMouseDown(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Removes the entry named by the first selected row. The scan runs from the end, so if
        /// names repeat, the last matching entry is removed, and then the account is notified
        /// through OnActionLeftRepeatClicked. The list view is refreshed even when nothing matched.
        /// </summary>
        private void RemoveItemToUseOnClick(object sender, MouseEventArgs e)
        {
            ListView item = sender as ListView;
            if (item.SelectedItems.Count > 0)
            {
                ListViewItem selectedItem = item.SelectedItems[0];
                if (frmLogin.SymeTia.CurrentAuto != null && !string.IsNullOrEmpty(selectedItem.Text))
                {
                    try
                    {
                        for (int i = frmLogin.SymeTia.CurrentAuto.Settings.ListItemToUse.Count - 1; i >= 0; i--)
                        {
                            if (frmLogin.SymeTia.CurrentAuto.Settings.ListItemToUse[i].Name == selectedItem.Text)
                            {
                                frmLogin.SymeTia.CurrentAuto.Settings.ListItemToUse.RemoveAt(i);
                                frmLogin.SymeTia.CurrentAuto.OnActionLeftRepeatClicked(frmLogin.SymeTia.CurrentAuto.Settings.ListItemToUse, null);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            RefreshUseItemList();
        }

        private void LoadInventoryItemsCombo(object sender, EventArgs e)
        {
            if (frmLogin.SymeTia.CurrentAuto == null)
            {
                return;
            }
            QuestBot account = frmLogin.SymeTia.CurrentAuto;
            List<string> flist = new List<string>();
            // Reads the first 30 inventory slots, so AllItems must hold at least 30 entries. It
            // keeps each non-blank name with a count above 0 once, in slot order. The combo's
            // items are then replaced wholesale.
            for (int j = 0; j < 30; j++)
            {
                if (account.MyInventory.AllItems[j].ItemName != BlankText() && account.MyInventory.AllItems[j].ItemCount > 0 && !flist.Contains(account.MyInventory.AllItems[j].ItemName))
                {
                    flist.Add(account.MyInventory.AllItems[j].ItemName);
                }
            }
            string[] iNames = flist.ToArray();
            cboItemUse.Items.Clear();
            cboItemUse.Items.AddRange(iNames);
        }

        private void NmPriorityChanged(object sender, EventArgs e)
        {
            CheckBox cbox = sender as CheckBox;
            if (frmLogin.SymeTia.CurrentAuto != null && cbox.Focused)
            {
                frmLogin.SymeTia.CurrentAuto.Settings.cboxNMUutienboc = cbox.Checked;
            }
        }

        /// <summary>
        /// The three mode handlers pass 0, 1 and 2 to SwitchMode.
        /// </summary>
        private void OnModeZeroClick(object sender, EventArgs e)
        {
            SwitchMode(0);
        }

        private void OnModeOneClick(object sender, EventArgs e)
        {
            SwitchMode(1);
        }

        private void OnModeTwoClick(object sender, EventArgs e)
        {
            SwitchMode(2);
        }

        private void MarkProfiles3Click(object sender, EventArgs e)
        {
            MarkProfilesForHandling(3);
        }

        /// <summary>
        /// Marks profiles that are neither handled nor pending as NeedHandle, in list order,
        /// stopping once MyFeature have been marked. Example: with 3 and profiles [handled, free,
        /// free, pending, free], the entries at indices 1, 2 and 4 are marked. With 99, every free
        /// profile is marked when fewer than 99 exist. Any new mark also raises HasActiveProfile.
        /// </summary>
        private static void MarkProfilesForHandling(int MyFeature)
        {
            if (frmLogin.SymeTia.Settings.ListLoginProfile.Count <= 0)
            {
                return;
            }
            int newProfileCount = 0;
            for (int i = 0; i < frmLogin.SymeTia.Settings.ListLoginProfile.Count; i++)
            {
                LoginProfile myProfile = frmLogin.SymeTia.Settings.ListLoginProfile[i];
                if (!myProfile.IsHandled && !myProfile.NeedHandle)
                {
                    myProfile.NeedHandle = true;
                    newProfileCount++;
                    try
                    {
                        if (!frmLogin.SymeTia.HasActiveProfile)
                        {
                            frmLogin.SymeTia.HasActiveProfile = true;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                if (newProfileCount == MyFeature)
                    break;
            }
        }

        private void OnEmptyClickThree(object sender, EventArgs e)
        {
            
        }

        private void MarkProfiles6Click(object sender, EventArgs e)
        {
            MarkProfilesForHandling(6);
        }

        private void MarkProfiles9Click(object sender, EventArgs e)
        {
            MarkProfilesForHandling(9);
        }

        private void MarkProfiles99Click(object sender, EventArgs e)
        {
           MarkProfilesForHandling(99);
        }

        /// <summary>
        /// Expands or collapses the buy-item group. It is 205 pixels high when expanded and 19 when
        /// collapsed, and its inner controls are shown only while expanded. The expanded state is
        /// stored on the current account's Myself, so each account keeps its own state.
        /// </summary>
        private void ToggleBuyItemGroup(object sender, EventArgs e)
        {
            if (frmLogin.SymeTia.CurrentAuto != null && frmLogin.SymeTia.CurrentAuto.Myself != null)
            {
                if (!frmLogin.SymeTia.CurrentAuto.Myself.groupMuaDoExpanded)
                {
                    groupMuaDo.Height = 205;
                    frmLogin.SymeTia.CurrentAuto.Myself.groupMuaDoExpanded = !frmLogin.SymeTia.CurrentAuto.Myself.groupMuaDoExpanded;
                }
                else if (frmLogin.SymeTia.CurrentAuto.Myself.groupMuaDoExpanded)
                {
                    groupMuaDo.Height = 19;
                    frmLogin.SymeTia.CurrentAuto.Myself.groupMuaDoExpanded = !frmLogin.SymeTia.CurrentAuto.Myself.groupMuaDoExpanded;
                }
                cboItemMua.Visible = frmLogin.SymeTia.CurrentAuto.Myself.groupMuaDoExpanded;
                numItemMua.Visible = frmLogin.SymeTia.CurrentAuto.Myself.groupMuaDoExpanded;
                btnItemMuaThem.Visible = frmLogin.SymeTia.CurrentAuto.Myself.groupMuaDoExpanded;
                if (frmLogin.SymeTia.CurrentAuto.Myself.groupMuaDoExpanded)
                {
                    btnMuaDoExpand.Image = SymeTia_Auto_None.Properties.Resources.collapse;
                }
                else
                {
                    btnMuaDoExpand.Image = SymeTia_Auto_None.Properties.Resources.expand;
                }
            }
        }

        /// <summary>
        /// The same toggle for the use-item group, with the same 205 and 19 heights, storing its
        /// state in groupUseItemExpanded.
        /// </summary>
        private void ToggleUseItemGroup(object sender, EventArgs e)
        {
            if (frmLogin.SymeTia.CurrentAuto != null && frmLogin.SymeTia.CurrentAuto.Myself != null)
            {
                if (!frmLogin.SymeTia.CurrentAuto.Myself.groupUseItemExpanded)
                {
                    groupItemUse.Height = 205;
                    frmLogin.SymeTia.CurrentAuto.Myself.groupUseItemExpanded = !frmLogin.SymeTia.CurrentAuto.Myself.groupUseItemExpanded;
                }
                else if (frmLogin.SymeTia.CurrentAuto.Myself.groupUseItemExpanded)
                {
                    groupItemUse.Height = 19;
                    frmLogin.SymeTia.CurrentAuto.Myself.groupUseItemExpanded = !frmLogin.SymeTia.CurrentAuto.Myself.groupUseItemExpanded;
                }
                
                cboItemUse.Visible = frmLogin.SymeTia.CurrentAuto.Myself.groupUseItemExpanded;
                numItemUse.Visible = frmLogin.SymeTia.CurrentAuto.Myself.groupUseItemExpanded;
                btnItemUse.Visible = frmLogin.SymeTia.CurrentAuto.Myself.groupUseItemExpanded;
                if (frmLogin.SymeTia.CurrentAuto.Myself.groupUseItemExpanded)
                {
                    btnItemUseExpand.Image = SymeTia_Auto_None.Properties.Resources.collapse;
                }
                else
                {
                    btnItemUseExpand.Image = SymeTia_Auto_None.Properties.Resources.expand;
                }
            }
        }

        private void OnEmptyClickFour(object sender, EventArgs e)
        {

        }

        private void ToggleNoSkillLag(object sender, EventArgs e)
        {
            // The setting receives the negation of the current check, and then the check itself
            // flips, so both end up holding the same new value.
            frmLogin.SymeTia.Settings.optNoSkillLag = !chốngLagKhiĐánhSkillToolStripMenuItem.Checked;
            chốngLagKhiĐánhSkillToolStripMenuItem.Checked = !chốngLagKhiĐánhSkillToolStripMenuItem.Checked;
        }

        private void YtoRenewChanged(object sender, EventArgs e)
        {
            CheckBox cbox = sender as CheckBox;
            if (cbox.Focused)
            {
                // This renew option is a global setting, not per account, and is written only
                // while the checkbox is focused.
                frmLogin.SymeTia.Settings.cboxYTOGiaHan = cbox.Checked;
            }
        }

        private void RequestYtoType1(object sender, EventArgs e)
        {
            // Both YTO request handlers open the same purchase dialog for the YTO kind, with 1 or
            // 3 as the first argument and true as the fourth.
            ShowBuyLicenseDialog(1, 0, YtoLicenseKind(), true, false);
        }

        private void RequestYtoType3(object sender, EventArgs e)
        {
            ShowBuyLicenseDialog(3, 0, YtoLicenseKind(), true, false);
        }
        private void StartAutoByLanguage(object sender, EventArgs e)
        {
            // Language A goes to the license purchase window; every other language gets the
            // hour-purchase prompt. StartAutoFromButton below follows the same rule.
            if (frmLogin.CompilingLanguage == LanguageCodeA())
            {
                ShowBuyLicense(true);
                return;
            }
            
            ShowBuyHourPrompt();
        }

        /// <summary>
        /// The YTO group toggle uses heights of 49 expanded and 19 collapsed, and shows its three
        /// buttons only while expanded.
        /// </summary>
        private void ToggleYtoGroup(object sender, EventArgs e)
        {
            if (frmLogin.SymeTia.CurrentAuto != null && frmLogin.SymeTia.CurrentAuto.Myself != null)
            {
                if (!frmLogin.SymeTia.CurrentAuto.Myself.YTOGroupExpanded)
                {
                    groupYTO.Height = 49;
                    frmLogin.SymeTia.CurrentAuto.Myself.YTOGroupExpanded = !frmLogin.SymeTia.CurrentAuto.Myself.YTOGroupExpanded;

                }
                else if (frmLogin.SymeTia.CurrentAuto.Myself.YTOGroupExpanded)
                {
                    groupYTO.Height = 19;
                    frmLogin.SymeTia.CurrentAuto.Myself.YTOGroupExpanded = !frmLogin.SymeTia.CurrentAuto.Myself.YTOGroupExpanded;

                }

                btnYTO1h.Visible = frmLogin.SymeTia.CurrentAuto.Myself.YTOGroupExpanded;
                btnYTO3h.Visible = frmLogin.SymeTia.CurrentAuto.Myself.YTOGroupExpanded;
                btnDiCanTro.Visible = frmLogin.SymeTia.CurrentAuto.Myself.YTOGroupExpanded;
                if (frmLogin.SymeTia.CurrentAuto.Myself.YTOGroupExpanded)
                {
                    btnYTOExtend.Image = SymeTia_Auto_None.Properties.Resources.collapse;
                }
                else
                {
                    btnYTOExtend.Image = SymeTia_Auto_None.Properties.Resources.expand;
                }
            }
        }

        private void OpenExternalHelp(object sender, EventArgs e)
        {
            // Starts the help program named by HelpFileName with HelpArguments. Its working
            // directory is the application's base directory, so relative paths resolve there.
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = HelpFileName();
            psi.Arguments = HelpArguments();
            psi.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;

            System.Diagnostics.Process.Start(psi);
        }

        private void ToggleFastTargetChange(object sender, EventArgs e)
        {
            // Uses the same negate-then-flip pattern as the skill-lag toggle to keep the setting
            // and the check in step.
            frmLogin.SymeTia.Settings.optChangeTargetFast = !đổiMụcTiêuNhanhToolStripMenuItem.Checked;
            đổiMụcTiêuNhanhToolStripMenuItem.Checked = !đổiMụcTiêuNhanhToolStripMenuItem.Checked;
        }

        /// <summary>
        /// Copies global settings into the menu check marks. The three per-account items are
        /// updated only when an account is selected; otherwise they keep their last state.
        /// TimeGiaiDoHoa is in milliseconds and is divided by 60000 in integer arithmetic, so
        /// 150000 shows as 2 minutes.
        /// </summary>
        private void SyncMenuCheckStates(object sender, EventArgs e)
        {
            dùngKinhMạchNghịchHànhToolStripMenuItem.Checked = frmLogin.SymeTia.Settings.optKinhMachNghichHanh;
            phụBảnKéoĐộiToolStripMenuItem.Checked = frmLogin.SymeTia.Settings.optPhuBanKeoDoi;
            chốngLagKhiĐánhSkillToolStripMenuItem.Checked = frmLogin.SymeTia.Settings.optNoSkillLag;
            đổiMụcTiêuNhanhToolStripMenuItem.Checked = frmLogin.SymeTia.Settings.optChangeTargetFast;
            sửDụngSkillF1ToolStripMenuItem.Checked = frmLogin.SymeTia.Settings.optSuDungF1;
            xếpSkillTheoTênToolStripMenuItem.Checked = frmLogin.SymeTia.Settings.optArrangeSkillByName;
            làmNhẹAutotăngDelayToolStripMenuItem.Checked = frmLogin.SymeTia.Settings.LamNheAuto;
            tựĐồngÝPhùTổĐộiToolStripMenuItem.Checked = frmLogin.SymeTia.Settings.DongYPhuDoi;
            tựKếtNốiLạiSau5sToolStripMenuItem.Checked = frmLogin.SymeTia.Settings.TuKetNoiLai;
            thoátGameKhiBịDis3pToolStripMenuItem.Checked = frmLogin.SymeTia.Settings.TuThoatGameDis;
            tựMuaCànKhônHồToolStripMenuItem.Checked = frmLogin.SymeTia.Settings.TuMuaCKH;
            tựBấmĐồngÝChuyểnCảnhToolStripMenuItem.Checked = frmLogin.SymeTia.Settings.TuDongYChuyenCanh;
            if (frmLogin.SymeTia.CurrentAuto != null)
            {
                báoChatMậtToolStripMenuItem.Checked = frmLogin.SymeTia.CurrentAuto.Settings.ChatAlert;
                fixLỗiCưỡngChếVNGToolStripMenuItem.Checked = frmLogin.SymeTia.CurrentAuto.Settings.FixLoiCuongChe;
                testGameToolStripMenuItem.Checked = frmLogin.SymeTia.CurrentAuto.Settings.menuTestGame;
            }
            int minutes = (int)(frmLogin.SymeTia.Settings.TimeGiaiDoHoa / 60000);
            timeẨnGameToolStripMenuItem.Text = langTimeAnGame + minutes + MinutesSuffix();
        }

        private void SyncTitleMenuCheck(object sender, EventArgs e)
        {
            ẩnHiệnDanhHiệuToolStripMenuItem.Checked = frmLogin.SymeTia.Settings.DanhHieuOnOff;
        }

        private void SyncGCafeMenuCheck(object sender, EventArgs e)
        {
            nhậnGameKhóGCafeToolStripMenuItem.Checked = frmLogin.SymeTia.Settings.optGCafe;
            bậttắtLogHướngDẫnToolStripMenuItem.Checked = frmLogin.SymeTia.Settings.TipHuongDan;
        }

        private void OnPkFormClick(object sender, EventArgs e)
        {
            ShowPkForm();
        }

       
        /// <summary>
        /// Ignores calls within 2000 ms of the last accepted one, using its own stamp. It creates
        /// one frmAutoPK on first use and points it at the current account on every accepted call,
        /// even while it is already open, and shows it only if it is hidden. Both PK click handlers
        /// come here.
        /// </summary>
        private static void ShowPkForm()
        {
            if ((frmLogin.GlobalTimer.ElapsedMilliseconds - frmLogin.PKFormStamp) < 2000)
            {
                return;
            }
            frmLogin.PKFormStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
            if (frmLogin.pkForm == null)
            {
                frmLogin.pkForm = new frmAutoPK();
            }
            frmLogin.pkForm.myAccount = frmLogin.SymeTia.CurrentAuto;
            if (!frmLogin.pkForm.Visible)
            {
                frmLogin.pkForm.Show();
            }
        }

        private void OnEmptyClickFive(object sender, EventArgs e)
        {
            
        }

        private void ShowSchedulerForm(object sender, EventArgs e)
        {
            // The scheduler form follows the same 2000 ms rule with its own stamp, has a single
            // lazily created instance, and is rebound to the current account on each call.
            if ((frmLogin.GlobalTimer.ElapsedMilliseconds - frmLogin.SchedulerStamp) < 2000)
            {
                return;
            }
            frmLogin.SchedulerStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
            if (frmLogin.schedulerForm == null)
            {
                frmLogin.schedulerForm = new SydeDex.Forms.frmScheduler();
            }
            frmLogin.schedulerForm.myAccount = frmLogin.SymeTia.CurrentAuto;
            if (!frmLogin.schedulerForm.Visible)
            {
                frmLogin.schedulerForm.Show();
            }
        }

        /// <summary>
        /// Unlike most handlers here this one has no focus check, so any change to the checkbox,
        /// including one made from code, reaches the current account's IsScheduled.
        /// </summary>
        public void ScheduledChanged(object sender, EventArgs e)
        {
            var checkbox = sender as CheckBox;

            if (frmLogin.SymeTia.CurrentAuto != null)
            {
                frmLogin.SymeTia.CurrentAuto.Myself.IsScheduled = checkbox.Checked;
            }
        }

        private void OnEmptyClickSix(object sender, EventArgs e)
        {
            
        }

        private void OnEmptyClickSeven(object sender, EventArgs e)
        {
        }

        private void OnEmptyClickEight(object sender, EventArgs e)
        {
        }

        private void OnPkFormOpenClick(object sender, EventArgs e)
        {
            ShowPkForm();
        }

        private void StartAutoFromButton(object sender, EventArgs e)
        {
            if (frmLogin.CompilingLanguage == LanguageCodeA())
            {
                ShowBuyLicense(true);
                return;
            }

            ShowBuyHourPrompt();
        }

        #endregion
    }
}

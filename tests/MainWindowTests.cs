using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using App;
using Automation;
using Localization;
using Native;
using SydeDex.Forms;
using SymeTia_Auto_None.Properties;
using Xunit;

namespace SydeDex.Tests
{
    /// <summary>
    /// The main window's jobs, driven through its own handlers as its controls call them.
    /// </summary>
    public class MainWindowTests : IDisposable
    {
        private readonly frmMain window;

        public MainWindowTests()
        {
            TestSetup.StartProgramState();
            SessionManager.ClearSession();
            frmLogin.cheDoForm = null;
            frmLogin.pkForm = null;
            frmLogin.schedulerForm = null;
            window = new frmMain();
            window.Show();
        }

        public void Dispose()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form != window)
                {
                    form.Dispose();
                }
            }
            window.Dispose();
            SessionManager.ClearSession();
        }

        private T Ctl<T>(string name)
        {
            return (T)typeof(frmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
        }

        private void Call(string handler, object sender = null, EventArgs e = null)
        {
            MethodInfo method = typeof(frmMain).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
            method.Invoke(window, method.GetParameters().Length == 0 ? null : new object[] { sender, e ?? EventArgs.Empty });
        }

        /// <summary>
        /// An account of a launched client, as MemoryReader.AttachClient makes one but without its
        /// AI thread, so that nothing runs beside the test.
        /// </summary>
        private static QuestBot NewAccount(string name, int databaseId)
        {
            GameClient client = GameClient.Launch();
            QuestBot auto = new QuestBot();
            auto.Target.ProcessID = client.ProcessId;
            auto.Myself.Name = name;
            auto.Myself.DatabaseID = databaseId;
            frmLogin.GAuto.AllAutoAccounts.Add(auto);
            return auto;
        }

        private void SelectRow(QuestBot auto)
        {
            ListView rows = Ctl<ListView>("lvAllAccounts");
            window.RefreshAccountList();
            rows.Focus();
            rows.Items.Cast<ListViewItem>().First(r => (int)r.Tag == auto.Target.ProcessID).Selected = true;
        }

        private static string LastBalloon()
        {
            Form balloon = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == "BalloonWindow");
            return balloon == null ? null : balloon.Text;
        }

        [Fact]
        public void GroupsExpandAndCollapseWithTheirHeightsControlsAndImages()
        {
            QuestBot auto = NewAccount("a", 1);
            frmLogin.GAuto.CurrentAuto = auto;
            var groups = new[]
            {
                new { Handler = "OnTreasureGroupToggleClick", Group = "groupBaoRuong", Button = "btnBaoRuongExpand", Height = 62, Inner = new[] { "cboBaoRuongMap", "label34" } },
                new { Handler = "OnQsmGroupToggleClick", Group = "groupQSM", Button = "btnPHLMExpand", Height = 60, Inner = new string[0] },
                new { Handler = "ToggleBuyItemGroup", Group = "groupMuaDo", Button = "btnMuaDoExpand", Height = 205, Inner = new[] { "cboItemMua", "numItemMua", "btnItemMuaThem" } },
                new { Handler = "ToggleUseItemGroup", Group = "groupItemUse", Button = "btnItemUseExpand", Height = 205, Inner = new[] { "cboItemUse", "numItemUse", "btnItemUse" } },
                new { Handler = "ToggleYtoGroup", Group = "groupYTO", Button = "btnYTOExtend", Height = 49, Inner = new[] { "btnYTO1h", "btnYTO3h", "btnDiCanTro" } },
            };
            foreach (var g in groups)
            {
                for (int click = 1; click <= 2; click++)
                {
                    Call(g.Handler);
                    bool expanded = click == 1;
                    Assert.Equal(expanded ? g.Height : 19, Ctl<GroupBox>(g.Group).Height);
                    Assert.Same(expanded ? Resources.collapse : Resources.expand, Ctl<Button>(g.Button).Image);
                    Assert.All(g.Inner, name => Assert.Equal(expanded, Ctl<Control>(name).Visible));
                }
            }
            // Each account keeps its own layout: another account shows its groups collapsed.
            Call("OnTreasureGroupToggleClick");
            Assert.True(auto.Myself.groupBaoRuongExpanded);
            SelectRow(NewAccount("b", 2));
            Assert.Equal(19, Ctl<GroupBox>("groupBaoRuong").Height);
            Assert.False(Ctl<ComboBox>("cboBaoRuongMap").Visible);
        }

        [Fact]
        public void MenuOptionsFlipTheirSettingAndCheckTogetherAndOpeningShowsTheSettings()
        {
            GlobalSettings s = frmLogin.GAuto.Settings;
            var options = new (string Handler, string Item, Func<bool> Setting)[]
            {
                ("OnReverseMeridianMenuClick", "dùngKinhMạchNghịchHànhToolStripMenuItem", () => s.optKinhMachNghichHanh),
                ("OnDungeonTeamMenuClick", "phụBảnKéoĐộiToolStripMenuItem", () => s.optPhuBanKeoDoi),
                ("OnUseF1SkillMenuClick", "sửDụngSkillF1ToolStripMenuItem", () => s.optSuDungF1),
                ("OnAcceptNewGameMenuClick", "nhậnGameMớiToolStripMenuItem", () => s.optAcceptNewGame),
                ("ToggleNoSkillLag", "chốngLagKhiĐánhSkillToolStripMenuItem", () => s.optNoSkillLag),
                ("ToggleFastTargetChange", "đổiMụcTiêuNhanhToolStripMenuItem", () => s.optChangeTargetFast),
            };
            foreach (var option in options)
            {
                ToolStripMenuItem item = Ctl<ToolStripMenuItem>(option.Item);
                Call(option.Handler);
                Assert.True(option.Setting());
                Assert.True(item.Checked);
                Call(option.Handler);
                Assert.False(option.Setting());
                Assert.False(item.Checked);
            }

            // Opening the menus shows the global settings and the current account's own ones.
            s.optKinhMachNghichHanh = true;
            s.optArrangeSkillByName = true;
            s.TuMuaCKH = true;
            s.DanhHieuOnOff = true;
            s.optGCafe = true;
            s.TipHuongDan = true;
            s.TimeGiaiDoHoa = 90000;
            QuestBot auto = NewAccount("a", 1);
            auto.Settings.ChatAlert = true;
            frmLogin.GAuto.CurrentAuto = auto;
            Call("SyncMenuCheckStates");
            Call("SyncTitleMenuCheck");
            Call("SyncGCafeMenuCheck");
            Assert.True(Ctl<ToolStripMenuItem>("dùngKinhMạchNghịchHànhToolStripMenuItem").Checked);
            Assert.True(Ctl<ToolStripMenuItem>("xếpSkillTheoTênToolStripMenuItem").Checked);
            Assert.True(Ctl<ToolStripMenuItem>("tựMuaCànKhônHồToolStripMenuItem").Checked);
            Assert.False(Ctl<ToolStripMenuItem>("tựKếtNốiLạiSau5sToolStripMenuItem").Checked);
            Assert.True(Ctl<ToolStripMenuItem>("báoChatMậtToolStripMenuItem").Checked);
            Assert.False(Ctl<ToolStripMenuItem>("testGameToolStripMenuItem").Checked);
            Assert.True(Ctl<ToolStripMenuItem>("ẩnHiệnDanhHiệuToolStripMenuItem").Checked);
            Assert.True(Ctl<ToolStripMenuItem>("nhậnGameKhóGCafeToolStripMenuItem").Checked);
            Assert.True(Ctl<ToolStripMenuItem>("bậttắtLogHướngDẫnToolStripMenuItem").Checked);
            // 90000 ms is shown as whole minutes: 1.
            Assert.Equal(frmMain.langTimeAnGame + 1 + StringTable.MinutesSuffix(), Ctl<ToolStripMenuItem>("timeẨnGameToolStripMenuItem").Text);
        }

        [Fact]
        public void UseItemListAddsChangesRemovesAndListsEachUsableItemOnce()
        {
            QuestBot auto = NewAccount("a", 1);
            frmLogin.GAuto.CurrentAuto = auto;
            string[] names = { "hp", "mp", "hp", "empty", "" };
            int[] counts = { 5, 2, 1, 0, 3 };
            for (int i = 0; i < names.Length; i++)
            {
                auto.MyInventory.AllItems[i].ItemName = names[i];
                auto.MyInventory.AllItems[i].ItemCount = counts[i];
            }
            // Past the first 30 slots nothing is listed.
            auto.MyInventory.AllItems[30].ItemName = "material";
            auto.MyInventory.AllItems[30].ItemCount = 4;
            ComboBox combo = Ctl<ComboBox>("cboItemUse");
            NumericUpDown delay = Ctl<NumericUpDown>("numItemUse");
            ListView rows = Ctl<ListView>("lvItemUse");
            delay.Minimum = -5;
            Call("LoadInventoryItemsCombo");
            Assert.Equal(new[] { "hp", "mp" }, combo.Items.Cast<string>());

            void Use(string name, int seconds)
            {
                combo.SelectedItem = name;
                delay.Value = seconds;
                Call("UpdateItemToUse");
            }
            string List() => string.Join(",", auto.Settings.ListItemToUse.Select(i => i.Name + i.DelaySeconds));
            string Rows() => string.Join(",", rows.Items.Cast<ListViewItem>().Select(r => r.Text + r.SubItems[1].Text));

            Use("mp", 0);
            Assert.Equal("", List());
            Use("hp", 3);
            Use("mp", 1);
            Assert.Equal("hp3,mp1", List());
            Assert.Equal("hp3,mp1", Rows());
            Use("hp", 7);
            Assert.Equal("hp7,mp1", List());
            Use("hp", -2);
            Assert.Equal("hp7,mp1", List());
            // The account is told of each change to an existing entry: it logs the list.
            Assert.EndsWith("a: hp 7, mp 1", GameHelper.LogLines.Last());
            Use("hp", 0);
            Assert.Equal("mp1", List());
            Assert.Equal("mp1", Rows());

            // Double-clicking a row removes it.
            rows.Items[0].Selected = true;
            typeof(frmMain).GetMethod("RemoveItemToUseOnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { rows, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) });
            Assert.Equal("", List());
            Assert.Empty(rows.Items);
            Assert.EndsWith("a: ", GameHelper.LogLines.Last());
        }

        [Fact]
        public void PerAccountSettingsAreWrittenOnlyFromTheFocusedControlAndSwitchingAccountsShowsWithoutWritingBack()
        {
            QuestBot a = NewAccount("a", 1);
            frmLogin.GAuto.CurrentAuto = a;
            var boxes = new (string Box, Func<bool> Setting)[]
            {
                ("cboxPetList", () => a.Settings.cboxPetList),
                ("cboxNhanHop", () => a.Settings.cboxNhanHop),
                ("cboxBRXaPhu", () => a.Settings.cboxBRXaPhu),
                ("cboxBRTLC", () => a.Settings.cboxBRTLC),
                ("cboxDongMon", () => a.Settings.cboxDongMon),
                ("cboxChatSavedMsg", () => a.Settings.cboxChatSavedMsg),
                ("cboxChoParty", () => a.Settings.cboxChoParty),
                ("cboxNMUutienboc", () => a.Settings.cboxNMUutienboc),
                ("cboxYTOGiaHan", () => frmLogin.GAuto.Settings.cboxYTOGiaHan),
            };
            foreach (var box in boxes)
            {
                CheckBox control = Ctl<CheckBox>(box.Box);
                control.Checked = true;
                Assert.False(box.Setting());
                control.Checked = false;
                Assert.True(control.Focus());
                control.Checked = true;
                Assert.True(box.Setting());
            }
            // Picking up treasure is saved only with paid time left; without it a balloon says so.
            CheckBox nhatHop = Ctl<CheckBox>("cboxNhatHop");
            nhatHop.Focus();
            nhatHop.Checked = true;
            Assert.False(a.Settings.cboxNhatHop);
            Assert.Equal(frmMain.langDisableTinhNang, LastBalloon());

            var coordinates = new (string Box, Func<int> Setting)[]
            {
                ("leftX", () => a.Settings.TKCLeftX),
                ("leftY", () => a.Settings.TKCLeftY),
                ("RightX", () => a.Settings.TKCRightX),
                ("RightY", () => a.Settings.TKCRightY),
            };
            foreach (var coordinate in coordinates)
            {
                TextBox control = Ctl<TextBox>(coordinate.Box);
                control.Text = "12";
                Assert.Equal(0, coordinate.Setting());
                control.Focus();
                control.Text = "40";
                Assert.Equal(40, coordinate.Setting());
                foreach (string ignored in new[] { "0", "-3", "abc" })
                {
                    control.Text = ignored;
                    Assert.Equal(40, coordinate.Setting());
                }
            }

            ComboBox q12 = Ctl<ComboBox>("cboQ12Xong");
            q12.SelectedIndex = 0;
            Assert.Null(a.Settings.cboQ12Xong);
            q12.Focus();
            q12.SelectedItem = StringTable.bmQ();
            Assert.Equal(StringTable.bmQ(), a.Settings.cboQ12Xong);
            ComboBox locDuoc = Ctl<ComboBox>("cboLocDuoc");
            locDuoc.Text = "x";
            Assert.Null(a.Settings.cboLocDuoc);
            locDuoc.Focus();
            locDuoc.Text = "y";
            Assert.Equal("y", a.Settings.cboLocDuoc);

            // Switching to another account shows its settings and writes nothing back to either.
            QuestBot b = NewAccount("b", 2);
            b.Settings.TKCLeftX = 7;
            b.Settings.cboxDongMon = false;
            b.Settings.cboQ12Xong = StringTable.bmS();
            b.Myself.IsQ1 = true;
            SelectRow(b);
            Assert.Same(b, frmLogin.GAuto.CurrentAuto);
            Assert.Equal("7", Ctl<TextBox>("leftX").Text);
            Assert.False(Ctl<CheckBox>("cboxDongMon").Checked);
            Assert.Equal(StringTable.bmS(), q12.SelectedItem);
            Assert.True(Ctl<CheckBox>("cboxIsQ1").Checked);
            Assert.Equal(40, a.Settings.TKCLeftX);
            Assert.True(a.Settings.cboxDongMon);
            Assert.Equal(StringTable.bmQ(), a.Settings.cboQ12Xong);
            Assert.Equal(7, b.Settings.TKCLeftX);
            Assert.Equal(0, b.Settings.TKCRightX);
            Assert.False(b.Settings.cboxChoParty);
            Assert.True(b.Myself.IsQ1);
            SelectRow(a);
            Assert.Equal("40", Ctl<TextBox>("leftX").Text);
            Assert.True(Ctl<CheckBox>("cboxDongMon").Checked);
        }

        [Fact]
        public void CheckingASkillRowSetsTheSkillAndTellsTheAccountThroughItsList()
        {
            QuestBot a = NewAccount("a", 1);
            frmLogin.GAuto.CurrentAuto = a;
            var lists = new (string View, NotifyingList<SkillEntry> Skills)[]
            {
                ("lvSkillPlay", a.Settings.SkillPlayList),
                ("lvSkillPK", a.Settings.SkillPKList),
                ("lvSkillBuff", a.Settings.SkillBuffList),
            };
            int id = 10;
            foreach (var list in lists)
            {
                list.Skills.Add(new SkillEntry { IsEnabled = true, SkillItem = new SkillInfo { ID = id, Name = "s" + id } });
                list.Skills.Add(new SkillEntry { IsEnabled = false, SkillItem = new SkillInfo { ID = id + 1, Name = "s" + (id + 1) } });
                a.MySkills.SkillBuffer.Add(new BufferedSkill { SkillID = id });
                id += 10;
            }
            SelectRow(a);
            foreach (var list in lists)
            {
                ListView view = Ctl<ListView>(list.View);
                Assert.Equal(new[] { "1. " + list.Skills[0].SkillItem.Name, "2. " + list.Skills[1].SkillItem.Name }, view.Items.Cast<ListViewItem>().Select(r => r.Text));
                Assert.Equal(new[] { true, false }, view.Items.Cast<ListViewItem>().Select(r => r.Checked));
                int skillId = list.Skills[0].SkillItem.ID;

                // Rows changed from code, with the list not focused, change nothing.
                Ctl<ListView>("lvAllAccounts").Focus();
                view.Items[1].Checked = true;
                Assert.False(list.Skills[1].IsEnabled);

                view.Focus();
                view.Items[0].Checked = false;
                Assert.False(list.Skills[0].IsEnabled);
                // The account drops the waiting cast of the skill switched off.
                Assert.DoesNotContain(a.MySkills.SkillBuffer, b => b.SkillID == skillId);
                view.Items[1].Checked = false;
                view.Items[1].Checked = true;
                Assert.True(list.Skills[1].IsEnabled);
            }
            Assert.Empty(a.MySkills.SkillBuffer);
        }

        [Fact]
        public void WindowsOpenBoundToTheCurrentAccountWithTheirDebounces()
        {
            QuestBot a = NewAccount("a", 1);
            QuestBot b = NewAccount("b", 2);
            frmLogin.GAuto.CurrentAuto = a;
            // Each item-list click opens a new window in its mode.
            Call("OnShowItemListClick");
            Call("OpenItemList2");
            List<frmItemList> lists = Application.OpenForms.OfType<frmItemList>().ToList();
            Assert.Equal(new[] { 6, 7 }, lists.Select(l => l.DialogMode));
            Assert.All(lists, l => Assert.Same(a, l.account));

            long now = frmLogin.GlobalTimer.ElapsedMilliseconds;
            frmLogin.CheDoStamp = now - 2000;
            frmLogin.PKFormStamp = now - 2000;
            frmLogin.SchedulerStamp = now - 2000;
            var reused = new (string Handler, Func<Form> Form, Func<QuestBot> Bound, Action Age)[]
            {
                ("OnCheDoClick", () => frmLogin.cheDoForm, () => frmLogin.cheDoForm.myAccount, () => frmLogin.CheDoStamp -= 2000),
                ("OnPkFormClick", () => frmLogin.pkForm, () => frmLogin.pkForm.myAccount, () => frmLogin.PKFormStamp -= 2000),
                ("ShowSchedulerForm", () => frmLogin.schedulerForm, () => frmLogin.schedulerForm.myAccount, () => frmLogin.SchedulerStamp -= 2000),
            };
            foreach (var w in reused)
            {
                frmLogin.GAuto.CurrentAuto = a;
                Call(w.Handler);
                Form form = w.Form();
                Assert.True(form.Visible);
                Assert.Same(a, w.Bound());
                // Within 2000 ms a second click is ignored.
                frmLogin.GAuto.CurrentAuto = b;
                Call(w.Handler);
                Assert.Same(a, w.Bound());
                // Closing only hides the window; later clicks reuse it, bound to the new account.
                form.Close();
                Assert.False(form.Visible);
                w.Age();
                Call(w.Handler);
                Assert.Same(form, w.Form());
                Assert.True(form.Visible);
                Assert.Same(b, w.Bound());
            }

            // The scheduler sets DatLichFlag on a due account that has scheduling on; without a
            // session the task itself stays off.
            frmScheduler scheduler = frmLogin.schedulerForm;
            b.Myself.IsScheduled = true;
            typeof(frmScheduler).GetField("dtpAt", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scheduler, new DateTimePicker { Value = DateTime.Now.AddMinutes(-1) });
            typeof(frmScheduler).GetMethod("OnAddClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(scheduler, new object[] { null, EventArgs.Empty });
            typeof(frmScheduler).GetMethod("OnTimerTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(scheduler, new object[] { null, EventArgs.Empty });
            Assert.True(b.MyFlag.DatLichFlag);
            Assert.False(b.Myself.isCauNguyen);

            // The hotkey window opens on its own thread, once within 3000 ms, bound to the current
            // account; its key sets HotkeyFlag.
            frmLogin.HotKeyClickStamp = frmLogin.GlobalTimer.ElapsedMilliseconds - 3000;
            Call("OnHotKeyClick");
            Call("OnHotKeyClick");
            frmHotKey hot = null;
            for (int i = 0; i < 100 && hot == null; i++)
            {
                Thread.Sleep(20);
                hot = Application.OpenForms.OfType<frmHotKey>().FirstOrDefault();
            }
            Assert.NotNull(hot);
            Assert.Same(b, hot.myAccount);
            typeof(frmHotKey).GetMethod("OnHotKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(hot, new object[] { hot, new KeyEventArgs(Keys.F1) });
            Assert.True(b.MyFlag.HotkeyFlag);
            Assert.False(b.Myself.IsQ1);
            Assert.Single(Application.OpenForms.OfType<frmHotKey>());
            hot.Invoke(new Action(hot.Close));
            for (int i = 0; i < 100 && Application.OpenForms.OfType<frmHotKey>().Any(); i++)
            {
                Thread.Sleep(20);
            }
            Assert.Empty(Application.OpenForms.OfType<frmHotKey>());

            // Help opens the page that ships next to the program.
            Assert.True(System.IO.File.Exists(StringTable.HelpFileName()));
        }

        [Fact]
        public void ChatRecordIsResetAndSent()
        {
            QuestBot a = NewAccount("a", 1);
            frmLogin.GAuto.CurrentAuto = a;
            GameClient client = GameClient.Find(a.Target.ProcessID);
            a.MyFlag.ChatRecorded = true;
            a.Myself.ChatRecordedMessage = "hello";
            Call("ExecuteCurrentAuto");
            ClientAction sent = Assert.Single(client.Actions);
            Assert.Equal(QuestBot.ActSendRecordChat, sent.Code);
            Assert.Equal(new object[] { "hello" }, sent.Args);
            // After a reset nothing is recorded, so nothing is sent until a new chat is recorded.
            Call("ResetChatRecord");
            Assert.False(a.MyFlag.ChatRecorded);
            Assert.Equal(StringTable.BlankText(), a.Myself.ChatRecordedMessage);
            Call("ExecuteCurrentAuto");
            Assert.Single(client.Actions);
        }

        [Fact]
        public void ClearHashCachesEmptiesTheCachesAndSaysSo()
        {
            frmLogin.HashDB.Add("h1");
            frmLogin.MyHashList.Add("h2");
            frmLogin.BlackListHash.Add("h3");
            frmLogin.GAuto.Settings.CharInfoBriefBases.Add("c");
            Call("ClearHashCaches");
            Assert.Empty(frmLogin.HashDB);
            Assert.Empty(frmLogin.MyHashList);
            Assert.Empty(frmLogin.BlackListHash);
            Assert.Empty(frmLogin.GAuto.Settings.CharInfoBriefBases);
            Assert.EndsWith(" " + frmMain.langHashFileDel, GameHelper.LogLines.Last());
        }
    }
}

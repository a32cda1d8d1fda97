/*
 * Drives frmMain through its non-public handlers and designer controls, found by reflection, the
 * way its controls would call them. The tests cover task switches, per-account settings, licence
 * checks, skill and item lists, menus, collapsible groups and child windows. The constructor
 * resets program state, aims purchases at the LicenceStandIn server, clears cached child forms and
 * shows a new window; Dispose closes every other open form, then the window, then the session.
 * Accounts get their process id from GameClient.Launch, so GameClient.Find exposes the actions
 * sent to each one. Settings are written only from the focused control, so tests focus a control
 * before changing it.
 */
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
using Newtonsoft.Json.Linq;
using SydeDex.Forms;
using SymeTia_Auto_None.Properties;
using Xunit;

namespace SydeDex.Tests
{
    /// <summary>
    /// The main window's jobs, driven through its own handlers as its controls call them.
    /// </summary>
    public class MainWindowTests : IClassFixture<LicenceStandIn>, IDisposable
    {
        /// <summary>
        /// Covers private and public, instance and static members, so reflection finds both
        /// handlers and designer fields whatever their access.
        /// </summary>
        private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        private readonly frmMain window;

        /// <summary>
        /// Runs before each test. The activate-then-clear handoff leaves the client aimed at the
        /// LicenceStandIn server, so any purchase a test answers with Yes is refused.
        /// </summary>
        public MainWindowTests(LicenceStandIn standIn)
        {
            TestSetup.StartProgramState();
            // Purchases go to the licence server's stand-in, which refuses them.
            SessionManager.ActivateSession(new JObject { ["ServerBaseUrl"] = standIn.Url }.ToString(), null);
            SessionManager.ClearSession();
            // The cached mode, PK and scheduler forms are cleared, so the window-reuse test starts
            // with none left by an earlier test.
            frmLogin.cheDoForm = null;
            frmLogin.pkForm = null;
            frmLogin.schedulerForm = null;
            window = new frmMain();
            // The window is shown so that Focus, selection and check events behave as they do when
            // a user drives it.
            window.Show();
        }

        public void Dispose()
        {
            // The list is copied with ToList before any form is disposed, because disposing
            // removes it from Application.OpenForms. Balloons and child windows go first, then the
            // main window.
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f != window).ToList())
            {
                form.Dispose();
            }
            window.Dispose();
            SessionManager.ClearSession();
        }

        private T Ctl<T>(string name)
        {
            // Reads a designer field of the window by name and casts it to T.
            return (T)typeof(frmMain).GetField(name, Any).GetValue(window);
        }

        private static void Run(object target, string method, params object[] args)
        {
            // Invokes a method of any access by name on the given object; the tests use it for the
            // window, the scheduler and the hotkey form.
            target.GetType().GetMethod(method, Any).Invoke(target, args);
        }

        private void Call(string handler)
        {
            // Invokes an event handler with a null sender and empty arguments, as a click would.
            Run(window, handler, null, EventArgs.Empty);
        }

        private void Click(string box)
        {
            // The box is focused before it is toggled, so the window treats the change as the
            // user's own and acts on it.
            CheckBox control = Ctl<CheckBox>(box);
            control.Focus();
            control.Checked = !control.Checked;
        }

        /// <summary>
        /// An account of a launched client, as MemoryReader.AttachClient makes one but without its
        /// AI thread, so that nothing runs beside the test: mid-quest, with the crafting skills in
        /// slots 1 and 2.
        /// </summary>
        private static QuestBot Account(string name, int databaseId)
        {
            QuestBot auto = new QuestBot();
            // The process id ties the account to a client record, which GameClient.Find returns
            // with the actions sent to it.
            auto.Target.ProcessID = GameClient.Launch(3).ProcessId;
            auto.Myself.Name = name;
            auto.Myself.DatabaseID = databaseId;
            auto.Myself.QuestStep = 7;
            auto.Myself.PosX = 20;
            auto.Myself.PosY = 30;
            auto.MySkills.AllSkills.AddRange(new[] { 0, 48, 47, 0 }.Select(id => new SkillInfo { ID = id }));
            frmLogin.GAuto.AllAutoAccounts.Add(auto);
            return auto;
        }

        private void SelectRow(QuestBot auto)
        {
            // The list is refreshed so newly added accounts have rows. Focusing it makes the
            // selection count as the user's, and the row is picked by its Tag, which holds the
            // process id.
            ListView rows = Ctl<ListView>("lvAllAccounts");
            window.RefreshAccountList();
            rows.Focus();
            rows.SelectedItems.Clear();
            rows.Items.Cast<ListViewItem>().First(r => (int)r.Tag == auto.Target.ProcessID).Selected = true;
        }

        private static string LastBalloon()
        {
            // Returns the text of the most recently opened BalloonWindow, which the tests compare
            // with the message they expect.
            return Application.OpenForms.Cast<Form>().Last(f => f.GetType().Name == "BalloonWindow").Text;
        }

        private static void StartSession(int slots)
        {
            // The free policy opens the quest and item tabs, while options it does not name keep
            // their defaults.
            SessionManager.ApplyLoginResponse(JObject.Parse("{ ok: true, username: 'u', session_id: 's', session_token: 't', free_policy: { AllowTabNhiemVu: true, AllowTabVatPham: true, RecheckIntervalSec: 3600 } }"), "hw");
            // One licence entry is added for each of the three kinds with the same slot count, so
            // every task that needs a licence has slots to start in.
            foreach (string kind in new[] { StringTable.QuestLicenseKind(), StringTable.YtoLicenseKind(), StringTable.CheDoLicenseKind() })
            {
                frmLogin.GAuto.Settings.Account.MyLicense.ListTinhNang.Add(new LicenseFeature { Key = kind, Slots = slots });
            }
        }

        /// <summary>
        /// Each entry gives the box name, a reader of the account's flag, and the balloon texts
        /// expected on start and on stop.
        /// </summary>
        private static readonly (string Box, Func<QuestBot, bool> On, string Start, string Stop)[] Tasks =
        {
            ("cboxCauNguyen", q => q.Myself.isCauNguyen, frmMain.langCauNguyenStart, frmMain.langCauNguyenStop),
            ("cboxIsDoatBaoRuong", q => q.Myself.isDoatBaoRuong, frmMain.langDBRStart, frmMain.langDBRStop),
            ("cboxIsQ1", q => q.Myself.IsQ1, frmMain.langQ12Start, frmMain.langQ1Stop),
            ("cboxIsYTO", q => q.Myself.isYTO, frmMain.langYTOStart, frmMain.langYTOStop),
            ("cboxIsCheDo", q => q.Myself.IsCheDo, frmMain.langCheDoStart, frmMain.langCheDoStop),
            // The routines' own task boxes tell start and stop by the box's hint.
            ("cboxIsTrungAc", q => q.Myself.IsTrungAc, frmMain.langAutoTrungAc, frmMain.langAutoTrungAc),
            ("cboxLuyenKim", q => q.Myself.IsLuyenKim, frmMain.langAutoLK, frmMain.langAutoLK),
            ("cboxIsXayDung", q => q.Myself.IsXayDung, frmMain.langAutoXD, frmMain.langAutoXD),
            ("cboxThuHoach", q => q.Myself.isThuHoach, StringTable.ThuHoachTip(), StringTable.ThuHoachTip()),
            ("cboxIsBachHoaDuyen", q => q.Myself.isBonHoa, StringTable.BachHoaDuyenTip(), StringTable.BachHoaDuyenTip()),
        };

        [Fact]
        public void WithoutASessionNoTaskSwitchChangesAnything()
        {
            QuestBot a = Account("a", 1);
            frmLogin.GAuto.CurrentAuto = a;
            foreach (var task in Tasks)
            {
                // Without a session, every click leaves the task off.
                Click(task.Box);
                Assert.False(task.On(a));
            }
            Click("cboxGiamDinh");
            Call("OnIdentifyAllClick");
            Call("OnForceQuestStepClick");
            Call("ResetCurrentPath");
            Call("OnModeOneClick");
            Call("OnModeTwoClick");
            // Without a session, none of the mode, identify, step or path handlers acts: the mode
            // stays DANHQUANHDIEM, AI stays off, the step stays 7 and the client gets no action.
            Assert.Equal(BotBase.AIMode2.DANHQUANHDIEM, a.Settings.AIMode);
            Assert.False(a.Myself.isGiamDinh);
            Assert.False(a.IsAIEnabled);
            Assert.Equal(7, a.Myself.QuestStep);
            Assert.Empty(GameClient.Find(a.Target.ProcessID).Actions);
        }

        [Fact]
        public void WithASessionAndASlotEachTaskStartsAndStops()
        {
            StartSession(1);
            QuestBot a = Account("a", 1);
            frmLogin.GAuto.CurrentAuto = a;
            GameClient client = GameClient.Find(a.Target.ProcessID);
            foreach (var task in Tasks)
            {
                // Step and mode are set back before each task, so each start can be seen to set
                // the step to 0 and the mode to NHIEMVU.
                a.Myself.QuestStep = 7;
                a.Settings.AIMode = BotBase.AIMode2.DANHQUANHDIEM;
                Click(task.Box);
                Assert.True(task.On(a) && a.IsAIEnabled);
                Assert.Equal(BotBase.AIMode2.NHIEMVU, a.Settings.AIMode);
                Assert.Equal(0, a.Myself.QuestStep);
                // Crafting tells its start through the notice (title, text).
                Assert.Equal(task.Start, LastBalloon());
                Click(task.Box);
                Assert.False(task.On(a) || a.IsAIEnabled);
                Assert.Equal(task.Stop, LastBalloon());
                // Stopping sends the client one last action carrying the account's position 20, 30
                // from Account.
                Assert.Equal(new object[] { 20, 30 }, client.Actions.Last().Args);
            }
            // One task at a time: starting one turns the running one off.
            Click("cboxIsQ1");
            Click("cboxCauNguyen");
            Assert.False(a.Myself.IsQ1);
            Assert.True(a.Myself.isCauNguyen);

            // The scheduler's DatLichFlag flips a task as a click would; showing an account with
            // the flag still pending runs no toggle.
            QuestBot b = Account("b", 2);
            // Argument 2 turns YTO on for b and clears its DatLichFlag.
            window.RunScheduledTask(b, 2);
            Assert.True(b.Myself.isYTO);
            Assert.False(b.MyFlag.DatLichFlag);
            b.MyFlag.DatLichFlag = true;
            SelectRow(b);
            // Selecting an account whose flag is still pending leaves the task as it was.
            Assert.True(b.Myself.isYTO);
            SelectRow(a);
            // A scheduled stop is taken once too.
            b.Myself.IsQ1 = true;
            // Argument 1 with Q1 already running stops it and clears the flag.
            window.RunScheduledTask(b, 1);
            Assert.False(b.Myself.IsQ1 || b.MyFlag.DatLichFlag);

            Click("cboxGiamDinh");
            Assert.True(a.Myself.isGiamDinh);
            Assert.Equal(frmMain.langGiamDinh1, LastBalloon());
            Call("OnIdentifyAllClick");
            Assert.Equal(frmMain.langGiamDinhAll, LastBalloon());
            // Identify-all sends the client an action with the single argument 1.
            Assert.Equal(new object[] { 1 }, client.Actions.Last().Args);
            Call("OnForceQuestStepClick");
            // Forcing the quest step sets it to 5, and resetting the path then sets it to 1.
            Assert.Equal(5, a.Myself.QuestStep);
            Call("ResetCurrentPath");
            Assert.Equal(1, a.Myself.QuestStep);

            // The mode menu: the trader mode needs its own tab, which this session lacks.
            Call("OnModeZeroClick");
            // The mode-two request is refused, so the mode set from mode zero, DANHQUANHDIEM,
            // stays.
            Call("OnModeTwoClick");
            Assert.Equal(BotBase.AIMode2.DANHQUANHDIEM, a.Settings.AIMode);
            Call("OnModeOneClick");
            Assert.Equal(BotBase.AIMode2.NHIEMVU, a.Settings.AIMode);
        }

        [Fact]
        public void WithTheSlotsTakenByOtherAccountsTheStartIsRefusedAfterTheRefusedPurchase()
        {
            StartSession(1);
            // A CheDo price is listed so the CheDo purchase has a price to offer.
            frmLogin.GAuto.Settings.CheDoPrices.Add(10);
            QuestBot other = Account("b", 2);
            // With one slot per kind, other already fills the Q1, YTO and CheDo slots.
            other.Myself.IsQ1 = other.Myself.isYTO = other.Myself.IsCheDo = true;
            QuestBot a = Account("a", 1);
            frmLogin.GAuto.CurrentAuto = a;
            var refused = new (string Box, Func<bool> On, string Balloon)[]
            {
                ("cboxIsQ1", () => a.Myself.IsQ1, frmMain.langQ12NoGG),
                ("cboxIsYTO", () => a.Myself.isYTO, frmMain.langYTONoGG),
                ("cboxIsCheDo", () => a.Myself.IsCheDo, frmMain.langCheDoNoGG2 + 1 + frmMain.langCheDoNoGG3),
            };
            foreach (var task in refused)
            {
                int purchases = GameHelper.LogLines.Count(l => l.Contains("purchase refused"));
                // Answering Yes to the purchase prompt sends it to the LicenceStandIn server. The
                // refusal adds one refusal line, the task stays off and the balloon shows the
                // kind's no-GG text.
                TestSetup.Answering(DialogResult.Yes, () => Click(task.Box));
                Assert.False(task.On() || a.IsAIEnabled);
                Assert.Equal(task.Balloon, LastBalloon());
                Assert.Equal(purchases + 1, GameHelper.LogLines.Count(l => l.Contains("purchase refused")));
                }
        }

        [Fact]
        public void Q1StartKeepsThePriorityRule()
        {
            StartSession(2);
            QuestBot running = Account("b", 2);
            // One of Q1's two slots is held by running, which also has priority; stopped has
            // priority without running Q1.
            running.Myself.IsQ1 = running.MyFlag.Q1UuTien = true;
            QuestBot stopped = Account("c", 3);
            stopped.MyFlag.Q1UuTien = true;
            QuestBot a = Account("a", 1);
            frmLogin.GAuto.CurrentAuto = a;
            // Starting Q1 on a takes the second slot.
            Click("cboxIsQ1");
            Assert.True(a.Myself.IsQ1);
            // The account no longer running Q1 loses its priority; one holder of two leaves room.
            Assert.False(stopped.MyFlag.Q1UuTien);
            Assert.True(running.MyFlag.Q1UuTien && a.MyFlag.Q1UuTien);
        }

        [Fact]
        public void PerAccountSettingsAreWrittenOnlyFromTheFocusedControlAndSwitchingAccountsShowsWithoutWritingBack()
        {
            QuestBot a = Account("a", 1);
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
                // Set without focus, the box writes nothing.
                control.Checked = true;
                Assert.False(box.Setting());
                // Unchecking first means the focused Click below checks it, which writes true.
                control.Checked = false;
                Click(box.Box);
                Assert.True(box.Setting());
            }
            // Picking up treasure is saved only with paid time left; without it a balloon says so.
            Click("cboxNhatHop");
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
                // Typed while the box is not focused, "12" writes nothing.
                control.Text = "12";
                Assert.Equal(0, coordinate.Setting());
                control.Focus();
                // After "40" is written, the asserts show that "0", "-3" and "abc" all leave 40,
                // so only a positive whole number is taken.
                foreach (string text in new[] { "40", "0", "-3", "abc" })
                {
                    control.Text = text;
                    Assert.Equal(40, coordinate.Setting());
                }
                // With no account selected, a number typed in goes nowhere.
                frmLogin.GAuto.CurrentAuto = null;
                // With no current account, "41" is written to no account, and the 40 stays as the
                // later asserts show.
                control.Text = "41";
                frmLogin.GAuto.CurrentAuto = a;
            }

            ComboBox q12 = Ctl<ComboBox>("cboQ12Xong");
            // Selected without focus, the combo writes nothing; focused, it writes the selected
            // item.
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
            // The treasure map is listed by name from the game data and kept as its id.
            frmLogin.MyBases.Add(new MapBase { MapID = 5, Name = "M5" });
            // Selecting the row refills the map combo from MyBases, so "M5" is an item in it.
            SelectRow(a);
            ComboBox map = Ctl<ComboBox>("cboBaoRuongMap");
            map.SelectedItem = "M5";
            Assert.Equal(0, a.Settings.cboBaoRuongMap);
            // Clearing the selection and expanding the group makes the combo visible, so the focus
            // below takes and the next selection writes the id 5.
            map.SelectedIndex = -1;
            Call("OnTreasureGroupToggleClick");
            map.Focus();
            map.SelectedItem = "M5";
            Assert.Equal(5, a.Settings.cboBaoRuongMap);

            // Switching to another account shows its settings and writes nothing back to either.
            QuestBot b = Account("b", 2);
            b.Settings.TKCLeftX = 7;
            b.Settings.cboQ12Xong = StringTable.bmS();
            b.Myself.IsQ1 = true;
            // Showing b fills the controls from b's settings: "7", b's combo item and Q1 checked.
            // None of this is written back to a or b.
            SelectRow(b);
            Assert.Equal("7", Ctl<TextBox>("leftX").Text);
            Assert.False(Ctl<CheckBox>("cboxDongMon").Checked);
            Assert.Equal(StringTable.bmS(), q12.SelectedItem);
            Assert.True(Ctl<CheckBox>("cboxIsQ1").Checked);
            Assert.Equal(40, a.Settings.TKCLeftX);
            Assert.True(a.Settings.cboxDongMon);
            Assert.Equal(StringTable.bmQ(), a.Settings.cboQ12Xong);
            Assert.True(b.Myself.IsQ1 && !b.Settings.cboxDongMon);
            SelectRow(a);
            Assert.Equal("40", Ctl<TextBox>("leftX").Text);
            Assert.True(Ctl<CheckBox>("cboxDongMon").Checked);
            // Going back to a shows 40 and the checked box, and the map's saved id 5 is shown by
            // its name "M5".
            Assert.Equal("M5", map.Text);
            frmLogin.MyBases.Clear();
        }

        [Fact]
        public void SettingsBoxesWriteOnlyTheCurrentAccountUnderTheirLicenceCheck()
        {
            QuestBot b = Account("b", 2);
            QuestBot a = Account("a", 1);
            SelectRow(a);
            // Without a session the free policy keeps selling off: the box is refused.
            Click("cboxTuMuaBan");
            Assert.False(a.Settings.cboxTuMuaBan);
            Assert.Equal(frmMain.langDisableTinhNang, LastBalloon());
            StartSession(1);
            // Reselecting after the login refreshes the window under the new policy, so the click
            // below is kept.
            SelectRow(a);
            Click("cboxTuMuaBan");
            Click("cboxGiuVuKhi");
            NumericUpDown radius = Ctl<NumericUpDown>("numBHDBanKinh");
            radius.Focus();
            radius.Value = 9;
            TextBox x = Ctl<TextBox>("txtToaDoX");
            x.Focus();
            x.Text = "55";
            Assert.True(a.Settings.cboxTuMuaBan && a.Settings.cboxGiuVuKhi);
            // The radius 9 and the X coordinate 55 are written only to a, so their sum is 64.
            Assert.Equal(9 + 55, a.Settings.numBHDBanKinh + a.Settings.CenterX);
            // Showing the other account writes nothing back to either.
            SelectRow(b);
            // Showing b sets the radius control to b's 0, and that change is not written to either
            // account.
            Assert.Equal(0, radius.Value);
            Assert.False(b.Settings.cboxTuMuaBan || b.Settings.cboxGiuVuKhi);
            Assert.Equal(0, b.Settings.numBHDBanKinh + b.Settings.CenterX);
            Assert.Equal(9 + 55, a.Settings.numBHDBanKinh + a.Settings.CenterX);
        }

        [Fact]
        public void CheckingASkillRowSetsTheSkillAndTellsTheAccountThroughItsList()
        {
            QuestBot a = Account("a", 1);
            var lists = new (string View, NotifyingList<SkillEntry> Skills)[]
            {
                ("lvSkillPlay", a.Settings.SkillPlayList),
                ("lvSkillPK", a.Settings.SkillPKList),
                ("lvSkillBuff", a.Settings.SkillBuffList),
            };
            int id = 10;
            foreach (var list in lists)
            {
                // Each list holds a checked skill and an unchecked one; only the first skill's id
                // goes into the account's buffer of waiting casts.
                list.Skills.Add(new SkillEntry { IsEnabled = true, SkillItem = new SkillInfo { ID = id, Name = "s" + id } });
                list.Skills.Add(new SkillEntry { SkillItem = new SkillInfo { ID = id + 1, Name = "s" + (id + 1) } });
                a.MySkills.SkillBuffer.Add(new BufferedSkill { SkillID = id });
                id += 10;
            }
            SelectRow(a);
            foreach (var list in lists)
            {
                ListView view = Ctl<ListView>(list.View);
                // The row text is the 1-based index, a dot and the name, and the check state is
                // appended for comparison. For example, "1. s10" checked gives "1. s10True".
                Assert.Equal(list.Skills.Select((s, i) => (i + 1) + ". " + s.SkillItem.Name + s.IsEnabled), view.Items.Cast<ListViewItem>().Select(r => r.Text + r.Checked));
                int skillId = list.Skills[0].SkillItem.ID;

                // Rows changed from code, with the list not focused, change nothing.
                Ctl<ListView>("lvAllAccounts").Focus();
                // With the accounts list focused, checking the row from code leaves the skill
                // disabled.
                view.Items[1].Checked = true;
                Assert.False(list.Skills[1].IsEnabled);

                view.Focus();
                // With the view focused, unchecking disables the skill and removes its waiting
                // cast.
                view.Items[0].Checked = false;
                Assert.False(list.Skills[0].IsEnabled);
                // The account drops the waiting cast of the skill switched off.
                Assert.DoesNotContain(a.MySkills.SkillBuffer, b => b.SkillID == skillId);
                // Unchecking and then checking row 1 again enables it, so a focused check writes
                // true.
                view.Items[1].Checked = false;
                view.Items[1].Checked = true;
                Assert.True(list.Skills[1].IsEnabled);
            }
            // Each list's first skill was the only buffered one and each was switched off, so the
            // buffer is empty.
            Assert.Empty(a.MySkills.SkillBuffer);
        }

        [Fact]
        public void UseItemListAddsChangesRemovesAndListsEachUsableItemOnce()
        {
            QuestBot auto = Account("a", 1);
            frmLogin.GAuto.CurrentAuto = auto;
            // hp appears twice, "empty" has a count of 0 and the fifth slot has no name. The combo
            // below lists only hp and mp, once each.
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
            // A negative minimum lets a negative delay reach the handler, as the -2 case needs.
            delay.Minimum = -5;
            Call("LoadInventoryItemsCombo");
            Assert.Equal(new[] { "hp", "mp" }, combo.Items.Cast<string>());

            // Selects an item, sets its delay, applies it, checks that the rows match the
            // account's list, and returns the list as name plus delay joined by commas.
            string Use(string name, int seconds)
            {
                combo.SelectedItem = name;
                delay.Value = seconds;
                Call("UpdateItemToUse");
                string list = string.Join(",", auto.Settings.ListItemToUse.Select(i => i.Name + i.DelaySeconds));
                Assert.Equal(list, string.Join(",", rows.Items.Cast<ListViewItem>().Select(r => r.Text + r.SubItems[1].Text)));
                return list;
            }
            // Worked sequence: mp at 0 adds nothing, giving "". hp at 3 gives "hp3", mp at 1 gives
            // "hp3,mp1", and hp at 7 changes hp to give "hp7,mp1".
            Assert.Equal("", Use("mp", 0));
            Use("hp", 3);
            Assert.Equal("hp3,mp1", Use("mp", 1));
            Assert.Equal("hp7,mp1", Use("hp", 7));
            // A delay of -2 leaves the entry unchanged.
            Assert.Equal("hp7,mp1", Use("hp", -2));
            // The account is told of each change to an existing entry: it logs the list.
            Assert.EndsWith("a: hp 7, mp 1", GameHelper.LogLines.Last());
            // A delay of 0 removes hp, leaving "mp1".
            Assert.Equal("mp1", Use("hp", 0));

            // Double-clicking a row removes it.
            rows.Items[0].Selected = true;
            // The handler is called with the list view as sender and a left-button double click,
            // which removes the selected row.
            Run(window, "RemoveItemToUseOnClick", rows, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
            Assert.Empty(auto.Settings.ListItemToUse);
            Assert.Empty(rows.Items);
            // With the list empty, the logged line ends in the account name and nothing after it.
            Assert.EndsWith("a: ", GameHelper.LogLines.Last());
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
                foreach (bool on in new[] { true, false })
                {
                    // Each handler flips its setting and its menu check together, so two calls
                    // give true and then false.
                    Call(option.Handler);
                    Assert.Equal(on, option.Setting());
                    Assert.Equal(on, Ctl<ToolStripMenuItem>(option.Item).Checked);
                }
            }

            // Opening the menus shows the global settings and the current account's own ones.
            s.optArrangeSkillByName = s.DanhHieuOnOff = s.TipHuongDan = true;
            s.TimeGiaiDoHoa = 90000;
            frmLogin.GAuto.CurrentAuto = Account("a", 1);
            frmLogin.GAuto.CurrentAuto.Settings.ChatAlert = true;
            // Syncing the three menus shows the global options, the account's chat alert and the
            // time label.
            Call("SyncMenuCheckStates");
            Call("SyncTitleMenuCheck");
            Call("SyncGCafeMenuCheck");
            foreach (string on in new[] { "xếpSkillTheoTênToolStripMenuItem", "báoChatMậtToolStripMenuItem", "ẩnHiệnDanhHiệuToolStripMenuItem", "bậttắtLogHướngDẫnToolStripMenuItem" })
            {
                Assert.True(Ctl<ToolStripMenuItem>(on).Checked);
            }
            // These two items stay unchecked, since the settings behind them were not turned on.
            Assert.False(Ctl<ToolStripMenuItem>("testGameToolStripMenuItem").Checked);
            Assert.False(Ctl<ToolStripMenuItem>("nhậnGameKhóGCafeToolStripMenuItem").Checked);
            // 90000 ms is shown as whole minutes: 1.
            Assert.Equal(frmMain.langTimeAnGame + 1 + StringTable.MinutesSuffix(), Ctl<ToolStripMenuItem>("timeẨnGameToolStripMenuItem").Text);
        }

        [Fact]
        public void GroupsExpandAndCollapseWithTheirHeightsControlsAndImages()
        {
            QuestBot auto = Account("a", 1);
            frmLogin.GAuto.CurrentAuto = auto;
            var groups = new (string Handler, string Group, string Button, int Height, string[] Inner)[]
            {
                ("OnTreasureGroupToggleClick", "groupBaoRuong", "btnBaoRuongExpand", 62, new[] { "cboBaoRuongMap", "label34" }),
                ("OnQsmGroupToggleClick", "groupQSM", "btnPHLMExpand", 60, new string[0]),
                ("ToggleBuyItemGroup", "groupMuaDo", "btnMuaDoExpand", 205, new[] { "cboItemMua", "numItemMua", "btnItemMuaThem" }),
                ("ToggleUseItemGroup", "groupItemUse", "btnItemUseExpand", 205, new[] { "cboItemUse", "numItemUse", "btnItemUse" }),
                ("ToggleYtoGroup", "groupYTO", "btnYTOExtend", 49, new[] { "btnYTO1h", "btnYTO3h", "btnDiCanTro" }),
            };
            foreach (var g in groups)
            {
                // Each control fits inside the open height.
                Assert.All(Ctl<GroupBox>(g.Group).Controls.Cast<Control>(), c => Assert.InRange(c.Bottom, 0, g.Height));
                foreach (bool expanded in new[] { true, false })
                {
                    // Each call toggles the group: the first opens it to its height with the
                    // collapse image and its inner controls visible. The second closes it to 19
                    // with the expand image and those controls hidden.
                    Call(g.Handler);
                    Assert.Equal(expanded ? g.Height : 19, Ctl<GroupBox>(g.Group).Height);
                    Assert.Same(expanded ? Resources.collapse : Resources.expand, Ctl<Button>(g.Button).Image);
                    Assert.All(g.Inner, name => Assert.Equal(expanded, Ctl<Control>(name).Visible));
                }
            }
            // Each account keeps its own layout: another account shows its groups collapsed.
            Call("OnTreasureGroupToggleClick");
            SelectRow(Account("b", 2));
            Assert.Equal(19, Ctl<GroupBox>("groupBaoRuong").Height);
            Assert.False(Ctl<ComboBox>("cboBaoRuongMap").Visible);
            SelectRow(auto);
            Assert.Equal(62, Ctl<GroupBox>("groupBaoRuong").Height);
        }

        [Fact]
        public void WindowsOpenBoundToTheCurrentAccountWithTheirDebounces()
        {
            QuestBot a = Account("a", 1);
            QuestBot b = Account("b", 2);
            frmLogin.GAuto.CurrentAuto = a;
            // Each item-list click opens a new window in its mode.
            Call("OnShowItemListClick");
            Call("OpenItemList2");
            List<frmItemList> lists = Application.OpenForms.OfType<frmItemList>().ToList();
            // The two clicks open two new windows, with modes 6 and 7, both bound to a.
            Assert.Equal(new[] { 6, 7 }, lists.Select(l => l.DialogMode));
            Assert.All(lists, l => Assert.Same(a, l.account));

            long now = frmLogin.GlobalTimer.ElapsedMilliseconds;
            // Stamps 2000 ms in the past let the first click of each window through.
            frmLogin.CheDoStamp = frmLogin.PKFormStamp = frmLogin.SchedulerStamp = now - 2000;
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
                // This click comes within 2000 ms of the last, so it is ignored and the window
                // stays bound to a.
                Call(w.Handler);
                Assert.Same(a, w.Bound());
                // Closing only hides the window; later clicks reuse it, bound to the new account.
                form.Close();
                Assert.False(form.Visible);
                // Moving the stamp back another 2000 ms lets the next click through; it shows the
                // same hidden form, now bound to b.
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
            // The private date picker is replaced with one set a minute in the past, so the entry
            // added next is already due on the first tick.
            typeof(frmScheduler).GetField("dtpAt", Any).SetValue(scheduler, new DateTimePicker { Value = DateTime.Now.AddMinutes(-1) });
            Run(scheduler, "OnAddClick", null, EventArgs.Empty);
            // The tick sets b's DatLichFlag, but without a session the task it starts stays off.
            Run(scheduler, "OnTimerTick", null, EventArgs.Empty);
            Assert.True(b.MyFlag.DatLichFlag);
            Assert.False(b.Myself.isCauNguyen);

            // The hotkey window opens on its own thread, once within 3000 ms, bound to the current
            // account; its key sets HotkeyFlag, and without a session Q1 stays off.
            frmLogin.HotKeyClickStamp = frmLogin.GlobalTimer.ElapsedMilliseconds - 3000;
            Call("OnHotKeyClick");
            Call("OnHotKeyClick");
            frmHotKey hot = null;
            // The form is created on its own thread, so the test polls up to 100 times, 20 ms
            // apart.
            for (int i = 0; i < 100 && hot == null; i++)
            {
                Thread.Sleep(20);
                hot = Application.OpenForms.OfType<frmHotKey>().FirstOrDefault();
            }
            // b is still the current account from the last pass of the loop above.
            Assert.Same(b, hot.myAccount);
            Run(hot, "OnHotKeyDown", hot, new KeyEventArgs(Keys.F1));
            Assert.True(b.MyFlag.HotkeyFlag);
            Assert.False(b.Myself.IsQ1);
            // The form is closed on its own thread through Invoke, and the test then waits until
            // it is gone from OpenForms.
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
        public void ChatRecordIsSentAndReset()
        {
            QuestBot a = Account("a", 1);
            frmLogin.GAuto.CurrentAuto = a;
            GameClient client = GameClient.Find(a.Target.ProcessID);
            a.MyFlag.ChatRecorded = true;
            a.Myself.ChatRecordedMessage = "hello";
            // A recorded chat is sent as exactly one ActSendRecordChat action carrying the
            // message.
            Call("ExecuteCurrentAuto");
            ClientAction sent = Assert.Single(client.Actions);
            Assert.Equal(QuestBot.ActSendRecordChat, sent.Code);
            Assert.Equal(new object[] { "hello" }, sent.Args);
            // After a reset nothing is recorded, so nothing is sent until a new chat is recorded.
            Call("ResetChatRecord");
            Assert.False(a.MyFlag.ChatRecorded);
            Assert.Equal(StringTable.BlankText(), a.Myself.ChatRecordedMessage);
            // After the reset nothing is recorded, so the client still has just the one earlier
            // action.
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
            // All four collections are emptied, and the last log line ends with a space and the
            // deleted-file message.
            Call("ClearHashCaches");
            Assert.Empty(frmLogin.HashDB.Concat(frmLogin.MyHashList).Concat(frmLogin.BlackListHash).Concat(frmLogin.GAuto.Settings.CharInfoBriefBases));
            Assert.EndsWith(" " + frmMain.langHashFileDel, GameHelper.LogLines.Last());
        }
    }
}

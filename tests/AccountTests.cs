/*
 * Tests frmMain and the account machinery against in-process GameClient instances. They cover
 * launching up to the licence cap, the account rows and selection, each account's packet thread
 * reading its client's ring, posted actions and their guards, removal, restart and stop. The tests
 * share static program state: the constructor resets it before each test and Dispose stops every
 * account afterwards. Rows creates the window only when a test needs it and reads its private list
 * view by reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using App;
using App.Core;
using Automation;
using Localization;
using Native;
using SydeDex.Forms;
using Xunit;

namespace SydeDex.Tests
{
    public class AccountTests : IDisposable
    {
        private frmMain form;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with fresh program
        /// state, no licence session, MemoryReader not exiting and no registered main window.
        /// </summary>
        public AccountTests()
        {
            TestSetup.StartProgramState();
            SessionManager.ClearSession();
            MemoryReader.Exiting = false;
            frmMain.frmMainInstance = null;
        }

        /// <summary>
        /// Stops every account the test started, disposes the form only if Rows created one, and
        /// clears the static window reference again.
        /// </summary>
        public void Dispose()
        {
            SessionManager.StopAllAutoAccounts();
            if (this.form != null)
            {
                this.form.Dispose();
            }
            frmMain.frmMainInstance = null;
        }

        /// <summary>
        /// The window is created and shown on the first call only, so tests that never ask for rows
        /// run without one. lvAllAccounts is private, hence the reflection.
        /// </summary>
        private ListView Rows()
        {
            if (this.form == null)
            {
                this.form = new frmMain();
                this.form.Show();
            }
            return (ListView)typeof(frmMain).GetField("lvAllAccounts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.form);
        }

        /// <summary>
        /// Pumps the message loop while it polls, so that Invoke and BeginInvoke calls from other
        /// threads can complete. After 2000 ms it stops and asserts on one last check.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 2000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }

        private static List<QuestBot> Accounts
        {
            get { return frmLogin.GAuto.AllAutoAccounts; }
        }

        [Fact]
        public void MoreGameInputLaunchesThatManyClientsAsAccountsWithRows()
        {
            ListView rows = this.Rows();
            // The argument acts as the account cap, as the cap test shows with 1, so three leaves
            // room for the two launches.
            TestSetup.StartFreeSession(3);
            foreach (string input in new[] { "abc", "0", "-1", "2" })
            {
                // OnInputProcessCount's rule after its input box: TryParse, then only counts above zero.
                int count = 0;
                int.TryParse(input, out count);
                if (count > 0)
                {
                    this.form.LaunchGameProcesses(count);
                }
                // "abc" fails TryParse and leaves 0, while "0" and "-1" are not above zero. Only
                // "2" launches anything, so the count stays 0 until the last input.
                Assert.Equal(input == "2" ? 2 : 0, Accounts.Count);
            }
            Assert.Equal(2, rows.Items.Count);
            for (int i = 0; i < 2; i++)
            {
                QuestBot account = Accounts[i];
                GameClient client = GameClient.Find(account.Target.ProcessID);
                Assert.NotNull(client);
                Assert.Equal(client.VersionNum, account.Target.VersionNum);
                Assert.Equal(client.SubVersion, account.Target.SubVersion);
                Assert.True(account.Settings.AIWhileLoop);
                // Each launched account has its AI loop setting on and its AI thread running.
                Assert.True(account.AIThread.IsAlive);
                Assert.Equal(account.Target.ProcessID, (int)rows.Items[i].Tag);
                Assert.Equal(account.Myself.Name, rows.Items[i].Text);
            }

            // Selecting a row makes its account the current one; a refresh keeps the selection.
            rows.Items[1].Selected = true;
            Assert.Same(Accounts[1], frmLogin.GAuto.CurrentAuto);
            // The new name shows after the refresh because RefreshAccountList rebuilds every row
            // from the account names and reselects rows by the process id held in Tag.
            Accounts[1].Myself.Name = "B";
            this.form.RefreshAccountList();
            Assert.Equal("B", rows.Items[1].Text);
            Assert.True(rows.Items[1].Selected);
            Assert.False(rows.Items[0].Selected);
        }

        [Fact]
        public void TheAccountThreadParsesWhatItsClientReceives()
        {
            // No window is needed here: AttachClient alone makes an account of the client and adds
            // it to the account list.
            GameClient client = GameClient.Launch();
            QuestBot account = MemoryReader.AttachClient(client);
            Assert.Contains(account, Accounts);

            // A header with a length of 20 and its body: the read index moves 26 bytes.
            client.Deliver(1003, new byte[20]);
            WaitFor(() => account.Myself.PacketReadIndex == 26);
            // 26 is the six-byte header plus the 20-byte body. The write index matches the read
            // index once the whole packet has been read.
            Assert.Equal(26, account.Myself.PacketWriteIndex);
            // The second delivery waits until the account reports an empty buffer.
            WaitFor(() => account.Target.bufferEmpty);
            client.Deliver(1003, new byte[4]);
            // The second packet is 6 + 4 = 10 bytes, so the read index moves from 26 to 36.
            WaitFor(() => account.Myself.PacketReadIndex == 36);

            // The loop ends when the program exits.
            MemoryReader.Exiting = true;
            // Join returns true only if the packet thread ended within one second.
            Assert.True(account.PacketThread.Join(1000));
        }

        [Fact]
        public void APacketDeliveredWhileARoutineWaitsReachesItBeforeItsWaitEnds()
        {
            GameClient client = GameClient.Launch();
            QuestBot account = MemoryReader.AttachClient(client);
            // The routine looks for this item id, and the body delivered below carries the same
            // id.
            frmLogin.GAuto.Settings.TrungAcItemID = 30900001;
            account.Settings.AIMode = BotBase.AIMode2.NHIEMVU;
            account.Settings.cboxTANhanNV = true;
            account.Myself.ID = 7;
            account.Myself.HPPercent = 100;
            account.Myself.MapID = 1;
            account.Myself.PosX = account.Myself.PosY = 225;
            account.Myself.IsTrungAc = true;
            account.IsAIEnabled = true;

            // At its NPC the event quest waits up to 10 s for the event item in bag slot 60.
            WaitFor(() => client.Actions.Exists(a => a.Code == QuestBot.ActSendTalkNpc));
            // Byte 0 holds the bag slot (60) and bytes 1 to 4 the item id, in BitConverter's
            // machine byte order. The rest stays zero.
            byte[] item = new byte[9];
            item[0] = 60;
            BitConverter.GetBytes(30900001).CopyTo(item, 1);
            client.Deliver(1062, item);
            // The item is used only when the wait found it: a timed-out wait marks it used.
            Assert.True(SpinWait.SpinUntil(() => client.Actions.Exists(a => a.Code == QuestBot.ActUseInventoryItem), 5000));
        }

        [Fact]
        public void ActionMethodsPostOneActionEachWithTheirArgumentsAndGuards()
        {
            GameClient client = GameClient.Launch();
            QuestBot account = MemoryReader.AttachClient(client);
            // Three calls give three actions, recorded in call order with their arguments.
            account.SendTalkNpc(400957, 6, 153, false, false);
            account.UseInventoryItem(12, 77);
            account.SendChat(0, StringTable.TMToTrade(), false, StringTable.TradeChatTarget());
            List<ClientAction> actions = client.Actions;
            Assert.Equal(3, actions.Count);
            Assert.Equal(new object[] { 400957, 6, 153, false, false }, actions[0].Args);
            // UseInventoryItem posts four zeros after its two arguments.
            Assert.Equal(new object[] { 12, 77, 0, 0, 0, 0 }, actions[1].Args);
            Assert.Equal(new object[] { 0, StringTable.TMToTrade(), false, StringTable.TradeChatTarget() }, actions[2].Args);
            // Each of the three methods posts under its own code.
            Assert.Equal(3, new HashSet<int> { actions[0].Code, actions[1].Code, actions[2].Code }.Count);

            // Guards: mounted, busy, no recorded chat, no pet, and no licence post nothing.
            client.ClearActions();
            account.Myself.HorseType = 2;
            account.MountHorseIfNeeded();
            account.Myself.ActionStatus = 5;
            account.MoveToIfReady(12, 24);
            account.SendRecordChat();
            account.TryFeedPet();
            account.Settings.cboxNMBuff = true;
            account.UseNgaMiBuffs();
            // None of the five guarded calls posted an action.
            Assert.Empty(client.Actions);
            account.Myself.HorseType = -1;
            account.MountHorseIfNeeded();
            account.Myself.ActionStatus = 0;
            account.MoveToIfReady(12, 24);
            account.MyFlag.ChatRecorded = true;
            account.Myself.ChatRecordedMessage = StringTable.TMToTrade();
            account.SendRecordChat();
            // Mount, move and recorded chat are posted in that order, so index 1 is the move and
            // index 2 is the chat.
            Assert.Equal(3, client.Actions.Count);
            Assert.Equal(new object[] { 12, 24 }, client.Actions[1].Args);
            Assert.Equal(new object[] { StringTable.TMToTrade() }, client.Actions[2].Args);
        }

        [Fact]
        public void LaunchesPastTheLicencesAccountCapLaunchNothingAndTellTheUser()
        {
            this.Rows();
            // LogLines is shared between tests, so earlier notices are counted first and only the
            // increase is checked.
            int notices = GameHelper.LogLines.Count(l => l.Contains(frmMain.langDisableTinhNang));
            // With no session the cap is already reached at zero accounts. The first launch fails,
            // the loop stops, and one notice is logged.
            this.form.LaunchGameProcesses(2);
            Assert.Empty(Accounts);
            TestSetup.StartFreeSession(1);
            // With a cap of 1, the first launch succeeds and the second fails and ends the loop,
            // which logs the second notice.
            this.form.LaunchGameProcesses(3);
            Assert.Single(Accounts);
            // The matching thread's new client is held to the same cap.
            LoginProfile profile = new LoginProfile { Username = "u" };
            frmGLogin.QueueLogin(profile, -1);
            // The matching step's launch fails at the cap and logs the third notice.
            frmGLogin.MatchProfiles();
            Assert.Single(Accounts);
            // The profile is left neither handled nor pending.
            Assert.False(profile.IsHandled || profile.NeedHandle);
            Assert.Equal(notices + 3, GameHelper.LogLines.Count(l => l.Contains(frmMain.langDisableTinhNang)));
        }

        [Fact]
        public void RemovingSelectedAccountsStopsAndDropsOnlyThem()
        {
            ListView rows = this.Rows();
            TestSetup.StartFreeSession(3);
            this.form.LaunchGameProcesses(3);
            QuestBot[] all = Accounts.ToArray();
            rows.Items[0].Selected = true;
            rows.Items[2].Selected = true;

            // The click handler is private, so it is invoked by reflection with a null sender.
            typeof(frmMain).GetMethod("OnRemoveSelectedAccountsClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this.form, new object[] { null, EventArgs.Empty });
            // Waits up to two seconds for both the account list and the rows to drop to one.
            WaitFor(() => Accounts.Count == 1 && rows.Items.Count == 1);

            // The unselected middle account survives, keeps its row and keeps its thread running.
            Assert.Same(all[1], Accounts[0]);
            Assert.Equal(all[1].Target.ProcessID, (int)rows.Items[0].Tag);
            Assert.False(all[0].AIThread.IsAlive);
            Assert.False(all[2].AIThread.IsAlive);
            Assert.True(all[1].AIThread.IsAlive);
        }

        [Fact]
        public void RestartAllResetsEveryAccountAndStopAllStopsThem()
        {
            ListView rows = this.Rows();
            TestSetup.StartFreeSession(3);
            this.form.LaunchGameProcesses(2);
            QuestBot[] all = Accounts.ToArray();
            Thread[] before = new Thread[2];
            for (int i = 0; i < 2; i++)
            {
                // A 26-byte packet gives each client's ring and the account's indexes non-zero
                // values before the restart.
                GameClient.Find(all[i].Target.ProcessID).Deliver(1003, new byte[20]);
                QuestBot account = all[i];
                WaitFor(() => account.Myself.PacketReadIndex == 26);
                // These markers show whether the restart resets the two strings.
                account.Myself.PacketMsg = StringTable.bcO();
                account.Myself.EventString = StringTable.bcO();
                before[i] = account.AIThread;
            }

            // OnRestartAllClick's loop (without its two-second hide).
            for (int i = Accounts.Count - 1; i >= 0; i--)
            {
                MemoryReader.ResetAccount(i, false, false);
            }
            for (int i = 0; i < 2; i++)
            {
                QuestBot account = all[i];
                GameClient client = GameClient.Find(account.Target.ProcessID);
                // The same account objects stay at the same indexes, but each has a new running AI
                // thread and the old one has ended.
                Assert.Same(account, Accounts[i]);
                Assert.False(before[i].IsAlive);
                Assert.True(account.AIThread.IsAlive);
                Assert.Equal(StringTable.d(), account.Myself.PacketMsg);
                Assert.Equal(StringTable.d(), account.Myself.EventString);
                // The client's ring restarts at zero, so a 10-byte packet moves the read index to
                // 10 rather than 36.
                Assert.Equal(0, client.WriteIndex);
                client.Deliver(1003, new byte[4]);
                WaitFor(() => account.Myself.PacketReadIndex == 10);
            }
            Assert.Equal(2, rows.Items.Count);

            // Stopping all accounts sets MemoryReader.Exiting, empties the account list and its
            // rows, and ends every AI thread.
            SessionManager.StopAllAutoAccounts();
            Assert.True(MemoryReader.Exiting);
            Assert.Empty(Accounts);
            Assert.Equal(0, rows.Items.Count);
            Assert.False(all[0].AIThread.IsAlive);
            Assert.False(all[1].AIThread.IsAlive);
        }
    }
}

/*
 * Exercises the account's packet reading from start to finish. Each test launches a client of a
 * given version and writes packet bodies into its ring. It then copies the ring into a QuestBot,
 * calls ParseIncomingPackets and checks the state the handlers filled. Packets are built as byte
 * arrays with six bytes of header space at the front, which Deliver drops before handing the
 * opcode and body to the client, so field offsets here count from the array's start. Later tests
 * call frmMain's private handlers by reflection and drive the login matching in frmGLogin, where
 * account threads parse on their own and the tests wait with SpinWait. The session, login queue,
 * matching thread and Exiting flag are static, so the constructor resets them and tests that start
 * threads stop them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using App;
using App.Core;
using Automation;
using Localization;
using Native;
using Newtonsoft.Json.Linq;
using SydeDex.Forms;
using Xunit;
using static App.Core.MemoryReader;

namespace SydeDex.Tests
{
    public class PacketTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this runs before every test and clears
        /// static state a previous test may have left: the session, queued logins, the matching
        /// thread reference and the Exiting flag.
        /// </summary>
        public PacketTests()
        {
            TestSetup.StartProgramState();
            SessionManager.ClearSession();
            frmGLogin.LoginQueue.Clear();
            frmGLogin.MatchingThread = null;
            MemoryReader.Exiting = false;
        }

        // An account of the given version whose ring a client stand-in fills.
        private static QuestBot Account(int version, out GameClient client)
        {
            client = GameClient.Launch(version);
            // ID 7 is what the combat test uses to hit the character itself, DatabaseID 70 is the
            // own member in the party tests, and the name "me" marks the account's own chat lines.
            QuestBot w = new QuestBot { Myself = new PlayerState { MapID = 1, Name = "me", ID = 7, DatabaseID = 70 } };
            // Version and process id tie the account to this client, so CopyClientRing reads this
            // client's ring and the version picks the handlers.
            w.Target.VersionNum = version;
            w.Target.ProcessID = client.ProcessId;
            return w;
        }

        /// <summary>
        /// Writes 4 bytes in BitConverter's machine order, which is little-endian on the usual
        /// platforms.
        /// </summary>
        private static void Int(byte[] p, int at, int v) { BitConverter.GetBytes(v).CopyTo(p, at); }
        /// <summary>
        /// Always writes the low byte first, so 5000 becomes 0x88 then 0x13 and 250 becomes 0xFA
        /// then 0x00.
        /// </summary>
        private static void U16(byte[] p, int at, int v) { p[at] = (byte)v; p[at + 1] = (byte)(v >> 8); }
        /// <summary>
        /// Writes one length byte and the UTF-8 bytes and returns the index after them, so calls
        /// can nest: Text(p, 10, "Elixir") writes 6 at 10, the bytes at 11 to 16, and returns 17. A
        /// length above 255 does not fit the byte.
        /// </summary>
        private static int Text(byte[] p, int at, string s)
        {
            byte[] b = Encoding.UTF8.GetBytes(s);
            p[at] = (byte)b.Length;
            b.CopyTo(p, at + 1);
            return at + 1 + b.Length;
        }

        // Delivers a packet (header space included) through the client and copies its ring in,
        // as the account's thread does.
        private static void Deliver(QuestBot w, GameClient c, int opcode, byte[] packet)
        {
            // Skip(6) drops the header space, so the client receives only the body and the opcode
            // is passed separately.
            c.Deliver(opcode, packet.Skip(6).ToArray());
            CopyClientRing(w, c);
        }

        /// <summary>
        /// The synchronous path most tests use: deliver, copy the ring, then parse once on the
        /// calling thread.
        /// </summary>
        private static void Run(QuestBot w, GameClient c, int opcode, byte[] packet)
        {
            Deliver(w, c, opcode, packet);
            ParseIncomingPackets(w);
        }

        private static byte[] Message(string text)
        {
            // Sized by character count, which equals the UTF-8 byte count only for single-byte
            // characters; bytes before MessagePacket.Text stay zero.
            byte[] p = new byte[MessagePacket.Text + text.Length];
            Encoding.UTF8.GetBytes(text).CopyTo(p, MessagePacket.Text);
            return p;
        }

        private static int LogCount(string text)
        {
            // Locked because account threads started by some tests may append lines at the same
            // time; lines that contain the text are counted, not exact matches.
            lock (GameHelper.LogLines) return GameHelper.LogLines.Count(l => l.Contains(text));
        }

        [Fact]
        public void FramingCopiesSplitPacketsWaitsForPartsResetsAfterBadHeadersAndSkipsSize4000()
        {
            // Split across the ring's end, the opcode itself included.
            QuestBot w = Account(1, out GameClient c);
            // Client write position and account read position both start 2 bytes before the ring's
            // end, so everything after the first 2 bytes wraps to index 0; afterwards the read
            // index must equal the client's write index, showing the whole packet was consumed.
            c.WriteIndex = w.Myself.PacketReadIndex = GameClient.RingSize - 2;
            Run(w, c, 1003, Message("a message split at the end"));
            Assert.Equal("a message split at the end", w.Myself.PacketMsg);
            Assert.Equal(c.WriteIndex, w.Myself.PacketReadIndex);

            // Part of a packet waits for the rest.
            w = Account(1, out c);
            Deliver(w, c, 1003, Message("whole"));
            // The account now sees 3 bytes fewer than the client wrote, so the packet is
            // incomplete: nothing is parsed and the read index stays 0 until the write index is
            // restored to the client's.
            w.Myself.PacketWriteIndex -= 3;
            ParseIncomingPackets(w);
            Assert.Equal("", w.Myself.PacketMsg);
            Assert.Equal(0, w.Myself.PacketReadIndex);
            w.Myself.PacketWriteIndex = c.WriteIndex;
            ParseIncomingPackets(w);
            Assert.Equal("whole", w.Myself.PacketMsg);

            // A zero opcode opens the error window; 7 s later the ring is reset.
            c.DeliverRaw(new byte[] { 0, 0, 4, 0, 0, 0, 1, 2, 3, 4 });
            CopyClientRing(w, c);
            long read = w.Myself.PacketReadIndex;
            // The first parse sets stampErrorPacket; a second parse within the window keeps that
            // stamp and leaves the read index where it was.
            ParseIncomingPackets(w);
            long stamp = w.Myself.stampErrorPacket;
            Assert.NotEqual(0, stamp);
            ParseIncomingPackets(w);
            Assert.Equal(stamp, w.Myself.stampErrorPacket);
            Assert.Equal(read, w.Myself.PacketReadIndex);
            // Backdating the stamp by 7000 ms expires the window, and the next parse zeroes the
            // read index, the stamp and the client's write index.
            w.Myself.stampErrorPacket = frmLogin.GlobalTimer.ElapsedMilliseconds - 7000;
            ParseIncomingPackets(w);
            Assert.Equal(0, w.Myself.PacketReadIndex);
            Assert.Equal(0, w.Myself.stampErrorPacket);
            Assert.Equal(0, c.WriteIndex);

            // A size of 4000 is consumed without its handler; the next packet is handled.
            w = Account(1, out c);
            // This is the packet consumed without its handler: PacketMsg stays empty, while the
            // follow packet queued behind it is still parsed and the read index reaches the
            // client's write index.
            Deliver(w, c, 1003, Message(new string('x', 3994)));
            byte[] follow = new byte[7];
            follow[PartyFollowPacket.Flag] = 1;
            Run(w, c, 793, follow);
            Assert.Equal("", w.Myself.PacketMsg);
            Assert.Equal(1, w.Myself.IsPartyFollowed);
            Assert.Equal(c.WriteIndex, w.Myself.PacketReadIndex);
        }

        [Fact]
        public void InventoryPacketFillsItsSlotWithTheItemsKind()
        {
            QuestBot w = Account(1, out GameClient c);
            byte[] p = new byte[40];
            p[InventoryPacket.Slot] = 12;
            Int(p, InventoryPacket.ItemID, 30015);
            U16(p, InventoryPacket.Count, 250);
            // The inner call writes the name and returns the offset after it, where the outer call
            // writes the StringTable.bZ() string as a second length-prefixed field.
            Text(p, Text(p, InventoryPacket.Name, "Elixir"), StringTable.bZ());
            Run(w, c, 1062, p);
            InventoryItem item = w.MyInventory.AllItems[12];
            Assert.Equal(30015, item.ItemID);
            Assert.Equal(250, item.ItemCount);
            Assert.Equal("Elixir", item.ItemName);
            // Its kind is one that the bag sale takes.
            Assert.True(w.SellBannedItems(0, true));
        }

        [Fact]
        public void PartyPacketsFillTheMembersAndTheFollowFlag()
        {
            QuestBot w = Account(4, out GameClient c);
            byte[] p = new byte[15];
            // A count byte of 2 followed by two 4-byte database ids; the members are expected in
            // packet order, with PartyNumbers matching.
            p[PartyListPacket.Count] = 2;
            Int(p, PartyListPacket.Members, 50);
            Int(p, PartyListPacket.Members + 4, 70);
            Run(w, c, 537, p);
            Assert.Equal(new[] { 50, 70 }, w.MyParty.AllMembers.Select(m => m.DatabaseID));
            Assert.Equal(2, w.MyParty.PartyNumbers);

            p = new byte[10];
            Int(p, PartyJoinPacket.Member, 80);
            Run(w, c, 251, p);
            // The same join is delivered twice, and 80 must be added once, giving three members.
            Run(w, c, 251, p);
            Assert.Equal(new[] { 50, 70, 80 }, w.MyParty.AllMembers.Select(m => m.DatabaseID));
            Assert.Equal(3, w.MyParty.PartyNumbers);

            p = new byte[10];
            Int(p, PartyInvitePacket.Leader, 90);
            // After the invite from leader 90 the list is 90 then 70: 50 is gone, the account's
            // own 70 stays and the count returns to 2.
            Run(w, c, 696, p);
            Assert.Equal(new[] { 90, 70 }, w.MyParty.AllMembers.Select(m => m.DatabaseID));
            Assert.Equal(2, w.MyParty.PartyNumbers);

            // Version 4 has no follow packet of its own; family 356 has.
            w = Account(1, out c);
            p = new byte[7];
            p[PartyFollowPacket.Flag] = 1;
            Run(w, c, 793, p);
            Assert.Equal(1, w.Myself.IsPartyFollowed);
        }

        [Fact]
        public void MonsterBagCombatAndRemovalPacketsKeepTheSightLists()
        {
            QuestBot w = Account(1, out GameClient c);
            byte[] p = new byte[24];
            Int(p, MonsterPacket.ID, 501);
            U16(p, MonsterPacket.PosX, 120);
            U16(p, MonsterPacket.PosY, 340);
            p[MonsterPacket.HP] = 80;
            Text(p, MonsterPacket.Name, "Wolf");
            Run(w, c, 642, p);
            p[MonsterPacket.HP] = 70;
            // A second sighting of id 501 updates the existing monster's HP to 70 instead of
            // adding another entry.
            Run(w, c, 642, p);
            Monster wolf = Assert.Single(w.MyQuai.AllQuai);
            Assert.Equal(new object[] { 501, 120f, 340f, 70f, "Wolf" }, new object[] { wolf.ID, wolf.PosX, wolf.PosY, wolf.HPPercent, wolf.Name });

            // Making 501 the target lets the combat packet also set TargetHPPercent.
            w.MyQuai.TargetID = 501;
            p = new byte[11];
            Int(p, CombatPacket.ID, 501);
            p[CombatPacket.HP] = 25;
            Run(w, c, 651, p);
            Assert.Equal(25f, wolf.HPPercent);
            Assert.Equal(25f, w.MyQuai.TargetHPPercent);
            // Id 7 is the account's own ID from Account, so HP 60 goes to Myself and the wolf
            // keeps 25.
            Int(p, CombatPacket.ID, 7);
            p[CombatPacket.HP] = 60;
            Run(w, c, 651, p);
            Assert.Equal(60f, w.Myself.HPPercent);
            Assert.Equal(25f, wolf.HPPercent);

            p = new byte[BocPacket.Bocs + 2 * BocPacket.BocSize];
            p[BocPacket.Count] = 2;
            Int(p, BocPacket.Bocs, 601);
            U16(p, BocPacket.Bocs + 4, 5000);
            Int(p, BocPacket.Bocs + BocPacket.BocSize, 602);
            Run(w, c, 1015, p);
            // Repeating the same list packet must not duplicate entries; only the first entry was
            // given a type, 5000.
            Run(w, c, 1015, p);
            Assert.Equal(new[] { 601, 602 }, w.MyBoc.AllBocs.Select(b => b.BocID));
            Assert.Equal(5000, w.MyBoc.AllBocs[0].BocType);

            p = new byte[10];
            Int(p, LeavePacket.ID, 601);
            Run(w, c, 681, p);
            Assert.Equal(new[] { 602 }, w.MyBoc.AllBocs.Select(b => b.BocID));

            p = new byte[15];
            p[DisappearPacket.Count] = 2;
            Int(p, DisappearPacket.IDs, 501);
            Int(p, DisappearPacket.IDs + 4, 602);
            // One disappear packet removes ids from both lists: 501 is the monster and 602 the
            // remaining boc.
            Run(w, c, 964, p);
            Assert.Empty(w.MyQuai.AllQuai);
            Assert.Empty(w.MyBoc.AllBocs);
        }

        [Fact]
        public void PositionMessageAndOwnChatPacketsFillTheCharacter()
        {
            QuestBot w = Account(1, out GameClient c);
            byte[] p = new byte[10];
            U16(p, MoveStuckPacket.PosX, 33);
            U16(p, MoveStuckPacket.PosY, 44);
            // The two 16-bit coordinates 33 and 44 become the character's float position.
            Run(w, c, 799, p);
            Assert.Equal(new[] { 33f, 44f }, new[] { w.Myself.PosX, w.Myself.PosY });

            Run(w, c, 1003, Message(StringTable.bcO()));
            Assert.Equal(StringTable.bcO(), w.Myself.PacketMsg);

            // Only the account's own line is recorded, and only until the record is cleared.
            foreach (string[] line in new[] { new[] { "other", "not mine" }, new[] { "me", "sell 5" }, new[] { "me", "later" } })
            {
                p = new byte[40];
                // Name and message are two nested length-prefixed fields; only "me" matches the
                // account's name from Account.
                Text(p, Text(p, ChatPacket.Name, line[0]), line[1]);
                Run(w, c, 1200, p);
            }
            Assert.True(w.MyFlag.ChatRecorded);
            Assert.Equal("sell 5", w.Myself.ChatRecordedMessage);
        }

        [Fact]
        public void CaptchaAndShopPacketsFillTheirState()
        {
            QuestBot w = Account(1, out GameClient c);
            w.MyFlag.NeedAutoLogin = true;
            byte[] p = new byte[30];
            // Each byte from the image offset gets i * 7 cut to a byte. The whole body after the 6
            // header bytes is expected as the image, so any bytes between 6 and
            // CaptchaImagePacket.Image count as zeros.
            for (int i = CaptchaImagePacket.Image; i < p.Length; i++) p[i] = (byte)(i * 7);
            Run(w, c, 506, p);
            Assert.Equal(p.Skip(6), w.CaptchaImage);

            // The captcha time is checked on a version 3 account and the shop list on version 4,
            // each with that version's opcode.
            w = Account(3, out c);
            p = new byte[8];
            U16(p, CaptchaTimePacket.Seconds, 90);
            Run(w, c, 458, p);
            Assert.Equal(90, w.Myself.CaptchaRemaining);

            w = Account(4, out c);
            p = new byte[15];
            p[NpcShopPacket.Count] = 2;
            Int(p, NpcShopPacket.Items, 1001);
            Int(p, NpcShopPacket.Items + 4, 1002);
            Run(w, c, 824, p);
            Assert.Equal(new[] { 1001, 1002 }, w.NpcShopItems);
        }

        [Fact]
        public void GameLoginRepliesMoveTheLoginOn()
        {
            // Read before the packets so the finish stamps can be bounded: 319 or 622 gives about
            // now + 5000, and a reply with 8 gives about now + 22500, each within 500 ms.
            long now = frmLogin.GlobalTimer.ElapsedMilliseconds;
            QuestBot[] w = new QuestBot[4];
            GameClient[] c = new GameClient[4];
            for (int i = 0; i < 4; i++)
            {
                // Account 3 is version 3 and the others version 1, so 622 is exercised on version
                // 3 and 319 on version 1.
                w[i] = Account(i == 3 ? 3 : 1, out c[i]);
                w[i].AutoProfile = new LoginProfile();
                w[i].MyFlag.NeedAutoLogin = true;
                w[i].MyFlag.InGameStatus = 3;
            }
            Run(w[0], c[0], 319, new byte[6]);
            Run(w[3], c[3], 622, new byte[6]);
            foreach (QuestBot a in new[] { w[0], w[3] })
            {
                Assert.Equal(100, a.MyFlag.InGameStatus);
                Assert.InRange(a.MyFlag.InGameFinishLoadingStamp, now + 4500, now + 5500);
            }
            byte[] reply = new byte[60];
            // Offset 56 here is body byte 50 after the 6 header bytes. A value of 8 keeps status 3
            // and pushes the stamp out; 1 marks the profile's password invalid and sets status 4.
            reply[56] = 8;
            Run(w[1], c[1], 223, reply);
            Assert.Equal(3, w[1].MyFlag.InGameStatus);
            Assert.InRange(w[1].MyFlag.InGameFinishLoadingStamp, now + 22000, now + 23000);
            reply[56] = 1;
            Run(w[2], c[2], 223, reply);
            Assert.True(w[2].AutoProfile.InvalidPassword);
            Assert.Equal(4, w[2].MyFlag.InGameStatus);
            // Only status 3 moves on.
            Run(w[2], c[2], 319, new byte[6]);
            Assert.Equal(4, w[2].MyFlag.InGameStatus);
        }

        // A login that the licence server granted with a day of PRO.
        private static void StartProSession()
        {
            // "o" writes the expiry as an ISO 8601 round-trip string one day ahead, so the session
            // counts as PRO during the test.
            SessionManager.ApplyLoginResponse(JObject.FromObject(new { username = "u", session_id = "s", pro_expire_date = DateTime.UtcNow.AddDays(1).ToString("o") }), "hw");
        }

        // A chat packet of opcode 986: kind 3 is a private line, kind 4 with byte 8 = 64 a public one.
        private static byte[] Chat(int kind, string text)
        {
            // Once Deliver drops 6 bytes, the kind is body byte 0, the 64 is body byte 2 and the
            // text starts at body byte 6.
            byte[] p = new byte[12 + text.Length];
            p[6] = (byte)kind;
            p[8] = 64;
            Encoding.UTF8.GetBytes(text).CopyTo(p, 12);
            return p;
        }

        private static byte[] Private(string name, string message)
        {
            // Layout: 6 header bytes, kind 3 at 6, a 4-byte name length at 7, the name at 11, then
            // a length byte and the message; 13 plus the lengths leaves one spare byte at the end.
            byte[] p = new byte[13 + name.Length + message.Length];
            p[6] = 3;
            Int(p, 7, name.Length);
            Encoding.UTF8.GetBytes(name).CopyTo(p, 11);
            Text(p, 11 + name.Length, message);
            return p;
        }

        [Fact]
        public void AChatPacketStartingInTheRingsLastBytesIsHandledByTheAccountsReader()
        {
            // The client is attached with AttachClient, and the account's own thread reads the
            // ring, so the test waits up to 2 s instead of calling ParseIncomingPackets.
            GameClient c = GameClient.Launch();
            QuestBot w = AttachClient(c);
            w.Myself.MapID = 1;
            try
            {
                // Fillers take the ring to 5 bytes before its end: the chat's header fills its last 4, its body wraps.
                for (int i = 0; i < 3; i++) c.Deliver(1, new byte[2723]);
                // Waits until the thread has consumed the three fillers, so the chat packet is
                // written at exactly that position.
                Assert.True(SpinWait.SpinUntil(() => w.Myself.PacketReadIndex == GameClient.RingSize - 5, 2000));
                c.Deliver(986, Chat(4, StringTable.AcBaPhaiMarker() + StringTable.AcBaPhaiKeyword() + StringTable.AcBaPhaiStart() + "Boss" + StringTable.AcBaPhaiEnd()).Skip(6).ToArray());
                Assert.True(SpinWait.SpinUntil(() => w.Settings.AcBaPhai == "Boss", 2000));
                // The thread must still be running after it parses the wrapped packet.
                Assert.True(w.PacketThread.IsAlive);
            }
            finally
            {
                // Stops the account threads and resets Exiting so later tests start with it false.
                SessionManager.StopAllAutoAccounts();
                MemoryReader.Exiting = false;
            }
        }

        [Fact]
        public void ChatBanNeedsProAndSetsTheBanAndItsMinutes()
        {
            string ban = StringTable.ChatBlockMarker() + " " + StringTable.ChatBlockStart() + "5" + StringTable.ChatBlockEnd();
            QuestBot w = Account(5, out GameClient c);
            // Version 5 account without a session: the ban line changes nothing.
            Run(w, c, 986, Chat(4, ban));
            Assert.False(w.MyFlag.IsBlockedChat);

            StartProSession();
            try
            {
                Run(w, c, 986, Chat(4, ban));
                Assert.True(w.MyFlag.IsBlockedChat);
                // The text announces 5 minutes; BlockChatMinutes holds 6, while the single log
                // line shows 5.
                Assert.Equal(6, w.MyFlag.BlockChatMinutes);
                Assert.Equal(1, LogCount(StringTable.TMToChat() + 5 + StringTable.Minute()));
            }
            finally
            {
                // Clears the PRO session so it cannot carry over into other tests.
                SessionManager.ClearSession();
            }
        }

        [Fact]
        public void PrivateMessagesAreLoggedTheTradeContactAnsweredAndTheAlertPlayed()
        {
            QuestBot w = Account(1, out GameClient c);
            w.Settings.ChatAlert = true;
            // The test requires the ChatFileMP3 file to exist while ChatAlert is on.
            Assert.True(File.Exists(StringTable.ChatFileMP3()));
            Run(w, c, 986, Private("Buyer", "hello"));
            Assert.Equal(1, LogCount("hello" + StringTable.FromPerson() + "Buyer"));

            // A private line from the AcceptTradeName sender is not logged; instead the client
            // receives an action whose arguments contain TMToTrade.
            Run(w, c, 986, Private(StringTable.AcceptTradeName(), "trade?"));
            Assert.Equal(0, LogCount("trade?"));
            Assert.Contains(c.Actions, a => a.Args.Contains(StringTable.TMToTrade()));
            Thread.Sleep(200);
        }

        [Fact]
        public void SectBossAnnouncementIsStoredAndLoggedForPartyRoles0And2Only()
        {
            string text = StringTable.AcBaPhaiMarker() + StringTable.AcBaPhaiKeyword() + StringTable.AcBaPhaiStart() + "Boss" + StringTable.AcBaPhaiEnd();
            // Three parties: none, one led by the account's own database id 70, and one led by 50.
            // The line is stored in every case but logged only when the first member is not 50.
            foreach (int[] party in new[] { new int[0], new[] { 70, 80 }, new[] { 50, 70 } })
            {
                QuestBot w = Account(1, out GameClient c);
                // A distinct name per case keeps LogCount from counting lines logged in earlier
                // iterations.
                w.Myself.Name = "role" + party.Length + party.FirstOrDefault();
                w.MyParty.AllMembers.AddRange(party.Select(id => new PartyMember { DatabaseID = id }));
                Run(w, c, 986, Chat(4, text));
                Assert.Equal("Boss", w.Settings.AcBaPhai);
                Assert.NotEqual(0, w.Settings.AcBaPhaiStamp);
                Assert.Equal(party.FirstOrDefault() == 50 ? 0 : 1, LogCount(w.Myself.Name + ": " + frmMain.langABPhaiLog));
            }
        }

        private static object Call(frmMain f, string handler, object sender = null)
        {
            // Handlers are private instance methods taking sender and EventArgs; an unknown name
            // makes GetMethod return null, and the Invoke then throws.
            return typeof(frmMain).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new[] { sender, EventArgs.Empty });
        }

        private static List<LoginProfile> Profiles(int count)
        {
            // Appends to the program's shared profile list and returns that same list, so repeated
            // calls keep growing it.
            List<LoginProfile> list = frmLogin.GAuto.Settings.ListLoginProfile;
            for (int i = 0; i < count; i++) list.Add(new LoginProfile { Username = "u" + i, Server = "s" + i, NPH = StringTable.PublisherKindA() });
            return list;
        }

        [Fact]
        public void ProfileMenuFollowsTheProfilesAndMarksAndBatchesSetTheirValues()
        {
            List<LoginProfile> list = Profiles(3);
            using (frmMain f = new frmMain())
            {
                // The menu is read through its private field, under the name it has in frmMain.
                ToolStripMenuItem menu = (ToolStripMenuItem)typeof(frmMain).GetField("tựĐăngNhậpToolStripMenuItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                // The first two dropdown items are skipped; profile entries follow them as
                // "username - server".
                Func<string[]> items = () => menu.DropDownItems.Cast<ToolStripItem>().Skip(2).Select(i => i.Text).ToArray();
                Call(f, "RefreshLoginProfileMenu");
                Assert.Equal(new[] { "u0 - s0", "u1 - s1", "u2 - s2" }, items());
                list[1].Server = "t1";
                Call(f, "RefreshLoginProfileMenu");
                Assert.Equal(new[] { "u0 - s0", "u1 - t1", "u2 - s2" }, items());
                list.RemoveAt(0);
                Call(f, "RefreshLoginProfileMenu");
                Assert.Equal(new[] { "u1 - t1", "u2 - s2" }, items());

                list.Clear();
                Profiles(22);
                // Of 22 profiles, the first is already handled and the second already marked; each
                // result counts the marked profiles minus that pre-marked one.
                list[0].IsHandled = true;
                list[1].NeedHandle = true;
                int[] marked = new[] { "MarkProfiles3Click", "MarkProfiles6Click", "MarkProfiles9Click", "MarkProfiles99Click" }
                    .Select(h => { Call(f, h); return list.Count(p => p.NeedHandle) - 1; }).ToArray();
                // Marks add up: 3, then 6 more for 9, then 9 more for 18, and the 99 handler stops
                // at 20, the profiles left after one handled and one pre-marked among 22.
                Assert.Equal(new[] { 3, 9, 18, 20 }, marked);
                Assert.True(frmLogin.GAuto.HasActiveProfile);

                foreach (int n in new[] { 1, 2, 4, 99 })
                {
                    // Each batch handler sets optLoginCungLuc to its own number.
                    Call(f, "SetLoginBatch" + n);
                    Assert.Equal(n, frmLogin.GAuto.Settings.optLoginCungLuc);
                }
            }
        }

        [Fact]
        public void ProfileClickQueuesOnlyAFreeProfileAndOnlyWithASession()
        {
            List<LoginProfile> list = Profiles(2);
            list[0].IsHandled = true;
            // An unstarted, empty thread sits in MatchingThread during the clicks.
            frmGLogin.MatchingThread = new Thread(() => { });
            ToolStripMenuItem free = new ToolStripMenuItem("u1 - s1");
            int shown = 0;
            using (frmMain f = new frmMain())
            {
                // Adds up the dialogs shown during a click, each answered with OK.
                Action<ToolStripMenuItem> click = item => shown += TestSetup.Answering(DialogResult.OK, () => Call(f, "LoginProfileMenuClick", item)).Count;
                // Without a session the click shows one dialog and neither queues nor marks the
                // profile.
                click(free);
                Assert.Equal(1, shown);
                Assert.False(list[1].NeedHandle);
                Assert.Empty(frmGLogin.LoginQueue);

                StartProSession();
                // With a session the handled u0 is not queued, and two clicks on the free profile
                // queue it once and mark it, with no further dialog.
                click(new ToolStripMenuItem("u0 - s0"));
                click(free);
                click(free);
                Assert.Equal(1, shown);
                Assert.Equal(new[] { list[1] }, frmGLogin.LoginQueue.Select(q => q.Key));
                Assert.True(list[1].NeedHandle);
            }
            // Runs after the form is disposed and clears what this test set in static state.
            SessionManager.ClearSession();
            frmGLogin.MatchingThread = null;
        }
        [Fact]
        public void ProfileWindowAddsAProfileAndTheMatchingThreadLogsInABatchAtATime()
        {
            using (frmMain f = new frmMain())
            {
                // Opens the profile window, fills its fields and adds the profile through the Add
                // button.
                Call(f, "ShowProfileForm");
                frmGLogin form = frmLogin.formProfile;
                form.txtUsername.Text = "u";
                form.txtPassword.Text = "pw";
                form.txtServer.Text = "s";
                form.txtPublisher.Text = StringTable.PublisherKindA();
                form.btnAdd.PerformClick();
                form.Close();
            }
            List<LoginProfile> list = frmLogin.GAuto.Settings.ListLoginProfile;
            LoginProfile added = Assert.Single(list);
            StartProSession();
            Assert.Equal(new[] { "u", "pw", "s", StringTable.PublisherKindA() }, new[] { added.Username, added.Password, added.Server, added.NPH });

            // The added profile stays at index 0, with u0 and u1 at 1 and 2; the first two are
            // marked and u1 is queued directly.
            Profiles(2);
            list[0].NeedHandle = list[1].NeedHandle = true;
            frmGLogin.QueueLogin(list[2], -1);
            frmLogin.GAuto.Settings.optLoginCungLuc = 2;
            List<QuestBot> accounts = frmLogin.GAuto.AllAutoAccounts;
            try
            {
                // One pass takes the queued profile, then the marked ones in list order, two at a time.
                frmGLogin.MatchProfiles();
                // With a batch of 2, list[2] from the queue and list[0] take both places, each as
                // an account waiting for game login at status 3.
                Assert.Equal(new[] { list[2], list[0] }, accounts.Select(a => a.AutoProfile));
                Assert.All(accounts, a => Assert.True(a.MyFlag.NeedAutoLogin && a.MyFlag.InGameStatus == 3 && a.AutoProfile.IsHandled));
                Assert.False(list[1].IsHandled);
                // A game login reply, parsed by the account's thread, frees a place for the last
                // one, which the matching thread takes.
                GameClient.Find(accounts[0].Target.ProcessID).Deliver(319, new byte[0]);
                Assert.True(SpinWait.SpinUntil(() => accounts[0].MyFlag.InGameStatus == 100, 2000));
                frmGLogin.StartMatchingThread();
                Assert.True(SpinWait.SpinUntil(() => list[1].IsHandled, 2000));
                Assert.Same(list[1], accounts[2].AutoProfile);
            }
            finally
            {
                SessionManager.StopAllAutoAccounts();
                // Joining makes sure the matching thread has ended before the next test resets
                // state.
                frmGLogin.MatchingThread?.Join();
                frmGLogin.MatchingThread = null;
                MemoryReader.Exiting = false;
            }
        }

        [Fact]
        public void ABoundProfileLogsInOnItsClientAndIsInGameOnceTheLoadingWaitIsOver()
        {
            StartProSession();
            List<LoginProfile> list = Profiles(2);
            list[0].Password = "pw";
            frmGLogin.QueueLogin(list[0], -1);
            frmGLogin.QueueLogin(list[1], -1);
            frmLogin.GAuto.Settings.optLoginCungLuc = 2;
            List<QuestBot> accounts = frmLogin.GAuto.AllAutoAccounts;
            try
            {
                frmGLogin.MatchProfiles();
                GameClient[] clients = accounts.Select(a => GameClient.Find(a.Target.ProcessID)).ToArray();
                ClientAction login = Assert.Single(clients[0].Actions);
                Assert.Equal(QuestBot.ActGameLogin, login.Code);
                // The login action carries username, password, server and publisher, in that
                // order.
                Assert.Equal(new object[] { "u0", "pw", "s0", StringTable.PublisherKindA() }, login.Args);
                Assert.Equal("u1", Assert.Single(clients[1].Actions).Args[0]);

                byte[] invalidPassword = new byte[54];
                // Body byte 50, offset 56 in the earlier test's array with header, marks an
                // invalid password and sends account 1 to status 4.
                invalidPassword[50] = 1;
                clients[1].Deliver(223, invalidPassword);
                clients[0].Deliver(319, new byte[0]);
                Assert.True(SpinWait.SpinUntil(() => accounts[0].MyFlag.InGameStatus == 100 && accounts[1].MyFlag.InGameStatus == 4, 2000));
                // Status 100 alone is not in game; the finish stamp still lies ahead.
                Thread.Sleep(100);
                Assert.False(accounts[0].MyFlag.IsInGame);
                // The loading wait is over.
                accounts[0].MyFlag.InGameFinishLoadingStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
                // With the stamp at now, the account's thread sets IsInGame, while the account
                // with the rejected password never does.
                Assert.True(SpinWait.SpinUntil(() => accounts[0].MyFlag.IsInGame, 2000));
                Assert.False(accounts[1].MyFlag.IsInGame);
            }
            finally
            {
                // Stops the account threads and resets Exiting for the tests that follow.
                SessionManager.StopAllAutoAccounts();
                MemoryReader.Exiting = false;
            }
        }
    }
}

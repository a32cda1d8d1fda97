/*
 * Plays the bot's automation routines against a launched game client and checks what they do. Each
 * test builds a QuestBot bound to the client's process, sets the account and game-data state
 * directly, then runs one or more ticks (RunSelectedRoutines) or a single routine. It then
 * compares the client's recorded actions, as strings built by Act, and the bot's state. The shared
 * static state (frmLogin.MyBases and the SessionManager session) is cleared in both the
 * constructor and Dispose, so each test starts with no game data and no login; StartSession and
 * Gates fill them per test. Routines that block after an action run on a worker thread through
 * RunUntil, and Age pushes a bot stopwatch forward so that time-gated steps come due without
 * waiting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using App;
using Automation;
using Localization;
using Native;
using Newtonsoft.Json.Linq;
using SydeDex.Licensing;
using Xunit;

namespace SydeDex.Tests
{
    /// <summary>
    /// The automation routines played through the client stand-in: an account bound to a launched
    /// client (no thread started), its state set as the game would, one tick or routine call, then
    /// the actions that the client recorded and the account's state.
    /// </summary>
    public class AutomationTests : IDisposable
    {
        /// <summary>
        /// The launched client; every action a routine sends is recorded here and read back through
        /// Actions().
        /// </summary>
        private readonly GameClient client;
        /// <summary>
        /// Built fresh for each test, since xUnit makes a new instance per test; no worker thread
        /// is started, so ticks run only when a test calls them.
        /// </summary>
        private readonly QuestBot bot;

        /// <summary>
        /// Order matters: program state and the cleared statics come first, then the client is
        /// launched so its ProcessId can be bound to the bot. AI is enabled and the character gets
        /// ID 7, name "Me" and full HP/MP as the baseline that each test changes. The name "Me" is
        /// what the flower test matches against a flower's DanhHieu.
        /// </summary>
        public AutomationTests()
        {
            TestSetup.StartProgramState();
            SessionManager.ClearSession();
            frmLogin.MyBases.Clear();
            this.client = GameClient.Launch();
            this.bot = new QuestBot();
            this.bot.Target.ProcessID = this.client.ProcessId;
            this.bot.IsAIEnabled = true;
            this.bot.Myself.ID = 7;
            this.bot.Myself.Name = "Me";
            this.bot.Myself.HPPercent = 100;
            this.bot.Myself.MPPercent = 100;
        }

        /// <summary>
        /// xUnit calls this after each test; it exits the client and empties the static map bases
        /// and session so that no game data or login leaks into the next test.
        /// </summary>
        public void Dispose()
        {
            this.client.Exit();
            frmLogin.MyBases.Clear();
            SessionManager.ClearSession();
        }

        /// <summary>
        /// The clock the bot's stamps are compared against, so a test sets a stamp such as
        /// LastPlayTimeStamp = Now - 1000 to make a one-second step already due.
        /// </summary>
        private static long Now
        {
            get { return frmLogin.GlobalTimer.ElapsedMilliseconds; }
        }

        /// <summary>
        /// Expected actions are compared as ClientAction strings, so an expectation is equal only
        /// when the code and every argument, in order, match what was recorded.
        /// </summary>
        private static string Act(int code, params object[] args)
        {
            return new ClientAction(code, args).ToString();
        }

        /// <summary>
        /// A snapshot of every action recorded since launch or the last ClearActions; later
        /// recordings don't change the returned list.
        /// </summary>
        private List<string> Actions()
        {
            return this.client.Actions.Select(a => a.ToString()).ToList();
        }

        /// <summary>
        /// Sets the character's map and position; distances in the tests are counted in these tile
        /// units, for example (276, 295) to a monster at (280, 295) is 4.
        /// </summary>
        private void At(int mapID, float x, float y)
        {
            this.bot.Myself.MapID = mapID;
            this.bot.Myself.PosX = x;
            this.bot.Myself.PosY = y;
        }

        /// <summary>
        /// Runs the action on a thread until the client records the action awaited, then ends the
        /// routine's sleep that follows it.
        /// </summary>
        private void RunUntil(Action routine, string awaited)
        {
            // An interrupted routine throws ThreadInterruptedException on its next sleep or wait;
            // swallowing it lets the thread end quietly so Join can succeed.
            Thread thread = new Thread(() =>
            {
                try
                {
                    routine();
                }
                catch (ThreadInterruptedException)
                {
                }
            });
            thread.Start();
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 5 ms for up to 3 seconds; if the awaited action never shows, the loop
            // still ends and the assertions that follow report the missing action.
            while (!this.Actions().Contains(awaited) && watch.ElapsedMilliseconds < 3000)
            {
                Thread.Sleep(5);
            }
            // Interrupt also takes effect when the routine is not yet blocked: it fires at its
            // next sleep, so the thread cannot hang. Join must finish within a second or the test
            // fails.
            thread.Interrupt();
            Assert.True(thread.Join(1000));
        }

        /// <summary>
        /// Moves the stopwatch on by ms, as if that time had passed.
        /// </summary>
        private static void Age(Stopwatch watch, long ms)
        {
            // Reaches into Stopwatch's private "elapsed" tick count by reflection and adds ms
            // converted to ticks. With a Frequency of 10,000,000, 2000 ms adds 20,000,000 ticks,
            // so ElapsedMilliseconds jumps by 2000.
            FieldInfo elapsed = typeof(Stopwatch).GetField("elapsed", BindingFlags.NonPublic | BindingFlags.Instance);
            elapsed.SetValue(watch, (long)elapsed.GetValue(watch) + ms * Stopwatch.Frequency / 1000);
        }

        /// <summary>
        /// A one-count item with the given ID and the item type that StringTable.bZ() returns.
        /// </summary>
        private static InventoryItem Equipment(int itemID)
        {
            return new InventoryItem { ItemID = itemID, ItemCount = 1, ItemType = StringTable.bZ() };
        }

        private static void Gates()
        {
            // Map 10 has a portal at (50, 60) to map 11; map 11 a run gate at (20, 20) to map 12
            // through NPC 77's menu 5, entry 1.
            frmLogin.MyBases.Add(new MapBase { MapID = 10, Links = { new AutoPathEntry { MapID = 11, GatePosX = 50, GatePosY = 60, GateType = GateKind.Portal } } });
            // The -1 values leave the second and third menu steps unused, so only menu 5, entry 1
            // is sent after opening the talk.
            frmLogin.MyBases.Add(new MapBase { MapID = 11, Links = { new AutoPathEntry { MapID = 12, GatePosX = 20, GatePosY = 20, GateType = GateKind.Run, NPC_ID = 77, NPCMenuTypeID_1 = 5, NPCMenuIndex_1 = 1, NPCMenuTypeID_2 = -1, NPCMenuIndex_2 = -1, NPCMenuTypeID_3 = -1, NPCMenuIndex_3 = -1 } } });
            // Map 12 has no links, so it is the end of the chain and no route leads back from it.
            frmLogin.MyBases.Add(new MapBase { MapID = 12 });
        }

        /// <summary>
        /// Sets the NHIEMVU mode and the long-move target but not MoveLongTrigger; the tests that
        /// need the trigger set it themselves.
        /// </summary>
        private void LongMoveTo(int mapID, int x, int y)
        {
            this.bot.Settings.AIMode = BotBase.AIMode2.NHIEMVU;
            this.bot.Myself.IsLongMove = true;
            this.bot.Myself.LongMoveMapID = mapID;
            this.bot.Myself.LongMoveX = x;
            this.bot.Myself.LongMoveY = y;
        }

        /// <summary>
        /// Runs one sell cycle: farm while the bag has room, switch to selling on a full bag, sell
        /// at the map 0 vendor, then reset; last, a pending trip is dropped away from town.
        /// </summary>
        [Fact]
        public void AutoSellFarmsWhileTheBagHasRoomThenSellsAtTheTownVendorKeepingProtectedItems()
        {
            StartSession();
            this.At(0, 276, 295);
            this.bot.Settings.cboxTuMuaBan = true;
            // A monster 4 tiles away, so the first tick selects and attacks it instead of moving.
            this.bot.MyQuai.AllQuai.Add(new Monster { ID = 500, Name = "m", HPPercent = 100, PosX = 280, PosY = 295 });
            this.bot.MyInventory.AllItems[3] = Equipment(10100001);
            this.bot.MyInventory.AllItems[4] = Equipment(10300001);
            this.bot.MyInventory.AllItems[5] = new InventoryItem { ItemID = 30601004, ItemCount = 5 };

            this.bot.RunSelectedRoutines();
            Assert.Equal(new[] { Act(QuestBot.ActSelectTarget, 500), Act(QuestBot.ActAttackTarget, 500, 809, 0, 0, false, false) }, this.Actions());
            // With room in the bag the vendor trip has not been set.
            Assert.False(this.bot.Myself.isBanDoChoNPC);

            // A full bag switches to selling; the next tick reaches the vendor of map 0 (NPC 49),
            // talks to it and sells the one item that IsProtectedItem does not keep.
            this.client.ClearActions();
            this.bot.Myself.FlagFullBoc = true;
            this.bot.RunSelectedRoutines();
            Assert.True(this.bot.Myself.isBanDoChoNPC);
            this.bot.RunSelectedRoutines();
            // Two talk actions to NPC 49 (menu 0 then 101), then a sale of slot 3 only; slots 4
            // and 5 are left in the bag.
            Assert.Equal(new[] { Act(QuestBot.ActSendTalkNpc, 0, 0, 49, false, false), Act(QuestBot.ActSendTalkNpc, 101, 0, 49, false, false), Act(QuestBot.ActNpcSellItem, 3, 49, 0) }, this.Actions());
            // After the sale the flag is 2; the next tick takes it back to 0 and ends the trip.
            Assert.Equal(2, this.bot.Myself.sellItemFlag);
            this.bot.RunSelectedRoutines();
            Assert.Equal(0, this.bot.Myself.sellItemFlag);
            Assert.False(this.bot.Myself.isBanDoChoNPC);

            // Away from town, the vendor trip is dropped.
            this.client.ClearActions();
            this.At(50, 10, 10);
            // A trip half done (flag 1, moving) on map 50; the tick clears it without sending
            // anything and sets the status to IDLE.
            this.bot.Myself.isBanDoChoNPC = true;
            this.bot.Myself.sellItemFlag = 1;
            this.bot.Myself.Status = BotBase.PlayerStatus.GOGOGO;
            this.bot.RunSelectedRoutines();
            Assert.Empty(this.Actions());
            Assert.Equal(0, this.bot.Myself.sellItemFlag);
            Assert.Equal(BotBase.PlayerStatus.IDLE, this.bot.Myself.Status);
        }

        /// <summary>
        /// Covers the three outcomes of a long move: a hop through a route gate, the fallback to
        /// the client's own cross-map move, and the end near the spot.
        /// </summary>
        [Fact]
        public void LongMoveWalksIntoAPortalFallsBackToAutoMoveWithoutARouteAndEndsWithinTwoTiles()
        {
            Gates();
            this.At(10, 0, 0);
            this.LongMoveTo(12, 30, 40);
            this.bot.RunSelectedRoutines();
            // From map 10 the route's first gate is the portal at (50, 60), so the tick mounts and
            // walks to it and sets the next map, 11, as the target.
            Assert.Equal(new[] { Act(QuestBot.ActMountHorse), Act(QuestBot.ActMoveToIfReady, 50, 60) }, this.Actions());
            Assert.Equal(11, this.bot.Myself.TargetMapID);

            // Without a route in the game data the long move falls back to the client's own
            // move across maps (once its one-second step has come).
            frmLogin.MyBases.Clear();
            this.client.ClearActions();
            this.bot.Myself.MoveLongTrigger = true;
            this.bot.Myself.TargetX = 30;
            this.bot.Myself.TargetY = 40;
            this.bot.Myself.TargetMapID = 12;
            // Pushing the path stamp 2 seconds on makes the one-second recalculation due on this
            // tick.
            Age(this.bot.Myself.CalcPathStamp, 2000);
            this.bot.RunSelectedRoutines();
            // Mounting is sent twice before the cross-map move to (30, 40) on map 12. After that
            // the long move hands over to the automatic move, which the next two asserts confirm.
            Assert.Equal(new[] { Act(QuestBot.ActMountHorse), Act(QuestBot.ActMountHorse), Act(QuestBot.ActMoveToCoordinateAcrossMap, 30, 40, 12) }, this.Actions());
            Assert.True(this.bot.Myself.UseAutoMove);
            Assert.False(this.bot.Myself.IsLongMove);

            // On the destination map, within 2 tiles of the spot, the move ends.
            this.At(12, 31, 40);
            this.LongMoveTo(12, 30, 40);
            this.bot.Myself.Status = BotBase.PlayerStatus.GOGOGO;
            this.bot.RunSelectedRoutines();
            Assert.False(this.bot.Myself.IsLongMove);
            Assert.False(this.bot.Myself.MoveLongTrigger);
            Assert.Equal(BotBase.PlayerStatus.IDLE, this.bot.Myself.Status);
        }

        [Fact]
        public void AGoGoGoMoveIsMadeOnceASecondOnFootByFlashOrAcrossMaps()
        {
            // On the last map of a long move, 63 tiles from the spot.
            Gates();
            // HorseType 0, so no mount action is expected.
            this.bot.Myself.HorseType = 0;
            this.At(12, 93, 40);
            this.LongMoveTo(12, 30, 40);
            // Three ticks in quick succession record a single ActMoveTo, showing that the move is
            // sent at most once a second.
            for (int i = 0; i < 3; i++)
            {
                this.bot.RunSelectedRoutines();
            }
            Assert.Equal(new[] { Act(QuestBot.ActMoveTo, 30, 40) }, this.Actions());

            this.bot.Myself.IsLongMove = false;
            this.bot.Myself.MoveFlashPos = true;
            // Clearing the cooldown stamps lets the next move go out at once instead of waiting
            // out the second.
            this.bot.MyFlag.CooldownStamps.Clear();
            this.bot.RunSelectedRoutines();
            this.bot.Myself.TargetMapID = 11;
            this.bot.Myself.MoveAcrossMap = true;
            this.bot.MyFlag.CooldownStamps.Clear();
            this.bot.RunSelectedRoutines();
            // The three move kinds in order: on foot, flash to point (false flag), and across maps
            // to map 11.
            Assert.Equal(new[] { Act(QuestBot.ActMoveTo, 30, 40), Act(QuestBot.ActMoveToPoint, 30, 40, false), Act(QuestBot.ActMoveToCoordinateAcrossMap, 30, 40, 11) }, this.Actions());
        }

        [Fact]
        public void LongMoveTalksToARunGatesNpcWithItsMenus()
        {
            Gates();
            // One tile from the run gate at (20, 20) on map 11, so the tick talks to the gate's
            // NPC instead of walking.
            this.At(11, 21, 20);
            this.LongMoveTo(12, 30, 40);
            string menu = Act(QuestBot.ActSendTalkNpc, 5, 1, 77, true, false);
            // The routine sleeps after sending the menu, so it runs on a worker thread until the
            // menu action appears.
            this.RunUntil(this.bot.RunSelectedRoutines, menu);
            // Talking opens with menu 0, entry 0 to NPC 77, then sends the gate's own menu 5,
            // entry 1. The next map becomes 12.
            Assert.Equal(new[] { Act(QuestBot.ActMountHorse), Act(QuestBot.ActSendTalkNpc, 0, 0, 77, true, false), menu }, this.Actions());
            Assert.Equal(12, this.bot.Myself.TargetMapID);
        }

        /// <summary>
        /// A login that the licence server granted, with the free tier's options allowed. The
        /// game data is in place, so no bundle is asked for.
        /// </summary>
        private static void StartSession()
        {
            // Map 30 is added to the bases so that the tests that hunt there have game data for
            // it.
            frmLogin.MyBases.Add(new MapBase { MapID = 30 });
            FeaturePolicy policy = new FeaturePolicy { AllowCoBanExt = true, AllowTabKyNang = true, AllowTabVatPham = true, MaxAccounts = 1, RecheckIntervalSec = 3600 };
            // The server reply fields the session needs (ok, user, session ID, token and the free
            // policy) with "hw1" as the second argument. The assert checks that some feature is
            // unlocked before the test goes on.
            SessionManager.ApplyLoginResponse(new JObject { ["ok"] = true, ["username"] = "u1", ["session_id"] = "s1", ["session_token"] = "t1", ["free_policy"] = JObject.FromObject(policy) }, "hw1");
            Assert.True(SessionManager.CanUseAnyFeature());
        }

        /// <summary>
        /// The tests count ActUseHealItem(true) as the return action. The client is not cleared
        /// between checks, so this count is cumulative across a test.
        /// </summary>
        private int ReturnsToTown()
        {
            return this.Actions().Count(a => a == Act(QuestBot.ActUseHealItem, true));
        }

        /// <summary>
        /// Each block turns one return trigger on and checks that the cumulative count rises by
        /// one, or stays put where no return is due.
        /// </summary>
        [Fact]
        public void ReturnToTownStartsOnLowHpNoFoodNoBnmOrAFullBagAndSavesTheSpot()
        {
            StartSession();
            this.bot.Settings.MapID = 30;
            this.bot.Settings.CenterX = 40;
            this.bot.Settings.CenterY = 45;
            this.bot.MyInventory.AllItems[0] = new InventoryItem { ItemID = 30601004, ItemCount = 3 };
            this.bot.MyInventory.AllItems[1] = new InventoryItem { ItemID = 30602001, ItemCount = 3 };
            this.At(30, 50, 60);

            // Low HP returns only with a heal map set; on the hunting map its center is saved.
            this.bot.Settings.cboxVeThanhHetMau = true;
            this.bot.Settings.numVeThanhHP = 30;
            this.bot.Myself.HPPercent = 20;
            // The HP option is on and HP is below 30, but no heal map is set yet, so nothing is
            // sent; setting HealMapID to 0 makes the next check send the return.
            this.bot.CheckReturnToCity(false);
            Assert.Equal(0, this.ReturnsToTown());
            this.bot.Settings.HealMapID = 0;
            this.bot.CheckReturnToCity(false);
            Assert.Equal(1, this.ReturnsToTown());
            Assert.Equal(BotBase.PlayerStatus.VETHANH, this.bot.Myself.Status);
            this.bot.Myself.Status = BotBase.PlayerStatus.IDLE;
            // On the hunting map the saved spot is the settings' center (map 30, 40, 45), not the
            // current position (50, 60).
            Assert.Equal(new[] { 30f, 40f, 45f }, new[] { this.bot.Myself.SavedMapID, this.bot.Myself.SavedPosX, this.bot.Myself.SavedPosY });
            this.bot.Myself.HPPercent = 100;

            // Without 30601004, then without pet food.
            this.bot.Settings.cboxVeThanhHetBNM = true;
            this.bot.Settings.cboxVeThanhHetThucAn = true;
            this.bot.Myself.Status = BotBase.PlayerStatus.IDLE;
            // With both items present the two new triggers don't fire, so the count stays 1.
            this.bot.CheckReturnToCity(false);
            Assert.Equal(1, this.ReturnsToTown());
            // An empty slot 0 removes item 30601004, and the count goes to 2.
            this.bot.MyInventory.AllItems[0] = new InventoryItem();
            this.bot.Myself.Status = BotBase.PlayerStatus.IDLE;
            this.bot.CheckReturnToCity(false);
            Assert.Equal(2, this.ReturnsToTown());
            this.bot.MyInventory.AllItems[0] = new InventoryItem { ItemID = 30601004, ItemCount = 3 };
            this.bot.MyInventory.AllItems[1] = new InventoryItem();
            this.bot.Myself.Status = BotBase.PlayerStatus.IDLE;
            this.bot.CheckReturnToCity(false);
            Assert.Equal(3, this.ReturnsToTown());
            // The 30602999 in slot 1 satisfies the food check: the NHIEMVU check below records no
            // return even with the bag flag set.
            this.bot.MyInventory.AllItems[1] = new InventoryItem { ItemID = 30602999, ItemCount = 3 };

            // A full bag, except in NHIEMVU mode; away from the hunting map, this spot is saved.
            this.bot.Settings.cboxFullThungVE = true;
            this.bot.Myself.FullThungRoi = true;
            this.bot.Settings.AIMode = BotBase.AIMode2.NHIEMVU;
            this.bot.Myself.Status = BotBase.PlayerStatus.IDLE;
            this.bot.CheckReturnToCity(false);
            // In NHIEMVU mode a full bag doesn't send a return, so the count stays 3.
            Assert.Equal(3, this.ReturnsToTown());
            this.bot.Settings.AIMode = BotBase.AIMode2.DANHQUANHDIEM;
            this.At(31, 7, 8);
            this.bot.Myself.Status = BotBase.PlayerStatus.IDLE;
            this.bot.CheckReturnToCity(false);
            Assert.Equal(4, this.ReturnsToTown());
            Assert.False(this.bot.Myself.FullThungRoi);
            // On map 31, away from the hunting map 30, the current spot (31, 7, 8) is saved and
            // the full-bag flag is cleared.
            Assert.Equal(new[] { 31f, 7f, 8f }, new[] { this.bot.Myself.SavedMapID, this.bot.Myself.SavedPosX, this.bot.Myself.SavedPosY });

            // In town nothing returns.
            this.bot.Myself.FullThungRoi = true;
            // On map 1, even with the bag flag set again, no return is sent.
            this.At(1, 7, 8);
            this.bot.Myself.Status = BotBase.PlayerStatus.IDLE;
            this.bot.CheckReturnToCity(false);
            Assert.Equal(4, this.ReturnsToTown());
        }

        [Fact]
        public void AReturnToTownIsSentOnceThenItsTriggersPauseWhenItHadTimeToLeaveUntilTheCharacterRecovered()
        {
            StartSession();
            this.bot.Settings.MapID = 30;
            this.bot.Settings.HealMapID = 0;
            this.bot.Settings.cboxVeThanhHetMau = true;
            this.bot.Settings.numVeThanhHP = 30;
            this.bot.Myself.HPPercent = 20;
            this.At(30, 40, 45);
            // Five ticks with HP still at 20% record a single return.
            for (int i = 0; i < 5; i++)
            {
                this.bot.RunSelectedRoutines();
            }
            Assert.Equal(1, this.ReturnsToTown());

            // 10 s on, on the hunting map, the triggers pause; 60 s later they come back.
            Age(this.bot.Myself.veThanhFlagTimeStamp, 10000);
            this.bot.RunSelectedRoutines();
            Assert.Equal(BotBase.PlayerStatus.IDLE, this.bot.Myself.Status);
            Assert.False(this.bot.Settings.cboxVeThanhHetMau);
            Assert.Equal(1, this.ReturnsToTown());
            // Another 60 seconds brings the option back, and since HP is still 20% a second return
            // goes out.
            Age(this.bot.Myself.veThanhFlagTimeStamp, 60000);
            this.bot.RunSelectedRoutines();
            Assert.Equal(2, this.ReturnsToTown());
        }

        [Fact]
        public void SkillsOnTheTargetGoByCooldownRageAndMpAreaSkillsNeedMonstersNearAndEachIsCastOnce()
        {
            StartSession();
            this.At(30, 100, 100);
            // The character is at (100, 100) and the target at (110, 100), 10 tiles away.
            Monster target = new Monster { ID = 600, Name = "m", HPPercent = 100, PosX = 110, PosY = 100 };
            this.bot.MyQuai.AllQuai.Add(target);
            this.bot.Myself.CurrentTarget = target;
            // Skill 102 needs 50 rage, per this delay entry.
            this.bot.MySkills.SkillDelays.Add(new SkillDelayInfo { SkillID = 102, RageRequired = 50 });
            // Skill 100 was just played and has a 3-second delay, so it stays on cooldown until
            // its stamp is moved back.
            SkillEntry cooling = new SkillEntry { IsEnabled = true, SkillDelayInSecond = 3, LastPlayTimeStamp = Now, SkillItem = { ID = 100 } };
            this.bot.Settings.SkillPlayList.Add(cooling);
            this.bot.Settings.SkillPlayList.Add(new SkillEntry { IsEnabled = true, SkillItem = { ID = 101 } });
            this.bot.Settings.SkillPlayList.Add(new SkillEntry { IsEnabled = true, SkillItem = { ID = 102 } });
            // The Special = 1 skill is the area skill; when cast it is sent with target -1.
            this.bot.Settings.SkillPlayList.Add(new SkillEntry { IsEnabled = true, SkillItem = { ID = 312, Special = 1 } });
            // Disabled, so skill 103 never shows in any expectation.
            this.bot.Settings.SkillPlayList.Add(new SkillEntry { IsEnabled = false, SkillItem = { ID = 103 } });
            // Returns the actions of one tick and clears them, so each assert sees only that
            // tick's casts.
            Func<List<string>> casts = () => { List<string> posted = this.Actions(); this.client.ClearActions(); return posted; };
            Func<int, int, string> cast = (targetID, skillID) => Act(QuestBot.ActAttackTarget, targetID, skillID, 0, 0, true, false);

            // With the skill option off, nothing is played.
            this.bot.RunSelectedRoutines();
            Assert.Empty(casts());

            // The target 10 tiles away: the area skill waits, the rage skill lacks rage.
            this.bot.Settings.cboxSkillOnOff = true;
            this.bot.Myself.Rage = 10;
            this.bot.RunSelectedRoutines();
            // At 10 rage and 10 tiles only 101 goes: 100 is cooling, 102 lacks rage and 312 waits
            // for monsters near. No skill is left buffered.
            Assert.Equal(new[] { cast(600, 101) }, casts());
            Assert.Empty(this.bot.MySkills.SkillBuffer);

            // At 1% MP only the skill whose rage is met goes; the monster is near now.
            target.PosX = 102;
            this.bot.Myself.Rage = 60;
            this.bot.Myself.MPPercent = 1;
            this.bot.RunSelectedRoutines();
            // At 1% MP only 102 is cast.
            Assert.Equal(new[] { cast(600, 102) }, casts());

            this.bot.Myself.MPPercent = 100;
            this.bot.RunSelectedRoutines();
            // Back at full MP, each ready skill is cast once, in list order, and the area skill
            // with target -1.
            Assert.Equal(new[] { cast(600, 101), cast(600, 102), cast(-1, 312) }, casts());

            // Moving the stamp back 3 seconds ends skill 100's cooldown, and it is cast first as
            // it heads the list.
            cooling.LastPlayTimeStamp = Now - 3000;
            this.bot.RunSelectedRoutines();
            Assert.Equal(new[] { cast(600, 100), cast(600, 101), cast(600, 102), cast(-1, 312) }, casts());
        }

        [Fact]
        public void BuildPathGivesTheChainOfGatesTheDestinationAloneOrNull()
        {
            Gates();
            // The path from 10 to 12 has one entry per map passed. Each entry holds the gate on
            // that map: entry 10 has the portal at x 50 and entry 11 the run gate's NPC 77. Map 12
            // ends the path.
            List<AutoPathEntry> path = this.bot.BuildPath(10, 12, false);
            Assert.Equal(new[] { 10, 11, 12 }, path.Select(p => p.MapID));
            Assert.Equal(50, path[0].GatePosX);
            Assert.Equal(77, path[1].NPC_ID);
            // The entries are copies: the walk writes into them, not into the game data.
            path[0].GatePosX = 1;
            Assert.Equal(50, frmLogin.MyBases[0].Links[0].GatePosX);
            // Start and end equal gives the destination alone.
            Assert.Equal(new[] { 12 }, this.bot.BuildPath(12, 12, false).Select(p => p.MapID));
            // There is no link back from 12 to 10, and -1 names no map, so both give null.
            Assert.Null(this.bot.BuildPath(12, 10, false));
            Assert.Null(this.bot.BuildPath(10, -1, false));
        }

        [Fact]
        public void StartLongMoveToUsesATravelItemBoundToTheMapElseStartsACrossMapMoveAndWithoutASpotGoesIdle()
        {
            // No hunting spot is set yet, so StartLongMoveTo sends nothing, sets the status to
            // IDLE and logs a line ending in StringTable.bLm().
            this.At(10, 5, 5);
            this.bot.Myself.Status = BotBase.PlayerStatus.GOGOGO;
            this.bot.StartLongMoveTo();
            Assert.Empty(this.Actions());
            Assert.Equal(BotBase.PlayerStatus.IDLE, this.bot.Myself.Status);
            Assert.EndsWith(StringTable.bLm(), GameHelper.LogLines.Last());

            // The hunting tick starts it only away from the spot's map.
            this.bot.Settings.MapID = 12;
            this.bot.Settings.CenterX = 30;
            this.bot.Settings.CenterY = 40;
            this.At(12, 5, 5);
            // On map 12, the spot's own map, the tick doesn't start a long move.
            this.bot.RunSelectedRoutines();
            Assert.False(this.bot.Myself.IsLongMove);
            this.At(10, 5, 5);
            this.bot.RunSelectedRoutines();
            // On map 10 the tick mounts and starts a long move to (30, 40) on map 12, sets the
            // trigger and the GOGOGO status.
            Assert.Equal(new[] { Act(QuestBot.ActMountHorse) }, this.Actions());
            Assert.True(this.bot.Myself.IsLongMove && this.bot.Myself.MoveLongTrigger);
            Assert.Equal(12, this.bot.Myself.LongMoveMapID);
            Assert.Equal(30, this.bot.Myself.LongMoveX);
            Assert.Equal(BotBase.PlayerStatus.GOGOGO, this.bot.Myself.Status);

            // A travel item bound to another map is passed over; the one bound to map 12 is used.
            this.client.ClearActions();
            // Two items with ID 30008007: slot 1 has ItemMapID 13, slot 2 has BTDMapID 12.
            this.bot.MyInventory.AllItems[1] = new InventoryItem { ItemID = 30008007, ItemMapID = 13 };
            this.bot.MyInventory.AllItems[2] = new InventoryItem { ItemID = 30008007, BTDMapID = 12 };
            // Slot 2 is used; the 7 is the same value as the character's ID set in the
            // constructor.
            string use = Act(QuestBot.ActUseInventoryItem, 2, 7, 0, 0, 0, 0);
            this.RunUntil(this.bot.StartLongMoveTo, use);
            Assert.Equal(new[] { use }, this.Actions());
            // Using the item sets a nonzero dungphuStamp.
            Assert.True(this.bot.MyFlag.dungphuStamp > 0);
        }

        [Fact]
        public void EventQuestTickWalksToItsNpcAndNotWhenDeadOrInARestrictedMap()
        {
            // The event's item ID is set in the global settings, not in the bot's own.
            frmLogin.GAuto.Settings.TrungAcItemID = 30900001;
            this.bot.Settings.AIMode = BotBase.AIMode2.NHIEMVU;
            this.bot.Settings.cboxTANhanNV = true;
            this.bot.Myself.IsTrungAc = true;
            this.At(1, 100, 100);
            this.bot.RunSelectedRoutines();
            // On map 1 at (100, 100) the tick toggles the mount and walks to (224, 226).
            Assert.Equal(new[] { Act(QuestBot.ActToggleMount), Act(QuestBot.ActMoveTo, 224, 226) }, this.Actions());

            this.client.ClearActions();
            // A zero stamp makes the check due again on the next tick.
            this.bot.Myself.CheckLenhBaiTAStamp = 0;
            this.At(140, 100, 100);
            this.bot.RunSelectedRoutines();
            // On map 140 the tick sends a single move to (12, 24) instead.
            Assert.Equal(new[] { Act(QuestBot.ActMoveToIfReady, 12, 24) }, this.Actions());

            this.client.ClearActions();
            this.At(1, 100, 100);
            // At 0% HP the tick sends nothing.
            this.bot.Myself.HPPercent = 0;
            this.bot.RunSelectedRoutines();
            Assert.Empty(this.Actions());
        }

        [Fact]
        public void LuyenKimTickWalksToTheQuestGiverOnTheBuildingMapAndNotWhenDead()
        {
            this.bot.Settings.AIMode = BotBase.AIMode2.NHIEMVU;
            this.bot.Settings.cboxLKTuNhanNV = true;
            this.bot.Myself.IsLuyenKim = true;
            // Stamping a second back makes the step due on this tick.
            this.bot.Myself.LuyenKimStamp = Now - 1000;
            this.At(5001, 200, 200);
            this.bot.RunSelectedRoutines();
            // On map 5001 the tick walks to (66, 134).
            Assert.Equal(new[] { Act(QuestBot.ActMoveToPoint, 66, 134, false) }, this.Actions());

            this.client.ClearActions();
            this.bot.Myself.LuyenKimStamp = Now - 1000;
            this.bot.Myself.HPPercent = 0;
            this.bot.RunSelectedRoutines();
            Assert.Empty(this.Actions());
        }

        [Fact]
        public void ConstructionTickReadsTheQuestTargetAndWalksToTheGiverAndNotWhenDeadOrInARestrictedMap()
        {
            this.bot.Settings.AIMode = BotBase.AIMode2.NHIEMVU;
            this.bot.Myself.IsXayDung = true;
            this.bot.Myself.XayDungStamp = Now - 1000;
            // Both stamps are set far enough back that each timed step is due on this tick.
            this.bot.Myself.XayDungStamp2 = Now - 20000;
            // "120,85,3" sits inside the quest text; the tick reads it as X 120, Y 85 and map 3,
            // as the assert below checks.
            this.bot.Myself.QuestInfo = StringTable.bkT() + StringTable.bkU() + "120,85,3" + StringTable.BUy();
            this.At(5001, 200, 200);
            this.bot.RunSelectedRoutines();
            // Missions 1 and 2 are toggled, then the tick mounts and walks to the giver at (99,
            // 54).
            Assert.Equal(new[] { Act(QuestBot.ActToggleMission, 1), Act(QuestBot.ActToggleMission, 2), Act(QuestBot.ActMountHorse), Act(QuestBot.ActMoveToPoint, 99, 54, false) }, this.Actions());
            Assert.Equal(new[] { 120, 85, 3 }, new[] { this.bot.Myself.NhiemVuPosX, this.bot.Myself.NhiemVuPosY, this.bot.Myself.NhiemVuMapID });
            Assert.True(this.bot.Myself.XayDungCheckQ);

            this.client.ClearActions();
            this.bot.Myself.XayDungStamp = Now - 1000;
            this.At(145, 200, 200);
            this.bot.RunSelectedRoutines();
            // On map 145 the tick sends a single move to (12, 24).
            Assert.Equal(new[] { Act(QuestBot.ActMoveToIfReady, 12, 24) }, this.Actions());

            this.client.ClearActions();
            this.bot.Myself.XayDungStamp = Now - 1000;
            this.At(5001, 200, 200);
            this.bot.Myself.HPPercent = 0;
            this.bot.RunSelectedRoutines();
            Assert.Empty(this.Actions());

            // At the giver with the round done, the turn-in's confirmation counts the round and ends the talks.
            this.bot.Myself.HPPercent = 100;
            this.bot.Myself.XayDungStamp = Now - 1000;
            this.bot.Myself.XayDungNhanQ = this.bot.Myself.XayDungFinished = true;
            this.At(5001, 99, 54);
            string turnIn = Act(QuestBot.ActTalkToNearestNpc, 600038, -1, 99, 54, false);
            // The turn-in waits for a confirmation, so a second thread waits for the turn-in
            // action (up to 3 seconds) and then sets the event string the tick waits for.
            Thread confirm = new Thread(() =>
            {
                SpinWait.SpinUntil(() => this.Actions().Contains(turnIn), 3000);
                this.bot.Myself.EventString = StringTable.ban();
            });
            confirm.Start();
            this.bot.RunSelectedRoutines();
            confirm.Join();
            // The turn-in is sent exactly once.
            Assert.Single(this.Actions(), turnIn);
            // The round is counted in xaydungCounter (1), and actionCounter is back at 0.
            Assert.Equal(new[] { 0, 1 }, new[] { this.bot.Myself.actionCounter, this.bot.Myself.xaydungCounter });
        }

        [Fact]
        public void CraftingTickWalksToTheForgeAndNotWhenDead()
        {
            this.bot.Settings.AIMode = BotBase.AIMode2.NHIEMVU;
            this.bot.Myself.IsCheDo = true;
            this.bot.Myself.DiPhuBanStamp = Now - 1000;
            this.At(0, 100, 100);
            this.bot.RunSelectedRoutines();
            // On map 0 the tick walks to the forge at (347, 250) and leaves QuestStep at 0.
            Assert.Equal(new[] { Act(QuestBot.ActMoveToPoint, 347, 250, false) }, this.Actions());
            Assert.Equal(0, this.bot.Myself.QuestStep);

            this.client.ClearActions();
            this.bot.Myself.DiPhuBanStamp = Now - 1000;
            this.bot.Myself.HPPercent = 0;
            this.bot.RunSelectedRoutines();
            Assert.Empty(this.Actions());

            // On SubVersion 4 the trip to the forge waits for 50 good crafted items, which the bag holds past slot 29.
            this.client.ClearActions();
            this.bot.Myself.HPPercent = 100;
            this.bot.Target.SubVersion = 4;
            this.bot.Myself.QuestStep = 5;
            this.At(0, 347, 250);
            // 50 items with distinct IDs 10100001 to 10100050, each marked as crafted, with
            // SavedCode equal to its ID.
            for (int i = 0; i < 50; i++)
            {
                InventoryItem item = Equipment(10100001 + i);
                item.ItemSource = BotBase.ItemSourceKind.Đồ_Chế;
                item.SavedCode = item.ItemID;
                this.bot.MyInventory.AllItems[i] = item;
            }
            // ProcessCraftingQuest blocks after the confirm box, so it runs until
            // ActConfirmBox8(1, 1) is recorded.
            this.RunUntil(this.bot.ProcessCraftingQuest, Act(QuestBot.ActConfirmBox8, 1, 1));
            Assert.Contains(Act(QuestBot.ActConfirmBox8, 1, 1), this.Actions());
        }

        [Fact]
        public void FlowerTicksGoToTheFlowerMapAndHarvestAnAllysFlowerAndNotWhenDead()
        {
            this.bot.Settings.AIMode = BotBase.AIMode2.NHIEMVU;
            this.bot.Myself.isBonHoa = true;
            this.bot.Myself.DiPhuBanStamp = Now - 1000;
            this.At(5, 10, 10);
            this.bot.RunSelectedRoutines();
            // From map 5 the tick moves across maps to (252, 122) on map 2.
            Assert.Equal(new[] { Act(QuestBot.ActMoveToCoordinateAcrossMap, 252, 122, 2) }, this.Actions());

            // Harvesting only: the selected flower that this character planted is harvested.
            this.client.ClearActions();
            this.bot.Myself.isBonHoa = false;
            this.bot.Myself.isThuHoach = true;
            this.bot.Myself.DiPhuBanStamp = Now - 1000;
            // The planting stamp is put a minute ahead for the harvest part.
            this.bot.MyFlag.NoTrongHoaBonHoaStamp = Now + 60000;
            this.At(2, 100, 100);
            this.bot.MyQuai.AllQuai.Add(new Monster { ID = 900, Name = StringTable.bNA(), DanhHieu = "Other", PosX = 101, PosY = 100 });
            // Two flowers with the StringTable.bNA() name: one titled "Other", one titled "Me",
            // which matches the character's name.
            this.bot.MyQuai.AllQuai.Add(new Monster { ID = 901, Name = StringTable.bNA(), DanhHieu = "Me", PosX = 101, PosY = 101 });
            this.bot.MyQuai.TargetID = 900;
            this.bot.RunSelectedRoutines();
            this.bot.MyQuai.TargetID = 901;
            this.bot.Myself.DiPhuBanStamp = Now - 1000;
            this.bot.RunSelectedRoutines();
            // Selecting 900 sends nothing; only flower 901, titled with this character's name,
            // gets an attack action.
            Assert.Equal(new[] { Act(QuestBot.ActSendAttackTarget, 901) }, this.Actions());

            // With no flower due, planting waits for the soonest one, not the last one listed.
            this.bot.MyQuai.TargetID = -1;
            this.bot.Myself.HoaThuHoachData.Add(new PlayerState.HarvestRecord { id = 900, thuhoachStamp = Now + 3000 });
            this.bot.Myself.HoaThuHoachData.Add(new PlayerState.HarvestRecord { id = 901, thuhoachStamp = Now + 4500 });
            this.bot.Myself.DiPhuBanStamp = Now - 1000;
            this.bot.RunSelectedRoutines();
            // Two records due in 3000 and 4500 ms; the range takes the 3000 ms record and rules
            // out the 4500 ms one.
            Assert.InRange(this.bot.MyFlag.NoTrongHoaBonHoaStamp - Now, 3000, 4000);

            this.client.ClearActions();
            this.bot.Myself.DiPhuBanStamp = Now - 1000;
            // At 0% HP the flower tick sends nothing.
            this.bot.Myself.HPPercent = 0;
            this.bot.RunSelectedRoutines();
            Assert.Empty(this.Actions());
        }
    }
}

/*
 * Drives several out-of-combat routines of a QuestBot by reading and writing the shared Myself,
 * Settings and MyFlag state rather than by returning results. HandleSellingCycle picks a vendor
 * position and NPC slot for the current town, walks there through ReachPosition, talks to the NPC
 * and sells through SellBannedItems, with Myself.sellItemFlag moving between 0, 1 and 2 across
 * calls. StartLongMoveTo either uses a matching inventory item to jump to a map and point, or
 * primes the LongMove fields and hands off to ContinueLongMove. ContinueLongMove runs at most once
 * per second and either follows a BuildPath route or falls back to cross-map auto movement.
 * CheckReturnToCity pauses the return-to-city options for a while after a VETHANH arrival and
 * later restores them, then decides whether HP, MP, supplies or a full inventory call for
 * UseHealItem; the remaining helpers answer yes/no questions about item IDs, item text, language
 * strings and map IDs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using App;
using Localization;
using SydeDex;

namespace Automation
{
    public partial class QuestBot : BotBase
    {
        /// <summary>
        /// Runs one step of the town selling routine and is meant to be called repeatedly. Off a
        /// safe map every selling state is cleared. On a safe map, stage 0 becomes 1 when
        /// SellBannedItems(0, true) returns true. At stage 1 the town's vendor coordinates, map key
        /// and NPC slot are chosen, and once ReachPosition reports arrival the NPC is spoken to
        /// and, with cboxTuMuaBan on, the flag moves to 2. A flag of 0 or 2 falls into the final
        /// else branch, which resets it to 0.
        /// </summary>
        private void HandleSellingCycle()
        {

            // Each town branch sets cacheQuestID to the map ID it matched, and that value goes to
            // ReachPosition as its third argument. cacheCol and cacheRow are the target position,
            // cacheSlot is the NPC slot used by SendTalkNpc and SellBannedItems, and savedMap is
            // the first argument of the second SendTalkNpc call. If MapID matches no branch, all
            // of these stay 0 and ReachPosition is called with (0, 0, 0).
            int cacheQuestID = 0;
            int cacheRow = 0;
            int cacheCol = 0;
            int savedMap = 0;
            int cacheSlot = 0;
            bool checkTC = false;
            bool forceBuyManual = false;

            if (IsSafeMap())
            {
                // SellBannedItems is the last operand of the &&, so it is not called at all when
                // sellItemFlag is not 0 or cboxTuMuaBan is off. Only a true result from this probe
                // with slot 0 and true starts the cycle.
                if (Myself.sellItemFlag == 0 
                    && !forceBuyManual && !checkTC
                    && Settings.cboxTuMuaBan && this.SellBannedItems(0, true))
                {
                    // Setting 1 here lets the vendor block below run within this same call instead
                    // of waiting for the next one.
                    this.Myself.sellItemFlag = 1;
                }
                if (checkTC && !forceBuyManual) 
                {
                    if (Myself.MapID == 0)
                    {
                        cacheCol = 230;
                        cacheRow = 308;
                        cacheQuestID = 0;
                        cacheSlot = 159;
                        // When GameHelper.GetSubVersion returns 10, this map's vendor uses another pair of
                        // coordinates. The same switch appears for each town below.
                        if (GameHelper.GetSubVersion(this) == 10)
                        {
                            cacheCol = 136;
                            cacheRow = 164;
                        }

                    }
                    else if (Myself.MapID == 1)
                    {
                        cacheCol = 192;
                        cacheRow = 253;
                        cacheQuestID = 1;
                        cacheSlot = 30;
                        if (GameHelper.GetSubVersion(this) == 10)
                        {
                            cacheCol = 99;
                            cacheRow = 155;
                        }
                        
                    }
                    else if (Myself.MapID == 2)
                    {
                        cacheSlot = 12;
                        cacheCol = 106;
                        cacheRow = 125;
                        cacheQuestID = 2;
                        savedMap = 2027;
                        if (GameHelper.GetSubVersion(this) == 10)
                        {
                            cacheCol = 102;
                            cacheRow = 131;
                        }
                    }
                    else if (Myself.MapID == 420)
                    {
                        cacheCol = 102;
                        cacheRow = 94;
                        cacheQuestID = 420;
                    }
                    else if (Myself.MapID == 480)
                    {
                        checkTC = false;
                    }
                    else if (Myself.MapID == 186)
                    {
                        checkTC = false;
                    }
                }
                // Stage 1 chooses the selling vendor for the current town. A map ID outside the
                // six listed leaves every target value at 0.
                if (forceBuyManual || Myself.sellItemFlag == 1) {
                    if (!checkTC)
                    {
                        if (Myself.MapID == 0)
                        {
                            cacheCol = 276;
                            cacheRow = 295;
                            cacheQuestID = 0;
                            cacheSlot = 49;
                            savedMap = 101;
                            if (GameHelper.GetSubVersion(this) == 10)
                            {
                                cacheCol = 182;
                                cacheRow = 157;
                            }
                        }
                        else if (Myself.MapID == 1)
                        {
                            // Map 1 has a default vendor, which the sub-version check or a party
                            // member flagged isThuyLao can replace further down.
                            cacheCol = 173;
                            cacheRow = 237;
                            cacheQuestID = 1;
                            cacheSlot = 47;
                            savedMap = 1050;
                            // nearbyThuyLao becomes true when any party member is also run by a
                            // QuestBot in frmLogin.GAuto.AllAutoAccounts whose Myself.isThuyLao is
                            // set. Members are matched to accounts by DatabaseID.
                            var nearbyThuyLao = false;
                            if (MyParty.PartyNumbers > 0)
                            {
                                // An exception while walking the party or account lists is
                                // swallowed. Since a match breaks out of the loop at once, an
                                // exception leaves nearbyThuyLao false, and the default vendor for
                                // map 1 is used.
                                try
                                {
                                    for (var im = 0; im <= MyParty.PartyNumbers; im++)
                                    {
                                        var member = MyParty.AllMembers[im];
                                        QuestBot memberBot = null;
                                        // The account list is searched from its end and the first
                                        // DatabaseID hit wins. memberBot stays null for a member
                                        // that no listed account runs.
                                        for (var tradeIndex = frmLogin.GAuto.AllAutoAccounts.Count - 1; tradeIndex >= 0; tradeIndex--)
                                        {
                                            var AutoAcc = frmLogin.GAuto.AllAutoAccounts[tradeIndex];
                                            if (AutoAcc.Myself.DatabaseID == member.DatabaseID)
                                            {
                                                memberBot = AutoAcc;
                                                break;
                                            }
                                        }
                                        if (memberBot != null && memberBot.Myself.isThuyLao)
                                        {
                                            nearbyThuyLao = true;
                                            break;
                                        }
                                    }
                                }
                                catch (Exception) { }
                            }
                            // The GameHelper.GetSubVersion check takes priority over the party member. Only
                            // without it do the coordinates move to (316, 170), or (314, 167) when
                            // VersionNum is 3, with slot 28.
                            if (GameHelper.GetSubVersion(this) == 10)
                            {
                                cacheCol = 86;
                                cacheRow = 142;
                            }
                            else if (nearbyThuyLao) {
                                cacheCol = 316;
                                cacheRow = 170;
                                if (Target.VersionNum == 3) {
                                    cacheCol = 314;
                                    cacheRow = 167;
                                }
                                cacheSlot = 28;
                            }
                        }
                        else if (Myself.MapID == 2)
                        {
                            cacheCol = 270;
                            cacheRow = 131;
                            cacheQuestID = 2;
                            cacheSlot = 35;
                            savedMap = 2051;
                            if (GameHelper.GetSubVersion(this) == 10)
                            {
                                cacheCol = 265;
                                cacheRow = 128;
                            }
                        }
                        else if (Myself.MapID == 420)
                        {
                            cacheSlot = 13;
                            cacheCol = 109;
                            cacheRow = 126;
                            cacheQuestID = 420;
                            savedMap = 1186;
                        }
                        else if (Myself.MapID == 480)
                        {
                            cacheSlot = 1;
                            cacheCol = 282;
                            cacheRow = 41;
                            cacheQuestID = 480;
                            savedMap = 889630;
                        }
                        else if (Myself.MapID == 186)
                        {
                            cacheSlot = 54;
                            cacheCol = 109;
                            cacheRow = 121;
                            cacheQuestID = 186;
                            savedMap = 1111;

                        }
                    }
                }

                if (checkTC || forceBuyManual || Myself.sellItemFlag == 1)
                {
                    // ReachPosition is called on every cycle until it reports arrival. Nothing is
                    // sent or sold while it returns false, and the flag stays at 1, so the next
                    // call retries.
                    if (this.ReachPosition(cacheCol, cacheRow, cacheQuestID))
                    {
                        // Both branches send the same pair of messages to cacheSlot: first with 0,
                        // then with savedMap as the first argument.
                        if (forceBuyManual || Myself.sellItemFlag == 1)
                        {
                            this.SendTalkNpc(0, 0, cacheSlot, false, false);
                            this.SendTalkNpc(savedMap, 0, cacheSlot, false, false);
                        }
                        else if (checkTC)
                        {
                            this.SendTalkNpc(0, 0, cacheSlot, false, false);
                            this.SendTalkNpc(savedMap, 0, cacheSlot, false, false);
                        }

                        // With cboxTuMuaBan off, the NPC is still spoken to but nothing is sold
                        // and sellItemFlag stays 1. The next call therefore reaches the vendor and
                        // talks again.
                        if (Settings.cboxTuMuaBan)
                        {
                            // The real sale passes the vendor's slot and false, unlike the probe
                            // with slot 0 and true that started the cycle.
                            this.SellBannedItems(cacheSlot, false);
                            Myself.sellItemFlag = 2; // Finish all
                        }
                    }
                }
                else
                {
                    if (checkTC || forceBuyManual) return;
                    // Reached when sellItemFlag is 0 or 2. The flag is reset to 0, and if
                    // actionFlag was 1 it is cleared and cboxTheoSau is turned back on. When
                    // isBanDoChoNPC is set, Status and SavedStatus also go to IDLE and that flag
                    // is cleared.
                    if (!Myself.isBanDoChoNPC)
                    {
                        if (Myself.actionFlag == 1)
                        {
                            Myself.actionFlag = 0;
                            Settings.cboxTheoSau = true;
                        }
                        Myself.sellItemFlag = 0;
                    }
                    else
                    {
                        Myself.Status = BotBase.PlayerStatus.IDLE;
                        Myself.SavedStatus = BotBase.PlayerStatus.IDLE;
                        Myself.sellItemFlag = 0;
                        Myself.isBanDoChoNPC = false;
                        if (Myself.actionFlag == 1)
                        {
                            Myself.actionFlag = 0;
                            Settings.cboxTheoSau = true;
                        }
                    }
                }

            }
            else
            {
                // Off a safe map the cycle is dropped. Follow mode is restored if actionFlag was
                // 1, the bot goes IDLE, and sellItemFlag returns to 0, so the next safe-map call
                // starts again from the SellBannedItems probe.
                if (Myself.actionFlag == 1)
                {
                    Myself.actionFlag = 0;
                    Settings.cboxTheoSau = true;
                }
                Myself.Status = BotBase.PlayerStatus.IDLE;
                Myself.SavedStatus = BotBase.PlayerStatus.IDLE;
                Myself.sellItemFlag = 0;
            }

        }
        /// <summary>
        /// Does nothing in the NHIEMVU, THUONGNHAN and KHAIKHOANG_HAIDUOC AI modes. Otherwise it
        /// resolves a destination from Settings, falling back to the values saved on Myself, and
        /// writes it back as the saved destination. It then either uses an inventory item or starts
        /// the long-move machinery.
        /// </summary>
        public void StartLongMoveTo()
        {
            if ((this.Settings.AIMode == BotBase.AIMode2.NHIEMVU) || (this.Settings.AIMode == BotBase.AIMode2.THUONGNHAN) || (this.Settings.AIMode == BotBase.AIMode2.KHAIKHOANG_HAIDUOC))
            {
                return;
            }
            // Settings take priority: MapID is used when it is 0 or more, and CenterX or CenterY
            // when its int value is above 0. Example: Settings.MapID -1, Myself.SavedMapID 5,
            // CenterX 120.7 and CenterY 0 give mapId 5, posX 120, and posY taken from
            // Myself.SavedPosY.
            int mapId = (this.Settings.MapID >= 0) ? this.Settings.MapID : this.Myself.SavedMapID;
            int posX = ((int) this.Settings.CenterX > 0) ? ((int) this.Settings.CenterX) : ((int) this.Myself.SavedPosX);
            int posY = ((int) this.Settings.CenterY > 0) ? ((int) this.Settings.CenterY) : ((int) this.Myself.SavedPosY);
            // A negative map or a coordinate of 0 or less means there is no usable destination.
            // The bot logs and goes IDLE without moving.
            if (((mapId < 0) || (posX <= 0)) || (posY <= 0))
            {
                GameHelper.Log(StringTable.bLm(), this);
                this.Myself.Status = BotBase.PlayerStatus.IDLE;
                this.Myself.SavedStatus = BotBase.PlayerStatus.IDLE;
            }
            else
            {
                this.Myself.SavedMapID = mapId;
                this.Myself.SavedPosX = posX;
                this.Myself.SavedPosY = posY;
                int itemIndex = -1;
                string itemName = StringTable.d();
                // Scans the first 30 inventory slots for an item that can take the bot to mapId.
                // Four item IDs qualify by ID alone; any other item qualifies only if its
                // lower-cased name contains one of four StringTable texts. A qualifying item
                // counts only when its ItemMapID or BTDMapID equals mapId, and the first such slot
                // wins.
                for (int i = 0; i < 30; i++)
                {
                    Native.InventoryItem myAA = this.MyInventory.AllItems[i];
                    if ((myAA != null) && (myAA.ItemID > 0))
                    {
                        if ((((myAA.ItemID != 30008007) && (myAA.ItemID != 30505216)) && ((myAA.ItemID != 30008030) && (myAA.ItemID != 38001079))) ? (!string.IsNullOrEmpty(myAA.ItemName) && ((myAA.ItemName.ToLower().Contains(StringTable.bLN()) || myAA.ItemName.ToLower().Contains(StringTable.bLn())) || (myAA.ItemName.ToLower().Contains(StringTable.bLO()) || myAA.ItemName.ToLower().Contains(StringTable.bLo()))))
                 : true)
                        {
                            if ((myAA.ItemMapID == mapId) || (myAA.BTDMapID == mapId))
                            {
                                itemIndex = i;
                                // An item with an empty name is logged under a StringTable
                                // fallback text instead.
                                itemName = string.IsNullOrEmpty(myAA.ItemName) ? StringTable.bLP() : myAA.ItemName;
                                break;
                            }
                        }
                    }
                }
                if (itemIndex >= 0)
                {
                    GameHelper.Log(string.Format(StringTable.bLp(), itemName, GameHelper.GetMapName(mapId), posX, posY), this);
                    // ToggleMount is called whenever HorseType is not -1. That is the opposite of
                    // the condition under which ContinueLongMove calls MountHorseIfNeeded.
                    if (this.Myself.HorseType != -1)
                    {
                        this.ToggleMount();
                    }
                    // Blocks the calling thread in 200 ms sleeps until 10,000 ms (0x2710) have
                    // passed since dungphuStamp was last set. A stamp of 0 or less skips the wait.
                    // Example: with stamp 50,000 and timer 56,000, about 4,000 ms more are slept.
                    while (((frmLogin.GlobalTimer.ElapsedMilliseconds - this.MyFlag.dungphuStamp) < 0x2710L) && (this.MyFlag.dungphuStamp > 0L))
                    {
                        Thread.Sleep(200);
                    }
                    // The item is used on the bot itself by passing Myself.ID as the target.
                    this.UseInventoryItem(itemIndex, this.Myself.ID, 0, 0, 0, 0);
                    // Both stamps are set right after the use, so the next item use waits its own
                    // 10 seconds. The thread then sleeps 5,000 ms (0x1388) before the new target
                    // is written.
                    this.MyFlag.dungphuStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
                    this.MyFlag.TLCStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
                    Thread.Sleep(0x1388);
                    // After an item use the move is a direct flash-position target. The long-move
                    // fields are cleared so ContinueLongMove's trigger is off, and if the bot is
                    // already on mapId it walks there at once with MoveToPoint.
                    this.Myself.TargetX = posX;
                    this.Myself.TargetY = posY;
                    this.Myself.TargetMapID = mapId;
                    this.Myself.MoveFlashPos = true;
                    this.Myself.UseAutoMove = false;
                    this.Myself.Status = BotBase.PlayerStatus.GOGOGO;
                    this.Myself.SavedStatus = BotBase.PlayerStatus.IDLE;
                    this.Myself.LongMoveX = 0;
                    this.Myself.LongMoveY = 0;
                    this.Myself.LongMoveMapID = -1;
                    this.Myself.IsLongMove = false;
                    this.Myself.MoveLongTrigger = false;
                    if (this.Myself.MapID == mapId)
                    {
                        this.MoveToPoint(posX, posY, false);
                    }
                }
                else
                {
                    // Without a usable item, the destination is written into both the LongMove and
                    // Target fields, MoveLongTrigger is armed, and CalcPathStamp restarts from 0.
                    GameHelper.Log(string.Format(StringTable.bLQ(), GameHelper.GetMapName(mapId), posX, posY), this);
                    this.MountHorseIfNeeded();
                    this.Myself.SavedStatus = BotBase.PlayerStatus.IDLE;
                    this.Myself.LongMoveX = posX;
                    this.Myself.LongMoveY = posY;
                    this.Myself.LongMoveMapID = mapId;
                    this.Myself.TargetMapID = mapId;
                    this.Myself.TargetX = posX;
                    this.Myself.TargetY = posY;
                    this.Myself.MoveLongTrigger = true;
                    this.Myself.IsLongMove = true;
                    this.Myself.Status = BotBase.PlayerStatus.GOGOGO;
                    this.Myself.CalcPathStamp.Reset();
                    this.Myself.CalcPathStamp.Start();
                    // ContinueLongMove throttles on CalcPathStamp, which was restarted just above,
                    // so this immediate call normally does no routing; later calls do.
                    this.ContinueLongMove();
                }
            }
        }
        /// <summary>
        /// Performs one routing step of a long move, at most once per 1,000 ms (0x3e8) of
        /// CalcPathStamp. It runs only while MoveLongTrigger is set and the bot either has
        /// IsPartyFollowed 0 or is the party leader. If BuildPath finds a route from the current
        /// map to LongMoveMapID, UpdatePathMovement drives it; otherwise it falls back to direct
        /// movement on the same map or to MoveToCoordinateAcrossMap.
        /// </summary>
        public void ContinueLongMove()
        {
            if ((this.Myself.MoveLongTrigger && (this.Myself.IsPartyFollowed == 0 || this.IsPartyLeader()) && this.Myself.CalcPathStamp.ElapsedMilliseconds >= 0x3e8L))
            {
                this.Myself.CalcPathStamp.Reset();
                this.Myself.CalcPathStamp.Start();
                // On the destination map the local target is applied first, and the BuildPath
                // lookup below still runs in the same step.
                if (this.Myself.LongMoveMapID == this.Myself.MapID)
                {
                    this.ApplyLongMoveLocally();

                }
                // Passes false as the third argument. A null result means no route and selects the
                // fallback branch.
                List<AutoPathEntry> paths = this.BuildPath(this.Myself.MapID, this.Myself.LongMoveMapID, false);
                if (paths != null)
                {
                    // A zero X or Y, or a map of -1, is taken as unset, so the Target fields fill
                    // it in before use.
                    if (this.Myself.LongMoveX == 0)
                    {
                        this.Myself.LongMoveX = (int)this.Myself.TargetX;
                    }
                    if (this.Myself.LongMoveY == 0)
                    {
                        this.Myself.LongMoveY = (int)this.Myself.TargetY;
                    }
                    if (this.Myself.LongMoveMapID == -1)
                    {
                        this.Myself.LongMoveMapID = this.Myself.TargetMapID;
                    }
                    this.Myself.IsTrader = false;
                    this.Myself.PossiblePaths = paths;
                    // Only the last path entry receives the final coordinates as TempToX and
                    // TempToY. This requires BuildPath to return a non-empty list, since indexing
                    // Count - 1 on an empty list throws.
                    this.Myself.PossiblePaths[this.Myself.PossiblePaths.Count - 1].TempToX = this.Myself.LongMoveX;
                    this.Myself.PossiblePaths[this.Myself.PossiblePaths.Count - 1].TempToY = this.Myself.LongMoveY;
                    this.Myself.MinorStatus = BotBase.PlayerStatus.MOVE_LONG_PATH;
                    this.UpdatePathMovement();
                }
                else
                {
                    if (paths == null)
                    {
                        if (this.Myself.LongMoveX == 0)
                        {
                            this.Myself.LongMoveX = (int)this.Myself.TargetX;
                        }
                        if (this.Myself.LongMoveY == 0)
                        {
                            this.Myself.LongMoveY = (int)this.Myself.TargetY;
                        }
                        if (this.Myself.LongMoveMapID == -1)
                        {
                            this.Myself.LongMoveMapID = this.Myself.TargetMapID;
                        }
                        // With no route, the LongMove destination is copied into the saved fields,
                        // and UseAutoMove and MoveAcrossMap are enabled for the cross-map
                        // fallback.
                        this.Myself.SavedMapID = this.Myself.LongMoveMapID;
                        this.Myself.SavedPosX = this.Myself.LongMoveX;
                        this.Myself.SavedPosY = this.Myself.LongMoveY;
                        this.Myself.TargetMapID = this.Myself.SavedMapID;
                        this.Myself.Status = BotBase.PlayerStatus.GOGOGO;
                        this.Myself.UseAutoMove = true;
                        this.Myself.MoveAcrossMap = true;
                        this.Myself.SavedStatus = BotBase.PlayerStatus.IDLE;
                        int savedMap = this.Myself.TargetMapID;
                        if (this.Myself.MapID == this.Myself.TargetMapID)
                        {
                            this.ApplyLongMoveLocally();
                        }
                        else{
                        // MountHorseIfNeeded is called only while HorseType is -1.
                        if (this.Myself.HorseType == -1)
                        {
                            this.MountHorseIfNeeded();
                        }
                        bool sceneReady = this.IsSceneReady();
                        // Cross-map movement starts only when ActionStatus is neither 2 nor 5 and
                        // IsSceneReady returns true. Otherwise nothing is issued this step, and
                        // because MoveLongTrigger stays set, the next throttled call tries again.
                        if (((this.Myself.ActionStatus != 2) && (this.Myself.ActionStatus != 5)) && sceneReady)
                        {
                            // Map 5001 is handled separately. If GameHelper.IsHangsu is true for
                            // the current map the long move is stopped; otherwise
                            // NavigateToBuildingMap(true) is used instead of a coordinate move.
                            if (savedMap != 5001)
                            {
                                this.MoveToCoordinateAcrossMap((int)this.Myself.SavedPosX, (int)this.Myself.SavedPosY, savedMap);
                            }
                            else if (GameHelper.IsHangsu(this.Myself.MapID))
                            {
                                this.StopLongMove();
                            }
                            else
                            {
                                this.NavigateToBuildingMap(true);
                            }
                        }
                    }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the stored long-move point into a same-map target. A zero LongMoveX or LongMoveY
        /// is replaced by the current position, so that axis stays put. TargetMapID becomes -1,
        /// auto and cross-map movement are turned off, MoveFlashPos is set, and Status goes to
        /// GOGOGO. Example: LongMoveX 0 and LongMoveY 88 at position (40, 60) give target (40, 88).
        /// </summary>
        private void ApplyLongMoveLocally()
        {
            this.Myself.IsTrader = false;
            if (this.Myself.LongMoveX == 0)
            {
                this.Myself.LongMoveX = (int)this.Myself.PosX;
            }
            if (this.Myself.LongMoveY == 0)
            {
                this.Myself.LongMoveY = (int)this.Myself.PosY;
            }
            this.Myself.TargetX = this.Myself.LongMoveX;
            this.Myself.TargetY = this.Myself.LongMoveY;
            this.Myself.UseAutoMove = false;
            this.Myself.MoveAcrossMap = false;
            this.Myself.TargetMapID = -1;
            this.Myself.MoveFlashPos = true;
            this.Myself.Status = BotBase.PlayerStatus.GOGOGO;
        }

        /// <summary>
        /// Runs nothing when SessionManager.CanUseAnyFeature returns false. It has two parts: a
        /// timed pause of the four return-to-city options, and a check that calls UseHealItem(true)
        /// when HP, MP, supplies or inventory call for it.
        /// </summary>
        public void CheckReturnToCity(bool unusedFlag)
        {
            if (!SessionManager.CanUseAnyFeature())
            {
                return;
            }
            if (this.Myself.Status == BotBase.PlayerStatus.VETHANH)
            {
                // A Settings.MapID of -1 is filled from the current map and position the first
                // time VETHANH is seen, so the arrival test below compares against this map.
                if (this.Settings.MapID == -1)
                {
                    this.Settings.MapID = this.Myself.MapID;
                    this.Settings.SavedPosX = this.Myself.PosX;
                    this.Settings.SavedPosY = this.Myself.PosY;
                    this.Settings.SavedMapID = this.Myself.MapID;
                }
                // Once VeThanhReset ms have passed in VETHANH status on Settings.MapID, the four
                // options are stashed in Myself's temp fields and switched off. The bot goes IDLE,
                // and the same stopwatch restarts to time the pause.
                if ((this.Myself.veThanhFlagTimeStamp.ElapsedMilliseconds >= this.Myself.VeThanhReset) && (this.Myself.MapID == this.Settings.MapID))
                {
                    this.Myself.tempcboxVeThanhHetMau = this.Settings.cboxVeThanhHetMau;
                    this.Myself.tempcboxVeThanhHetThucAn = this.Settings.cboxVeThanhHetThucAn;
                    this.Myself.tempcboxVeThanhHetBNM = this.Settings.cboxVeThanhHetBNM;
                    this.Myself.tempcboxFullThungVE = this.Settings.cboxFullThungVE;
                    this.Settings.cboxVeThanhHetMau = false;
                    this.Settings.cboxVeThanhHetThucAn = false;
                    this.Settings.cboxVeThanhHetBNM = false;
                    this.Settings.cboxFullThungVE = false;
                    this.Myself.Status = BotBase.PlayerStatus.IDLE;
                    this.Myself.veThanhAutoFlag = true;
                    this.Myself.veThanhFlagTimeStamp.Reset();
                    this.Myself.veThanhFlagTimeStamp.Start();
                }
            }
            // When VeThanhRecheck ms have run on the restarted stopwatch, the stashed values are
            // put back. Clearing veThanhAutoFlag makes this restore happen only once per pause.
            if (this.Myself.veThanhAutoFlag && (this.Myself.veThanhFlagTimeStamp.ElapsedMilliseconds >= this.Myself.VeThanhRecheck))
            {
                this.Myself.veThanhAutoFlag = false;
                this.Settings.cboxVeThanhHetMau = this.Myself.tempcboxVeThanhHetMau;
                this.Settings.cboxVeThanhHetThucAn = this.Myself.tempcboxVeThanhHetThucAn;
                this.Settings.cboxVeThanhHetBNM = this.Myself.tempcboxVeThanhHetBNM;
                this.Settings.cboxFullThungVE = this.Myself.tempcboxFullThungVE;
            }
            // Checked only while alive, outside VETHANH and safe maps, and when GameHelper.IsMapCauHon is
            // false for the map.
            if ((this.Myself.HPPercent > 0.0) && ((this.Myself.Status != BotBase.PlayerStatus.VETHANH) && !this.IsSafeMap()) && !GameHelper.IsMapCauHon(this.Myself.MapID, this))
            {
                bool returnToCity = false;
                string reason = StringTable.d();
                // Low HP or MP triggers a return only when cboxVeThanhHetMau is on and HealMapID
                // is 0 or more. If either of those is missing, the low value is ignored here.
                if ((this.Myself.HPPercent < this.Settings.numVeThanhHP) || (this.Myself.MPPercent < this.Settings.numVeThanhMP))
                {
                    if ((this.Settings.HealMapID >= 0) && this.Settings.cboxVeThanhHetMau)
                    {
                        returnToCity = true;
                        reason = frmMain.langHPMPUnderLimit;
                    }
                }
                // The inventory count is skipped when a return is already decided, or when neither
                // the pet-food option nor the BNM option is on.
                if (!(returnToCity || (!this.Settings.cboxVeThanhHetThucAn && !this.Settings.cboxVeThanhHetBNM)))
                {
                    int bnmCount = 0;
                    // GetPetFoodIds gives an inclusive ID range, and both counts sum ItemCount
                    // over the first 30 slots. Example: two stacks of 30601004 with counts 3 and 2
                    // give bnmCount 5, so no BNM return.
                    this.GetPetFoodIds(out int foodMinId, out int foodMaxId);
                    int foodCount = 0;
                    for (int i = 0; i < 30; i++)
                    {
                        Native.InventoryItem myAA = this.MyInventory.AllItems[i];
                        if (myAA.ItemID == 30601004)
                        {
                            bnmCount += myAA.ItemCount;
                        }
                        if ((myAA.ItemID >= foodMinId) && (myAA.ItemID <= foodMaxId))
                        {
                            foodCount += myAA.ItemCount;
                        }
                    }
                    if ((bnmCount <= 0) && this.Settings.cboxVeThanhHetBNM)
                    {
                        returnToCity = true;
                        reason = frmMain.langHetBNM;
                    }
                    // When both supplies run out, the pet-food reason is the one logged, because
                    // it is assigned last.
                    if ((foodCount <= 0) && this.Settings.cboxVeThanhHetThucAn)
                    {
                        returnToCity = true;
                        reason = frmMain.langHetPetFood;
                    }
                }
                // A full inventory counts only when no other reason fired, cboxFullThungVE is on,
                // the AI mode is not NHIEMVU, and IsMapCauHon is false for the map. FullThungRoi
                // is cleared, so one full-inventory event triggers one return.
                if ((!returnToCity && this.Settings.cboxFullThungVE) && (this.Myself.FullThungRoi && this.Settings.AIMode != global::App.BotBase.AIMode2.NHIEMVU) && !GameHelper.IsMapCauHon(this.Myself.MapID, this))
                {
                    reason = frmMain.langInventoryFull;
                    returnToCity = true;
                    this.Myself.FullThungRoi = false;
                }
                if (returnToCity)
                {
                    this.Myself.isMuaDoTrain = false;
                    // When away from Settings.MapID the saved point is the current position; when
                    // already on that map it is the configured centre.
                    if (this.Myself.MapID != this.Settings.MapID)
                    {
                        this.Myself.SavedMapID = this.Myself.MapID;
                        this.Myself.SavedPosX = this.Myself.PosX;
                        this.Myself.SavedPosY = this.Myself.PosY;
                    }
                    else
                    {
                        this.Myself.SavedMapID = this.Settings.MapID;
                        this.Myself.SavedPosX = (int)this.Settings.CenterX;
                        this.Myself.SavedPosY = (int)this.Settings.CenterY;
                    }
                    GameHelper.Log(reason + frmMain.langWarpToCity, this);
                    // UseHealItem(true) is the only action taken for a return. The saved map and
                    // position are written before it is called.
                    this.UseHealItem(true);
                }
            }
        }

        /// <summary>
        /// Sends nothing unless both title and message differ from StringTable.d(). Otherwise it
        /// sends a chat of type 3, with GetLine(message, 1) as the text and GetLine(title, 1) as
        /// the last argument.
        /// </summary>
        public void ShowNotice(string title, string message)
        {
            if ((!(title != StringTable.d()) || !(message != StringTable.d())))
            {
                return;
            }
            this.SendChat(3, GameHelper.GetLine(message, 1), false, GameHelper.GetLine(title, 1));
        }
        /// <summary>
        /// Returns true only when frmLogin.CompilingLanguage equals one of three StringTable
        /// language values and text equals an entry in that language's own list. Text that appears
        /// only in another language's list gives false.
        /// </summary>
        private bool MatchesCompilingLanguage(string text = "")
        {
            if ((frmLogin.CompilingLanguage == StringTable.au()) && ((text == StringTable.bZ()) || (text == StringTable.by()) || (text == StringTable.bLq()) || (text == StringTable.bLr()) || (text == StringTable.bLR()) || (text == StringTable.bLs()) || (text == StringTable.bLt()) || (text == StringTable.bLu()) || (text == StringTable.bLS()) || (text == StringTable.bLT()) || (text == StringTable.bLU()) || (text == StringTable.bLV()) || (text == StringTable.bLv()) || (text == StringTable.bLW()) || (text == StringTable.bLw()) || (text == StringTable.bLX()) || (text == StringTable.bLx())))
            {
                return true;
            }
            if ((frmLogin.CompilingLanguage == StringTable.CN()) && ((text == StringTable.bLY()) || (text == StringTable.bLy()) || (text == StringTable.bLZ()) || (text == StringTable.bLz()) || (text == StringTable.blA()) || (text == StringTable.bla()) || (text == StringTable.blB()) || (text == StringTable.blb()) || (text == StringTable.blC()) || (text == StringTable.blc()) || (text == StringTable.blD()) || (text == StringTable.bld()) || (text == StringTable.blE()) || (text == StringTable.ble()) || (text == StringTable.blF()) || (text == StringTable.blf())))
            {
                return true;
            }
            if ((frmLogin.CompilingLanguage == StringTable.CP()) && ((text == StringTable.blG()) || (text == StringTable.blg()) || (text == StringTable.blH()) || (text == StringTable.blh()) || (text == StringTable.blI()) || (text == StringTable.bli()) || (text == StringTable.blJ()) || (text == StringTable.blj()) || (text == StringTable.blK()) || (text == StringTable.blk()) || (text == StringTable.blL()) || (text == StringTable.bll()) || (text == StringTable.blM()) || (text == StringTable.blm()) || (text == StringTable.blN()) || (text == StringTable.bln()) || (text == StringTable.blO())))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Decides whether an item must be kept, using three tests in order. The first group of ID
        /// ranges applies only with cboxGiuVuKhi on, the second group applies always, and the last
        /// test searches name and note, case-insensitively, for three StringTable keywords. Bounds
        /// are inclusive: 10200030 is protected with cboxGiuVuKhi on, while 10200031 is outside
        /// both groups and goes on to the text test.
        /// </summary>
        private bool IsProtectedItem(int itemId, string itemName = "", string itemNote = "")
        {
            if (Settings.cboxGiuVuKhi)
            {
                if ((itemId >= 10400001 && itemId <= 10406016) || (itemId >= 10430001 && itemId <= 10436103) || (itemId >= 10200001 && itemId <= 10200030) || (itemId >= 10201001 && itemId <= 10201030) || (itemId >= 10202001 && itemId <= 10202030) || (itemId >= 10203001 && itemId <= 10203030) || (itemId >= 10204001 && itemId <= 10204030) || (itemId >= 10205001 && itemId <= 10205030) || (itemId >= 10206001 && itemId <= 10206030))
                {
                    return true;
                }
            }
            if ((itemId >= 10141702 && itemId <= 10141790) ||
                (itemId >= 10300000 && itemId <= 10308179) ||
                (itemId >= 10155001 && itemId <= 10155007) ||
                (itemId >= 10156001 && itemId <= 10156005) ||
                (itemId >= 10158001 && itemId <= 10158005) ||
                (itemId >= 60000000 && itemId <= 60308010)
                )
            {
                return true;
            }
            // The text test runs when either name or note differs from StringTable.d(). Each side
            // is checked only if it differs, and empty keywords are skipped.
            if ((itemName != StringTable.d() || itemNote != StringTable.d()))
            {
                List<string> list = new List<string> { StringTable.agP(), StringTable.ago(), StringTable.agM() };
                if (list.Count > 0)
                {
                    try
                    {
                        // Keywords are tried from last to first, and the first hit returns true.
                        for (int i = list.Count - 1; i >= 0; i--)
                        {
                            string item = list[i];
                            if (!string.IsNullOrEmpty(item))
                            {
                                if ((itemName != StringTable.d() && itemName.ToLower().Contains(item.ToLower())) || (itemNote != StringTable.d() && itemNote.ToLower().Contains(item.ToLower())))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // On an error, it logs only when GameHelper.IsExtendedMode is true, and the item is
                        // treated as not protected.
                        if (GameHelper.IsExtendedMode())
                        {
                            GameHelper.Log(frmMain.langTreasureItemError, this);
                        }
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when the current MapID is the one paired with Myself.Menpai in this table of
        /// twelve sects, for example VODANG on map 12. Standing on another sect's map gives false.
        /// </summary>
        private bool IsInOwnSectMap()
        {
            if (this.Myself.Menpai == global::App.BotBase.Sect.QUYCOC && this.Myself.MapID == 496 ||
           this.Myself.Menpai == global::App.BotBase.Sect.DUONGMON && this.Myself.MapID == 521 ||
           this.Myself.Menpai == global::App.BotBase.Sect.MODUNG && this.Myself.MapID == 195 ||
           this.Myself.Menpai == global::App.BotBase.Sect.KHONGLO && this.Myself.MapID == 9 ||
           this.Myself.Menpai == global::App.BotBase.Sect.TINHTUC && this.Myself.MapID == 16 ||
           this.Myself.Menpai == global::App.BotBase.Sect.TIEUDAO && this.Myself.MapID == 14 ||
           this.Myself.Menpai == global::App.BotBase.Sect.THIENSON && this.Myself.MapID == 17 ||
           this.Myself.Menpai == global::App.BotBase.Sect.THIENLONG && this.Myself.MapID == 13 ||
           this.Myself.Menpai == global::App.BotBase.Sect.NGAMI && this.Myself.MapID == 15 ||
           this.Myself.Menpai == global::App.BotBase.Sect.VODANG && this.Myself.MapID == 12 ||
           this.Myself.Menpai == global::App.BotBase.Sect.MINHGIAO && this.Myself.MapID == 11 ||
           this.Myself.Menpai == global::App.BotBase.Sect.CAIBANG && this.Myself.MapID == 10)
            {
            return true;
            }
            return false;
        }
        /// <summary>
        /// True for map IDs 9 through 17 inclusive, plus 521 and 195, regardless of Myself.Menpai.
        /// It covers every map IsInOwnSectMap accepts except 496.
        /// </summary>
        private bool IsInSectTownMap()
        {
            if (this.Myself.MapID >= 9 && this.Myself.MapID <= 17 ||
                this.Myself.MapID == 521 ||
                this.Myself.MapID == 195 ||
                this.Myself.MapID == 9)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True for map IDs 139 through 147 inclusive, plus 522 and 200. Every other map ID gives
        /// false.
        /// </summary>
        private bool IsInSpecialMap()
        {
            if (Myself.MapID >= 139 && Myself.MapID <= 147 || Myself.MapID == 522 || Myself.MapID == 200)
            {
                return true;
            }
            return false;
        }
    }
}

/*
 * Runs one step of an automated LuyenKim quest cycle. It is meant to be called again and again,
 * and it keeps its progress in the LuyenKim flags on Myself between calls. Each call is throttled
 * to once per 200 ms and first makes sure the character is on the map that GameHelper.IsHangsu
 * accepts. It then takes the quest from NPC 600059 near (66,134) and reads the quest text to
 * choose gather mode or transport mode (VanChuyen). Next it works at NhiemVuPosX/NhiemVuPosY until
 * LuyenKimFinished is set, then walks back, hands the quest in, clears every flag and counts a
 * round. Many steps return early so the next call can resume, and the inner loops block the
 * calling thread with Thread.Sleep until a reply, a timeout or IsLuyenKim turning false ends them.
 */
using System;
using System.Threading;
using App;
using Localization;
using Native;
using SydeDex;

namespace Automation
{
    public partial class QuestBot : BotBase
    {
		/// <summary>
		/// Returns at once if the character is not alive or if less than 200 ms have passed since
		/// LuyenKimStamp. The stamp is written only after this check, so calls that are turned away
		/// do not extend the wait.
		/// </summary>
		public void ProcessLuyenKim()
        {
            bool isAlive = false;
            // Both a positive HPPercent and a nonzero ID are needed. If either is zero, the whole
            // step is skipped.
            if (Myself.HPPercent > 0 && Myself.ID > 0)
            {
                isAlive = true;
            }
            if (!isAlive || frmLogin.GlobalTimer.ElapsedMilliseconds - Myself.LuyenKimStamp < 200L)
            {
                return;
            }
            // Menu option 14 is the default and 11 is used when cboxLuyenKimCham is set. Every
            // conversation with NPC 600059 uses this value, except the replies to bDD, which use
            // 12.
            int menuIndex = 14;
            if (Settings.cboxLuyenKimCham)
            {
                menuIndex = 11;
            }

            // The stamp is taken before the map check, so a call that only starts navigation still
            // counts toward the 200 ms throttle.
            Myself.LuyenKimStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
            bool onBuildingMap = GameHelper.IsHangsu(Myself.MapID);
			int targetX = 238;
            int targetY = 236;
            if (!onBuildingMap)
            {
                // Starts navigation and returns. Later calls keep doing this until IsHangsu
                // accepts the current MapID.
                NavigateToBuildingMap(true);
                return;
            }
            if (!onBuildingMap)
            {
                return;
            }
			if (!Myself.LuyenKimHasInfo)
            {
				// A QLKF1 value from 1766 to 1769 means the quest is already held. For example,
				// QLKF1 = 1767 sets NhanQ and HasInfo, so the step skips both taking and reading
				// the quest and goes straight to gather mode, because VanChuyen is set to false.
				if (Myself.QLKF1 >= 1766 && Myself.QLKF1 <= 1769)
				{
					Myself.LuyenKimNhanQ = true;
					Myself.LuyenKimHasInfo = true;
					Myself.LuyenKimVanChuyen = false;
				}
				if (!Myself.LuyenKimNhanQ)
                {
                    // The quest is taken automatically only when cboxLKTuNhanNV is set. Otherwise
                    // this block does nothing, and NhanQ stays false.
                    if (Settings.cboxLKTuNhanNV)
                    {
                        targetX = 66;
                        targetY = 134;
                        // The character must be within 2.5 units of (66,134) before talking. If it
                        // is farther away, this call only moves it there.
                        if (GameHelper.MyDistance(Myself.PosX, Myself.PosY, targetX, targetY) > 2.5)
                        {
                            MoveToPoint(targetX, targetY, false);
                            return;
                        }
                        // Packet and mount state are reset before the loop, and every exit from
                        // that loop depends on the PacketMsg checks that follow.
                        ResetPacket();
                        ResetMountState();
                        bool takeTimedOut = false;
                        bool exitLoop = false;
                        long lastActionTime = frmLogin.GlobalTimer.ElapsedMilliseconds;
                        long lastRetryTime = frmLogin.GlobalTimer.ElapsedMilliseconds;
                        // The loop ends when the quest counts as taken, when the 12 s timeout
                        // hits, when a bDa reply arrives or when IsLuyenKim becomes false. A bcz
                        // reply leaves the whole method instead.
                        while (!takeTimedOut && !exitLoop && Myself.IsLuyenKim)
                        {
                            // A new conversation starts only while the quest frame is hidden and
                            // actionFlag is 0. Handling a reply sets actionFlag to 1, which stops
                            // the NPC from being re-opened on every pass. A successful take sets
                            // it back to 0.
                            if (Myself.isQuestFrameShow == 0 && Myself.actionFlag == 0)
                            {
                                TalkToNearestNpcQuick(600059, menuIndex, 66, 135, false);
                            }
                            long waitStart = frmLogin.GlobalTimer.ElapsedMilliseconds;
                            // Polls every 200 ms for the quest frame to appear, for up to about 2
                            // s, then goes on whether it appeared or not.
                            while (Myself.isQuestFrameShow == 0)
                            {
                                Thread.Sleep(200);
                                if (frmLogin.GlobalTimer.ElapsedMilliseconds - waitStart > 2000L)
                                {
                                    break;
                                }
                            }
                            if (Myself.PacketMsg == StringTable.bcY())
                            {
                                ConfirmBox5();
                                Myself.actionFlag = 1;
                            }
                            else if (Myself.PacketMsg == StringTable.bDD())
                            {
                                // This reply is answered with option 12 instead of menuIndex, and
                                // the periodic retry below makes the same choice.
                                TalkToNearestNpcQuick(600059, 12, 66, 135, true);
                                Myself.actionFlag = 1;
                            }
                            else if (Myself.PacketMsg == StringTable.bDd())
                            {
                                TalkToNearestNpcQuick(600059, menuIndex, 66, 135, true);
                                Myself.actionFlag = 1;
                            }
                            else if (Myself.PacketMsg == StringTable.bcz())
                            {
                                // A bcz reply switches the setting to Cham for good and returns
                                // without setting NhanQ. The next call therefore tries to take the
                                // quest again, this time with menu option 11.
                                Settings.cboxLuyenKimCham = true;
                                GameHelper.Log(frmMain.langHoatDongPoint2, this);
                                return;
                            }
                            else if (Myself.PacketMsg == StringTable.bDa())
                            {
                                // A bDa reply turns off both this feature and the AI. The break
                                // leaves NhanQ false, so the rest of this call finds nothing to
                                // do.
                                Myself.IsLuyenKim = false;
                                IsAIEnabled = false;
                                GameHelper.Log(frmMain.langHoatDongPoint1, this);
                                break;
                            }
                            // Every 3 s the conversation is repeated with TalkToNearestNpc rather
                            // than the Quick variant, whatever the state of the quest frame or
                            // actionFlag.
                            if ((frmLogin.GlobalTimer.ElapsedMilliseconds - lastRetryTime) >= 3000L)
                            {
                                if (Myself.PacketMsg == StringTable.bDD())
                                {
                                    TalkToNearestNpc(600059, 12, 66, 135, true);
                                }
                                else
                                {
                                    TalkToNearestNpc(600059, menuIndex, 66, 135, true);
                                }
                                lastRetryTime = frmLogin.GlobalTimer.ElapsedMilliseconds;
                            }
                            // After 12 s the quest is treated as taken anyway, because takeTimedOut
                            // forces the exit below. The alert is raised with a cooldown of
                            // 21600000 ms, which is 6 hours.
                            if ((frmLogin.GlobalTimer.ElapsedMilliseconds - lastActionTime) >= 12000L)
                            {
                                if (TryAcquireCooldown(6, 21600000))
                                {
                                    GameHelper.Log(frmMain.langAutoALTQ, this);
                                }
                                takeTimedOut = true;
                            }
                            // The quest counts as taken on a bMO or bDb reply, on a QLKF1 from
                            // 1766 to 1769, or when the 12 s timeout has hit.
                            if ((Myself.PacketMsg == StringTable.bMO() || Myself.PacketMsg == StringTable.bDb() || (Myself.QLKF1 >= 1766 && Myself.QLKF1 <= 1769)) || takeTimedOut)
                            {
                                Myself.LuyenKimNhanQ = true;
                                Myself.actionFlag = 0;
                                break;
                            }
                            // Each pass waits 500 ms, plus up to 2 s for the frame, so the 12 s
                            // timeout allows about five passes.
                            Thread.Sleep(500);
                        }
                    }
                }
                else if (Myself.LuyenKimNhanQ && !Myself.LuyenKimHasInfo)
                {
                    bool questRead = false;
                    long lastActionTime = frmLogin.GlobalTimer.ElapsedMilliseconds;
                    // Waits for the quest state to clear before reading QuestInfo. The read then
                    // retries within a 2 s budget that is measured from lastActionTime.
                    WaitForQuestClear();
                    while (!questRead)  // Exit immediately when read quest is successful.
                    {
                        // An empty QuestInfo is refreshed by calling ToggleMission(1) and then
                        // ToggleMission(2), with pauses between them, before it is parsed.
                        if (Myself.QuestInfo == string.Empty)
                        {
                            ToggleMission(1);
                            Thread.Sleep(1000);
                            ToggleMission(2);
                            Thread.Sleep(500);
                        }
                        // Parsing is skipped when QuestInfo equals StringTable.d(). In that case
                        // questRead stays false, and the 2 s budget ends this branch.
                        if (Myself.QuestInfo != StringTable.d())
                        {
                            int attempts = 0;
                            bool success = false;
                            // Retries only while the text contains the bMP marker. Each failed
                            // pass calls ToggleMission(2) and sleeps 1 s, and the loop stops on
                            // the fourth failure, because attempts goes 1, 2, 3, 4 and breaks when
                            // it is above 3.
                            while (Myself.QuestInfo.Contains(StringTable.bMP()))
                            {
                                int startIndex = Myself.QuestInfo.IndexOf(StringTable.bMo());
                                int endIndex = Myself.QuestInfo.IndexOf(StringTable.aQ());
                                int lastStartIndex = Myself.QuestInfo.LastIndexOf(StringTable.bMo());
                                int lastEndIndex = Myself.QuestInfo.LastIndexOf(StringTable.aQ());
                                // A bMo marker that occurs exactly once counts as success without
                                // coordinates. If no marker is found, startIndex and lastStartIndex
                                // are both -1, so neither branch runs and the pass only counts as a
                                // retry.
                                if (startIndex == lastStartIndex && startIndex != -1)
                                {
                                    questRead = true;
                                    success = true;
                                    break;
                                }
                                else if (startIndex != lastStartIndex && endIndex != -1 && !string.IsNullOrEmpty(Myself.QuestInfo))
                                {
                                    try
                                    {
                                        // If aQ comes before bMo, the Substring length is
                                        // negative. If there is no comma, coords[1] is out of
                                        // range. Both cases throw, are caught below, are logged
                                        // and count as a failed attempt.
                                        string[] coords = Myself.QuestInfo.Substring(startIndex + 1, endIndex - startIndex - 1).Split(new char[] { ',' });
                                        // Finding coordinates switches this quest into transport
                                        // mode, which the delivery branch below handles.
                                        Myself.LuyenKimVanChuyen = true;
                                        int questX = 0;
                                        int questZ = 0;
                                        // A part that fails to parse leaves its coordinate at 0.
                                        int.TryParse(coords[0], out questX);
                                        int.TryParse(coords[1], out questZ);
                                        WaitQuestPosition(questX, questZ, -1, -1);
                                        questRead = true;
                                        Myself.LuyenKimCheckMap = true;
                                        success = true;
                                        break;
                                    }
                                    catch (System.Exception ex)
                                    {
                                        GameHelper.Log(frmMain.langLKGetPosError + ex.Message, this);
                                    }
                                }
                                attempts++;
                                ToggleMission(2);
                                System.Threading.Thread.Sleep(1000);
                                if (attempts > 3)
                                {
                                    break;
                                }
                            }
                            // A failed read clears NhanQ. A later call then takes the quest again,
                            // but only if cboxLKTuNhanNV is set.
                            if (!success)
                            {
                                Myself.LuyenKimNhanQ = false;
                            }
                        }
                        Thread.Sleep(300);
                        // The 2 s budget is checked only after the inner loop, and that inner loop
                        // alone can take about 4 s.
                        if (frmLogin.GlobalTimer.ElapsedMilliseconds - lastActionTime >= 2000L)
                        {
                            break;
                        }
                    }
                    if (questRead)
                    {
                        Myself.LuyenKimHasInfo = true;
                    }
                }
            }
            if (Myself.LuyenKimHasInfo)
            {
                double distance = GameHelper.MyDistance(Myself.PosX, Myself.PosY, targetX, targetY);
                // Looks for a quest position only while the quest is held, unfinished and
                // LuyenKimIntraTour is below 2.
                if (Myself.LuyenKimNhanQ && !Myself.LuyenKimFinished && Myself.LuyenKimIntraTour < 2)
                {
                    // Runs while no position has been confirmed for the current visit, which is
                    // the case after the loot phase clears CheckMap.
                    if (!Myself.LuyenKimCheckMap || Myself.NhiemVuPosX == 0)
                    {
                        if (!Myself.LuyenKimVanChuyen)
                        {
                            // An existing positive position is accepted as found. If there is
                            // none, AttackTarget is called with 1766 and the position is checked
                            // again 300 ms later.
                            if (Myself.NhiemVuPosX > 0 && Myself.NhiemVuPosY > 0)
                            {
                                Myself.LuyenKimCheckMap = true;
                            }
                            else
                            {
                                // With QLKF1 at 1767, an extra 1 s pause comes before
                                // AttackTarget.
                                if (Myself.QLKF1 == 1767)
                                {
                                    System.Threading.Thread.Sleep(1000);
                                }
                                WaitForQuestClear();
                                AttackTarget(-1, 1766, 0, 0, false, false);
                                
								Thread.Sleep(300);
								if (Myself.NhiemVuPosX > 0 && Myself.NhiemVuPosY > 0)
								{
									Myself.LuyenKimCheckMap = true;
								}								
                            }
							// A quest position equal to the giver's (66,135) means there is
							// nothing left to visit, so the quest is marked finished.
							if (Myself.NhiemVuPosX == 66 && Myself.NhiemVuPosY == 135)
							{
								Myself.LuyenKimFinished = true;
							}
                        }
                    }
                }
                // Acts at the quest position once it is known, confirmed and not finished.
                if (Myself.NhiemVuPosX != 0 && Myself.NhiemVuPosY != 0 && Myself.LuyenKimNhanQ && Myself.LuyenKimCheckMap && !Myself.LuyenKimFinished)
                {
                    if (!Myself.LuyenKimVanChuyen)
                    {
                        targetX = Myself.NhiemVuPosX;
                        targetY = Myself.NhiemVuPosY;
                        distance = GameHelper.MyDistance(Myself.PosX, Myself.PosY, targetX, targetY);
                        // Farther than 4 units away, the character moves there. Within 4 units, it
                        // acts once per visit, and PlaySkill guards against repeating the action.
                        if (distance > 4d)
                        {
                            MoveToPoint(targetX, targetY, false);
                        }
                        else if (distance <= 4d)
                        {
                            if (!Myself.LuyenKimPlaySkill)
                            {
                                Thread.Sleep(200);
                                // Calls AttackTarget with the QLKF1 value, clears the loot flags
                                // for this visit, then waits 2 s before checking ActionStatus.
                                AttackTarget(-1, Myself.QLKF1, 0, 0, false, false);
                                Myself.LuyenKimFoundBoc = false;
                                Myself.LuyenKimHetBoc = false;
                                Thread.Sleep(2000);
                                // While ActionStatus is 5 or 6, it polls every second until the
                                // status leaves those values, then starts the loot timer. If
                                // neither that status nor a bcw reply is seen, PlaySkill stays
                                // false, and the next call tries again.
                                if (Myself.ActionStatus == 6 || Myself.ActionStatus == 5)
                                {
                                    bool actionEnded = false;
                                    while (!actionEnded && Myself.IsLuyenKim)
                                    {
                                        if (Myself.ActionStatus != 6 && Myself.ActionStatus != 5)
                                        {
                                            actionEnded = true;
                                        }
                                        Thread.Sleep(1000);
                                    }
                                    Myself.LuyenKimBocStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
                                    Myself.LuyenKimPlaySkill = true;
                                }
                                // A bcw reply also counts as the action being done. It starts the
                                // loot timer and resets the packet.
                                if (Myself.PacketMsg == StringTable.bcw())
                                {
                                    Myself.LuyenKimBocStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
                                    Myself.LuyenKimPlaySkill = true;
                                    ResetPacket();
                                }
                            }

                        }
                    }
                    // Transport mode: farther than 5 units away, the character mounts, moves and
                    // returns. Within 5 units, it delivers.
                    if (Myself.LuyenKimVanChuyen && Myself.NhiemVuPosX != 0 && Myself.NhiemVuPosY != 0)
                    {
                        targetX = Myself.NhiemVuPosX;
                        targetY = Myself.NhiemVuPosY;
                        distance = GameHelper.MyDistance(Myself.PosX, Myself.PosY, targetX, targetY);
                        if (distance > 5d)
                        {
                            MountHorseIfNeeded();
                            MoveToPoint(targetX, targetY, false);
                            return;
                        }
                        if (distance <= 5d)
                        {
                            // Delivery talks with option 12 every 300 ms, to NPC 891017 or, under
                            // Cham, to 600060. A bBn event or packet, or 10 s without one, marks
                            // the quest finished.
                            WaitForQuestClear();
                            ResetMountState();
                            bool deliveryDone = false;
                            long lastActionTime = frmLogin.GlobalTimer.ElapsedMilliseconds;
                            while (!deliveryDone && Myself.IsLuyenKim)
                            {
                                if (!Settings.cboxLuyenKimCham)
                                {
                                    TalkToNearestNpc(891017, 12, targetX, targetY, true);
                                }
                                else
                                {
                                    TalkToNearestNpc(600060, 12, targetX, targetY, true);
                                }
                                Thread.Sleep(300);
                                if (frmLogin.GlobalTimer.ElapsedMilliseconds - lastActionTime >= 10000L)
                                {
                                    deliveryDone = true;
                                }
                                if ((Myself.EventString == StringTable.bBn() || Myself.PacketMsg == StringTable.bBn()) || deliveryDone)
                                {
                                    Myself.LuyenKimFinished = true;
                                    Myself.LuyenKimHetBoc = true;
                                    deliveryDone = true;
                                }
                            }
                        }
                    }
                    if (Myself.LuyenKimPlaySkill && !Myself.LuyenKimVanChuyen)
                    {
                        Boc boc = null;

                        // Only QLKF1 1769 has a loot phase. Any other value marks the spot empty
                        // straight away.
                        if (Myself.QLKF1 == 1769)
                        {
                            if (MyBoc.AllBocs.Count > 0)
                            {
                                try
                                {
                                    // Scans from the end of the list for an entry of BocType 5000
                                    // with a nonzero BocID. An exception during the scan is
                                    // swallowed, which leaves boc null for this call.
                                    for (int i = MyBoc.AllBocs.Count - 1; i >= 0; i--)
                                    {
                                        Boc candidate = MyBoc.AllBocs[i];
                                        if (candidate.BocType == 5000 && candidate.BocID != 0)
                                        {
                                            boc = candidate;
                                            break;
                                        }
                                    }
                                }
                                catch(Exception) { }
                            }
                            if (boc != null)
                            {
                                LootNearbyBocs(5000);
                                Myself.LuyenKimFoundBoc = true;
                                if (Myself.NhiemVuPosX == 66 && Myself.NhiemVuPosY == 135)
                                {
                                    Myself.LuyenKimFinished = true;
                                }
                            } 

							// The spot counts as empty 2 s after the last action once something
							// has been looted, or 15 s after it in any case. For example, with the
							// stamp at 100000 ms, HetBoc is set at 115000 ms even if nothing was
							// ever found.
							if (boc == null && Myself.LuyenKimFoundBoc && (frmLogin.GlobalTimer.ElapsedMilliseconds - Myself.LuyenKimBocStamp >= 2000L))
                            {
                                Myself.LuyenKimHetBoc = true;
                            }
                            if ((frmLogin.GlobalTimer.ElapsedMilliseconds - Myself.LuyenKimBocStamp >= 15000L))
                            {
                                Myself.LuyenKimHetBoc = true;
						    }
                        }
                        else
                        {
                            Myself.LuyenKimHetBoc = true;
                        }
                        // An empty, unfinished spot clears PlaySkill and CheckMap. The locate
                        // branch above then looks for the next quest position on the next call.
                        if (boc == null && !Myself.LuyenKimFinished && Myself.LuyenKimHetBoc)
                        {
                            Myself.LuyenKimPlaySkill = false;
                            Myself.LuyenKimCheckMap = false;
                            WaitForQuestClear();
                        }
                    }
                }
            }
			
			// The hand-in below runs only once the quest is marked finished.
			if (!Myself.LuyenKimFinished)
				return;
				
            bool skillUsed = false;
            // With a QLKF1 from 1766 to 1769, AttackTarget is called with 143 first. If the giver
            // is more than 20 units away, the character waits 1.5 s and mounts.
            if (Myself.QLKF1 >= 1766 && Myself.QLKF1 <= 1769)
            {
                AttackTarget(-1, 143, 0, 0, false, false);
                skillUsed = true;
            }
            targetX = 66;
            targetY = 134;
            double giverDistance = GameHelper.MyDistance(Myself.PosX, Myself.PosY, targetX, targetY);
            if (giverDistance > 20 && skillUsed)
            {
				Thread.Sleep(1500);
				MountHorseIfNeeded();
            }
            // The character must be within 2.5 units of (66,134) to hand in. If it is farther,
            // this call only moves it there.
            if (giverDistance > 2.5)
            {
                MoveToPoint(targetX, targetY, false);
                return;
            }
			if (!Myself.LuyenKimFinished)
				return;
            // Packet and event state are reset so that the bBn check below depends only on replies
            // received during the hand-in.
            ResetPacket();
			ResetEventState();
            WaitForQuestClear();
            bool handInTimedOut = false;
            bool exitCounter = false;
            long actionCounter = frmLogin.GlobalTimer.ElapsedMilliseconds;
            long moveCounter = frmLogin.GlobalTimer.ElapsedMilliseconds;
            // Talks to the giver while the frame is hidden and actionFlag is 0. On a bDb reply or
            // a visible frame, it confirms twice, 700 ms apart. It talks again every 3 s and gives
            // up after 10 s.
            while (!handInTimedOut && !exitCounter && Myself.IsLuyenKim)
            {
                if (Myself.isQuestFrameShow == 0 && Myself.actionFlag == 0)
                {
                    TalkToNearestNpc(600059, menuIndex, 66, 135, true);
                }
                Thread.Sleep(500);
                if (Myself.PacketMsg == StringTable.bDb() || Myself.isQuestFrameShow == 1)
                {
                    ConfirmBox4();
                    Thread.Sleep(700);
                    ConfirmBox4();
                    Myself.actionFlag = 1;
                }
                if ((frmLogin.GlobalTimer.ElapsedMilliseconds - moveCounter) >= 3000L)
                {
                    TalkToNearestNpc(600059, menuIndex, 66, 135, true);
                    moveCounter = frmLogin.GlobalTimer.ElapsedMilliseconds;
                }
                if (frmLogin.GlobalTimer.ElapsedMilliseconds - actionCounter >= 10000L)
                {
                    handInTimedOut = true;
                }

                // A bBn reply or the 10 s timeout resets every LuyenKim flag and actionFlag, adds
                // one to luyenkimCounter and logs it. A timed-out hand-in therefore also counts as
                // a round, and the next call starts again by taking the quest.
                if ((Myself.EventString == StringTable.bBn() || Myself.PacketMsg == StringTable.bBn()) || handInTimedOut)
                {
                    Myself.LuyenKimCheckMap = false;
                    Myself.LuyenKimFinished = false;
                    Myself.LuyenKimFoundBoc = false;
                    Myself.LuyenKimHetBoc = false;
                    Myself.LuyenKimIntraTour = 0;
                    Myself.LuyenKimNhanQ = false;
                    Myself.LuyenKimPlaySkill = false;
                    Myself.LuyenKimVanChuyen = false;
                    Myself.LuyenKimHasInfo = false;
                    Myself.actionFlag = 0;
                    Myself.luyenkimCounter++;
                    GameHelper.Log(frmMain.langLKRounds, this, Myself.luyenkimCounter);
                    Thread.Sleep(500);
                    return;
                }
            }
        }
	}
}

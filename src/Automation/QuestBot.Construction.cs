/*
 * Runs one step of a repeating building quest for the player character, at most once per 300 ms of
 * the shared global timer. Each call moves through phases chosen by flags on Myself: take the
 * quest from NPC 600035 at (99,54) on the building map, read the target from QuestInfo, travel
 * there on foot, by NPC teleport or by carriage from map 1, talk or fight until the quest is done,
 * then hand it in back at (99,54). The flags keep their values between calls, so a phase cut short
 * by a return, break or timeout carries on in a later call. Many steps block the thread with Sleep
 * while polling fields such as PacketMsg, EventString, MapID and isQuestFrameShow, which those
 * loops read but never set.
 */
using System;
using App;
using Native;
using Localization;
namespace Automation{
public partial class QuestBot : BotBase{public void RunConstructionCycle(){bool isAlive=false;if(Myself.HPPercent>0&&Myself.ID>0){isAlive=true;}
// A dead character, or one with no ID, does nothing. A call within 300 ms of the last accepted one
// returns before the stamp is renewed, so rapid calls do not push the next run back.
if(!isAlive||SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds-Myself.XayDungStamp<300){return;}Myself.XayDungStamp=SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds;
// targetX/targetY pass by ref into HandleBuildingQuest. While no target is known, that call repeats at most
// every 10 s.
bool onBuildingMap=GameHelper.IsHangsu(Myself.MapID);int targetX=238,targetY=236;if(IsInRestrictedMap()){MoveToIfReady(12,24);return;}if(Myself.NhiemVuPosX==0||Myself.QuestInfo==string.Empty){if(!Myself.XayDungFinished&&SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds-Myself.XayDungStamp2>=10000&&Myself.actionFlag==0){Myself.XayDungStamp2=SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds;HandleBuildingQuest(ref targetX,ref targetY);}}
// Acceptance phase. Off the building map the character is routed there. On it, the character walks
// to (99,54), mounting only beyond 40, and starts talking once within 2.5.
if(!onBuildingMap&&!Myself.XayDungNhanQ){NavigateToBuildingMap(true);}else if(onBuildingMap&&!Myself.XayDungNhanQ&&!Myself.XayDungNhanQ){targetX=99;targetY=54;double spotDistance=GameHelper.MyDistance(Myself.PosX,Myself.PosY,targetX,targetY);if(spotDistance>2.5){if(spotDistance>40){MountHorseIfNeeded();}
// stopTalking is never set, so this loop ends only on a reply, a break, or IsXayDung turning false.
MoveToPoint(targetX,targetY,false);}else{RestartQuestLoop();Myself.actionFlag=0;ResetPacket();ResetEventState();bool gotReply=false,stopTalking=false;long talkStart=SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds;while(!gotReply&&!stopTalking&&Myself.IsXayDung){if(Myself.isQuestFrameShow==0&&Myself.actionFlag==0){TalkToNearestNpc(600035,-1,targetX,targetY,true);System.Threading.Thread.Sleep(500);}
// A visible quest frame sets actionFlag to 1, so later passes do not reopen the talk while the
// frame is up.
System.Threading.Thread.Sleep(500);if(Myself.isQuestFrameShow==1){Myself.actionFlag=1;}
// Each known reply ends the talk and marks the quest as taken. The first selects the
// teleport-and-fight route. The second selects the construction-site route and clears
// XayDungFinished. The third, or the bak event, selects the walking route.
if(Myself.PacketMsg==StringTable.bcO()){gotReply=true;Myself.XayDungDichChuyen=true;Myself.XayDungDanhQuai=true;Myself.XayDungNhanQ=true;Myself.actionFlag=0;}else if(Myself.PacketMsg==StringTable.bcR()){gotReply=true;Myself.XayDungNhanQ=true;Myself.actionFlag=0;Myself.XayDungFinished=false;Myself.XayDungCongTruong=true;}
else if(Myself.EventString==StringTable.bak()||Myself.PacketMsg==StringTable.bcp()){gotReply=true;Myself.XayDungDichChuyen=false;Myself.XayDungNhanQ=true;Myself.actionFlag=0;}
if(Myself.QuestInfo.Contains(StringTable.bkT())){Myself.XayDungCheckQ=true;}
// After 10 s with no reply the loop stops either way. The log line is written only when
// TryAcquireCooldown(6, 21600000) returns true; 21,600,000 ms is six hours.
if(SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds-talkStart>=10000){Myself.actionFlag=0;if(!TryAcquireCooldown(6,21600000)){break;}
GameHelper.Log(SydeDex.frmMain.langQXDALTQ,this);break;}}
// Walking route. ToggleMission is called again whenever QuestInfo is empty. Once QuestInfo holds
// the bkT marker, the text between bkU and BUy is split on commas into x, y and map id; "120,88,6"
// gives WaitQuestPosition(120,88,6,-1). A field that fails TryParse becomes 0, the map id
// included. With fewer than three fields the read is retried.
if(!Myself.XayDungDichChuyen){WaitForQuestClear();System.Threading.Thread.Sleep(500);ToggleMission(1);System.Threading.Thread.Sleep(1000);ToggleMission(2);bool gotPosition=false,stopReading=false;long readStart=SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds;while(!gotPosition&&!stopReading){if(Myself.QuestInfo==string.Empty){ToggleMission(1);System.Threading.Thread.Sleep(1000);ToggleMission(1);}else if(Myself.QuestInfo!=StringTable.d()&&Myself.QuestInfo.Contains(StringTable.bkT())){try{string[] fields=GameHelper.ExtractBetween(Myself.QuestInfo,StringTable.bkU(),StringTable.BUy(),1,1).Split(new[]{','});if(fields.Length>=3){int questX=0,questY=0,questMapId=-1;int.TryParse(fields[0],out questX);int.TryParse(fields[1],out questY);int.TryParse(fields[2],out questMapId);WaitQuestPosition(questX,questY,questMapId,-1);gotPosition=true;}}catch(Exception ex){GameHelper.Log(SydeDex.frmMain.langQXDErrorPos+ex.Message,this);}
// The fixed pairs below override one or both target coordinates for known spots on maps 2, 8, 6,
// 26 and 25, and pass -1 in the other slots.
if(Myself.NhiemVuMapID==2){if(Myself.NhiemVuPosX==166&&Myself.NhiemVuPosY==124){WaitQuestPosition(-1,137,-1,-1);}
if(Myself.NhiemVuPosX==154&&Myself.NhiemVuPosY==130){WaitQuestPosition(-1,125,-1,-1);}
if(Myself.NhiemVuPosX==166&&Myself.NhiemVuPosY==131){WaitQuestPosition(-1,127,-1,-1);}
if(Myself.NhiemVuPosX==166&&Myself.NhiemVuPosY==128){WaitQuestPosition(-1,124,-1,-1);}
if(Myself.NhiemVuPosX==166&&Myself.NhiemVuPosY==138){WaitQuestPosition(-1,134,-1,-1);}
if(Myself.NhiemVuPosX==166&&Myself.NhiemVuPosY==135){WaitQuestPosition(-1,131,-1,-1);}}
if(Myself.NhiemVuMapID==8&&Myself.NhiemVuPosX==64&&Myself.NhiemVuPosY==63){WaitQuestPosition(54,-1,-1,-1);}
if(Myself.NhiemVuMapID==6){if(Myself.NhiemVuPosX==234&&Myself.NhiemVuPosY==176){WaitQuestPosition(233,184,-1,-1);}
if(Myself.NhiemVuPosX==240&&Myself.NhiemVuPosY==181){WaitQuestPosition(241,182,-1,-1);}
if(Myself.NhiemVuPosX==234&&Myself.NhiemVuPosY==175){WaitQuestPosition(-1,171,-1,-1);}}
if(Myself.NhiemVuMapID==26&&Myself.NhiemVuPosX==183&&Myself.NhiemVuPosY==167){WaitQuestPosition(-1,168,-1,-1);}
if(Myself.NhiemVuMapID==25&&Myself.NhiemVuPosX==155&&Myself.NhiemVuPosY==250){WaitQuestPosition(-1,205,-1,-1);}
// Both strings are lowercased before the check. A match sets XayDungDanhQuai, which later turns
// arrival at the target into the fight loop instead of a talk.
if(Myself.QuestInfo.ToLower().Contains(StringTable.bcT())||Myself.QuestInfoHex.ToLower().Contains(StringTable.bct())){Myself.XayDungDanhQuai=true;}
// Construction-site branch. At (99,54) it loads a three-point in-map path, sets the site flags and
// talks to NPC 600039. A bcs reply is confirmed twice and closes the round with the same full
// reset the final turn-in uses.
if(Myself.QuestInfo.Contains(StringTable.aqX())||Myself.QuestInfoHex.Contains(StringTable.aqW())||Myself.XayDungCongTruong){if(GameHelper.IsHangsu(Myself.MapID)){targetX=99;targetY=54;if(GameHelper.MyDistance(Myself.PosX,Myself.PosY,targetX,targetY)>3){MoveToPoint(targetX,targetY,false);}else{Myself.InMapPathPoints.Clear();Myself.InPathPointIndex=0;Myself.InMapPathPoints.Add(new PathPoint(){PosX=22,PosY=39});Myself.InMapPathPoints.Add(new PathPoint(){PosX=39,PosY=36});Myself.InMapPathPoints.Add(new PathPoint(){PosX=31,PosY=23});Myself.XayDungDichChuyen=true;Myself.XayDungNhanQ=true;Myself.XayDungFinished=false;Myself.XayDungCongTruong=true;TalkToNearestNpc(600039,-1,99,54,true);System.Threading.Thread.Sleep(1000);TalkToNearestNpc(600039,1,99,54,false);System.Threading.Thread.Sleep(1000);if(Myself.PacketMsg==StringTable.bcs()){ConfirmBox4();System.Threading.Thread.Sleep(700);ConfirmBox4();System.Threading.Thread.Sleep(500);Myself.XayDungFinished=false;Myself.XayDungNhanQ=false;Myself.XayDungInMap=false;Myself.XayDungDichChuyen=false;Myself.XayDungCheckQ=false;Myself.XayDungDanhQuai=false;Myself.OldQuestInfo=StringTable.d();Myself.XayDungCongTruong=false;Myself.XayDungVaoCongTruong=false;Myself.actionCounter=0;ResetPacket();ResetEventState();WaitForQuestClear();Myself.xaydungCounter++;GameHelper.Log(SydeDex.frmMain.langQXDRounds,this,Myself.xaydungCounter);}}}else{NavigateToBuildingMap(true);}}}
// stopReading is never set, so this read loop always ends within about 5 s.
System.Threading.Thread.Sleep(500);if(SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds-readStart>=5000L){break;}}
// gotPosition only marks the quest as taken. On the teleport route, actionCounter goes up both in
// the body and in the test, so from 0 the loop stops on the sixth pass unless a scene change or
// message box comes first. It is also capped at 10 s. The counter is reset only on the first kind
// of exit.
if(gotPosition){Myself.XayDungNhanQ=true;}}else if(Myself.XayDungDichChuyen){targetX=99;targetY=54;bool keepTalking=true;long teleportTalkStart=SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds;while(keepTalking){System.Threading.Thread.Sleep(500);TalkToNearestNpc(600038,1,targetX,targetY,false);Myself.actionCounter++;if(Myself.isSceneTrans==1||Myself.isMessageBox_Self==1||Myself.actionCounter++>=10){Myself.actionCounter=0;break;}
if(SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds-teleportTalkStart>=10000L){break;}}
// Waits up to 5 s for a message box and passes it to HandleSceneTransition.
bool gotTransferPrompt=false,stopWaiting=false;int startMapId=Myself.MapID;long promptWaitStart=SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds;while(!gotTransferPrompt && !stopWaiting){if(Myself.isMessageBox_Self==1){gotTransferPrompt=true;HandleSceneTransition();System.Threading.Thread.Sleep(500);}
System.Threading.Thread.Sleep(500);if(SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds-promptWaitStart>=5000L){break;}}
// Then waits up to 5 s more for a valid MapID different from the starting one, with HP above zero,
// before setting XayDungInMap.
if(gotTransferPrompt){System.Threading.Thread.Sleep(1000);bool arrived=false;long arrivalWaitStart=SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds;while(!arrived){if(Myself.MapID>=0&&Myself.MapID!=startMapId&&Myself.HPPercent>0){arrived=true;Myself.XayDungNhanQ=true;Myself.XayDungInMap=true;}else{System.Threading.Thread.Sleep(500);if(SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds-arrivalWaitStart>=5000L){break;}}}}}}}
// Travel phase. It needs the quest taken, not finished, and a full target (map id not -1, x and y
// nonzero). With XayDungDichChuyen set the phase does nothing, so the target check is skipped for
// it.
if(!Myself.XayDungNhanQ||Myself.XayDungFinished||((Myself.NhiemVuMapID==-1||Myself.NhiemVuPosX==0||Myself.NhiemVuPosY==0)&&!Myself.XayDungDichChuyen)){}else{if(!Myself.XayDungDichChuyen){if(onBuildingMap){targetX=99;targetY=54;double spotDistance=GameHelper.MyDistance(Myself.PosX,Myself.PosY,targetX,targetY);if(spotDistance>3){if(spotDistance>35){MountHorseIfNeeded();}
// On the building map the trip starts at NPC 805009 with option 29, then option 11 for quest map
// 0, 27 for map 2 and 28 otherwise. It then waits up to 6 s for MapID to change while JustWarped
// is clear, plus a fixed 1 s.
MoveToPoint(targetX,targetY,false);}else{int startMapId=Myself.MapID;System.Threading.Thread.Sleep(500);TalkToNearestNpc(0,0,targetX,targetY,false);System.Threading.Thread.Sleep(1000);TalkToNearestNpc(805009,29,targetX,targetY,false);System.Threading.Thread.Sleep(500);if(Myself.NhiemVuMapID==0){TalkToNearestNpc(805009,11,targetX,targetY,false);System.Threading.Thread.Sleep(500);}else if(Myself.NhiemVuMapID==2){TalkToNearestNpc(805009,27,targetX,targetY,false);System.Threading.Thread.Sleep(500);}else{TalkToNearestNpc(805009,28,targetX,targetY,false);System.Threading.Thread.Sleep(500);}
bool mapChanged=false;long mapChangeWaitStart=SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds;while(!mapChanged){if(Myself.MapID!=startMapId&&Myself.HPPercent>0&&!Myself.JustWarped){mapChanged=true;}else{if(SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds-mapChangeWaitStart>=6000L){break;}
System.Threading.Thread.Sleep(500);}}
// The carriage is used only on a safe map, with cboxXDXaPhu on and a quest map in 20–23, 26–29 or
// 32–35. These give menu 6/61, 5/51 or 4/41; quest map 27 gives menu 5, then option 51.
System.Threading.Thread.Sleep(1000);}}else{bool useCarriage=false;int carriageMenuIndex=0,carriageSubMenuIndex=0;if(IsSafeMap()&&Settings.cboxXDXaPhu){if(Myself.NhiemVuMapID>=20&&Myself.NhiemVuMapID<=23){carriageMenuIndex=6;carriageSubMenuIndex=61;useCarriage=true;}else if(Myself.NhiemVuMapID>=26&&Myself.NhiemVuMapID<=29){carriageMenuIndex=5;carriageSubMenuIndex=51;useCarriage=true;}else if(Myself.NhiemVuMapID>=32&&Myself.NhiemVuMapID<=35){carriageMenuIndex=4;carriageSubMenuIndex=41;useCarriage=true;}
// The carriage talk targets 153 at (334,250) on map 1. From any other map the character is moved
// there first and useCarriage stays true, so the plain travel below is skipped in that call.
if(useCarriage){if(Myself.MapID==1){if(GameHelper.MyDistance(Myself.PosX,Myself.PosY,334,250)>3){if(!Myself.JustWarped){MoveToPoint(334,250,false);}}else{SelectTarget(153);System.Threading.Thread.Sleep(200);SendTalkNpc(0,0,153,false,false);System.Threading.Thread.Sleep(500);SendTalkNpc(400957,carriageMenuIndex,153,false,false);System.Threading.Thread.Sleep(500);SendTalkNpc(400957,carriageSubMenuIndex,153,false,false);System.Threading.Thread.Sleep(1000);if(Myself.isMessageBox_Self==1){HandleSceneTransition();System.Threading.Thread.Sleep(3000);}else{System.Threading.Thread.Sleep(2000);}
// Clearing useCarriage lets the ordinary travel below run in this same call.
useCarriage=false;}}
else if(!Myself.JustWarped){MountHorseIfNeeded();MoveToCoordinateAcrossMap(334,250,1);}}}
// Nothing moves while JustWarped is set.
if(!Myself.JustWarped&&!useCarriage){MountHorseIfNeeded();if(Myself.MapID!=Myself.NhiemVuMapID){MoveToCoordinateAcrossMap(Myself.NhiemVuPosX,Myself.NhiemVuPosY,Myself.NhiemVuMapID);}else{MoveToPoint(Myself.NhiemVuPosX,Myself.NhiemVuPosY,false);}}}}
// Action phase. It runs on the quest map once JustWarped clears, or at once on the teleport route.
// With XayDungDanhQuai set, coming within 5 of the target only switches on XayDungDichChuyen, and
// the fight loop below starts in this same call.
if(((Myself.MapID==Myself.NhiemVuMapID&&!Myself.JustWarped))||Myself.XayDungDichChuyen){if(Myself.HPPercent>0&&!Myself.XayDungFinished){if(!Myself.XayDungDichChuyen){double targetDistance=GameHelper.MyDistance(Myself.PosX,Myself.PosY,Myself.NhiemVuPosX,Myself.NhiemVuPosY);if(targetDistance>5){if(targetDistance>35){MountHorseIfNeeded();}
// In the talk loop, the ban event marks the quest finished. A bcp packet, a shown quest frame or
// actionCounter at 2 sends it to a quest refresh instead.
MoveToPoint(Myself.NhiemVuPosX,Myself.NhiemVuPosY,false);}else if(Myself.XayDungDanhQuai){Myself.XayDungDichChuyen=true;}else{System.Threading.Thread.Sleep(2000);TalkToNearestNpc(0,0,Myself.NhiemVuPosX,Myself.NhiemVuPosY,true);System.Threading.Thread.Sleep(500);ResetPacket();ResetEventState();bool questFinished=false,stopTalking=false;long talkStart=SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds;while(!questFinished && !stopTalking){if(Myself.EventString==StringTable.ban()){Myself.XayDungFinished=true;questFinished=true;Myself.actionCounter=0;}
// ignoredX/ignoredY are throwaway; only the quest refresh matters here.
if(Myself.PacketMsg==StringTable.bcp()||Myself.actionCounter>=2||Myself.isQuestFrameShow==1){Myself.XayDungCheckQ=false;int ignoredX=0,ignoredY=0;HandleBuildingQuest(ref ignoredX,ref ignoredY);break;}
// Each 2 s timeout raises actionCounter. From 0, the third call sees 2 and takes the refresh path.
System.Threading.Thread.Sleep(500);if(SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds-talkStart>=2000){Myself.actionCounter++;break;}}}}
// The fight loop runs only off the building map while IsXayDung and IsAIEnabled hold. Each pass
// does the upkeep (dismount, healing, items, pet, buffs) before a 3 s AutoFight.
if(Myself.XayDungDichChuyen){ResetEventState();bool fightFinished=false,stopFighting=false;long fightStart=SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds;while(!fightFinished&&!stopFighting&&Myself.IsXayDung&&IsAIEnabled&&Myself.IsXayDung&&!GameHelper.IsHangsu(Myself.MapID)){if(Myself.XayDungCongTruong&&!GameHelper.IsHangsu(Myself.MapID)){Myself.XayDungVaoCongTruong=true;ProcessPath(Myself.MapID,false);}
if(Myself.HorseType!=-1){ToggleMount();}
UseHealingItems();DestroyUnwantedItems(true);ManageInventoryItems(true);TryFeedPet();UseNgaMiBuffs();ClearNgaBuffStatus();if(MyPet.ActivePetID==0){SummonPet(MyPet.AlwaysActivePetName);}
if(!fightFinished){AutoFight(3000);}
if(MyQuai.TargetID!=-1){Myself.LastNullTargetStamp=SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds;}
// Scans from the last entry back for a BocType 5000 drop with a nonzero id. Any exception during
// the scan is swallowed, keeping whatever was found so far.
Boc chest=null;if(MyBoc.AllBocs.Count>0){try{for(int i=MyBoc.AllBocs.Count-1;i>=0;i--){Boc item=MyBoc.AllBocs[i];if(item.BocType==5000&&item.BocID!=0){chest=item;break;}}}catch(Exception){}}
if(chest!=null){LootNearbyBocs(5000);System.Threading.Thread.Sleep(1000);}
// fightFinished is tested only at the top of the loop, so the exit checks below still run once
// after it is set.
if(Myself.flagXayDungFinished||Myself.EventString==StringTable.ban()||Myself.EventString==StringTable.bak()){Myself.OldQuestInfo=StringTable.d();Myself.XayDungDanhQuai=false;Myself.XayDungDichChuyen=false;fightFinished=true;}
// Map ids up to 2, or a restricted map, end the fight and clear XayDungNhanQ, so a later call on
// the building map goes back to acceptance.
if(Myself.MapID<=2||IsInRestrictedMap()){Myself.XayDungNhanQ=false;break;}
if(Myself.MapID!=Myself.NhiemVuMapID&&Myself.NhiemVuMapID!=-1&&!Myself.XayDungCongTruong){break;}
if(Myself.EventString==StringTable.bao()){Myself.XayDungFinished=true;ResetEventState();break;}
// Each fight loop is capped at 300,000 ms (5 min). That exit changes no flags, so the next call
// fights again.
if(SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds-fightStart>=300000){break;}
System.Threading.Thread.Sleep(500);HandleWarpArrival();}
// After a finished fight, quests other than the site quest are refreshed through
// HandleBuildingQuest; the site route is marked finished directly. The character then goes to
// (321,263) on map 1 unless IsMapCauHon holds and the map is not 39.
if(fightFinished){Myself.OldQuestInfo=Myself.QuestInfo;Myself.XayDungCheckQ=false;int ignoredX=0,ignoredY=0;if(!Myself.XayDungCongTruong){HandleBuildingQuest(ref ignoredX,ref ignoredY);}else{Myself.XayDungFinished=true;}
if(!GameHelper.IsMapCauHon(Myself.MapID,this)||Myself.MapID==39){if(!GameHelper.IsHangsu(Myself.MapID)){AutoMoveToSpot(321,263,1);}}}}}}}
if(!Myself.XayDungFinished){return;}
// On map ids up to 2, cboxXDHoiMau means RecoverAtTown must return true before heading to the
// building map. Elsewhere the move to (321,263) follows the same IsMapCauHon rule.
if(!onBuildingMap){if(Myself.MapID<=2){bool recovered=false;if(Settings.cboxXDHoiMau){recovered=RecoverAtTown(false);}
if(!Settings.cboxXDHoiMau||(Settings.cboxXDHoiMau&recovered)){NavigateToBuildingMap(true);}}
else if(!GameHelper.IsMapCauHon(Myself.MapID,this)||Myself.MapID==39){AutoMoveToSpot(321,263,1);}}
// onBuildingMap was computed at the top of the call, so arriving during this call leaves the
// turn-in for the next one.
if(!onBuildingMap){return;}
targetX=99;targetY=54;if(GameHelper.MyDistance(Myself.PosX,Myself.PosY,targetX,targetY)>3){MoveToPoint(targetX,targetY,false);return;}
if(!Myself.XayDungFinished){return;}
// Turn-in at (99,54). While no frame is open and actionFlag is 0, it talks to five NPCs in a row.
ResetPacket();ResetEventState();Myself.actionFlag=0;bool turnInTimedOut=false,stopTurnIn=false;long turnInStart=SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds;while(!turnInTimedOut && !stopTurnIn && Myself.IsXayDung){if(Myself.isQuestFrameShow==0&&Myself.actionFlag==0){TalkToNearestNpc(0,0,targetX,targetY,true);System.Threading.Thread.Sleep(500);TalkToNearestNpc(600036,-1,targetX,targetY,true);System.Threading.Thread.Sleep(200);TalkToNearestNpc(600037,-1,targetX,targetY,false);System.Threading.Thread.Sleep(200);TalkToNearestNpc(600039,-1,targetX,targetY,false);System.Threading.Thread.Sleep(200);TalkToNearestNpc(600038,-1,targetX,targetY,false);}
// A shown quest frame is confirmed twice, and actionFlag is then set so the NPC round is not
// repeated.
System.Threading.Thread.Sleep(500);if(Myself.isQuestFrameShow==1){ConfirmBox4();System.Threading.Thread.Sleep(500);ConfirmBox4();System.Threading.Thread.Sleep(500);Myself.actionFlag=1;}
// actionCounter at 2 is treated as a forced end, so the round is reset even without the ban event.
if(Myself.actionCounter>=2){turnInTimedOut=true;Myself.actionFlag=0;}
// Full reset: every building flag goes back to its starting value, OldQuestInfo is set from d(),
// and the round counter goes up by one.
if(Myself.EventString==StringTable.ban()||turnInTimedOut){Myself.XayDungFinished=false;Myself.XayDungNhanQ=false;Myself.XayDungInMap=false;Myself.XayDungDichChuyen=false;Myself.XayDungCheckQ=false;Myself.XayDungDanhQuai=false;Myself.OldQuestInfo=StringTable.d();Myself.XayDungCongTruong=false;Myself.XayDungVaoCongTruong=false;Myself.actionCounter=0;ResetPacket();ResetEventState();WaitForQuestClear();Myself.xaydungCounter++;GameHelper.Log(SydeDex.frmMain.langQXDRounds,this,Myself.xaydungCounter);break;}
// Each 3 s timeout raises actionCounter. From 0, the third call reaches 2 and forces the reset.
if(SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds-turnInStart>=3000){Myself.actionCounter++;break;}}}}}

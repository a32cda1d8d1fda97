/*
 * Moves the character toward a stored long-distance destination (LongMoveX, LongMoveY,
 * LongMoveMapID) and queues combat skills. ProcessLongMove builds a map-by-map route with
 * BuildPath, finds the current map in it, and aims Myself at the next gate or the final point; at
 * NPC-run gates it opens a dialogue and sends up to three menu choices. When no route exists it
 * clears the destination. UseSkill checks enablement, cooldown, MP and rage before handing a skill
 * to QueueSkill, which appends to MySkills.SkillBuffer unless that skill ID is already waiting.
 */
#pragma warning disable IDE0018, IDE0060

using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using App;
using App.Core;
using SydeDex;
using System.Collections.Concurrent;

namespace Automation
{
	public partial class QuestBot : BotBase
	{
		/// <summary>
		/// Mostly records targets and flags on Myself; it only acts directly through MoveToIfReady
		/// and the NPC talk calls, so each call handles the current map's hop only.
		/// </summary>
		private void ProcessLongMove()
		{
            // A zero X or Y, or map -1, means no long move is pending, so a destination on
            // coordinate 0 cannot be used; the move also waits while the scene is not ready,
            // ActionStatus is 5, the character is in PK, or its ID is not positive.
            if (Myself.LongMoveX == 0 || Myself.LongMoveY == 0 || Myself.LongMoveMapID == -1 || !IsSceneReady() || Myself.ActionStatus == 5 || Myself.IsPK || Myself.ID <= 0)
			{
				return;
			}
			MountHorseIfNeeded();
			// A null route falls through to the else branch at the end, which clears the
			// destination.
			List<AutoPathEntry> paths = BuildPath(Myself.MapID, Myself.LongMoveMapID, false);
			if (paths != null)
			{
				Myself.IsTrader = true;
				Myself.PossiblePaths = paths;
				// The final coordinates ride on the last route entry so that, when that entry is
				// the next hop, the target becomes the destination point instead of a gate.
				Myself.PossiblePaths[Myself.PossiblePaths.Count - 1].TempToX = Myself.LongMoveX;
				Myself.PossiblePaths[Myself.PossiblePaths.Count - 1].TempToY = Myself.LongMoveY;
				bool moveReady = false;
				// MoveLongStamp is restarted once at least a second has passed since its last
				// restart.
				if (Myself.MoveLongStamp.ElapsedMilliseconds >= 1000)
				{
					Myself.MoveLongStamp.Reset();
					Myself.MoveLongStamp.Start();
					moveReady = true;
				}
				if (!moveReady)
				{
					moveReady = true;
				}
				if (moveReady && Myself.PossiblePaths.Count > 0)
				{
					bool onPath = false;
					AutoPathEntry currentEntry = null;
					AutoPathEntry nextEntry = null;
					bool atLastMap = false;
                    // Takes the first route entry on the current map; for route [A, B, C] while on
                    // B, current is B and next is C, while on C it is the last map.
                    for (int i = 0; i < Myself.PossiblePaths.Count; i++)
					{
						AutoPathEntry entry = Myself.PossiblePaths[i];
						if (Myself.MapID == entry.MapID)
						{
							onPath = true;
							currentEntry = entry;
							if (currentEntry.MapID == Myself.PossiblePaths[Myself.PossiblePaths.Count - 1].MapID)
							{
								atLastMap = true;
								break;
							}
							nextEntry = Myself.PossiblePaths[i + 1];
							break;
						}
					}
					// The current map is not on the route, so the route is rebuilt from here and
					// used on the next call.
					if (!onPath)
					{
						Myself.PossiblePaths = BuildPath(Myself.MapID, Myself.LongMoveMapID, false);
						return;
					}
					if (currentEntry == null)
					{
						return;
					}
					if (!atLastMap)
					{
						// The last hop targets the destination point stored at the top; earlier
						// hops target the next entry's gate position.
						if (nextEntry != null && nextEntry.MapID != Myself.MapID && IsSceneReady())
						{
							if (nextEntry == Myself.PossiblePaths[Myself.PossiblePaths.Count - 1])
							{
								Myself.TargetX = nextEntry.TempToX;
								Myself.TargetY = nextEntry.TempToY;
								Myself.TargetMapID = nextEntry.MapID;
							}
							else
							{
								Myself.TargetX = nextEntry.GatePosX;
								Myself.TargetY = nextEntry.GatePosY;
								Myself.TargetMapID = nextEntry.MapID;
							}
							Myself.MoveAcrossMap = true;
						}
						if (nextEntry != null)
						{
							if (currentEntry.GatePosX != 0 && currentEntry.GatePosY != 0 && IsSceneReady())
							{
								// Passed by reference, so RemapDestination can rewrite the gate
								// position, map and NPC of the route entry itself before the
								// distance is measured.
								RemapDestination(ref currentEntry.GatePosX, ref currentEntry.GatePosY, ref currentEntry.MapID, ref currentEntry.NPC_ID);
								double gateDistance = GameHelper.MyDistance(Myself.PosX, Myself.PosY, currentEntry.GatePosX, currentEntry.GatePosY);
								// Because this test comes first, a run gate more than 2 away is
								// walked to even within 3, so the NPC talk happens only at
								// distance 2 or less; at 2.5 the character keeps walking.
								if (currentEntry.GateType == GateKind.Portal || (currentEntry.GateType == GateKind.Run && gateDistance > 2))
								{
									Myself.TargetX = currentEntry.GatePosX;
									Myself.TargetY = currentEntry.GatePosY;
									Myself.TargetMapID = nextEntry.MapID;
									Myself.MoveAcrossMap = false;
									Myself.UseAutoMove = false;
									Myself.MoveFlashPos = false;
									// A walk toward the gate is issued only when ActionStatus is
									// 0.
									if (Myself.ActionStatus == 0)
									{
										MoveToIfReady(currentEntry.GatePosX, currentEntry.GatePosY);
									}
								}
								else if (currentEntry.GateType == GateKind.Run && gateDistance <= 3 && currentEntry.NPC_ID >= 0)
								{
									if (Target.VersionNum == 3 && Target.SubVersion == 4 && GameHelper.IsFortressMap(Myself.MapID))
									{
										ResetPacket();
									}
									// Opens the gate NPC's dialogue and waits 700 ms before the
									// menu selections.
									SendTalkNpc(0, 0, currentEntry.NPC_ID, true, false);
									Thread.Sleep(700);
									// The menu choices are copied into locals, so the
									// version-specific rewrites below change what is sent, not the
									// route entry.
									int menuIndex1 = currentEntry.NPCMenuIndex_1;
									int menuIndex2 = currentEntry.NPCMenuIndex_2;
									int menuIndex3 = currentEntry.NPCMenuIndex_3;
									int menuType1 = currentEntry.NPCMenuTypeID_1;
									int menuType2 = currentEntry.NPCMenuTypeID_2;
									int menuType3 = currentEntry.NPCMenuTypeID_3;
                                    if (Target.VersionNum == 3 && (Target.SubVersion == 4 || Target.SubVersion == 12 || Target.SubVersion == 30))
                                    {
										// For subversion 4 the rewrite is skipped, and the packet
										// reset, when PacketMsg matches langReviveHere after 300
										// ms; subversions 12 and 30 are always rewritten.
										bool reviveCheckActive = true;
										if (Target.SubVersion == 4)
										{
											Thread.Sleep(300);
											if (Myself.PacketMsg == frmMain.langReviveHere)
											{
												reviveCheckActive = false;
												ResetPacket();
											}
										}
										else if (Target.SubVersion != 12 && Target.SubVersion != 30)
										{
											reviveCheckActive = false;
										}
										if (reviveCheckActive)
										{
											int revivePacketTypeId = menuType1;
											int reviveMapId = Myself.TargetMapID;
											// When the first menu type is in this list, every used
											// menu type becomes 12009 and the first index is
											// picked from Myself.TargetMapID; for example
											// TargetMapID 186 gives index 6, and an unlisted map
											// keeps the entry's index.
											if (revivePacketTypeId == 82 || revivePacketTypeId == 1081 || revivePacketTypeId == 2026 || revivePacketTypeId == 1100 || revivePacketTypeId == 12009 || revivePacketTypeId == 10050 || revivePacketTypeId == 9036 || revivePacketTypeId == 16006 || revivePacketTypeId == 14007 || revivePacketTypeId == 9009 || revivePacketTypeId == 17005 || revivePacketTypeId == 13005 || revivePacketTypeId == 15010 || revivePacketTypeId == 12009 || revivePacketTypeId == 11003 || revivePacketTypeId == 10008)
											{
												menuType1 = 12009;
												if (menuType2 > -1)
												{
													menuType2 = 12009;
												}
												if (menuType3 > -1)
												{
													menuType3 = 12009;
												}
												switch (reviveMapId)
												{
													case 0:
														menuIndex1 = 1;
														break;
													case 1:
														menuIndex1 = 3;
														break;
													case 2:
														menuIndex1 = 5;
														break;
													case 186:
														menuIndex1 = 6;
														break;
													case 420:
														menuIndex1 = 7;
														break;
												}
												// An index of 1012 survives the switch above only
												// when the map is unlisted; it becomes 8 and the
												// second index comes from this table, so TargetMapID
												// 13 gives 16, and both 195 and 435 give 19.
												if (menuIndex1 == 1012)
												{
													menuIndex1 = 8;
													switch (reviveMapId)
													{
														case 9: menuIndex2 = 10; break;
														case 11: menuIndex2 = 11; break;
														case 10: menuIndex2 = 12; break;
														case 12: menuIndex2 = 13; break;
														case 15: menuIndex2 = 14; break;
														case 16: menuIndex2 = 15; break;
														case 13: menuIndex2 = 16; break;
														case 17: menuIndex2 = 17; break;
														case 14: menuIndex2 = 18; break;
														case 195: menuIndex2 = 19; break;
														case 435: menuIndex2 = 19; break;
													}
												}
											}
										}
									}
									// In version family 356 on map 420, type 12009 is sent as 1171
									// with indexes 0, 1, 2 and 5 mapped to 1001, 1002, 1003 and
									// 1008; any other index is sent unchanged.
									if (GameHelper.GetVersionFamily(Target.VersionNum) == 356 && Myself.MapID == 420 && menuType1 == 12009)
									{
										menuType1 = 1171;
										switch (menuIndex1)
										{
											case 0:
												menuIndex1 = 1001;
												break;
											case 1:
												menuIndex1 = 1002;
												break;
											case 2:
												menuIndex1 = 1003;
												break;
											case 5:
												menuIndex1 = 1008;
												break;
										}
									}
									SendTalkNpc(menuType1, menuIndex1, currentEntry.NPC_ID, true, false);
									// Waits 1 s when more selections follow and 2 s after a single
									// one.
									if (menuType2 >= 0 || menuType3 >= 0)
									{
										Thread.Sleep(1000);
									}
									else
									{
										Thread.Sleep(2000);
									}
									// A second choice is sent only when both its type and index
									// are non-negative; in version 4 on maps 0 to 2 the index is
									// shifted up by one, so 3 is sent as 4.
									if (menuType2 >= 0 && menuIndex2 >= 0)
									{
										int adjustedIndex2 = -1;
										if (Target.VersionNum == 4 && Myself.MapID <= 2)
										{
											adjustedIndex2 = menuIndex2 + 1;
										}
										if (adjustedIndex2 == -1)
										{
											SendTalkNpc(menuType2, menuIndex2, currentEntry.NPC_ID, false, false);
										}
										else
										{
											SendTalkNpc(menuType2, adjustedIndex2, currentEntry.NPC_ID, false, false);
										}
										Thread.Sleep(1500);
									}
									if (menuType3 >= 0 && menuIndex3 >= 0)
									{
										int adjustedIndex3 = -1;
										// In version 4 on maps 0 to 2 a third-step index of 1 is
										// sent as 0.
										if (Target.VersionNum == 4 && Myself.MapID <= 2 && menuIndex3 == 1)
										{
											adjustedIndex3 = 0;
										}
										if (adjustedIndex3 == -1)
										{
											SendTalkNpc(menuType3, menuIndex3, currentEntry.NPC_ID, false, false);
										}
										else
										{
											SendTalkNpc(menuType3, adjustedIndex3, currentEntry.NPC_ID, false, false);
										}
										Thread.Sleep(1500);
									}
									// LastPostStamp is restarted once the gate dialogue has been
									// sent.
									Myself.LastPostStamp.Reset();
									Myself.LastPostStamp.Start();
								}
							}
						}
						else
						{
							Myself.Status = PlayerStatus.IDLE;
						}
						// When SavedStatus is not VETHANH it is reset to IDLE before returning.
						Myself.Status = PlayerStatus.GOGOGO;
						if (Myself.SavedStatus != PlayerStatus.VETHANH)
						{
							Myself.SavedStatus = PlayerStatus.IDLE;
							return;
						}
					}
					else
					{
						// Arrival within 2 units, or non-positive destination coordinates, ends
						// the long move by clearing its flags and statuses.
						if (GameHelper.MyDistance(Myself.LongMoveX, Myself.LongMoveY, Myself.PosX, Myself.PosY) <= 2 || Myself.LongMoveX <= 0 || Myself.LongMoveY <= 0)
						{
							Myself.MinorStatus = PlayerStatus.IDLE;
							Myself.Status = PlayerStatus.IDLE;
							Myself.MoveLongTrigger = false;
							Myself.MoveFlashPos = false;
							Myself.IsLongMove = false;
							return;
						}
						// At the route's last entry but not yet on the destination map, the
						// destination is targeted with MoveFlashPos on; on the destination map it
						// is off.
						if (Myself.MapID != Myself.LongMoveMapID)
						{
							Myself.TargetX = Myself.LongMoveX;
							Myself.TargetY = Myself.LongMoveY;
							Myself.TargetMapID = Myself.LongMoveMapID;
							Myself.UseAutoMove = false;
							Myself.MoveAcrossMap = false;
							Myself.Status = PlayerStatus.GOGOGO;
							if (Myself.SavedStatus != PlayerStatus.VETHANH)
							{
								Myself.SavedStatus = PlayerStatus.IDLE;
							}
							Myself.MoveFlashPos = true;
							return;
						}
						if (Myself.MapID == Myself.LongMoveMapID)
						{
							Myself.TargetX = Myself.LongMoveX;
							Myself.TargetY = Myself.LongMoveY;
							Myself.TargetMapID = Myself.LongMoveMapID;
							Myself.UseAutoMove = false;
							Myself.Status = PlayerStatus.GOGOGO;
							if (Myself.SavedStatus != PlayerStatus.VETHANH)
							{
								Myself.SavedStatus = PlayerStatus.IDLE;
							}
							Myself.MoveFlashPos = false;
							Myself.MoveAcrossMap = false;
						}
					}
				}
			}
			else
			{
				// Destination 5001 has its own handling: the move stops if the current map passes
				// IsHangsu, otherwise NavigateToBuildingMap takes over.
				if (Myself.LongMoveMapID == 5001)
				{
					if (GameHelper.IsHangsu(Myself.MapID))
					{
						StopLongMove();
						return;
					}
					NavigateToBuildingMap(true);
					return;
				}
				// The unsupported-map message is logged only for a non-IsMapCauHon destination
				// while on one of the listed maps; the destination is then cleared either way, so
				// the next call returns at the guard.
				if (!GameHelper.IsMapCauHon(Myself.LongMoveMapID, null) && (Myself.MapID == 0 || Myself.MapID == 1 || Myself.MapID == 2 || Myself.MapID == 186 || Myself.MapID == 480 || Myself.MapID == 181))
				{
					GameHelper.Log(frmMain.langMapNotSupport, this);
				}
				Myself.IsLongMove = false;
				Myself.LongMoveX = 0;
				Myself.LongMoveY = 0;
				Myself.LongMoveMapID = -1;
			}
		}

		/// <summary>
		/// Returns true only when the skill was handed to QueueSkill; a disabled skill, party
		/// following or a horse (HorseType not -1) rejects it at once.
		/// </summary>
		private bool UseSkill(SkillEntry skill, int cmdObjId, bool pUsed = false)
		{
			if (skill.IsEnabled && Myself.IsPartyFollowed == 0 && Myself.HorseType == -1)
			{
				try
				{
					if (skill != null && skill.SkillItem != null)
					{
						// Caches the position of the first SkillDelays entry with this skill ID;
						// with no match it stays -1 and the lookup is retried on the next call.
						if (skill.SkillItem.DelayIndex == -1)
						{
							for (int j = 0; j < MySkills.SkillDelays.Count; j++)
							{
								if (MySkills.SkillDelays[j].SkillID == skill.SkillItem.ID)
								{
									skill.SkillItem.DelayIndex = j;
									break;
								}
							}
						}
						bool mpValid = true;
						if (Myself.MPPercent <= 2)
						{
							mpValid = false;
						}
						bool skillDelayValid = false;
						// Own cooldown: with SkillDelayInSecond 3 and LastPlayTimeStamp 10000 ms,
						// the skill is ready from GlobalTimer 13000 ms.
						if (frmLogin.GlobalTimer.ElapsedMilliseconds - skill.LastPlayTimeStamp >= skill.SkillDelayInSecond * 1000)
						{
							skillDelayValid = true;
						}
						// Tracked skills take their delay and rage cost from SkillDelays each
						// call, and the first positive delay seen with a zero stamp starts the own
						// cooldown from now; untracked skills stop here until their cooldown has
						// passed.
						if (skill.SkillItem.DelayIndex != -1)
						{
							skill.SkillItem.SkillDelay = MySkills.SkillDelays[skill.SkillItem.DelayIndex].SkillDelay;
							skill.SkillItem.RageRequired = MySkills.SkillDelays[skill.SkillItem.DelayIndex].RageRequired;
							if (skill.SkillItem.SkillDelay > 0 && skill.LastPlayTimeStamp == 0)
							{
								skill.LastPlayTimeStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
							}
						}
						else
						{
							if (!skillDelayValid)
							{
								return false;
							}
						}
						bool useSkillValid = true;
						if (Myself.Rage < skill.SkillItem.RageRequired && skill.SkillItem.RageRequired > 0)
						{
							useSkillValid = false;
						}
						// A skill whose rage cost is met ignores the MP check.
						if (useSkillValid && skill.SkillItem.RageRequired > 0)
						{
							mpValid = true;
						}
						// A tracked skill needs a delay of at most 50 plus rage, MP and cooldown;
						// an untracked one needs cooldown and MPPercent of at least 2, so at
						// exactly 2 only the untracked path passes.
						if ((skill.SkillItem.SkillDelay <= 50 && useSkillValid && mpValid && skillDelayValid) || (skill.SkillItem.DelayIndex == -1 && skillDelayValid && Myself.MPPercent >= 2))
						{
							bool skillUsed = false;
							// These skills are aimed at the current target's position; with no
							// current target nothing is queued and the call returns false.
							if (skill.SkillItem.ID == 402 || skill.SkillItem.ID == 395 || skill.SkillItem.ID == 374 || (skill.SkillItem.ID == 426 && Target.VersionNum == 3) || (skill.SkillItem.ID >= 840 && skill.SkillItem.ID <= 849))
							{
								if (Myself.CurrentTarget != null)
								{
									skillUsed = true;
									QueueSkill(skill.SkillItem.ID, cmdObjId, (int)Myself.CurrentTarget.PosX, (int)Myself.CurrentTarget.PosY);
									skill.LastPlayTimeStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
								}
							}
							else if (skill.SkillItem.Special == 1)
							{
								bool colBombSkill = false;
								if (skill.SkillItem.ID == 312 || skill.SkillItem.ID == 492 || skill.SkillItem.ID == 282)
								{
									colBombSkill = true;
								}
								bool firewallSkill = false;
								if (skill.SkillItem.ID == 462 || skill.SkillItem.ID == 432)
								{
									firewallSkill = true;
								}
								if (colBombSkill || firewallSkill)
								{
									// Counts attackable monsters within 4 units; an exception
									// during the scan leaves the count reached so far.
									int monstersNear = 0;
									if (MyQuai.AllQuai.Count > 0)
									{
										try
										{
											for (int i = MyQuai.AllQuai.Count - 1; i >= 0; i--)
											{
												if (GameHelper.MyDistance(Myself.PosX, Myself.PosY, MyQuai.AllQuai[i].PosX, MyQuai.AllQuai[i].PosY) <= 4 && IsTargetAttackable(MyQuai.AllQuai[i]))
												{
													monstersNear++;
												}
											}
										}
										catch (Exception ex)
										{
										}
									}
									bool useSkillOK = false;
									// The first group needs one nearby monster and the second
									// needs three; both are queued with no target object.
									if (monstersNear > 0 && colBombSkill)
									{
										useSkillOK = true;
									}
									if (monstersNear >= 3 && firewallSkill)
									{
										useSkillOK = true;
									}
									if (useSkillOK)
									{
										skillUsed = true;
										QueueSkill(skill.SkillItem.ID, -1, 0, 0, true);
										skill.LastPlayTimeStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
									}
								}
								else
								{
									// A NUKER or a pUsed call queues with checkMobRange true;
									// LastPlayTimeStamp is set even when QueueSkill refuses a
									// duplicate.
									if (Myself.CharType == CharacterType.NUKER || pUsed)
									{
										QueueSkill(skill.SkillItem.ID, cmdObjId, 0, 0, true, pUsed);
									}
									else
									{
										QueueSkill(skill.SkillItem.ID, cmdObjId, 0, 0, false, pUsed);
									}
									skillUsed = true;
									skill.LastPlayTimeStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
								}
							}
							else
							{
								if (Myself.CharType == CharacterType.NUKER || pUsed)
								{
									QueueSkill(skill.SkillItem.ID, cmdObjId, 0, 0, true, pUsed);
								}
								else
								{
									QueueSkill(skill.SkillItem.ID, cmdObjId, 0, 0, false, pUsed);
								}
								skillUsed = true;
								skill.LastPlayTimeStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
							}
							if (skillUsed)
							{
								return true;
							}
						}
					}
				}
				catch (Exception ex2)
				{
					// The log message depends on whether the skill or its SkillItem is null; the
					// call then returns false.
					if (skill != null)
					{
						if (skill.SkillItem != null)
						{
							GameHelper.Log(frmMain.langCannotSkill1 + skill.SkillItem.ID + frmLogin.Separator + ex2.Message, this);
						}
						else
						{
							GameHelper.Log(frmMain.langCannotSkill2 + frmLogin.Separator + ex2.Message, this);
						}
					}
					else
					{
						GameHelper.Log(frmMain.langCannotSkill3 + frmLogin.Separator + ex2.Message, this);
					}
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// Returns false, adding nothing, when a positive skill ID is already in SkillBuffer; IDs
		/// of 0 or less are always appended.
		/// </summary>
		private bool QueueSkill(int skillID, int cmdObjId, int x = 0, int y = 0, bool checkMobRange = true, bool pUsed = false)
		{
			bool skillOK = false;
			bool skillWaiting = false;
			if (MySkills.SkillBuffer.Count > 0)
			{
				foreach (BufferedSkill bufferedSkill in MySkills.SkillBuffer)
				{
					if (bufferedSkill.SkillID == skillID && skillID > 0)
					{
						skillWaiting = true;
						break;
					}
				}
			}
			if (!skillWaiting)
			{
				BufferedSkill item = new BufferedSkill();
				item.SkillID = skillID;
				item.TargetID = cmdObjId;
				item.PosX = x;
				item.PosY = y;
				// The checkMobRange flag is stored in the buffered item's Packet field.
				item.Packet = checkMobRange;
				item.isBuff = pUsed;
				MySkills.SkillBuffer.Add(item);
				skillOK = true;
			}
			return skillOK;
		}
	}
}

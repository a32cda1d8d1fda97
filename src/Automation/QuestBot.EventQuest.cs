/*
 * Drives one pass of a multi-phase event quest and is meant to be called repeatedly. Progress
 * between calls lives in the TrungAc flags, stamps and monster list on Myself, not in locals. A
 * pass checks that the character is alive and off a restricted map, then looks for the quest item
 * in inventory slots 60 to 89. Without the item it goes to a fixed point on map 1 and talks to an
 * NPC until the item appears. With it, it travels to the quest coordinates and uses the item, then
 * attacks a monster, loots type-5000 Boc entries and hands in on map 1, where every flag is reset.
 * Several steps block the calling thread in Thread.Sleep loops bounded by GlobalTimer.
 */
using App;
using App.Core;
using Localization;
using Native;
using SydeDex;
using System;
using System.Threading;
using System.Windows.Forms;

namespace Automation
{
	public partial class QuestBot : BotBase
	{
		/// <summary>
		/// Returns early from several states, so each call advances only through the phases whose
		/// flag conditions currently hold, and flags set in one call steer the next.
		/// </summary>
		public void RunEventQuest()
		{
			bool isAlive = false;
			bool isRecovered = false;
			// Both a positive HP percentage and a positive ID are required; an ID of 0 or less
			// counts as not alive and ends the pass immediately.
			if (this.Myself.HPPercent > 0.0 && this.Myself.ID > 0)
			{
				isAlive = true;
			}
			// Every later use of itemSlot sits behind a successful scan, so the default of 60 is
			// never passed to UseInventoryItem on its own.
			int itemSlot = 60;
			if (!isAlive)
			{
				return;
			}
			// On a restricted map the pass only asks to move to 12,24 and stops, so no quest step
			// runs there.
			if (this.IsInRestrictedMap())
			{
				this.MoveToIfReady(12, 24);
				return;
			}
			bool hasItem = false;
			// The first match wins, so if the item sits in several slots the lowest one is used.
			for (int i = 60; i < 90; i++)
			{
				if (this.MyInventory.AllItems[i].ItemID == frmLogin.GAuto.Settings.TrungAcItemID)
				{
					hasItem = true;
					itemSlot = i;
					break;
				}
			}
			// Uses the item once per cycle while TrungAcCheckMap is false, then clears
			// TrungAcItemUsed and sets TrungAcCheckMap, so this runs again only after the reset at
			// the end of the hand-in. The 2-second sleep gives the game time to react before the
			// next step.
			if (!this.Myself.TrungAcCheckMap & hasItem)
			{
				this.UseInventoryItem(itemSlot, this.Myself.ID, 0, 0, 0, 0);
				this.Myself.TrungAcItemUsed = false;
				this.Myself.TrungAcCheckMap = true;
				Thread.Sleep(2000);
			}
			// The same point on map 1 is rebuilt before the hand-in; VersionNum 4 uses a different
			// pair of coordinates.
			int destX = 224;
			int destY = 226;
			if (this.Target.VersionNum == 4)
			{
				destX = 127;
				destY = 133;
			}
			// The fetch branch needs the item absent, not used this cycle, cboxTANhanNV on and
			// NVActionDelay elapsed since CheckLenhBaiTAStamp. The stamp is reset first, so a slow
			// branch is not rerun on the next call. Example: delay 1000 and stamp 5000 means a
			// timer of 5800 skips the branch and 6000 runs it.
			if (!hasItem && !this.Myself.TrungAcItemUsed && this.Settings.cboxTANhanNV && frmLogin.GlobalTimer.ElapsedMilliseconds - this.Myself.CheckLenhBaiTAStamp >= frmLogin.GAuto.Settings.NVActionDelay)
			{
				this.Myself.CheckLenhBaiTAStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
				if (this.Myself.HorseType == -1)
				{
					this.ToggleMount();
				}
				if (this.Myself.MapID == 1 && !this.Myself.JustWarped)
				{
					// Within 2.5 units counts as arrived; an ActionStatus of 2 skips issuing a new
					// MoveTo so a move in progress is not restarted.
					if (GameHelper.MyDistance(this.Myself.PosX, this.Myself.PosY, destX, destY) > 2.5)
					{
						if (this.Myself.ActionStatus != 2)
						{
							this.Myself.TargetX = destX;
							this.Myself.TargetY = destY;
							this.Myself.MoveAcrossMap = false;
							this.Myself.UseAutoMove = false;
							this.MoveTo((int)this.Myself.TargetX, (int)this.Myself.TargetY);
						}
					}
					else
					{
						this.RestartQuestLoop();
						this.Myself.actionFlag = 0;
						bool timedOut = false;
						bool gotItem = false;
						long startTime = frmLogin.GlobalTimer.ElapsedMilliseconds;
						long lastTalkTime = frmLogin.GlobalTimer.ElapsedMilliseconds;
						// Blocks for up to about 10 seconds while IsTrungAc stays true, talking to
						// NPC 115 until the item shows up in slots 60 to 89. Setting actionFlag to
						// 1 after confirming stops the opening exchange from repeating, while the
						// two talk messages are still resent every 3 seconds.
						while (!timedOut && !gotItem && this.Myself.IsTrungAc)
						{
							if (this.Myself.isQuestFrameShow == 0 && this.Myself.actionFlag == 0)
							{
								this.SendTalkNpc(0, 0, 115, false, false);
								long waitStart = frmLogin.GlobalTimer.ElapsedMilliseconds;
								// Polls every 200 ms for up to 2 seconds for the quest frame
								// before sending the follow-up talk message, and sends it even if
								// the frame never appears.
								while (this.Myself.isQuestFrameShow == 0)
								{
									Thread.Sleep(200);
									if (frmLogin.GlobalTimer.ElapsedMilliseconds - waitStart > 2000)
									{
										break;
									}
								}
								this.SendTalkNpc(229020, -1, 115, false, false);
							}
							Thread.Sleep(700);
							if (this.Myself.isQuestFrameShow == 1)
							{
								this.ConfirmBox5();
								this.Myself.actionFlag = 1;
							}
							if (frmLogin.GlobalTimer.ElapsedMilliseconds - lastTalkTime >= 3000)
							{
								this.SendTalkNpc(0, 0, 115, false, false);
								Thread.Sleep(500);
								this.SendTalkNpc(229020, -1, 115, false, false);
								lastTalkTime = frmLogin.GlobalTimer.ElapsedMilliseconds;
							}
							for (int j = 60; j < 90; j++)
							{
								if (this.MyInventory.AllItems[j].ItemID == frmLogin.GAuto.Settings.TrungAcItemID)
								{
									gotItem = true;
								}
							}
							if (frmLogin.GlobalTimer.ElapsedMilliseconds - startTime >= 10000)
							{
								timedOut = true;
							}
						}
						// A timeout without the item sets all six TrungAc flags, so the next pass
						// skips fetching, using and hunting and goes straight to the hand-in
						// stage.
						if (timedOut && !gotItem)
						{
							this.Myself.TrungAcFinished = true;
							this.Myself.TrungAcFoundQuai = true;
							this.Myself.TrungAcItemUsed = true;
							this.Myself.TrungAcQuaiDied = true;
							this.Myself.TrungAcCheckMap = true;
							this.Myself.TrungAcFoundBoc = true;
						}
					}
				}
				else if (this.Myself.MapID != 1 && !this.Myself.JustWarped)
				{
					this.MountHorseIfNeeded();
					// On a map where GameHelper.IsHangsu is true, walks to 99,54 and then talks to
					// NPC 805009 for up to 5 seconds, leaving early if the map changes or
					// IsAIEnabled turns false; on any other map it heads across maps toward the
					// map-1 point.
					if (GameHelper.IsHangsu(this.Myself.MapID))
					{
						destX = 99;
						destY = 54;
						if (GameHelper.MyDistance(destX, destY, this.Myself.PosX, this.Myself.PosY) > 2.5)
						{
							this.MoveToPoint(destX, destY, false);
						}
						else
						{
							int startMapID = this.Myself.MapID;
							long talkStart = frmLogin.GlobalTimer.ElapsedMilliseconds;
							while (this.IsAIEnabled)
							{
								Thread.Sleep(500);
								if (this.Myself.MapID != startMapID)
								{
									break;
								}
								this.TalkToNearestNpc(805009, 29, destX, destY, true);
								this.TalkToNearestNpc(805009, 28, destX, destY, false);
								if (frmLogin.GlobalTimer.ElapsedMilliseconds - talkStart >= 5000)
								{
									break;
								}
							}
						}
					}
					else
					{
						this.MoveToCoordinateAcrossMap(destX, destY, 1);
					}
				}
			}
			if (hasItem && !this.Myself.TrungAcItemUsed)
			{
				// Using the item on site needs nonzero quest coordinates, a PacketMsg unlike
				// StringTable.d() and a NhiemVuMapID other than -1. It shares the
				// CheckLenhBaiTAStamp throttle with the fetch branch.
				if (this.Myself.NhiemVuPosX != 0 && this.Myself.NhiemVuPosY != 0 && this.Myself.PacketMsg != StringTable.d())
				{
					if (this.Myself.NhiemVuMapID != -1)
					{
						destX = this.Myself.NhiemVuPosX;
						destY = this.Myself.NhiemVuPosY;
						if (frmLogin.GlobalTimer.ElapsedMilliseconds - this.Myself.CheckLenhBaiTAStamp >= frmLogin.GAuto.Settings.NVActionDelay)
						{
							this.Myself.CheckLenhBaiTAStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
							if (this.Myself.MapID == this.Myself.NhiemVuMapID && !this.Myself.JustWarped)
							{
								// Uses a 5-unit arrival radius instead of 2.5, and starts no move
								// while ActionStatus is 2 or 5 or a warp just happened.
								if (GameHelper.MyDistance(this.Myself.PosX, this.Myself.PosY, destX, destY) > 5.0)
								{
									if (this.Myself.ActionStatus != 2 && this.Myself.ActionStatus != 5 && !this.Myself.JustWarped)
									{
										this.MountHorseIfNeeded();
										this.Myself.TargetX = destX;
										this.Myself.TargetY = destY;
										this.Myself.MoveAcrossMap = false;
										this.Myself.UseAutoMove = false;
										this.MoveTo((int)this.Myself.TargetX, (int)this.Myself.TargetY);
									}
								}
								else
								{
									this.ResetMountState();
									if (!this.Myself.TrungAcItemUsed)
									{
										// The list is filled only while empty, so repeated passes
										// add no duplicates. It keeps named monsters with nonzero
										// coordinates within 10 units of the quest point that
										// IsTargetAttackable accepts. A monster with a zero
										// coordinate keeps distance 999 and is skipped. An
										// exception during the scan is swallowed and leaves the
										// list as far as it got.
										if (this.Myself.TrungAcQuaiList.Count == 0)
										{
											double distance = 999.0;
											if (this.MyQuai.AllQuai.Count > 0)
											{
												try
												{
													for (int i = this.MyQuai.AllQuai.Count - 1; i >= 0; i--)
													{
														Monster monster = this.MyQuai.AllQuai[i];
														if (string.IsNullOrEmpty(monster.Name))
														{
															continue;
														}
														distance = 999.0;
														if (monster.PosX != 0f && monster.PosY != 0f)
														{
															distance = GameHelper.MyDistance(monster.PosX, monster.PosY, this.Myself.NhiemVuPosX, this.Myself.NhiemVuPosY);
														}
														if (distance <= 10.0 && this.IsTargetAttackable(monster))
														{
															this.Myself.TrungAcQuaiList.Add(monster);
														}
													}
												}
												catch (Exception)
												{
												}
											}
										}
										// Marking the item used and stamping TrungAcItemUsedStamp
										// unlocks the attack phase 2 seconds later, once the item
										// is no longer in the scanned slots. A pet is summoned
										// when ActivePetID is 0.
										this.UseInventoryItem(itemSlot, this.Myself.ID, 0, 0, 0, 0);
										this.Myself.TrungAcItemUsed = true;
										this.ManageInventoryItems(true);
										if (this.Pets.ActivePetID == 0)
										{
											this.SummonPet(this.Pets.AlwaysActivePetName);
										}
										this.Myself.TrungAcItemUsedStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
									}
								}
							}
							else if (this.Myself.MapID != this.Myself.NhiemVuMapID && !this.Myself.JustWarped && this.Myself.ActionStatus != 2)
							{
								// With cboxTAHoiPhuc off, recovery counts as done; otherwise
								// RecoverAtTown(false) decides, and a false result ends this pass
								// without moving.
								int warpItemIndex = -1;
								if (!this.Settings.cboxTAHoiPhuc)
								{
									isRecovered = true;
								}
								if (!isRecovered && this.Settings.cboxTAHoiPhuc)
								{
									isRecovered = this.RecoverAtTown(false);
								}
								if (isRecovered)
								{
									// A warp item is tried only on map 0 or 1 with cboxTADungPhu
									// and cboxPhuQuaLD: quest maps 18 to 19 give warp type 0, map
									// 24 gives type 2. A negative index from FindWarpItemIndex
									// falls through to the transport NPC or walking.
									if (this.Settings.cboxTADungPhu && (this.Myself.MapID == 1 || this.Myself.MapID == 0))
									{
										int warpType = -1;
										if (this.Myself.NhiemVuMapID >= 18 && this.Myself.NhiemVuMapID <= 19 && this.Settings.cboxPhuQuaLD)
										{
											warpType = 0;
										}
										else if (this.Myself.NhiemVuMapID == 24 && this.Settings.cboxPhuQuaLD && this.Myself.NhiemVuMapID != 25)
										{
											warpType = 2;
										}
										if (warpType >= 0)
										{
											warpItemIndex = this.FindWarpItemIndex(warpType);
										}
									}
									if (warpItemIndex >= 0)
									{
										this.ResetMountState();
										this.UseInventoryItem(warpItemIndex, this.Myself.ID, 0, 0, 0, 0);
									}
									else
									{
										bool useTransport = false;
										int menuFirst = 0;
										int menuSecond = 0;
										// On a safe map with cboxTAXaPhu, quest maps 20 to 23, 26
										// to 29 and 32 to 35 pick the menu pairs (6, 61), (5, 51)
										// and (4, 41) for NPC 153; for example, quest map 27 gives
										// menuFirst 5 and menuSecond 51.
										if (this.IsSafeMap() && this.Settings.cboxTAXaPhu)
										{
											if (this.Myself.NhiemVuMapID >= 20 && this.Myself.NhiemVuMapID <= 23)
											{
												menuFirst = 6;
												menuSecond = 61;
												useTransport = true;
											}
											else if (this.Myself.NhiemVuMapID >= 26 && this.Myself.NhiemVuMapID <= 29)
											{
												menuFirst = 5;
												menuSecond = 51;
												useTransport = true;
											}
											else if (this.Myself.NhiemVuMapID >= 32 && this.Myself.NhiemVuMapID <= 35)
											{
												menuFirst = 4;
												menuSecond = 41;
												useTransport = true;
											}
											if (useTransport)
											{
												int npcX = 334;
												int npcY = 250;
												int npcID = 153;
												if (this.Target.VersionNum == 4)
												{
													npcX = 241;
													npcY = 158;
												}
												if (this.Myself.MapID == 1)
												{
													if (GameHelper.MyDistance(this.Myself.PosX, this.Myself.PosY, npcX, npcY) > 3.0)
													{
														if (!this.Myself.JustWarped)
														{
															this.MountHorseIfNeeded();
															this.MoveToPoint(npcX, npcY, false);
														}
													}
													else
													{
														// Selects the NPC, opens talk and sends both menu
														// choices with sleeps between so each reply can
														// arrive; a self message box triggers
														// HandleSceneTransition. Clearing useTransport
														// afterwards lets the walking step below also issue
														// a cross-map move in the same pass.
														this.SelectTarget(npcID);
														Thread.Sleep(300);
														this.SendTalkNpc(0, 0, npcID, false, false);
														Thread.Sleep(700);
														this.SendTalkNpc(400957, menuFirst, npcID, false, false);
														Thread.Sleep(700);
														this.SendTalkNpc(400957, menuSecond, npcID, false, false);
														Thread.Sleep(1000);
														if (this.Myself.isMessageBox_Self == 1)
														{
															this.HandleSceneTransition();
															Thread.Sleep(3000);
														}
														else
														{
															Thread.Sleep(2000);
														}
														useTransport = false;
													}
												}
												else if (!this.Myself.JustWarped)
												{
													this.MountHorseIfNeeded();
													this.MoveToCoordinateAcrossMap(npcX, npcY, 1);
												}
											}
										}
										if (!useTransport && this.Myself.ActionStatus != 2 && this.Myself.ActionStatus != 5 && !this.Myself.JustWarped)
										{
											this.MountHorseIfNeeded();
											// Since & binds tighter than ||, this reads as (map 1
											// or 0, and recovered) or not map 1. This block runs
											// only after recovery, so the condition holds on every
											// map.
											if ((this.Myself.MapID == 1 || this.Myself.MapID == 0) & isRecovered || this.Myself.MapID != 1)
											{
												this.MoveToCoordinateAcrossMap(destX, destY, this.Myself.NhiemVuMapID);
											}
										}
									}
								}
							}
						}
					}
				}
				// With a missing coordinate or an empty PacketMsg, the item is used again on this
				// pass without any travel.
				if ((this.Myself.NhiemVuPosX == 0 || this.Myself.NhiemVuPosY == 0 || this.Myself.PacketMsg == string.Empty) ? true : false)
				{
					this.UseInventoryItem(itemSlot, this.Myself.ID, 0, 0, 0, 0);
				}
			}
			// The attack phase starts once the item is gone and at least 2 seconds have passed
			// since its use; remaining captcha count marks the monster as dead, which blocks the
			// direct attack below.
			if (!hasItem && this.Myself.TrungAcItemUsed && frmLogin.GlobalTimer.ElapsedMilliseconds - this.Myself.TrungAcItemUsedStamp >= 2000)
			{
				if (this.Myself.CaptchaRemaining > 0)
				{
					this.Myself.TrungAcQuaiDied = true;
				}
				bool scanDone = false;
				Monster target = null;
				Monster fallback = null;
				// Skipped on safe maps. Within 20 units, a living monster with IsBossValue in
				// 1860–1869, 3500–3509, 31860–31869 or 33500–33509 is taken at once. Otherwise an
				// unlisted monster within one level becomes the fallback. Because the scan runs
				// backward, the fallback ends as the qualifying monster with the lowest index.
				// scanDone is set only when the loop finishes without an exception, so only then
				// is the fallback used.
				if (this.MyQuai.AllQuai.Count > 0 && !this.IsSafeMap())
				{
					try
					{
						for (int i = this.MyQuai.AllQuai.Count - 1; i >= 0; i--)
						{
							Monster monster = this.MyQuai.AllQuai[i];
							if (string.IsNullOrEmpty(monster.Name))
							{
								continue;
							}
							double distance = 999.0;
							if (monster.PosX != 0f && monster.PosY != 0f)
							{
								distance = GameHelper.MyDistance(monster.PosX, monster.PosY, this.Myself.NhiemVuPosX, this.Myself.NhiemVuPosY);
							}
							if (!(distance <= 20.0) || !this.IsTargetAttackable(monster))
							{
								continue;
							}
							bool alreadyListed = false;
							foreach (Monster listed in this.Myself.TrungAcQuaiList)
							{
								if (listed.ID == monster.ID)
								{
									alreadyListed = true;
									break;
								}
							}
							if (!this.Myself.TrungAcFoundQuai && monster.HPPercent > 0f && ((monster.IsBossValue >= 3500 && monster.IsBossValue <= 3509) || (monster.IsBossValue >= 33500 && monster.IsBossValue <= 33509) || (monster.IsBossValue >= 31860 && monster.IsBossValue <= 31869) || (monster.IsBossValue >= 1860 && monster.IsBossValue <= 1869)))
							{
								target = monster;
								this.Myself.TrungAcFoundQuai = true;
								break;
							}
							if (!this.Myself.TrungAcFoundQuai && !alreadyListed && monster.Level >= this.Myself.Level - 1 && monster.Level <= this.Myself.Level + 1)
							{
								fallback = monster;
							}
						}
						scanDone = true;
					}
					catch (Exception)
					{
					}
				}
				if (target == null & scanDone && fallback != null)
				{
					target = fallback;
					this.Myself.TrungAcFoundQuai = true;
				}
				if (target != null && !this.Myself.TrungAcQuaiDied && target.ID >= 0)
				{
					this.SelectTarget(target.ID);
					this.AttackTarget(target.ID, this.MySkills.AllSkills[0].ID, 0, 0, false, false);
				}
				// Keeps hitting the current target with the first skill on later passes, as long
				// as a monster has been chosen and the tracked target still has HP.
				if (this.Myself.TrungAcFoundQuai && this.MyQuai.TargetHPPercent > 0f && this.MyQuai.TargetID >= 0)
				{
					this.AttackTarget(this.MyQuai.TargetID, this.MySkills.AllSkills[0].ID, 0, 0, false, false);
				}
				// The first time EventString equals StringTable.bat(), the monster is marked dead
				// and the stamp set; looting starts 1.5 seconds later.
				if (this.Myself.EventString == StringTable.bat() && !this.Myself.TrungAcQuaiDied)
				{
					this.Myself.TrungAcQuaiDied = true;
					this.Myself.TrungAcHetQuaiStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
				}
				// Looks for the last listed Boc of type 5000 with a nonzero ID and loots nearby
				// ones. The cycle is marked finished once none remains or FlagFullBoc is set, 3
				// seconds after the stamp, provided a Boc was found at least once this cycle.
				if (this.Myself.EventString == StringTable.bat() && this.Myself.TrungAcQuaiDied && frmLogin.GlobalTimer.ElapsedMilliseconds - this.Myself.TrungAcHetQuaiStamp >= 1500)
				{
					this.DestroyUnwantedItems(true);
					this.ManageInventoryItems(true);
					Boc boc = null;
					if (this.BocList.AllBocs.Count > 0)
					{
						try
						{
							for (int i = this.BocList.AllBocs.Count - 1; i >= 0; i--)
							{
								Boc candidate = this.BocList.AllBocs[i];
								if (candidate.BocType == 5000 && candidate.BocID != 0)
								{
									boc = candidate;
									break;
								}
							}
						}
						catch (Exception)
						{
							GameHelper.Log(frmMain.langTABocError, this);
						}
					}
					if (boc != null)
					{
						this.Myself.TrungAcFoundBoc = true;
						this.LootNearbyBocs(5000);
					}
					if ((boc == null || this.Myself.FlagFullBoc) && frmLogin.GlobalTimer.ElapsedMilliseconds - this.Myself.TrungAcHetQuaiStamp >= 3000 && this.Myself.TrungAcFoundBoc)
					{
						this.Myself.TrungAcFinished = true;
					}
				}
			}
			if (!this.Myself.TrungAcFinished || !this.Myself.TrungAcFoundBoc)
			{
				return;
			}
			destX = 224;
			destY = 226;
			if (this.Target.VersionNum == 4)
			{
				destX = 127;
				destY = 133;
			}
			// Off map 1 the pass only heads for 321,263 on map 1; on map 1 it walks to the hand-in
			// point first.
			if (this.Myself.MapID != 1)
			{
				this.AutoMoveToSpot(321, 263, 1);
				return;
			}
			if (GameHelper.MyDistance(this.Myself.PosX, this.Myself.PosY, destX, destY) > 2.5)
			{
				this.Myself.TargetX = destX;
				this.Myself.TargetY = destY;
				this.Myself.MoveAcrossMap = false;
				this.Myself.UseAutoMove = false;
				this.MoveToPoint((int)this.Myself.TargetX, (int)this.Myself.TargetY, false);
				return;
			}
			if (!this.Myself.TrungAcFinished)
			{
				return;
			}
			this.Myself.actionFlag = 0;
			bool done = false;
			bool failed = false;
			long loopStart = frmLogin.GlobalTimer.ElapsedMilliseconds;
			// Confirms the quest frame twice, 1 second apart. The loop returns after 3 seconds and
			// raises actionCounter, so after three such timed-out passes the next pass takes the
			// reset even without the StringTable.baR() event text.
			while (!done && !failed && this.Myself.IsTrungAc)
			{
				if (this.Myself.isQuestFrameShow == 0 && this.Myself.actionFlag == 0)
				{
					this.SendTalkNpc(0, 0, 115, false, false);
					Thread.Sleep(300);
					this.SendTalkNpc(229020, -1, 115, false, false);
				}
				Thread.Sleep(500);
				if (this.Myself.isQuestFrameShow == 1)
				{
					this.ConfirmBox4();
					Thread.Sleep(1000);
					this.ConfirmBox4();
					this.Myself.actionFlag = 1;
				}
				if (this.Myself.EventString == StringTable.baR() || this.Myself.actionCounter >= 3)
				{
					// Clears every TrungAc flag, the monster list and actionCounter, then waits
					// for the quest to clear, resets event state and logs the increased round
					// count, so the next call starts a fresh cycle.
					this.Myself.TrungAcFinished = false;
					this.Myself.TrungAcFoundQuai = false;
					this.Myself.TrungAcItemUsed = false;
					this.Myself.TrungAcQuaiDied = false;
					this.Myself.TrungAcCheckMap = false;
					this.Myself.TrungAcFoundBoc = false;
					this.Myself.TrungAcQuaiList.Clear();
					this.Myself.actionCounter = 0;
					this.WaitForQuestClear();
					this.ResetEventState();
					this.Myself.trungacCounter++;
					GameHelper.Log(frmMain.langFightDevilRounds, this, this.Myself.trungacCounter);
					done = true;
				}
				if (frmLogin.GlobalTimer.ElapsedMilliseconds - loopStart >= 3000)
				{
					this.SendTalkNpc(0, 0, 115, false, false);
					Thread.Sleep(300);
					this.SendTalkNpc(229020, -1, 115, false, false);
					this.Myself.actionCounter++;
					return;
				}
			}
		}
	}
}

using App;
using Native;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SydeDex;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using System.Web;
using System.Windows.Forms;

namespace Automation
{
	public partial class QuestBot : BotBase
	{
		public void PollinateFlowers()
		{
			bool isAlive = false;
			if (Myself.HPPercent > 0.0 && Myself.ID > 0)
			{
				isAlive = true;
			}
			// Throttle: the body runs at most once per 300 ms of GlobalTimer, and DiPhuBanStamp
			// holds the time of the last run.
			if (!isAlive || frmLogin.GlobalTimer.ElapsedMilliseconds - Myself.DiPhuBanStamp < 300L)
			{
				return;
			}
			Myself.DiPhuBanStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
			int flowerMapId = 2;
			int pollenItemId = 30505261;
			if (Myself.MapID != flowerMapId)
			{
				MoveToCoordinateAcrossMap(252, 122, flowerMapId);
				return;
			}
			// Pollination is skipped until NoTrongHoaBonHoaStamp passes. HarvestFlowers moves this
			// stamp past a flower's regrow time, which keeps the character by that flower.
			if (MyFlag.NoTrongHoaBonHoaStamp < GetElapsedMillis())
			{
				int pollenIndex = -1;
				// Only the first 30 bag slots are searched, and the first match wins.
				for (int i = 0; i < 30; i++)
				{
					if (MyInventory.AllItems[i].ItemID == pollenItemId)
					{
						pollenIndex = i;
						break;
					}
				}
				if (pollenIndex >= 0)
				{
					// A NhiemVuQuaiID above zero means a flower is already chosen, so a new one is
					// picked only when it is unset.
					if (MyQuai.AllQuai.Count > 0 && Myself.NhiemVuQuaiID <= 0)
					{
						Monster target = null;
						List<Monster> candidates = new List<Monster>();
						try
						{
							for (int k = MyQuai.AllQuai.Count - 1; k >= 0; k--)
							{
								Monster quai = MyQuai.AllQuai[k];
								if (quai.Name.Contains(Localization.StringTable.bmx()))
								{
									bool alreadyPollinated = false;
									if (Myself.HoaDaBonArrayGlobal.Count > 0)
									{
										for (int j = 0; j < Myself.HoaDaBonArrayGlobal.Count; j++)
										{
											if (quai.ID == Myself.HoaDaBonArrayGlobal[j])
											{
												alreadyPollinated = true;
												break;
											}
										}
									}
									if (!alreadyPollinated && IsAllyByName(quai.DanhHieu))
									{
										candidates.Add(quai);
									}
								}
							}
							// Next(0, 0) returns 0, so drawing the index before the count check
							// does not throw on an empty list.
							int index = new Random().Next(0, candidates.Count);
							if (candidates.Count > 0)
							{
								target = candidates[index];
								Myself.NhiemVuQuaiID = candidates[index].ID;
							}
							if (target != null)
							{
								// Walks until within 11 units. The loop ends only on arrival or
								// when the AI is disabled.
								while (IsAIEnabled)
								{
									if (GameHelper.MyDistance(Myself.PosX, Myself.PosY, (int)target.PosX, (int)target.PosY) < 11.0)
									{
										break;
									}
									MoveToIfReady((int)target.PosX, (int)target.PosY);
									Thread.Sleep(300);
								}
							}
						}
						catch (Exception)
						{
							GameHelper.Log(Localization.StringTable.bmZ(), this);
						}
					}
					if (Myself.NhiemVuQuaiID > 0)
					{
						SelectTarget(Myself.NhiemVuQuaiID);
						Thread.Sleep(300);
						UseInventoryItem(pollenIndex, Myself.NhiemVuQuaiID);
						Thread.Sleep(700);
						// A flower counts as done either on the matching packet message or when
						// ActionStatus becomes 5. Both can happen, so the id may appear twice in
						// the list.
						if (Myself.PacketMsg == Localization.StringTable.bdq())
						{
							ResetPacket();
							Myself.HoaDaBonArrayGlobal.Add(Myself.NhiemVuQuaiID);
						}
						if (Myself.ActionStatus == 5)
						{
							Myself.HoaDaBonArrayGlobal.Add(Myself.NhiemVuQuaiID);
							while (IsAIEnabled && Myself.ActionStatus == 5)
							{
								Thread.Sleep(500);
							}
						}
						// Cleared whether or not the item took, so the next pass picks a fresh
						// candidate.
						Myself.NhiemVuQuaiID = 0;
					}
				}
				else
				{
					GameHelper.Log(Localization.StringTable.bmz(), this);
					// Having no pollen in the first 30 slots turns pollination off.
					Myself.isBonHoa = false;
				}
			}
			if (Myself.isThuHoach)
			{
				HarvestFlowers();
			}
		}

		public void HarvestFlowers(int times = 1)
		{
			bool isAlive = false;
			if (Myself.HPPercent > 0.0 && Myself.ID > 0)
			{
				isAlive = true;
			}
			if (!isAlive)
			{
				return;
			}
			for (int i = 0; i < times; i++)
			{
				if (!Myself.isThuHoach || !IsAIEnabled)
				{
					break;
				}
				int flowerMapId = 2;
				if (Myself.MapID != flowerMapId)
				{
					MoveToCoordinateAcrossMap(252, 122, flowerMapId);
					continue;
				}
				bool searchNewFlower = true;
				if (MyQuai.TargetID >= 0)
				{
					Monster target = null;
					try
					{
						for (int k = MyQuai.AllQuai.Count - 1; k >= 0; k--)
						{
							Monster quai = MyQuai.AllQuai[k];
							if (!quai.Name.Contains(Localization.StringTable.bNA()) || quai.ID != MyQuai.TargetID)
							{
								continue;
							}
							bool canHarvest = IsAllyByName(quai.DanhHieu);
							if (GameHelper.IsExtendedMode())
							{
								canHarvest = true;
							}
							if (canHarvest)
							{
								target = quai;
								searchNewFlower = false;
							}
						}
						if (target != null && target.ID >= 0)
						{
							// Within 2.5 units the character attacks. Otherwise it issues one
							// move, and a later pass retries.
							if (GameHelper.MyDistance(Myself.PosX, Myself.PosY, target.PosX, target.PosY) < 2.5)
							{
								SendAttackTarget(target.ID);
							}
							else
							{
								MoveToIfReady((int)target.PosX, (int)target.PosY);
							}
						}
					}
					catch (Exception)
					{
						GameHelper.Log(Localization.StringTable.bNa(), this);
					}
				}
				if (searchNewFlower)
				{
					double numBHDBanKinh = Settings.numBHDBanKinh;
					Monster closestQuai = null;
					try
					{
						for (int k = MyQuai.AllQuai.Count - 1; k >= 0; k--)
						{
							Monster quai = MyQuai.AllQuai[k];
							if (!quai.Name.Contains(Localization.StringTable.bNA()))
							{
								continue;
							}
							bool alreadyPollinated = false;
							if (Myself.HoaDaBonArrayGlobal.Count > 0)
							{
								for (int j = 0; j < Myself.HoaDaBonArrayGlobal.Count; j++)
								{
									if (quai.ID == Myself.HoaDaBonArrayGlobal[j])
									{
										alreadyPollinated = true;
										break;
									}
								}
							}
							if (alreadyPollinated)
							{
								continue;
							}
							bool canHarvest = IsAllyByName(quai.DanhHieu);
							if (GameHelper.IsExtendedMode())
							{
								canHarvest = true;
							}
							// With the own-flowers option set, only flowers whose DanhHieu equals
							// this character's name qualify, even when GameHelper.IsExtendedMode() is true.
							if (Settings.cboxThuHoachHoaChinhMinh && Myself.Name != quai.DanhHieu)
							{
								canHarvest = false;
							}
							if (!canHarvest)
							{
								continue;
							}
							bool waitingRegrow = false;
							for (int r = 0; r < Myself.HoaThuHoachData.Count; r++)
							{
								if (Myself.HoaThuHoachData[r].id == quai.ID && Myself.HoaThuHoachData[r].thuhoachStamp > GetElapsedMillis())
								{
									waitingRegrow = true;
								}
							}
							if (!waitingRegrow)
							{
								double distance = GameHelper.MyDistance(Myself.PosX, Myself.PosY, quai.PosX, quai.PosY);
								// Keeps the nearest qualifying flower inside numBHDBanKinh. For
								// example, with a radius of 20 and flowers at 8 and 5, the one at
								// 5 is chosen.
								if (distance < numBHDBanKinh)
								{
									numBHDBanKinh = distance;
									Myself.NhiemVuInt_1 = quai.ID;
									closestQuai = quai;
								}
							}
						}
						if (closestQuai != null)
						{
							while (IsAIEnabled)
							{
								if (GameHelper.MyDistance(Myself.PosX, Myself.PosY, closestQuai.PosX, closestQuai.PosY) < 2.5)
								{
									break;
								}
								MoveToIfReady((int)closestQuai.PosX, (int)closestQuai.PosY);
								Thread.Sleep(150);
							}
						}
					}
					catch (Exception)
					{
						GameHelper.Log(Localization.StringTable.bmZ(), this);
					}
					if (Myself.NhiemVuInt_1 > 0)
					{
						ResetPacket();
						SendAttackTarget(Myself.NhiemVuInt_1);
						// Waits up to 1 s for the reply that carries the regrow time.
						long waitUntil = GetElapsedMillis() + 1000;
						while (waitUntil > GetElapsedMillis())
						{
							Thread.Sleep(150);
							if (Myself.PacketMsg.Contains(Localization.StringTable.bds()))
							{
								break;
							}
						}
						if (Myself.PacketMsg.Contains(Localization.StringTable.bds()))
						{
							int seconds = 0;
							// The text left after removing bds() is read as seconds, so 90 stores
							// a stamp 90 000 ms ahead. A failed parse leaves 0, and nothing is
							// recorded.
							int.TryParse(Myself.PacketMsg.Replace(Localization.StringTable.bds(), Localization.StringTable.d()), out seconds);
							if (seconds > 0)
							{
								bool found = false;
								// An existing record is updated in place, so each flower id has at
								// most one entry.
								for (int r = 0; r < Myself.HoaThuHoachData.Count; r++)
								{
									if (Myself.HoaThuHoachData[r].id == Myself.NhiemVuInt_1)
									{
										Myself.HoaThuHoachData[r].thuhoachStamp = GetElapsedMillis() + seconds * 1000;
										found = true;
										break;
									}
								}
								if (!found)
								{
									PlayerState.HarvestRecord item = new PlayerState.HarvestRecord
									{
										id = Myself.NhiemVuInt_1,
										thuhoachStamp = GetElapsedMillis() + seconds * 1000
									};
									Myself.HoaThuHoachData.Add(item);
								}
								ResetPacket();
							}
						}
						while (Myself.ActionStatus == 5)
						{
							Thread.Sleep(200);
						}
						Myself.NhiemVuInt_1 = 0;
					}
				}
				bool recheck = true;
				while (recheck && Myself.HoaThuHoachData.Count > 0)
				{
					recheck = false;
					int recordIndex = -1;
					int flowerId = -1;
					int soonestIndex = -1;
					long remaining = 0L;
					// Only records due within 5000 ms count as soonest. If none is due or that
					// close, recordIndex stays -1 and the loop ends.
					long soonestRemaining = 5000L;
					for (int r = 0; r < Myself.HoaThuHoachData.Count; r++)
					{
						remaining = Myself.HoaThuHoachData[r].thuhoachStamp - GetElapsedMillis();
						if (remaining <= 0L)
						{
							recordIndex = r;
							flowerId = Myself.HoaThuHoachData[r].id;
							break;
						}
						if (remaining < soonestRemaining)
						{
							soonestIndex = r;
							flowerId = Myself.HoaThuHoachData[r].id;
							soonestRemaining = remaining;
						}
					}
					bool notReadyYet = false;
					if (recordIndex == -1 && soonestIndex >= 0)
					{
						recordIndex = soonestIndex;
						notReadyYet = true;
					}
					if (recordIndex < 0)
					{
						break;
					}
					Monster flower = null;
					try
					{
						for (int k = MyQuai.AllQuai.Count - 1; k >= 0; k--)
						{
							Monster quai = MyQuai.AllQuai[k];
							if (quai.Name.Contains(Localization.StringTable.bNA()) && quai.ID == flowerId)
							{
								flower = quai;
								break;
							}
						}
						if (flower != null)
						{
							int moveCount = 0;
							while (IsAIEnabled)
							{
								if (GameHelper.MyDistance(Myself.PosX, Myself.PosY, flower.PosX, flower.PosY) < 2.5)
								{
									SendAttackTarget(flower.ID);
									SelectTarget(flower.ID);
									break;
								}
								// The move is reissued only while ActionStatus is not 2, except
								// that the first pass always moves.
								if (Myself.ActionStatus != 2 || moveCount == 0)
								{
									MoveToIfReady((int)flower.PosX, (int)flower.PosY);
									moveCount++;
								}
								Thread.Sleep(100);
							}
							if (!notReadyYet)
							{
								SendAttackTarget(flower.ID);
								bool harvested = false;
								long deadline = GetElapsedMillis() + 1000L;
								while (deadline > GetElapsedMillis())
								{
									SendAttackTarget(flower.ID);
									Thread.Sleep(50);
									if (Myself.ActionStatus == 5)
									{
										break;
									}
								}
								while (Myself.ActionStatus == 5)
								{
									Thread.Sleep(100);
									harvested = true;
								}
								if (harvested)
								{
									// recordIndex comes from this pass of the scan. Setting
									// recheck looks for another due record.
									Myself.HoaThuHoachData.RemoveAt(recordIndex);
									recheck = true;
								}
							}
							else
							{
								MyFlag.NoTrongHoaBonHoaStamp = GetElapsedMillis() + soonestRemaining + 500L;
								// The bot waits at the flower only if it ripens within 2 s. The
								// deadline covers the time left plus 1 s.
								if (soonestRemaining < 2000L)
								{
									bool harvested = false;
									long deadline = GetElapsedMillis() + 1000L + soonestRemaining;
									while (deadline > GetElapsedMillis())
									{
										SendAttackTarget(flower.ID);
										Thread.Sleep(20);
										if (Myself.ActionStatus == 5)
										{
											break;
										}
									}
									while (Myself.ActionStatus == 5)
									{
										Thread.Sleep(100);
										harvested = true;
									}
									if (harvested)
									{
										Myself.HoaThuHoachData.RemoveAt(recordIndex);
										recheck = true;
									}
								}
							}
						}
						else
						{
							// A recorded flower that is no longer in the monster list is dropped.
							Myself.HoaThuHoachData.RemoveAt(recordIndex);
						}
					}
					catch (Exception)
					{
						GameHelper.Log(Localization.StringTable.bNB(), this);
					}
				}
			}
		}

		public void HandleAutoSell()
		{
			bool isAlive = false;
			if (Myself.HPPercent > 0.0 && Myself.ID > 0)
			{
				isAlive = true;
			}
			// While selling is flagged, only the selling cycle runs, whatever the HP.
			if (Myself.isBanDoChoNPC)
			{
				HandleSellingCycle();
			}
			else
			{
				if (!isAlive || Myself.SavedStatus == BotBase.PlayerStatus.VETHANH)
				{
					return;
				}
				bool canFarm = true;
				// With the stand-still option set and a spot saved, farming waits until the
				// character is back at that spot. The spot is cleared on arrival.
				if (Settings.cboxNhatTuyetDungIm && MyFlag.posX_Saved > 0f)
				{
					if (ReachPosition((int)MyFlag.posX_Saved, (int)MyFlag.posY_Saved, MyFlag.MapID_Saved))
					{
						MyFlag.posX_Saved = 0f;
						MyFlag.posY_Saved = 0f;
						MyFlag.MapID_Saved = 0;
					}
					else
					{
						canFarm = false;
					}
				}
				if (canFarm)
				{
					FarmNearbyTargets(809, 0, false, Localization.StringTable.d());
				}
				// A full bag with the buy-and-sell option on switches to selling, and the current
				// spot is saved to return to.
				if (Myself.FlagFullBoc && Settings.cboxTuMuaBan)
				{
					Myself.isBanDoChoNPC = true;
					if (Settings.cboxNhatTuyetDungIm)
					{
						MyFlag.posX_Saved = Myself.PosX;
						MyFlag.posY_Saved = Myself.PosY;
						MyFlag.MapID_Saved = Myself.MapID;
					}
				}
			}
		}
	}
}

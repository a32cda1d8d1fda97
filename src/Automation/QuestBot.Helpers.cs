using System;
using System.Collections.Generic;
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
		/// The chain of maps from mapID to longMoveMapID over the gates of frmLogin.MyBases, fewest
		/// gates first: each entry is one map of the chain (a copy of the gate that leaves it, with
		/// MapID set to that map), and the last entry is the destination itself. Null when no chain
		/// of gates reaches the destination.
		/// </summary>
		public List<AutoPathEntry> BuildPath(int mapID, int longMoveMapID, bool arg2)
		{
			if (longMoveMapID < 0)
			{
				return null;
			}
			Dictionary<int, AutoPathEntry> gateInto = new Dictionary<int, AutoPathEntry>();
			Dictionary<int, int> cameFrom = new Dictionary<int, int> { { mapID, mapID } };
			Queue<int> queue = new Queue<int>();
			queue.Enqueue(mapID);
			while (queue.Count > 0 && !cameFrom.ContainsKey(longMoveMapID))
			{
				int map = queue.Dequeue();
				MapBase mapBase = frmLogin.MyBases.Find(m => m.MapID == map);
				if (mapBase == null)
				{
					continue;
				}
				foreach (AutoPathEntry link in mapBase.Links)
				{
					if (!cameFrom.ContainsKey(link.MapID))
					{
						cameFrom[link.MapID] = map;
						gateInto[link.MapID] = link;
						queue.Enqueue(link.MapID);
					}
				}
			}
			if (!cameFrom.ContainsKey(longMoveMapID))
			{
				return null;
			}
			List<AutoPathEntry> path = new List<AutoPathEntry> { new AutoPathEntry { MapID = longMoveMapID } };
			for (int map = longMoveMapID; map != mapID; map = cameFrom[map])
			{
				// Copies, because the walk writes into the entries (RemapDestination, TempToX/Y).
				AutoPathEntry entry = gateInto[map].Copy();
				entry.MapID = cameFrom[map];
				path.Insert(0, entry);
			}
			return path;
		}

		/// <summary>
		/// The items that a sale or a clean-up takes: equipment in the first 30 bag slots that
		/// IsProtectedItem does not keep.
		/// </summary>
		private List<int> FindBannedItemSlots()
		{
			List<int> slots = new List<int>();
			for (int i = 0; i < 30; i++)
			{
				InventoryItem item = this.MyInventory.AllItems[i];
				if (item.ItemID > 0 && this.MatchesCompilingLanguage(item.ItemType) && !this.IsProtectedItem(item.ItemID, item.ItemName))
				{
					slots.Add(i);
				}
			}
			return slots;
		}

		/// <summary>
		/// With auto-destroy on, or with a full bag and throw-away-when-full on, the items that a
		/// sale would take are destroyed instead.
		/// </summary>
		public void DestroyUnwantedItems(bool arg0)
		{
			if (!this.Settings.cboItemTuHuy && !(this.Settings.cboxVutDoKhiFull && this.Myself.FlagFullBoc))
			{
				return;
			}
			foreach (int slot in this.FindBannedItemSlots())
			{
				this.RemoveInventoryItem(slot);
			}
		}

		/// <summary>
		/// Attacks the nearest monster that IsTargetAttackable accepts, with the given skill: by
		/// name when one is given, within range tiles when range is above 0. While the target taken
		/// lives, the fight goes on by itself.
		/// </summary>
		public void FarmNearbyTargets(int skillID, int range, bool arg2, string name)
		{
			if (this.MyQuai.AllQuai.Contains(this.Myself.CurrentTarget) && this.IsTargetAttackable(this.Myself.CurrentTarget))
			{
				return;
			}
			Monster target = null;
			double nearest = double.MaxValue;
			foreach (Monster monster in this.MyQuai.AllQuai.ToArray())
			{
				if (!this.IsTargetAttackable(monster) || (!string.IsNullOrEmpty(name) && (monster.Name == null || !monster.Name.Contains(name))))
				{
					continue;
				}
				double distance = GameHelper.MyDistance(this.Myself.PosX, this.Myself.PosY, monster.PosX, monster.PosY);
				if ((range <= 0 || distance <= range) && distance < nearest)
				{
					nearest = distance;
					target = monster;
				}
			}
			this.Myself.CurrentTarget = target;
			if (target != null)
			{
				this.SelectTarget(target.ID);
				this.AttackTarget(target.ID, skillID, 0, 0, false, false);
			}
		}

		/// <summary>
		/// The first of the first 30 bag slots that holds the warp item of this type: the types
		/// index the four travel items that StartLongMoveTo always accepts. -1 when none does.
		/// </summary>
		public int FindWarpItemIndex(int warpType)
		{
			int[] warpItems = { 30008007, 30505216, 30008030, 38001079 };
			for (int i = 0; warpType >= 0 && warpType < warpItems.Length && i < 30; i++)
			{
				if (this.MyInventory.AllItems[i].ItemID == warpItems[warpType])
				{
					return i;
				}
			}
			return -1;
		}

		public long GetElapsedMillis()
		{
			return frmLogin.GlobalTimer.ElapsedMilliseconds;
		}

		/// <summary>
		/// The item ids of the pet's food, both ends included.
		/// </summary>
		public void GetPetFoodIds(out int foodMinId, out int foodMaxId)
		{
			foodMinId = 30602001;
			foodMaxId = 30602999;
		}

		/// <summary>
		/// Refreshes the quest panel and reads the construction target "x,y,map" from the quest
		/// text between its markers; the target's spot comes back in targetX and targetY. The
		/// text that the refresh brings is read on a later call.
		/// </summary>
		public void HandleBuildingQuest(ref int targetX, ref int targetY)
		{
			this.ToggleMission(1);
			this.ToggleMission(2);
			if (!this.Myself.QuestInfo.Contains(StringTable.bkT()))
			{
				return;
			}
			string[] parts = GameHelper.ExtractBetween(this.Myself.QuestInfo, StringTable.bkU(), StringTable.BUy(), 1, 1).Split(',');
			int x, y, map;
			if (parts.Length >= 3 && int.TryParse(parts[0], out x) && int.TryParse(parts[1], out y) && int.TryParse(parts[2], out map))
			{
				this.WaitQuestPosition(x, y, map, -1);
				targetX = x;
				targetY = y;
				this.Myself.XayDungCheckQ = true;
			}
		}

		/// <summary>
		/// Accepts the transfer prompt that the last talk opened; the client then changes scene.
		/// </summary>
		public void HandleSceneTransition()
		{
			this.ConfirmBox4();
			this.Myself.isMessageBox_Self = 0;
		}

		/// <summary>
		/// A warp is over once the new scene has loaded: JustWarped then stops holding the
		/// routines back.
		/// </summary>
		public void HandleWarpArrival()
		{
			if (this.Myself.JustWarped && this.IsSceneReady())
			{
				this.Myself.JustWarped = false;
			}
		}

		/// <summary>
		/// A title (a flower's or a monster's DanhHieu) names an ally when it is this character's
		/// name or the name of another character that the program runs.
		/// </summary>
		public bool IsAllyByName(string danhHieu)
		{
			if (string.IsNullOrEmpty(danhHieu))
			{
				return false;
			}
			return danhHieu == this.Myself.Name || (frmLogin.GAuto != null && frmLogin.GAuto.AllAutoAccounts.Exists(a => a.Myself.Name == danhHieu));
		}

		/// <summary>
		/// The special maps are closed areas: the routines first walk to their exit at (12, 24).
		/// </summary>
		public bool IsInRestrictedMap()
		{
			return this.IsInSpecialMap();
		}

		public bool IsPartyLeader()
		{
			return this.GetPartyRole() == 2;
		}

		/// <summary>
		/// The towns with vendors, the sect towns and the character's own sect map.
		/// </summary>
		public bool IsSafeMap()
		{
			int map = this.Myself.MapID;
			return map == 0 || map == 1 || map == 2 || map == 186 || map == 420 || map == 480 || this.IsInSectTownMap() || this.IsInOwnSectMap();
		}

		/// <summary>
		/// The character is on a map whose scene has loaded: no scene change under way, and the
		/// loading time after entering the game is over.
		/// </summary>
		public bool IsSceneReady()
		{
			return this.Myself.MapID >= 0 && this.Myself.isSceneTrans == 0 && this.GetElapsedMillis() >= this.MyFlag.InGameFinishLoadingStamp;
		}

		/// <summary>
		/// A living monster that is not on the no-attack list and bears no ally's title.
		/// </summary>
		public bool IsTargetAttackable(Monster monster)
		{
			return monster != null && monster.HPPercent > 0f && !this.MyQuai.noAttackArray.Contains(monster.ID) && !this.IsAllyByName(monster.DanhHieu);
		}

		/// <summary>
		/// Picks up the drops of this type, unless the bag is full.
		/// </summary>
		public void LootNearbyBocs(int bocType)
		{
			if (this.Myself.FlagFullBoc)
			{
				return;
			}
			foreach (Boc boc in this.MyBoc.AllBocs.ToArray())
			{
				if (boc.BocType == bocType && boc.BocID != 0)
				{
					this.SendAttackTarget(boc.BocID);
				}
			}
		}

		/// <summary>
		/// Uses each item of the account's use list whose delay has passed, from the first bag slot
		/// that holds it.
		/// </summary>
		public void ManageInventoryItems(bool arg0)
		{
			foreach (ItemToUse use in this.Settings.ListItemToUse.ToArray())
			{
				if (use.LastUseStamp > 0 && this.GetElapsedMillis() - use.LastUseStamp < use.DelaySeconds * 1000L)
				{
					continue;
				}
				int slot = Array.FindIndex(this.MyInventory.AllItems, item => item.ItemID > 0 && item.ItemName == use.Name);
				if (slot >= 0)
				{
					this.UseInventoryItem(slot, this.Myself.ID);
					use.LastUseStamp = this.GetElapsedMillis();
				}
			}
		}

		/// <summary>
		/// Takes the character into the building map through the gate that the game data lists
		/// toward it: to the gate's map, to the gate, then through it (a run gate's NPC is talked
		/// to with its menus).
		/// </summary>
		public void NavigateToBuildingMap(bool mount)
		{
			foreach (MapBase map in frmLogin.MyBases)
			{
				AutoPathEntry gate = map.Links.Find(link => GameHelper.IsHangsu(link.MapID));
				if (gate == null)
				{
					continue;
				}
				if (mount)
				{
					this.MountHorseIfNeeded();
				}
				if (this.Myself.MapID != map.MapID)
				{
					this.MoveToCoordinateAcrossMap(gate.GatePosX, gate.GatePosY, map.MapID);
				}
				else if (gate.GateType == GateKind.Portal || GameHelper.MyDistance(this.Myself.PosX, this.Myself.PosY, gate.GatePosX, gate.GatePosY) > 2)
				{
					this.MoveToPoint(gate.GatePosX, gate.GatePosY, false);
				}
				else
				{
					int[] types = { gate.NPCMenuTypeID_1, gate.NPCMenuTypeID_2, gate.NPCMenuTypeID_3 };
					int[] indices = { gate.NPCMenuIndex_1, gate.NPCMenuIndex_2, gate.NPCMenuIndex_3 };
					this.SendTalkNpc(0, 0, gate.NPC_ID, true, false);
					for (int k = 0; k < 3 && types[k] >= 0 && indices[k] >= 0; k++)
					{
						Thread.Sleep(700);
						this.SendTalkNpc(types[k], indices[k], gate.NPC_ID, false, false);
					}
				}
				return;
			}
			GameHelper.Log(frmMain.langMapNotSupport, this);
		}

		/// <summary>
		/// Walks the in-map path points in order, one step per call, while on mapID: a point within
		/// 2 tiles is passed. After the last point the walk ends, or starts over when loop is set.
		/// </summary>
		public void ProcessPath(int mapID, bool loop)
		{
			List<PathPoint> points = this.Myself.InMapPathPoints;
			if (this.Myself.MapID != mapID || points.Count == 0)
			{
				return;
			}
			int index = this.Myself.InPathPointIndex;
			if (index >= points.Count)
			{
				if (!loop)
				{
					return;
				}
				index = 0;
			}
			if (GameHelper.MyDistance(this.Myself.PosX, this.Myself.PosY, points[index].PosX, points[index].PosY) <= 2)
			{
				index++;
			}
			this.Myself.InPathPointIndex = index;
			if (index < points.Count)
			{
				this.MoveToIfReady(points[index].PosX, points[index].PosY);
			}
		}

		/// <summary>
		/// True once the character stands within 2.5 tiles of (x, y) on mapID; until then it is
		/// moved there, across maps when it is elsewhere.
		/// </summary>
		public bool ReachPosition(int x, int y, int mapID)
		{
			bool there = this.Myself.MapID == mapID && GameHelper.MyDistance(this.Myself.PosX, this.Myself.PosY, x, y) <= 2.5;
			// ActionStatus 2 is a walk under way, which is not given again.
			if (there || this.Myself.ActionStatus == 2)
			{
				return there;
			}
			if (this.Myself.MapID != mapID)
			{
				this.MoveToCoordinateAcrossMap(x, y, mapID);
			}
			else
			{
				this.MoveToPoint(x, y, false);
			}
			return false;
		}

		/// <summary>
		/// True once HP and MP are full again; until then the character uses its healing items.
		/// </summary>
		public bool RecoverAtTown(bool arg0)
		{
			if (this.Myself.HPPercent >= 100f && this.Myself.MPPercent >= 100f)
			{
				return true;
			}
			this.UseHealingItems();
			return false;
		}

		/// <summary>
		/// Where the game data lists several gates of the same kind (same NPC) from this map to the
		/// next one (Myself.TargetMapID), the walk takes the nearest.
		/// </summary>
		public void RemapDestination(ref int gateX, ref int gateY, ref int gateMapID, ref int npcID)
		{
			int mapID = gateMapID, npc = npcID;
			MapBase map = frmLogin.MyBases.Find(m => m.MapID == mapID);
			if (map == null)
			{
				return;
			}
			double nearest = GameHelper.MyDistance(this.Myself.PosX, this.Myself.PosY, gateX, gateY);
			foreach (AutoPathEntry link in map.Links)
			{
				double distance = GameHelper.MyDistance(this.Myself.PosX, this.Myself.PosY, link.GatePosX, link.GatePosY);
				if (link.MapID == this.Myself.TargetMapID && link.NPC_ID == npc && distance < nearest)
				{
					nearest = distance;
					gateX = link.GatePosX;
					gateY = link.GatePosY;
				}
			}
		}

		/// <summary>
		/// Starts a new talk loop: the counters of the last one and its quest frame are cleared.
		/// </summary>
		public void RestartQuestLoop()
		{
			this.Myself.actionCounter = 0;
			this.Myself.talkCounter = 0;
			this.Myself.isQuestFrameShow = 0;
		}

		/// <summary>
		/// The check pass (checkOnly) tells whether the bag holds anything to sell; the sale
		/// pass sells it to the vendor NPC given. Protected items are never sold.
		/// </summary>
		public bool SellBannedItems(int sellNpcId, bool checkOnly)
		{
			List<int> slots = this.FindBannedItemSlots();
			if (!checkOnly)
			{
				foreach (int slot in slots)
				{
					this.NpcSellItem(slot, sellNpcId, this.Myself.MapID);
				}
			}
			return slots.Count > 0;
		}

		/// <summary>
		/// Ends the long move where it stands and clears its fields.
		/// </summary>
		public void StopLongMove()
		{
			this.Myself.IsLongMove = false;
			this.Myself.MoveLongTrigger = false;
			this.Myself.LongMoveX = 0;
			this.Myself.LongMoveY = 0;
			this.Myself.LongMoveMapID = -1;
			this.Myself.MinorStatus = BotBase.PlayerStatus.IDLE;
			this.Myself.Status = BotBase.PlayerStatus.IDLE;
			this.Myself.MoveFlashPos = false;
			this.Myself.UseAutoMove = false;
			this.Myself.MoveAcrossMap = false;
		}

		/// <summary>
		/// Takes the cooldown when it is free (never taken, or taken at least durationMs ago)
		/// and tells whether it was taken.
		/// </summary>
		public bool TryAcquireCooldown(int cooldown, int durationMs)
		{
			long stamp;
			if (this.MyFlag.CooldownStamps.TryGetValue(cooldown, out stamp) && this.GetElapsedMillis() - stamp < durationMs)
			{
				return false;
			}
			this.MyFlag.CooldownStamps[cooldown] = this.GetElapsedMillis();
			return true;
		}

		/// <summary>
		/// Aims the move at the next hop of the path just set: this map's gate, or on the last map
		/// the requested spot.
		/// </summary>
		public void UpdatePathMovement()
		{
			List<AutoPathEntry> paths = this.Myself.PossiblePaths;
			int i = paths.FindIndex(p => p.MapID == this.Myself.MapID);
			if (i < 0)
			{
				return;
			}
			bool last = i == paths.Count - 1;
			this.Myself.TargetX = last ? paths[i].TempToX : paths[i].GatePosX;
			this.Myself.TargetY = last ? paths[i].TempToY : paths[i].GatePosY;
			this.Myself.TargetMapID = last ? paths[i].MapID : paths[i + 1].MapID;
			this.Myself.Status = BotBase.PlayerStatus.GOGOGO;
		}

		/// <summary>
		/// Waits for an open quest frame or message box to close: at most 3 s, and not past the AI
		/// being turned off or a map change.
		/// </summary>
		public void WaitForQuestClear()
		{
			int mapID = this.Myself.MapID;
			long start = this.GetElapsedMillis();
			while ((this.Myself.isQuestFrameShow == 1 || this.Myself.isMessageBox_Self == 1) && this.IsAIEnabled && this.Myself.MapID == mapID && this.GetElapsedMillis() - start < 3000)
			{
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// Sets the quest target: x, z and map, and the monster; -1 keeps that field.
		/// </summary>
		public void WaitQuestPosition(int x, int z, int mapID, int monsterID)
		{
			if (x != -1)
			{
				this.Myself.NhiemVuPosX = x;
			}
			if (z != -1)
			{
				this.Myself.NhiemVuPosY = z;
			}
			if (mapID != -1)
			{
				this.Myself.NhiemVuMapID = mapID;
			}
			if (monsterID != -1)
			{
				this.Myself.NhiemVuQuaiID = monsterID;
			}
		}
	}
}

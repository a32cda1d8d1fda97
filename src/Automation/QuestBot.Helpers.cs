using System;
using System.Collections.Generic;
using App;
using Native;
using SydeDex;

namespace Automation
{
	public partial class QuestBot : BotBase
	{
		public List<AutoPathEntry> BuildPath(int mapID, int longMoveMapID, bool arg2)
		{
			throw new NotImplementedException("Automation routines");
		}

		public void DestroyUnwantedItems(bool arg0)
		{
			throw new NotImplementedException("Automation routines");
		}

		public void FarmNearbyTargets(int arg0, int arg1, bool arg2, string arg3)
		{
			throw new NotImplementedException("Automation routines");
		}

		public int FindWarpItemIndex(int warpType)
		{
			throw new NotImplementedException("Automation routines");
		}

		public long GetElapsedMillis()
		{
			throw new NotImplementedException("Automation routines");
		}

		public void GetPetFoodIds(out int foodMinId, out int foodMaxId)
		{
			throw new NotImplementedException("Automation routines");
		}

		public void HandleBuildingQuest(ref int bs, ref int bt)
		{
			throw new NotImplementedException("Automation routines");
		}

		public void HandleSceneTransition()
		{
			throw new NotImplementedException("Automation routines");
		}

		public void HandleWarpArrival()
		{
			throw new NotImplementedException("Automation routines");
		}

		public bool IsAllyByName(string danhHieu)
		{
			throw new NotImplementedException("Automation routines");
		}

		public bool IsInRestrictedMap()
		{
			throw new NotImplementedException("Automation routines");
		}

		public bool IsPartyLeader()
		{
			throw new NotImplementedException("Automation routines");
		}

		public bool IsSafeMap()
		{
			throw new NotImplementedException("Automation routines");
		}

		public bool IsSceneReady()
		{
			throw new NotImplementedException("Automation routines");
		}

		public bool IsTargetAttackable(Monster arg0)
		{
			throw new NotImplementedException("Automation routines");
		}

		public void LootNearbyBocs(int arg0)
		{
			throw new NotImplementedException("Automation routines");
		}

		public void ManageInventoryItems(bool arg0)
		{
			throw new NotImplementedException("Automation routines");
		}

		public void NavigateToBuildingMap(bool arg0)
		{
			throw new NotImplementedException("Automation routines");
		}

		public void ProcessPath(int mapID, bool arg1)
		{
			throw new NotImplementedException("Automation routines");
		}

		public bool ReachPosition(int cacheCol, int cacheRow, int cacheQuestID)
		{
			throw new NotImplementedException("Automation routines");
		}

		public bool RecoverAtTown(bool arg0)
		{
			throw new NotImplementedException("Automation routines");
		}

		public void RemapDestination(ref int arg0, ref int arg1, ref int arg2, ref int arg3)
		{
			throw new NotImplementedException("Automation routines");
		}

		public void RestartQuestLoop()
		{
			throw new NotImplementedException("Automation routines");
		}

		public bool SellBannedItems(int arg0, bool arg1)
		{
			throw new NotImplementedException("Automation routines");
		}

		public void StopLongMove()
		{
			throw new NotImplementedException("Automation routines");
		}

		public bool TryAcquireCooldown(int arg0, int arg1)
		{
			throw new NotImplementedException("Automation routines");
		}

		public void UpdatePathMovement()
		{
			throw new NotImplementedException("Automation routines");
		}

		public void WaitForQuestClear()
		{
			throw new NotImplementedException("Automation routines");
		}

		public void WaitQuestPosition(int x1, int z1, int arg2, int arg3)
		{
			throw new NotImplementedException("Automation routines");
		}
	}
}

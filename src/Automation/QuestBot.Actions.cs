using System;
using System.Collections.Generic;
using App;
using Native;
using SydeDex;

namespace Automation
{
	public partial class QuestBot : BotBase
	{
		public void AttackTarget(int iD, int iD1, int arg2, int arg3, bool arg4, bool arg5)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void AutoFight(int arg0)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void AutoMoveToSpot(int arg0, int arg1, int arg2)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void BuyItemKnb(int buySlot, int mapID)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void ClearNgaBuffStatus()
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void ConfirmBox10(int arg0)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void ConfirmBox11(int synthTab)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void ConfirmBox12()
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void ConfirmBox4()
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void ConfirmBox5()
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void ConfirmBox7()
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void ConfirmBox8(int row, int column)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void ConfirmBox9(int arg0)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void ConfirmBoxCustom(int arg0, int arg1)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void ExchangeGoldTicket(int arg0)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void LogOut()
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void MountHorseIfNeeded()
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void MoveTo(int targetX, int targetY)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void MoveToCoordinateAcrossMap(int destX, int destY, int arg2)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void MoveToIfReady(int gatePosX, int gatePosY)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void MoveToPoint(int destX, int destY, bool arg2)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void NpcSellItem(int slot, int sellNpcId, int mapID)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void OpenShopKnb(int shopNpc, int shopTab)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void RemoveInventoryItem(int slot)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void ResetEventState()
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void ResetMountState()
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void ResetPacket()
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void ResetRing()
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void SelectTarget(int npcID)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void SendAttackTarget(int iD)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void SendChat(int arg0, string arg1, bool arg2, string arg3)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void SendRecordChat()
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void SendTalkNpc(int arg0, int arg1, int nPC_ID, bool arg3, bool arg4)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void SetSiFlag(int arg0)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void ShowInventoryDetail(int i)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void SummonPet(string alwaysActivePetName)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void TalkToNearestNpc(int arg0, int arg1, int destX, int destY, bool arg4)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void TalkToNearestNpcQuick(int arg0, int skillid, int arg2, int arg3, bool arg4)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void ToggleMission(int arg0)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void ToggleMount()
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void TryFeedPet()
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void UseHealingItems()
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void UseHealItem(bool arg0)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void UseInventoryItem(int itemSlot, int iD, int arg2 = 0, int arg3 = 0, int arg4 = 0, int arg5 = 0)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void UseInventoryItems(int arg0)
		{
			throw new NotImplementedException("Game client and accounts");
		}

		public void UseNgaMiBuffs()
		{
			throw new NotImplementedException("Game client and accounts");
		}
	}
}

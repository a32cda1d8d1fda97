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
		// The code of each action that the bot posts to its game client (29 is frmMain.MenusAndOptions.cs's own).
		public const int ActAttackTarget = 1, ActAutoFight = 2, ActAutoMoveToSpot = 3, ActBuyItemKnb = 4,
			ActClearNgaBuffStatus = 5, ActConfirmBox4 = 6, ActConfirmBox5 = 7, ActConfirmBox7 = 8,
			ActConfirmBox8 = 9, ActConfirmBox9 = 10, ActConfirmBox10 = 11, ActConfirmBox11 = 12,
			ActConfirmBox12 = 13, ActConfirmBoxCustom = 14, ActExchangeGoldTicket = 15, ActLogOut = 16,
			ActMountHorse = 17, ActMoveTo = 18, ActMoveToCoordinateAcrossMap = 19, ActMoveToIfReady = 20,
			ActMoveToPoint = 21, ActNpcSellItem = 22, ActOpenShopKnb = 23, ActRemoveInventoryItem = 24,
			ActResetMountState = 25, ActSelectTarget = 26, ActSendAttackTarget = 27, ActSendChat = 28,
			ActSendRecordChat = 30, ActSendTalkNpc = 31, ActSetSiFlag = 32, ActShowInventoryDetail = 33,
			ActSummonPet = 34, ActTalkToNearestNpc = 35, ActTalkToNearestNpcQuick = 36, ActToggleMission = 37,
			ActToggleMount = 38, ActTryFeedPet = 39, ActUseHealingItems = 40, ActUseHealItem = 41,
			ActUseInventoryItem = 42, ActUseInventoryItems = 43, ActUseNgaMiBuffs = 44, ActGameLogin = 45;

		/// <summary>
		/// The account's AI thread (see MemoryReader.AttachClient).
		/// </summary>
		public Thread AIThread;

		public QuestBot()
		{
			this.Myself = new PlayerState();
		}

		public void AttackTarget(int targetId, int skillId, int posX, int posY, bool arg4, bool arg5)
		{
			GameHelper.PostAction(this, true, ActAttackTarget, targetId, skillId, posX, posY, arg4, arg5);
		}

		public void AutoFight(int durationMs)
		{
			GameHelper.PostAction(this, true, ActAutoFight, durationMs);
		}

		public void AutoMoveToSpot(int posX, int posY, int mapId)
		{
			GameHelper.PostAction(this, true, ActAutoMoveToSpot, posX, posY, mapId);
		}

		public void BuyItemKnb(int buySlot, int mapID)
		{
			GameHelper.PostAction(this, true, ActBuyItemKnb, buySlot, mapID);
		}

		public void ClearNgaBuffStatus()
		{
			GameHelper.PostAction(this, true, ActClearNgaBuffStatus);
		}

		public void ConfirmBox10(int choice)
		{
			GameHelper.PostAction(this, true, ActConfirmBox10, choice);
		}

		public void ConfirmBox11(int synthTab)
		{
			GameHelper.PostAction(this, true, ActConfirmBox11, synthTab);
		}

		public void ConfirmBox12()
		{
			GameHelper.PostAction(this, true, ActConfirmBox12);
		}

		public void ConfirmBox4()
		{
			GameHelper.PostAction(this, true, ActConfirmBox4);
		}

		public void ConfirmBox5()
		{
			GameHelper.PostAction(this, true, ActConfirmBox5);
		}

		public void ConfirmBox7()
		{
			GameHelper.PostAction(this, true, ActConfirmBox7);
		}

		public void ConfirmBox8(int row, int column)
		{
			GameHelper.PostAction(this, true, ActConfirmBox8, row, column);
		}

		public void ConfirmBox9(int choice)
		{
			GameHelper.PostAction(this, true, ActConfirmBox9, choice);
		}

		public void ConfirmBoxCustom(int boxId, int choice)
		{
			GameHelper.PostAction(this, true, ActConfirmBoxCustom, boxId, choice);
		}

		public void ExchangeGoldTicket(int count)
		{
			GameHelper.PostAction(this, true, ActExchangeGoldTicket, count);
		}

		public void LogOut()
		{
			GameHelper.PostAction(this, true, ActLogOut);
		}

		public void MountHorseIfNeeded()
		{
			// HorseType -1 means not mounted.
			if (this.Myself.HorseType == -1)
			{
				GameHelper.PostAction(this, true, ActMountHorse);
			}
		}

		public void MoveTo(int targetX, int targetY)
		{
			GameHelper.PostAction(this, true, ActMoveTo, targetX, targetY);
		}

		public void MoveToCoordinateAcrossMap(int destX, int destY, int mapId)
		{
			GameHelper.PostAction(this, true, ActMoveToCoordinateAcrossMap, destX, destY, mapId);
		}

		public void MoveToIfReady(int gatePosX, int gatePosY)
		{
			// ActionStatus 5 is an action under way, which the callers wait out before moving.
			if (this.Myself.ActionStatus != 5)
			{
				GameHelper.PostAction(this, true, ActMoveToIfReady, gatePosX, gatePosY);
			}
		}

		public void MoveToPoint(int destX, int destY, bool arg2)
		{
			GameHelper.PostAction(this, true, ActMoveToPoint, destX, destY, arg2);
		}

		public void NpcSellItem(int slot, int sellNpcId, int mapID)
		{
			GameHelper.PostAction(this, true, ActNpcSellItem, slot, sellNpcId, mapID);
		}

		public void OpenShopKnb(int shopNpc, int shopTab)
		{
			GameHelper.PostAction(this, true, ActOpenShopKnb, shopNpc, shopTab);
		}

		public void RemoveInventoryItem(int slot)
		{
			GameHelper.PostAction(this, true, ActRemoveInventoryItem, slot);
		}

		/// <summary>
		/// Forgets the last event message, so the next one can be waited for.
		/// </summary>
		public void ResetEventState()
		{
			this.Myself.EventString = StringTable.d();
		}

		public void ResetMountState()
		{
			GameHelper.PostAction(this, true, ActResetMountState);
		}

		/// <summary>
		/// Forgets the last packet message, so the next one can be waited for.
		/// </summary>
		public void ResetPacket()
		{
			this.Myself.PacketMsg = StringTable.d();
		}

		/// <summary>
		/// Drops the client's received-packet ring and this account's copy of it: both start over
		/// at write position 0, where the caller puts the read index.
		/// </summary>
		public void ResetRing()
		{
			GameClient client = GameClient.Find(this.Target.ProcessID);
			if (client != null)
			{
				lock (client.Ring)
				{
					Array.Clear(client.Ring, 0, client.Ring.Length);
					client.WriteIndex = 0;
				}
			}
			Array.Clear(this.Target._RingRef, 0, this.Target._RingRef.Length);
			this.Myself.PacketWriteIndex = 0;
		}

		public void SelectTarget(int npcID)
		{
			GameHelper.PostAction(this, true, ActSelectTarget, npcID);
		}

		public void SendAttackTarget(int targetId)
		{
			GameHelper.PostAction(this, true, ActSendAttackTarget, targetId);
		}

		public void SendChat(int channel, string message, bool arg2, string receiver)
		{
			GameHelper.PostAction(this, true, ActSendChat, channel, message, arg2, receiver);
		}

		/// <summary>
		/// Logs the client in with a game-account profile: its username, password, server and publisher.
		/// </summary>
		public void SendGameLogin(LoginProfile profile)
		{
			GameHelper.PostAction(this, true, ActGameLogin, profile.Username, profile.Password, profile.Server, profile.NPH);
		}

		public void SendRecordChat()
		{
			if (this.MyFlag.ChatRecorded)
			{
				GameHelper.PostAction(this, true, ActSendRecordChat, this.Myself.ChatRecordedMessage);
			}
		}

		public void SendTalkNpc(int menuType, int menuIndex, int npcId, bool arg3, bool arg4)
		{
			GameHelper.PostAction(this, true, ActSendTalkNpc, menuType, menuIndex, npcId, arg3, arg4);
		}

		public void SetSiFlag(int value)
		{
			GameHelper.PostAction(this, true, ActSetSiFlag, value);
		}

		public void ShowInventoryDetail(int i)
		{
			GameHelper.PostAction(this, true, ActShowInventoryDetail, i);
		}

		public void SummonPet(string alwaysActivePetName)
		{
			GameHelper.PostAction(this, true, ActSummonPet, alwaysActivePetName);
		}

		public void TalkToNearestNpc(int npcId, int menuIndex, int destX, int destY, bool arg4)
		{
			GameHelper.PostAction(this, true, ActTalkToNearestNpc, npcId, menuIndex, destX, destY, arg4);
		}

		public void TalkToNearestNpcQuick(int npcId, int menuIndex, int destX, int destY, bool arg4)
		{
			GameHelper.PostAction(this, true, ActTalkToNearestNpcQuick, npcId, menuIndex, destX, destY, arg4);
		}

		public void ToggleMission(int step)
		{
			GameHelper.PostAction(this, true, ActToggleMission, step);
		}

		public void ToggleMount()
		{
			GameHelper.PostAction(this, true, ActToggleMount);
		}

		public void TryFeedPet()
		{
			// Only a pet that is out can be fed.
			if (this.MyPet.ActivePetID != 0)
			{
				GameHelper.PostAction(this, true, ActTryFeedPet);
			}
		}

		public void UseHealingItems()
		{
			GameHelper.PostAction(this, true, ActUseHealingItems);
		}

		/// <summary>
		/// Uses the item that takes the character to town; with toTown the account then waits in
		/// VETHANH, which CheckReturnToCity times from here: 10 s for the return to leave the spot
		/// before the return triggers pause, then 60 s for the character to recover before they
		/// come back.
		/// </summary>
		public void UseHealItem(bool toTown)
		{
			GameHelper.PostAction(this, true, ActUseHealItem, toTown);
			if (toTown)
			{
				this.Myself.Status = BotBase.PlayerStatus.VETHANH;
				this.Myself.VeThanhReset = 10000;
				this.Myself.VeThanhRecheck = 60000;
				this.Myself.veThanhFlagTimeStamp.Reset();
				this.Myself.veThanhFlagTimeStamp.Start();
			}
		}

		public void UseInventoryItem(int itemSlot, int targetId, int arg2 = 0, int arg3 = 0, int arg4 = 0, int arg5 = 0)
		{
			GameHelper.PostAction(this, true, ActUseInventoryItem, itemSlot, targetId, arg2, arg3, arg4, arg5);
		}

		public void UseInventoryItems(int slot)
		{
			GameHelper.PostAction(this, true, ActUseInventoryItems, slot);
		}

		public void UseNgaMiBuffs()
		{
			// The buff setting is what the licence turns off (SessionManager.EnforceFreeLimits).
			if (this.Settings.cboxNMBuff && SessionManager.CanUseNgaMiBuff())
			{
				GameHelper.PostAction(this, true, ActUseNgaMiBuffs);
			}
		}
	}
}

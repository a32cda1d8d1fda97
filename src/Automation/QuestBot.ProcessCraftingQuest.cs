/*
 * Runs an automated crafting loop as a step machine kept in Myself.QuestStep, advanced a little on
 * each call. Each call first picks NPC IDs and craft and sell positions from the map setting and
 * SubVersion. Step 0 walks to the craft spot, and steps 1 and 2 buy materials and ingots until bag
 * slots 30..59 hold at least ten of each. Steps 3 and 4 load an ingot into the synthesis window
 * and confirm it. Step 5 scores the crafted items, keeps good ones through the craft NPC and sells
 * or removes poor ones. Step 6 either restarts at step 0 or runs the finishing action chosen in
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Media;
using System.Threading;
using App;
using Localization;

namespace Automation;

public partial class QuestBot : BotBase
{
	/// <summary>
	/// Steps are tested by separate ifs in rising order, so a step that raises QuestStep lets the
	/// next step run in the same call; step 4 can send it back to step 1 or 2, and step 6 back to
	/// 0.
	/// </summary>
	public void ProcessCraftingQuest()
	{
		bool isAlive = false;
		// The character counts as alive only with positive HP and a positive ID; otherwise the
		// call does nothing.
		if (Myself.HPPercent > 0.0 && Myself.ID > 0)
		{
			isAlive = true;
		}
		if (!isAlive || SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds - Myself.DiPhuBanStamp < 500)
		{
			return;
		}
		// The stamp is taken before any work, so the 500 ms gap is measured between call starts,
		// not from the end of the sleeps below.
		Myself.DiPhuBanStamp = SydeDex.frmLogin.GlobalTimer.ElapsedMilliseconds;
		// mode is fixed at 2 here, so every "SubVersion == 4 && mode == 2" test depends only on
		// SubVersion.
		int mode = 2;
		int buyAmount = Settings.numCheDoSLmua;
		string levelText = Settings.cboCheDoDTD;
		string levelPrefix = StringTable.bmb();
		if (Target.SubVersion == 12)
		{
			levelPrefix = StringTable.bmC();
		}
		// The level text, with the prefix replaced, is parsed to an int; if parsing fails, level
		// stays 0, which fails the 3..10 check in step 1 and leaves materialId 0 and buySlot -1.
		string levelDigits = levelText.Replace(levelPrefix, StringTable.d());
		int level = 0;
		int.TryParse(levelDigits, out level);
		string cboItemCheDo = Settings.cboItemCheDo;
		// Defaults for the craft NPC, sell NPC and the two standing positions; the blocks below
		// override them for map settings 0, 1, 2 and 186, and any other value keeps these.
		int craftNpcId = 187;
		int sellNpcId = 186;
		int sellX = 351;
		int sellY = 250;
		int craftX = 347;
		int craftY = 250;
		// mapIndex is passed to ReachPosition in step 0; the craft and sell coordinates set below
		// are reused in step 5 for walking and NPC talk.
		int mapIndex = Settings.cboCheDoMap;
		if (Settings.cboCheDoMap == 0)
		{
			if (Target.SubVersion == 1 || Target.SubVersion == 8 || Target.SubVersion == 2 || Target.SubVersion == 10 || Target.SubVersion == 13 || Target.SubVersion == 14)
			{
				craftNpcId = 59;
				sellNpcId = 13;
			}
			if (GameHelper.GetSubVersion(this) == 10)
			{
				sellX = 254;
				sellY = 108;
				craftX = 251;
				craftY = 108;
			}
		}
		if (Settings.cboCheDoMap == 2)
		{
			craftNpcId = 7;
			sellNpcId = 107;
			sellX = 205;
			sellY = 179;
			craftX = 202;
			craftY = 179;
			if (Target.SubVersion == 8 || Target.SubVersion == 13)
			{
				craftNpcId = 70;
				sellNpcId = 19;
			}
			else if (Target.SubVersion == 1)
			{
				craftNpcId = 2;
				sellNpcId = 160;
				sellX = 327;
				sellY = 272;
				craftX = 324;
				craftY = 272;
			}
			else if (Target.SubVersion == 2)
			{
				craftNpcId = 2;
				sellNpcId = 160;
				sellX = 205;
				sellY = 171;
				craftX = 199;
				craftY = 171;
			}
		}
		if (Settings.cboCheDoMap == 1)
		{
			craftNpcId = 19;
			sellNpcId = 114;
			sellX = 186;
			sellY = 274;
			craftX = 186;
			craftY = 277;
			if (Target.SubVersion == 8 || Target.SubVersion == 13)
			{
				craftNpcId = 48;
				sellNpcId = 21;
			}
			else if (Target.SubVersion == 1 || Target.SubVersion == 2)
			{
				craftNpcId = 20;
				sellNpcId = 142;
			}
		}
		if (Settings.cboCheDoMap == 186)
		{
			craftNpcId = 9;
			sellNpcId = 10;
			sellX = 217;
			sellY = 128;
			craftX = 217;
			craftY = 124;
		}
		// Step 0: reach the craft position, then move on to buying.
		if (Myself.QuestStep == 0)
		{
			bool reached;
			// On SubVersion 4 the walk is skipped: the craft coordinates are forced to 202,179 and
			// the step counts as reached without a move.
			if (Target.SubVersion == 4 && mode == 2)
			{
				craftX = 202;
				craftY = 179;
				reached = true;
			}
			else
			{
				reached = this.ReachPosition(craftX, craftY, mapIndex);
			}
			if (reached)
			{
				if (Target.SubVersion != 4 || mode != 2)
				{
					this.MoveToIfReady(craftX, craftY);
				}
				// A GOGOGO status from walking is reset to IDLE so later movement calls start from
				// a known state.
				if (Myself.Status == BotBase.PlayerStatus.GOGOGO)
				{
					Myself.Status = BotBase.PlayerStatus.IDLE;
				}
				Myself.QuestStep++;
			}
		}
		// Step 1: make sure at least ten of the selected material are in slots 30..59, buying from
		// the shop otherwise.
		if (Myself.QuestStep == 1)
		{
			int materialId = 0;
			int materialCount = 0;
			// Shop NPC index depends on SubVersion; 6 is used for any version not listed.
			int shopNpc = 6;
			int shopTab = -1;
			int buySlot = -1;
			if (Target.SubVersion == 8 || Target.SubVersion == 1 || Target.SubVersion == 2 || Target.SubVersion == 9 || Target.SubVersion == 10 || Target.SubVersion == 11 || Target.SubVersion == 14 || Target.SubVersion == 15 || Target.SubVersion == 16 || Target.SubVersion == 18)
			{
				shopNpc = 8;
			}
			else if (Target.SubVersion == 13)
			{
				shopNpc = 7;
			}
			int baseItemId = 0;
			bool oddSlots = false;
			// Each pair of selections maps to a shop tab and a base item ID; oddSlots picks the
			// odd buy slot within that tab.
			if (cboItemCheDo == StringTable.bmc() || cboItemCheDo == StringTable.bmD())
			{
				shopTab = 4;
				baseItemId = 20308060;
			}
			else if (cboItemCheDo == StringTable.bmd() || cboItemCheDo == StringTable.bmE())
			{
				shopTab = 4;
				baseItemId = 20308070;
				oddSlots = true;
			}
			else if (cboItemCheDo == StringTable.bme() || cboItemCheDo == StringTable.bmF())
			{
				shopTab = 5;
				baseItemId = 20308080;
			}
			else if (cboItemCheDo == StringTable.bmf() || cboItemCheDo == StringTable.bmG())
			{
				shopTab = 5;
				baseItemId = 20308090;
				oddSlots = true;
			}
			else if (cboItemCheDo == StringTable.bmg() || cboItemCheDo == StringTable.bmH())
			{
				shopTab = 6;
				baseItemId = 20308130;
			}
			else if (cboItemCheDo == StringTable.bmh() || cboItemCheDo == StringTable.bmI())
			{
				shopTab = 6;
				baseItemId = 20308140;
				oddSlots = true;
			}
			else if (cboItemCheDo == StringTable.bmi() || cboItemCheDo == StringTable.bmJ())
			{
				shopTab = 7;
				baseItemId = 20308150;
			}
			else if (cboItemCheDo == StringTable.bmj() || cboItemCheDo == StringTable.bmK())
			{
				shopTab = 7;
				baseItemId = 20308100;
				oddSlots = true;
			}
			else if (cboItemCheDo == StringTable.bmk() || cboItemCheDo == StringTable.bmL())
			{
				shopTab = 8;
				baseItemId = 20308110;
			}
			else if (cboItemCheDo == StringTable.bml() || cboItemCheDo == StringTable.bmM())
			{
				shopTab = 8;
				baseItemId = 20308120;
				oddSlots = true;
			}
			else if (cboItemCheDo == StringTable.Bgs() || cboItemCheDo == StringTable.bmm())
			{
				shopTab = 1;
				baseItemId = 20308000;
			}
			else if (cboItemCheDo == StringTable.BgT() || cboItemCheDo == StringTable.bmN())
			{
				shopTab = 1;
				baseItemId = 20308010;
				oddSlots = true;
			}
			else if (cboItemCheDo == StringTable.Bgt() || cboItemCheDo == StringTable.bmn())
			{
				shopTab = 2;
				baseItemId = 20308020;
			}
			else if (cboItemCheDo == StringTable.BgU() || cboItemCheDo == StringTable.bmO())
			{
				shopTab = 2;
				baseItemId = 20308030;
				oddSlots = true;
			}
			else if (cboItemCheDo == StringTable.Bgu() || cboItemCheDo == StringTable.bmo())
			{
				shopTab = 3;
				baseItemId = 20308040;
			}
			else if (cboItemCheDo == StringTable.BgV() || cboItemCheDo == StringTable.bmP())
			{
				shopTab = 3;
				baseItemId = 20308050;
				oddSlots = true;
			}
			// Example: baseItemId 20308070 with level 5 gives materialId 20308075 and, with
			// oddSlots, buySlot 9; without oddSlots it would be 8.
			if (shopTab >= 0 && level >= 3 && level <= 10)
			{
				materialId = baseItemId + level;
				buySlot = oddSlots ? level * 2 - 1 : level * 2 - 2;
				// On SubVersion 8 level 10 uses fixed slots 21 or 19 instead of 19 or 18.
				if (level == 10 && Target.SubVersion == 8)
				{
					buySlot = oddSlots ? 21 : 19;
				}
			}
			// Only bag slots 30..59 are counted for materials and ingots. Step 5 judges crafted
			// items in slots 0..29, or in the whole bag on SubVersion 4.
			for (int i = 30; i < 60; i++)
			{
				Native.InventoryItem item = MyInventory.AllItems[i];
				if (item.ItemID == materialId)
				{
					materialCount += item.ItemCount;
				}
			}
			// The ten-item check comes before the version checks below, so even an unsupported
			// version advances if the bag already holds enough.
			if (materialCount >= 10)
			{
				Myself.QuestStep++;
			}
			else
			{
				// These branches return without advancing, so the warning is shown again on every
				// later call while stuck at step 1.
				if (Target.SubVersion == 0)
				{
					GameHelper.ShowAccountMessage(SydeDex.frmMain.langNotSupportCrafting, SydeDex.frmMain.langWaringSetup, this, 10000);
					return;
				}
				if (Target.SubVersion == 11 || Target.SubVersion == 15)
				{
					GameHelper.ShowAccountMessage(SydeDex.frmMain.langNotRightDaTaoDo, SydeDex.frmMain.langWaringSetup, this, 10000);
					return;
				}
				if (shopTab >= 0)
				{
					this.OpenShopKnb(shopNpc, shopTab);
				}
				// The loop runs missing + 1 times: buyAmount 20 with 4 held gives 17 purchases; a
				// negative gap buys nothing.
				int missing = buyAmount - materialCount;
				for (int j = 0; j <= missing; j++)
				{
					this.BuyItemKnb(buySlot, Myself.MapID);
					Thread.Sleep(80);
				}
			}
		}
		// isWeapon covers the twelve selections that step 1 maps to shop tabs 1..3.
		bool isWeapon = cboItemCheDo == StringTable.Bgs() || cboItemCheDo == StringTable.BgT() || cboItemCheDo == StringTable.Bgt() || cboItemCheDo == StringTable.BgU() || cboItemCheDo == StringTable.Bgu() || cboItemCheDo == StringTable.BgV() || cboItemCheDo == StringTable.bmm() || cboItemCheDo == StringTable.bmN() || cboItemCheDo == StringTable.bmn() || cboItemCheDo == StringTable.bmO() || cboItemCheDo == StringTable.bmo() || cboItemCheDo == StringTable.bmP();
		// isSecondGroup covers six non-weapon selections; anything in neither group uses the third
		// ingot family in steps 2 and 3.
		bool isSecondGroup = !isWeapon && (cboItemCheDo == StringTable.bmj() || cboItemCheDo == StringTable.bmk() || cboItemCheDo == StringTable.bml() || cboItemCheDo == StringTable.bmK() || cboItemCheDo == StringTable.bmL() || cboItemCheDo == StringTable.bmM());
		// Step 2: make sure at least ten ingots of the group's family are in slots 30..59.
		if (Myself.QuestStep == 2)
		{
			int ingotCount = 0;
			// The ingot shop defaults to NPC 4 tab 2; some SubVersions change the NPC, the tab or
			// both.
			int shopNpc = 4;
			int shopTab = 2;
			if (Target.SubVersion == 1)
			{
				shopTab = 1;
			}
			else if (Target.SubVersion == 8)
			{
				shopNpc = 2;
				shopTab = 5;
			}
			else if (Target.SubVersion == 9)
			{
				shopNpc = 2;
				shopTab = 7;
			}
			else if (Target.SubVersion == 11 || Target.SubVersion == 13)
			{
				shopTab = 1;
			}
			else if (Target.SubVersion == 14)
			{
				shopTab = 3;
			}
			else if (Target.SubVersion == 15)
			{
				shopNpc = 1;
				shopTab = 1;
			}
			int buySlot;
			int ingotId;
			// Each group has a default buy slot and ingot ID, which the SubVersion branches
			// override.
			if (isWeapon)
			{
				// A weapon run with a stat threshold set shows a warning lasting 300000 ms but
				// still continues.
				if (Settings.numCheDoChiSo > 0)
				{
					GameHelper.ShowAccountMessage(SydeDex.frmMain.langCheVuKhiWarning, SydeDex.frmMain.langWaringSetup, this, 300000);
				}
				buySlot = 2;
				ingotId = 20500004;
				// On SubVersions 1, 11 and 15 a message is logged and the defaults above are kept.
				if (Target.SubVersion == 1)
				{
					GameHelper.Log(SydeDex.frmMain.langNotFoundTinhThiet, this);
				}
				else if (Target.SubVersion == 2)
				{
					buySlot = 1;
					ingotId = 20500005;
				}
				else if (Target.SubVersion == 8)
				{
					buySlot = 9;
				}
				else if (Target.SubVersion == 9)
				{
					buySlot = 1;
				}
				else if (Target.SubVersion == 10)
				{
					buySlot = 3;
					ingotId = 20500005;
				}
				else if (Target.SubVersion == 11 || Target.SubVersion == 15)
				{
					GameHelper.Log(SydeDex.frmMain.langNotFoundTinhThiet, this);
				}
				else if (Target.SubVersion == 13)
				{
					buySlot = 7;
					ingotId = 20500006;
				}
				else if (Target.SubVersion == 14)
				{
					buySlot = 1;
					ingotId = 20500008;
				}
				else if (Target.SubVersion == 16 || Target.SubVersion == 18)
				{
					buySlot = 14;
					ingotId = 20500005;
				}
			}
			else if (isSecondGroup)
			{
				buySlot = 0;
				ingotId = 20502004;
				if (Target.SubVersion == 1)
				{
					buySlot = 2;
				}
				else if (Target.SubVersion == 2)
				{
					buySlot = 3;
					ingotId = 20502005;
				}
				else if (Target.SubVersion == 8)
				{
					buySlot = 11;
				}
				else if (Target.SubVersion == 9)
				{
					buySlot = 5;
				}
				else if (Target.SubVersion == 10)
				{
					buySlot = 5;
					ingotId = 20502005;
				}
				else if (Target.SubVersion == 11)
				{
					buySlot = 11;
					ingotId = 20502003;
				}
				else if (Target.SubVersion == 13)
				{
					buySlot = 9;
					ingotId = 20502006;
				}
				else if (Target.SubVersion == 14)
				{
					buySlot = 3;
					ingotId = 20502003;
				}
				else if (Target.SubVersion == 15)
				{
					buySlot = 25;
					ingotId = 20502004;
				}
				else if (Target.SubVersion == 16 || Target.SubVersion == 18)
				{
					buySlot = 18;
					ingotId = 20502005;
				}
			}
			else
			{
				buySlot = 1;
				ingotId = 20501004;
				if (Target.SubVersion == 1)
				{
					buySlot = 3;
				}
				else if (Target.SubVersion == 2)
				{
					buySlot = 2;
					ingotId = 20501005;
				}
				else if (Target.SubVersion == 8)
				{
					buySlot = 10;
				}
				else if (Target.SubVersion == 9)
				{
					buySlot = 3;
				}
				else if (Target.SubVersion == 10)
				{
					buySlot = 4;
					ingotId = 20501005;
				}
				else if (Target.SubVersion == 11)
				{
					buySlot = 10;
					ingotId = 20501003;
				}
				else if (Target.SubVersion == 13)
				{
					buySlot = 8;
					ingotId = 20501006;
				}
				else if (Target.SubVersion == 14)
				{
					buySlot = 2;
					ingotId = 20501003;
				}
				else if (Target.SubVersion == 15)
				{
					buySlot = 29;
					ingotId = 20501004;
				}
				else if (Target.SubVersion == 16 || Target.SubVersion == 18)
				{
					buySlot = 16;
					ingotId = 20501005;
				}
			}
			for (int i = 30; i < 60; i++)
			{
				Native.InventoryItem item = MyInventory.AllItems[i];
				// Any ID from ingotId - 1 to ingotId + 4 counts, so 20500004 accepts
				// 20500003..20500008; 20502009 is always left out.
				if (item.ItemID >= ingotId - 1 && item.ItemID <= ingotId + 4 && item.ItemID != 20502009)
				{
					ingotCount += item.ItemCount;
				}
			}
			if (ingotCount >= 10)
			{
				Myself.QuestStep++;
			}
			else
			{
				if (Target.SubVersion == 0)
				{
					GameHelper.ShowAccountMessage(SydeDex.frmMain.langNotSupportCrafting, SydeDex.frmMain.langWaringSetup, this, 10000);
					return;
				}
				// On SubVersion 4 ingots come from ExchangeGoldTicket(3) instead of the shop.
				if (Target.SubVersion == 4 && mode == 2)
				{
					this.ExchangeGoldTicket(3);
				}
				else
				{
					if (shopTab >= 0)
					{
						this.OpenShopKnb(shopNpc, shopTab);
					}
					int missing = buyAmount - ingotCount;
					for (int j = 0; j <= missing; j++)
					{
						this.BuyItemKnb(buySlot, Myself.MapID);
						Thread.Sleep(100);
					}
				}
			}
		}
		// Step 3: open the synthesis and bag windows and place the first matching ingot from slots
		// 30..59.
		if (Myself.QuestStep == 3)
		{
			int synthTab;
			int ingotId;
			if (isWeapon)
			{
				// Weapon crafting needs the skill with ID 46 in skill slot 3; without it the bot
				// stops crafting and turns its AI off.
				if (MySkills.AllSkills[3].ID != 46)
				{
					GameHelper.ShowAccountMessage(SydeDex.frmMain.langDatTinhLuyen, SydeDex.frmMain.langSkillPlacement, this, 5000);
					Myself.IsCheDo = false;
					IsAIEnabled = false;
					return;
				}
				synthTab = 3;
				ingotId = 20500004;
				if (Target.SubVersion == 2 || Target.SubVersion == 16 || Target.SubVersion == 18)
				{
					ingotId = 20500005;
				}
				if (Target.SubVersion == 14)
				{
					ingotId = 20500008;
				}
			}
			else if (isSecondGroup)
			{
				synthTab = 1;
				ingotId = 20502004;
				if (Target.SubVersion == 2 || Target.SubVersion == 16 || Target.SubVersion == 18)
				{
					ingotId = 20502005;
				}
				if (Target.SubVersion == 11 || Target.SubVersion == 14)
				{
					ingotId = 20502003;
				}
			}
			else
			{
				synthTab = 2;
				ingotId = 20501004;
				if (Target.SubVersion == 2 || Target.SubVersion == 16 || Target.SubVersion == 18)
				{
					ingotId = 20501005;
				}
				if (Target.SubVersion == 11 || Target.SubVersion == 14)
				{
					ingotId = 20501003;
				}
			}
			// The windows are reopened only when their counters show them closed, except on
			// SubVersions 11 and 15, which always reopen them.
			if (Myself.SynthesizeShow <= 0 || Target.SubVersion == 11 || Target.SubVersion == 15)
			{
				this.ConfirmBox11(synthTab);
			}
			if (Myself.InventoryShow <= 0 || Target.SubVersion == 11 || Target.SubVersion == 15)
			{
				this.ConfirmBox12();
				Thread.Sleep(500);
			}
			if (Myself.InventoryShow == 1 || Target.SubVersion == 11 || Target.SubVersion == 15)
			{
				this.ConfirmBox10(1);
				Thread.Sleep(300);
				for (int i = 30; i < 60; i++)
				{
					Native.InventoryItem item = MyInventory.AllItems[i];
					if (item.ItemID >= ingotId - 1 && item.ItemID <= ingotId + 4 && item.ItemID != 20502009)
					{
						// Slots 30..59 form a six-row grid five columns wide: slot 37 gives row 7
						// - 5 = 2 and column 37 - 30 - 5 + 1 = 3.
						int row = i / 5 - 5;
						int column = i - 30 - (row - 1) * 5 + 1;
						this.ConfirmBox8(row, column);
						this.ResetMountState();
						Thread.Sleep(500);
						// Only the first matching ingot is placed; if none is found, QuestStep
						// stays at 3 and the next call tries again.
						Myself.QuestStep++;
						break;
					}
				}
			}
		}
		// Step 4 waits while ActionStatus is 8, then confirms the synthesis.
		if (Myself.QuestStep == 4 && Myself.ActionStatus != 8)
		{
			this.ConfirmBox7();
			// One event string advances to step 5, two others send the loop back to buy materials
			// or ingots; any other value leaves step 4 to be retried.
			if (Myself.EventString == StringTable.bbz())
			{
				this.ResetEventState();
				Myself.QuestStep++;
			}
			if (Myself.EventString == StringTable.bCD())
			{
				this.ResetEventState();
				Myself.QuestStep = 1;
			}
			if (Myself.EventString == StringTable.bCE())
			{
				this.ResetEventState();
				Myself.QuestStep = 2;
			}
		}
		// Step 5: score every crafted item in the bag, keep the good ones and sell or remove the
		// rest.
		if (Myself.QuestStep == 5)
		{
			this.UseInventoryItems(0);
			Thread.Sleep(500);
			List<int> goodSlots = new List<int>();
			List<int> badSlots = new List<int>();
			bool foundNewGood = false;
			// Normally only slots 0..29 are checked; on SubVersion 4 the whole bag is.
			for (int i = 0; i < (Target.SubVersion == 4 && mode == 2 ? MyInventory.AllItems.Length : 30); i++)
			{
				Native.InventoryItem item = MyInventory.AllItems[i];
				if (item.ItemID <= 0 || !this.MatchesCompilingLanguage(item.ItemType))
				{
					continue;
				}
				// Items with an unknown source, or whose saved code no longer matches their ID,
				// get a detail request first, so their source, stars and lines can be read.
				if (item.ItemSource == BotBase.ItemSourceKind.不明 || item.SavedCode != item.ItemID)
				{
					this.ShowInventoryDetail(i);
					Thread.Sleep(50);
				}
				if (item.ItemSource != BotBase.ItemSourceKind.Đồ_Chế)
				{
					continue;
				}
				// A score of at least 2 means keep: 1 for meeting the star and line minimums, then
				// either 1 more when no stat threshold is set or points from qualifying line
				// values.
				int score = 0;
				if (item.ItemStars >= Settings.numCheDoSao && item.Lines >= Settings.numCheDoDong)
				{
					score++;
				}
				if (score == 1)
				{
					if (Settings.numCheDoChiSo == 0)
					{
						score++;
					}
					else if (item.LineValueArray.Count > 0)
					{
						for (int j = 0; j < item.LineValueArray.Count; j++)
						{
							int lineValue = item.LineValueArray[j];
							// A line value counts only if it is at least 70 and at least the
							// threshold. Example outside SubVersions 4 and 5: 100 adds 2 and 120
							// adds 1. On 4 and 5 only values up to 107 count, adding 1 each.
							if (lineValue >= 70 && lineValue >= Settings.numCheDoChiSo)
							{
								if (lineValue <= 107)
								{
									score++;
								}
								if (Target.SubVersion != 4 && Target.SubVersion != 5 && lineValue <= 130)
								{
									score++;
								}
							}
						}
					}
				}
				// Good items are kept even when seen before, but only new GUIDs enter
				// itemXinArrayGlobal, which is the running total checked against numCheDoAmount.
				if (score >= 2)
				{
					goodSlots.Add(i);
					bool alreadyCounted = false;
					for (int k = 0; k < Myself.itemXinArrayGlobal.Count; k++)
					{
						if (item.ItemGUID2 == Myself.itemXinArrayGlobal[k])
						{
							alreadyCounted = true;
							break;
						}
					}
					if (!alreadyCounted)
					{
						Myself.itemXinArrayGlobal.Add(item.ItemGUID2);
						foundNewGood = true;
					}
				}
				else if (score < 2)
				{
					// Poor items are queued for sale only if their GUID was never recorded as
					// good, so a kept item is never sold.
					bool alreadyCounted = false;
					for (int l = 0; l < Myself.itemXinArrayGlobal.Count; l++)
					{
						if (item.ItemGUID2 == Myself.itemXinArrayGlobal[l])
						{
							alreadyCounted = true;
							break;
						}
					}
					if (!alreadyCounted)
					{
						badSlots.Add(i);
					}
				}
			}
			if (foundNewGood)
			{
				GameHelper.Log(SydeDex.frmMain.langCheXTheoYeuCau, this, Myself.itemXinArrayGlobal.Count);
			}
			bool moveAway = false;
			int minGood = 1;
			// SubVersion 4 keeps items only once 50 good ones have piled up; other versions handle
			// every good item at once.
			if (Target.SubVersion == 4 && mode == 2)
			{
				minGood = 50;
			}
			if (goodSlots.Count >= minGood)
			{
				moveAway = true;
				// craftX is checked because the keep step walks back to the craft spot before
				// talking to the NPC.
				if (craftX > 0 && GameHelper.MyDistance(Myself.PosX, Myself.PosY, craftX, craftY) > 1.0)
				{
					this.MoveToIfReady(craftX, craftY);
					Thread.Sleep(1500);
				}
				// Opens the craft NPC, selects its option 7, then confirms box 10 with 0 before
				// placing each item by row and column.
				this.SendTalkNpc(0, 0, craftNpcId, false, false);
				Thread.Sleep(500);
				this.SendTalkNpc(7, -1, craftNpcId, false, false);
				Thread.Sleep(700);
				this.ConfirmBox10(0);
				Thread.Sleep(350);
				int count = goodSlots.Count;
				for (int m = 0; m < count; m++)
				{
					int slot = goodSlots[m];
					// Maps a bag slot to a 1-based row and column, five columns wide. Slot 7 gives
					// row 2, column 3.
					int row = slot / 5 + 1;
					int column = slot - (row - 1) * 5 + 1;
					this.ConfirmBox8(row, column);
					int delay = 350;
					if (Target.SubVersion == 4 || Target.SubVersion == 5 || Target.SubVersion == 12)
					{
						delay = 2500;
					}
					Thread.Sleep(delay);
					// On this event string the item is retried: actionFlag counts failures up to
					// 3, then the loop ends. m steps back one slot, so m = 3 retries index 2, and
					// m 0..2 restart at 0.
					if (Myself.EventString == StringTable.bCB())
					{
						Myself.actionFlag++;
						this.ResetEventState();
						if (Myself.actionFlag >= 3)
						{
							Myself.actionCounter++;
							Myself.actionFlag = 0;
							break;
						}
						if (Myself.actionFlag <= 2)
						{
							this.ConfirmBox9(Myself.actionFlag + 1);
							Thread.Sleep(350);
						}
						m -= 2;
						if (m <= 0)
						{
							m = -1;
						}
					}
				}
				this.SendTalkNpc(0, 0, craftNpcId, false, false);
			}
			// Selling clears moveAway, so the final walk below happens only when good items were
			// kept and none were sold.
			if (badSlots.Count > 0)
			{
				moveAway = false;
				if (GameHelper.MyDistance(Myself.PosX, Myself.PosY, sellX, sellY) > 1.0)
				{
					this.MoveToIfReady(sellX, sellY);
					Thread.Sleep(1500);
				}
				for (int n = 0; n < badSlots.Count; n++)
				{
					int slot = badSlots[n];
					// On SubVersions 1 and 2 poor items are only removed, never sold to the NPC.
					if (Target.SubVersion == 1 || Target.SubVersion == 2)
					{
						this.RemoveInventoryItem(slot);
						continue;
					}
					// The sell NPC dialog is opened once, before the first sale, and reused for
					// the rest.
					if (n == 0)
					{
						this.SendTalkNpc(0, 0, sellNpcId, false, false);
						Thread.Sleep(300);
						this.ConfirmBox10(0);
					}
					this.NpcSellItem(slot, sellNpcId, Myself.MapID);
					Thread.Sleep(350);
					this.RemoveInventoryItem(slot);
				}
				this.ConfirmBoxCustom(23, -1);
			}
			// The craft NPC dialog is closed and the character steps to the sell spot.
			if (moveAway)
			{
				this.SendTalkNpc(0, 0, craftNpcId, false, false);
				this.MoveToIfReady(sellX, sellY);
				Thread.Sleep(1000);
			}
			// Crafting finishes once the count of kept GUIDs reaches numCheDoAmount; actionFlag is
			// cleared so the next pass starts fresh.
			if (Myself.itemXinArrayGlobal.Count >= Settings.numCheDoAmount)
			{
				Myself.NhiemVuFinish = true;
			}
			Myself.actionFlag = 0;
			Myself.QuestStep++;
		}
		// Step 6: restart the cycle or run the finishing action.
		if (Myself.QuestStep != 6)
		{
			return;
		}
		// Not finished yet: event state is cleared and the next call starts again at step 0.
		if (!Myself.NhiemVuFinish)
		{
			this.ResetEventState();
			Myself.QuestStep = 0;
			return;
		}
		// Finished: crafting and AI are switched off before the finishing action in cboCheDoXong
		// is chosen.
		Myself.IsCheDo = false;
		IsAIEnabled = false;
		if (Settings.cboCheDoXong.Contains(StringTable.bmp()) || Settings.cboCheDoXong.Contains(StringTable.BCm()))
		{
			GameHelper.Log(SydeDex.frmMain.langIdleCrafting, this);
			return;
		}
		if (Settings.cboCheDoXong.Contains(StringTable.bmQ()) || Settings.cboCheDoXong.Contains(StringTable.bmq()))
		{
			GameHelper.Log(SydeDex.frmMain.langIdleCrafting, this);
			GameHelper.ShowAccountMessage(SydeDex.frmMain.langCraftFinished, SydeDex.frmMain.langCraftFinished2, this, 10000);
			// Playing the sound may throw; any exception is ignored so the finish message still
			// stands.
			try
			{
				new SoundPlayer(StringTable.bMr()).Play();
			}
			catch (Exception)
			{
			}
		}
		else
		{
			if (Settings.cboCheDoXong.Contains(StringTable.bmR()) || Settings.cboCheDoXong.Contains(StringTable.bmr()))
			{
				GameHelper.Log(SydeDex.frmMain.langCraftFinishedOutGame, this);
				this.LogOut();
				return;
			}
			if (Settings.cboCheDoXong.Contains(StringTable.bmS()) || Settings.cboCheDoXong.Contains(StringTable.bms()))
			{
				GameHelper.Log(SydeDex.frmMain.langCraftFinishedShutdown, this);
				// The last option logs a message and starts an external process with two strings
				// from StringTable.
				Process.Start(StringTable.Bev(), StringTable.BeW());
			}
		}
	}
}

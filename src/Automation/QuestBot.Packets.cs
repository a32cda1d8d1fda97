using System;
using System.Collections.Generic;
using System.Threading;
using App;
using Native;
using SydeDex;

namespace Automation
{
	public partial class QuestBot : BotBase
	{
		/// <summary>
		/// The account's reader thread, beside its AIThread (see MemoryReader.AttachClient).
		/// </summary>
		public Thread PacketThread;

		/// <summary>
		/// The captcha image that the login server sent, as its bytes (MemoryReader.LoadCaptchaImage).
		/// </summary>
		public byte[] CaptchaImage;

		/// <summary>
		/// The item ids of the NPC shop that was last opened (MemoryReader.ParseNpcShop).
		/// </summary>
		public List<int> NpcShopItems = new List<int>();

		/// <summary>
		/// A game login is in game once its reply set status 100 and the loading wait after it
		/// (InGameFinishLoadingStamp) has passed.
		/// </summary>
		public void CheckGameLoginDone()
		{
			if (this.MyFlag.InGameStatus == 100 && this.GetElapsedMillis() >= this.MyFlag.InGameFinishLoadingStamp)
			{
				this.MyFlag.IsInGame = true;
			}
		}

		/// <summary>
		/// 0 outside a party, 2 for the party's leader (its first member), 1 for another member.
		/// </summary>
		public int GetPartyRole()
		{
			if (MyParty.AllMembers.Count == 0)
			{
				return 0;
			}
			return MyParty.AllMembers[0].DatabaseID == Myself.DatabaseID ? 2 : 1;
		}
	}
}

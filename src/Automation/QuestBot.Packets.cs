using System;
using System.Collections.Generic;
using App;
using Native;
using SydeDex;

namespace Automation
{
	public partial class QuestBot : BotBase
	{
		public int GetPartyRole()
		{
			throw new NotImplementedException("Packets and game-account logins");
		}
	}
}

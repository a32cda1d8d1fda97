using System;
using App;

namespace Automation
{
	public partial class QuestBot : BotBase
	{
		/// <summary>
		/// One tick of the account's automation: runs the routines that the account's mode and
		/// task flags select. The AI thread calls it while IsAIEnabled.
		/// </summary>
		public void RunSelectedRoutines()
		{
			throw new NotImplementedException("Automation routines");
		}
	}
}

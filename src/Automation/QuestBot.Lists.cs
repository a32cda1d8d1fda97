using System;
using System.Collections.Generic;
using System.Linq;
using App;
using Native;
using SydeDex;

namespace Automation
{
	public partial class QuestBot : BotBase
	{
		public void OnActionLeftClicked(object listItemToUse, EventArgs e)
		{
			LogUseItems((NotifyingList<ItemToUse>)listItemToUse);
		}

		public void OnActionLeftRepeatClicked(object listItemToUse, EventArgs e)
		{
			LogUseItems((NotifyingList<ItemToUse>)listItemToUse);
		}

		public void OnSkillListRefreshed(object skillIndexList, EventArgs e)
		{
			DropDisabledSkills((NotifyingList<SkillEntry>)skillIndexList);
		}

		public void OnSkillOneClicked(object skillIndexList, EventArgs e)
		{
			DropDisabledSkills((NotifyingList<SkillEntry>)skillIndexList);
		}

		public void OnSkillTwoRepeatClicked(object skillIndexList, EventArgs e)
		{
			DropDisabledSkills((NotifyingList<SkillEntry>)skillIndexList);
		}

		/// <summary>
		/// Casts still waiting in the buffer for skills that the list no longer enables are
		/// dropped, so a skill switched off is not cast afterwards.
		/// </summary>
		private void DropDisabledSkills(NotifyingList<SkillEntry> skills)
		{
			foreach (SkillEntry skill in skills)
			{
				if (!skill.IsEnabled)
				{
					MySkills.SkillBuffer.RemoveAll(b => b.SkillID == skill.SkillItem.ID);
				}
			}
		}

		/// <summary>
		/// Logs the account's use-item list as it now stands: each name with its delay in seconds.
		/// </summary>
		private void LogUseItems(NotifyingList<ItemToUse> items)
		{
			GameHelper.Log(string.Join(", ", items.Select(item => item.Name + " " + item.DelaySeconds)), this);
		}
	}
}

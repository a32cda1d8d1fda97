using System;
using System.Collections.Generic;
using App;
using Native;
using SydeDex;

namespace Automation
{
	public partial class QuestBot : BotBase
	{
		public void OnActionLeftClicked(object listItemToUse, EventArgs arg1)
		{
			throw new NotImplementedException("Main window and its forms");
		}

		public void OnActionLeftRepeatClicked(object listItemToUse, EventArgs arg1)
		{
			throw new NotImplementedException("Main window and its forms");
		}

		public void OnSkillListRefreshed(object skillIndexList, EventArgs arg1)
		{
			throw new NotImplementedException("Main window and its forms");
		}

		public void OnSkillOneClicked(object skillIndexList, EventArgs arg1)
		{
			throw new NotImplementedException("Main window and its forms");
		}

		public void OnSkillTwoRepeatClicked(object skillIndexList, EventArgs arg1)
		{
			throw new NotImplementedException("Main window and its forms");
		}
	}
}

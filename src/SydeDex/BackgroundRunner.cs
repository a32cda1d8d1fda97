using System;

namespace SydeDex
{
	public class BackgroundRunner
	{
		public static BackgroundRunner Instance = new BackgroundRunner();

		public void OpenHotKeyForm()
		{
			throw new NotImplementedException("Main window and its forms");
		}
	}
}

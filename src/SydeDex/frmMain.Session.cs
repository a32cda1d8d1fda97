using System;
using System.Windows.Forms;
using App;
using Automation;

namespace SydeDex
{
	public partial class frmMain : Form
	{
		/// <summary>
		/// Keeps the licence session going while the window is open, and ends it when the window closes.
		/// </summary>
		private void StartSessionTimer()
		{
		}

		public void CalculateQuestCost(ref int periodOfTimeScan, ref TimeSpan timeSpan, string arg2)
		{
			throw new NotImplementedException("Licence server and session");
		}

		public int ClampToRemainingTime(int arg0, out bool flag, string arg2, int arg3, bool b)
		{
			throw new NotImplementedException("Licence server and session");
		}

		public void ExitSilentlyFromStub()
		{
			throw new NotImplementedException("Licence server and session");
		}

		public void RefreshUISafe()
		{
			throw new NotImplementedException("Licence server and session");
		}

		public void ShowBuyHourPrompt()
		{
			throw new NotImplementedException("Licence server and session");
		}

		public void ShowBuyLicense(bool arg0)
		{
			throw new NotImplementedException("Licence server and session");
		}

		public void ShowBuyLicenseDialog(int arg0, int arg1, string item, bool arg3, bool datLichFlag)
		{
			throw new NotImplementedException("Licence server and session");
		}
	}
}

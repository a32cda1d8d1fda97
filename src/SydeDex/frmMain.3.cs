using System;
using System.Windows.Forms;
using App;
using Automation;

namespace SydeDex
{
	public partial class frmMain : Form
	{
		public static frmMain frmMainInstance;
		private bool isPopulatingUI;

		/// <summary>
		/// Shows the account list and the current account's settings in the controls.
		/// </summary>
		private void RefreshUI()
		{
			throw new NotImplementedException("Main window and its forms");
		}

		public frmMain()
		{
			this.InitializeComponent();
			this.SetupToolTips();
			this.StartSessionTimer();
			frmMainInstance = this;
		}

		public void BuySupplies(QuestBot auto)
		{
			throw new NotImplementedException("Main window and its forms");
		}

		public bool ClearPhuBanFlags(QuestBot h)
		{
			throw new NotImplementedException("Main window and its forms");
		}

		public static string ConvertIndexToNonIndex(string text)
		{
			throw new NotImplementedException("Main window and its forms");
		}

		public void RefreshUseItemList()
		{
			throw new NotImplementedException("Main window and its forms");
		}

		public void SwitchMode(int arg0)
		{
			throw new NotImplementedException("Main window and its forms");
		}
	}
}

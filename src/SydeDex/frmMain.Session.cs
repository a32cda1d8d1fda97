using System;
using System.Collections.Generic;
using System.Windows.Forms;
using App;
using Automation;
using Newtonsoft.Json.Linq;
using SydeDex.Licensing;

namespace SydeDex
{
	public partial class frmMain : Form
	{
		private Timer sessionTimer;

		/// <summary>
		/// Keeps the licence session going while the window is open, and ends it when the window closes.
		/// </summary>
		private void StartSessionTimer()
		{
			this.sessionTimer = new Timer(this.components);
			this.sessionTimer.Interval = SessionManager.HeartbeatIntervalMs;
			this.sessionTimer.Tick += new EventHandler(this.OnSessionTimerTick);
			this.sessionTimer.Start();
			this.FormClosed += new FormClosedEventHandler(this.OnSessionFormClosed);
		}

		/// <summary>
		/// While a session is active: the heartbeat into ApplyHeartbeat, then the free-tier recheck
		/// and the PRO countdown.
		/// </summary>
		private void OnSessionTimerTick(object sender, EventArgs e)
		{
			this.sessionTimer.Interval = SessionManager.HeartbeatIntervalMs;
			CoreLaunchContext context = SessionManager.Context;
			if (!SessionManager.HasActiveSession || context == null)
			{
				return;
			}
			string error;
			JObject response = SessionManager.GetOrCreateApiClient().AuthenticateUser(context.SessionId, context.SessionToken, context.Hwid, out error);
			if (response != null)
			{
				SessionManager.ApplyHeartbeat(response);
			}
			else
			{
				GameHelper.Log(error, null);
			}
			SessionManager.RecheckFreeStatus();
			SessionManager.SyncRemainingTime();
		}

		private void OnSessionFormClosed(object sender, FormClosedEventArgs e)
		{
			this.sessionTimer.Stop();
			SessionManager.ClearSession();
		}

		/// <summary>
		/// Price per hour times the hours of the duration, counting a started hour as a whole one.
		/// </summary>
		public void CalculateQuestCost(ref int periodOfTimeScan, ref TimeSpan timeSpan, string arg2)
		{
			periodOfTimeScan = periodOfTimeScan * (int)Math.Ceiling(timeSpan.TotalHours);
		}

		/// <summary>
		/// Seconds for units of secondsPerUnit; with clampToPro, no more than the PRO time left
		/// (clamped then tells whether it was cut).
		/// </summary>
		public int ClampToRemainingTime(int units, out bool clamped, string arg2, int secondsPerUnit, bool clampToPro)
		{
			int seconds = units * secondsPerUnit;
			long remainingSec = SessionManager.GetRemainingProMs() / 1000;
			clamped = clampToPro && remainingSec > 0 && remainingSec < seconds;
			return clamped ? (int)remainingSec : seconds;
		}

		/// <summary>
		/// Closes the program without asking. With a window the exit is queued, so that the caller
		/// reports the end of the session before closing the window clears it.
		/// </summary>
		public void ExitSilentlyFromStub()
		{
			frmLogin.ForcefullyExit = true;
			this.sessionTimer.Stop();
			if (this.IsHandleCreated)
			{
				this.BeginInvoke(new MethodInvoker(delegate { GameHelper.ExitProgram(false); }));
				return;
			}
			GameHelper.ExitProgram(false);
		}

		/// <summary>
		/// RefreshUI from any thread; a failure there does not reach the caller.
		/// </summary>
		public void RefreshUISafe()
		{
			try
			{
				if (this.InvokeRequired)
				{
					this.BeginInvoke(new MethodInvoker(this.RefreshUISafe));
					return;
				}
				this.RefreshUI();
			}
			catch
			{
			}
		}

		/// <summary>
		/// A balloon on the main window, from any thread.
		/// </summary>
		public void ShowNotice(string title, string text, int durationMs)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new MethodInvoker(delegate { this.ShowNotice(title, text, durationMs); }));
				return;
			}
			this.notifyIcon.ShowBalloonTip(durationMs, title, text, ToolTipIcon.Info);
		}

		/// <summary>
		/// Offers one hour.
		/// </summary>
		public void ShowBuyHourPrompt()
		{
			this.RequestPurchase("hour", 1);
		}

		/// <summary>
		/// Offers the first package of the price list.
		/// </summary>
		public void ShowBuyLicense(bool arg0)
		{
			List<PackageEntry> prices = frmLogin.GAuto.Settings.Account.BangGia;
			this.RequestPurchase(prices.Count > 0 ? prices[0].Key : "", 1);
		}

		/// <summary>
		/// Offers units of the licence kind item.
		/// </summary>
		public void ShowBuyLicenseDialog(int units, int arg1, string item, bool arg3, bool datLichFlag)
		{
			this.RequestPurchase(item, units);
		}

		/// <summary>
		/// Asks the user whether to buy units of item, and on Yes asks the licence server for the
		/// purchase. A refusal is told and changes nothing; a grant brings the licences
		/// ("features") and the session's new state (as a heartbeat does).
		/// </summary>
		private void RequestPurchase(string item, int units)
		{
			if (MessageBox.Show(this, item + " x " + units + "?", Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
			{
				return;
			}
			CoreLaunchContext context = SessionManager.Context;
			string error;
			JObject response = SessionManager.GetOrCreateApiClient().Purchase(context?.SessionId, context?.SessionToken, context?.Hwid, item, units, out error);
			if (response == null)
			{
				GameHelper.ShowAccountMessage(error, Application.ProductName, null, 5000);
				return;
			}
			if (response["features"] != null)
			{
				frmLogin.GAuto.Settings.Account.MyLicense.ListTinhNang = response["features"].ToObject<List<LicenseFeature>>();
			}
			SessionManager.ApplyHeartbeat(response);
		}
	}
}

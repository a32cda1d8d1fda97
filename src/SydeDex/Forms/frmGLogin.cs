using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using App;
using App.Core;
using Automation;

namespace SydeDex.Forms
{
	/// <summary>
	/// The game-account profiles: the window adds one (username, password, server, publisher) to
	/// the profile list, and the matching thread logs queued and marked profiles in, each in a
	/// client of its own.
	/// </summary>
	public class frmGLogin : Form
	{
		public static Thread MatchingThread;
		/// <summary>
		/// Profiles waiting for a client, oldest first, each with the account to log in (-1: a new
		/// client).
		/// </summary>
		public static readonly List<KeyValuePair<LoginProfile, int>> LoginQueue = new List<KeyValuePair<LoginProfile, int>>();

		public TextBox txtUsername = new TextBox { Name = "txtUsername" };
		public TextBox txtPassword = new TextBox { Name = "txtPassword", PasswordChar = '*' };
		public TextBox txtServer = new TextBox { Name = "txtServer" };
		public TextBox txtPublisher = new TextBox { Name = "txtPublisher" };
		public Button btnAdd = new Button { Name = "btnAdd", Text = "btnAdd" };

		public frmGLogin()
		{
			FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
			panel.Controls.AddRange(new Control[] { txtUsername, txtPassword, txtServer, txtPublisher, btnAdd });
			this.Controls.Add(panel);
			this.Name = "frmGLogin";
			this.Text = "frmGLogin";
			this.btnAdd.Click += this.AddProfileClick;
			// ShowProfileForm makes a new window once this one is closed.
			this.FormClosed += (s, e) => frmLogin.formProfile = null;
		}

		private void AddProfileClick(object sender, EventArgs e)
		{
			frmLogin.GAuto.Settings.ListLoginProfile.Add(new LoginProfile
			{
				Username = txtUsername.Text.Trim(),
				Password = txtPassword.Text,
				Server = txtServer.Text.Trim(),
				NPH = txtPublisher.Text.Trim()
			});
		}

		/// <summary>
		/// Queues a profile for the matching thread and counts it as queued (NeedHandle).
		/// </summary>
		public static void QueueLogin(LoginProfile profile, int accountIndex)
		{
			lock (LoginQueue)
			{
				profile.NeedHandle = true;
				LoginQueue.Add(new KeyValuePair<LoginProfile, int>(profile, accountIndex));
			}
		}

		public static void StartMatchingThread()
		{
			MatchingThread = new Thread(() =>
			{
				while (!MemoryReader.Exiting)
				{
					MatchProfiles();
					Thread.Sleep(500);
				}
			});
			MatchingThread.IsBackground = true;
			MatchingThread.Start();
		}

		/// <summary>
		/// One pass of the matching thread: the queued profiles, then those marked NeedHandle, not
		/// yet handled, are each bound to an account (a new one while the licence's account cap
		/// allows) and logged in on its client, while fewer than optLoginCungLuc (at least 1)
		/// accounts still wait for their game login reply (InGameStatus 3). The binding is done
		/// outside the queue's lock: a new account's row is drawn on the window's thread, which
		/// may be queuing a login.
		/// </summary>
		public static void MatchProfiles()
		{
			List<QuestBot> accounts = frmLogin.GAuto.AllAutoAccounts;
			int free = Math.Max(1, frmLogin.GAuto.Settings.optLoginCungLuc) - accounts.FindAll(a => a.AutoProfile != null && a.MyFlag.NeedAutoLogin && a.MyFlag.InGameStatus == 3).Count;
			List<KeyValuePair<LoginProfile, int>> taken = new List<KeyValuePair<LoginProfile, int>>();
			lock (LoginQueue)
			{
				foreach (LoginProfile profile in frmLogin.GAuto.Settings.ListLoginProfile.ToArray())
				{
					if (profile.NeedHandle && !profile.IsHandled && !LoginQueue.Exists(q => q.Key == profile))
					{
						LoginQueue.Add(new KeyValuePair<LoginProfile, int>(profile, -1));
					}
				}
				while (taken.Count < free && LoginQueue.Count > 0)
				{
					if (!LoginQueue[0].Key.IsHandled)
					{
						taken.Add(LoginQueue[0]);
					}
					LoginQueue.RemoveAt(0);
				}
			}
			foreach (KeyValuePair<LoginProfile, int> next in taken)
			{
				QuestBot account = next.Value >= 0 && next.Value < accounts.Count ? accounts[next.Value] : frmMain.LaunchAccount();
				if (account == null)
				{
					// Past the licence's account cap: the profile is no longer queued.
					next.Key.NeedHandle = false;
					continue;
				}
				account.AutoProfile = next.Key;
				account.MyFlag.NeedAutoLogin = true;
				account.MyFlag.InGameStatus = 3;
				next.Key.IsHandled = true;
				account.SendGameLogin(next.Key);
			}
		}
	}
}

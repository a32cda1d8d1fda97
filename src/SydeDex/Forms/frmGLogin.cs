using System;
using System.Threading;
using System.Windows.Forms;
using App;

namespace SydeDex.Forms
{
	public class frmGLogin : Form
	{
		public static Thread MatchingThread;

		public static void QueueLogin(LoginProfile profile, int accountIndex)
		{
			throw new NotImplementedException("Packets and game-account logins");
		}

		public static void StartMatchingThread()
		{
			throw new NotImplementedException("Packets and game-account logins");
		}
	}
}

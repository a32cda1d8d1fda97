using System.Windows.Forms;

namespace SydeDex
{
	public class frmThongBao_FW : Form
	{
		/// <summary>
		/// Why the program is ending: 1 when the licence server blocked the account.
		/// </summary>
		public static int ExitAuto;
	}
}

using System.Windows.Forms;

namespace SydeDex.Forms
{
	/// <summary>
	/// A window that the main window keeps and shows again: closing it only hides it.
	/// </summary>
	public class ReusedForm : Form
	{
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				this.Hide();
			}
			base.OnFormClosing(e);
		}
	}
}

using System.Diagnostics;
using App;
using SydeDex;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SydeDex.Tests
{
    /// <summary>
    /// The global state that Program.Main sets before the window opens.
    /// </summary>
    public static class TestSetup
    {
        public static void StartProgramState()
        {
            if (!frmLogin.GlobalTimer.IsRunning)
            {
                frmLogin.GlobalTimer.Start();
            }
            frmLogin.GAuto = new AutoController();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App;
using Newtonsoft.Json.Linq;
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

        /// <summary>
        /// A login that the licence server granted, on the free tier with room for maxAccounts accounts.
        /// </summary>
        public static void StartFreeSession(int maxAccounts)
        {
            SessionManager.ApplyLoginResponse(new JObject { ["ok"] = true, ["username"] = "u1", ["session_id"] = "s1", ["session_token"] = "t1", ["free_policy"] = new JObject { ["MaxAccounts"] = maxAccounts, ["RecheckIntervalSec"] = 3600 } }, "hw1");
        }

        /// <summary>
        /// Runs act, giving each message box that it shows the answer; returns the boxes' texts.
        /// </summary>
        public static List<string> Answering(DialogResult answer, Action act)
        {
            List<string> texts = new List<string>();
            // Quit messages that earlier tests' exits left queued here would end the boxes at once;
            // each pass of DoEvents takes one.
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
            }
            using (System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                answerer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(x => x.GetType().Name.Contains("MessageBox")).ToArray())
                    {
                        texts.Add(string.Join(" ", box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Select(f => f.GetValue(box)).OfType<string>()));
                        box.DialogResult = answer;
                    }
                };
                answerer.Start();
                act();
            }
            return texts;
        }
    }
}

using System;
using System.Threading;
using Automation;
using Native;
using SydeDex;

namespace App.Core
{
    public partial class MemoryReader
    {
        public static bool Exiting;

        /// <summary>
        /// Makes an account of a running client: a QuestBot bound to it, added to the account
        /// list with its AI thread started and its row shown. Returns the new account.
        /// </summary>
        public static QuestBot AttachClient(Native.GameClient client)
        {
            QuestBot account = new QuestBot();
            account.Target.ProcessID = client.ProcessId;
            account.Target.VersionNum = client.VersionNum;
            account.Target.SubVersion = client.SubVersion;
            frmLogin.GAuto.AllAutoAccounts.Add(account);
            StartAIThread(account);
            RefreshAccountRows();
            return account;
        }

        private static void StartAIThread(QuestBot account)
        {
            account.Settings.AIWhileLoop = true;
            account.AIThread = new Thread(() => RunAIThread(account));
            account.AIThread.IsBackground = true;
            account.AIThread.Start();
        }

        /// <summary>
        /// The account's AI thread: reads what its client received, then runs its routines.
        /// </summary>
        private static void RunAIThread(QuestBot account)
        {
            while (account.Settings.AIWhileLoop && !Exiting)
            {
                GameClient client = GameClient.Find(account.Target.ProcessID);
                if (client != null)
                {
                    lock (client.Ring)
                    {
                        Array.Copy(client.Ring, account.Target._RingRef, client.Ring.Length);
                        account.Myself.PacketWriteIndex = client.WriteIndex;
                    }
                }
                ParseIncomingPackets(account);
                account.CheckGameLoginDone();
                if (account.IsAIEnabled)
                {
                    try
                    {
                        account.RunSelectedRoutines();
                    }
                    catch (Exception ex)
                    {
                        GameHelper.A(ex.Message, account, new object[0]);
                    }
                }
                Thread.Sleep(20);
            }
        }

        private static void RefreshAccountRows()
        {
            frmMain form = frmMain.frmMainInstance;
            if (form != null && !form.IsDisposed)
            {
                form.RefreshAccountList();
            }
        }

        /// <summary>
        /// Stops the thread of account i, then drops the account and its row (remove) or starts
        /// it again from an empty ring.
        /// </summary>
        public static void ResetAccount(int i, bool remove, bool arg2)
        {
            QuestBot account = frmLogin.GAuto.AllAutoAccounts[i];
            account.Settings.AIWhileLoop = false;
            if (account.AIThread != null)
            {
                account.AIThread.Join();
            }
            if (remove)
            {
                frmLogin.GAuto.AllAutoAccounts.RemoveAt(i);
                if (frmLogin.GAuto.CurrentAuto == account)
                {
                    frmLogin.GAuto.CurrentAuto = null;
                }
                RefreshAccountRows();
            }
            else
            {
                account.Myself.PacketReadIndex = 0;
                account.ResetRing();
                account.ResetPacket();
                account.ResetEventState();
                StartAIThread(account);
            }
        }

        /// <summary>
        /// The buffer is empty when everything the client wrote has been read.
        /// </summary>
        public static void UpdateBufferEmptyFlag(QuestBot w)
        {
            w.Target.bufferEmpty = w.Myself.PacketWriteIndex <= w.Myself.PacketReadIndex;
        }
    }
}

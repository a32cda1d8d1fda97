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
        /// list with its reader and AI threads started and its row shown. Returns the new account.
        /// </summary>
        public static QuestBot AttachClient(Native.GameClient client)
        {
            QuestBot account = new QuestBot();
            account.Target.ProcessID = client.ProcessId;
            account.Target.VersionNum = client.VersionNum;
            account.Target.SubVersion = client.SubVersion;
            frmLogin.GAuto.AllAutoAccounts.Add(account);
            StartThreads(account);
            RefreshAccountRows();
            return account;
        }

        private static void StartThreads(QuestBot account)
        {
            account.Settings.AIWhileLoop = true;
            account.PacketThread = StartThread(() => RunPacketThread(account));
            account.AIThread = StartThread(() => RunAIThread(account));
        }

        private static Thread StartThread(ThreadStart loop)
        {
            Thread thread = new Thread(loop);
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        /// <summary>
        /// The account's reader thread: copies what its client received and parses it, also while
        /// a routine waits on the AI thread.
        /// </summary>
        private static void RunPacketThread(QuestBot account)
        {
            while (account.Settings.AIWhileLoop && !Exiting)
            {
                GameClient client = GameClient.Find(account.Target.ProcessID);
                if (client != null)
                {
                    CopyClientRing(account, client);
                }
                ParseIncomingPackets(account);
                account.CheckGameLoginDone();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Copies the client's ring and write index into the account.
        /// </summary>
        public static void CopyClientRing(QuestBot account, GameClient client)
        {
            lock (client.Ring)
            {
                Array.Copy(client.Ring, account.Target._RingRef, client.Ring.Length);
                account.Myself.PacketWriteIndex = client.WriteIndex;
            }
        }

        /// <summary>
        /// The account's AI thread: runs its routines.
        /// </summary>
        private static void RunAIThread(QuestBot account)
        {
            while (account.Settings.AIWhileLoop && !Exiting)
            {
                if (account.IsAIEnabled)
                {
                    try
                    {
                        account.RunSelectedRoutines();
                    }
                    catch (Exception ex)
                    {
                        GameHelper.Log(ex.Message, account);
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
        /// Stops the threads of account i, then drops the account and its row (remove) or starts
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
            if (account.PacketThread != null)
            {
                account.PacketThread.Join();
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
                StartThreads(account);
            }
        }

        /// <summary>
        /// The buffer is empty when everything the client wrote has been read.
        /// </summary>
        public static void UpdateBufferEmptyFlag(QuestBot account)
        {
            account.Target.bufferEmpty = account.Myself.PacketWriteIndex <= account.Myself.PacketReadIndex;
        }
    }
}

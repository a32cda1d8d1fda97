using System;
using Automation;
using Native;

namespace App
{
    public static partial class GameHelper
    {
        /// <summary>
        /// Sends one action to the account's game client: its code and its arguments. Every
        /// action that the bot gives the game goes through here. An account whose client is gone
        /// sends nothing.
        /// </summary>
        public static void PostAction(QuestBot account, bool queued, int code, params object[] args)
        {
            GameClient client = account == null || account.Target == null ? null : GameClient.Find(account.Target.ProcessID);
            if (client != null && !client.HasExited)
            {
                client.Post(code, args);
            }
        }
    }
}

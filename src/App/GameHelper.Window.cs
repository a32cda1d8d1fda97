using System;
using System.Collections.Generic;
using Automation;
using SydeDex;

namespace App
{
    public static partial class GameHelper
    {
        public static bool HasCheDoAccess()
        {
            throw new NotImplementedException("Main window and its forms");
        }

        public static bool IsRemoteCheckActive()
        {
            throw new NotImplementedException("Main window and its forms");
        }

        public static void ShowAccountMessage(string langCheDoAdded, QuestBot auto, params object[] args)
        {
            A(langCheDoAdded, auto, args);
        }

        public static void ShowAccountMessage(string langCheDoWarning1, string langCheDoWarning2, QuestBot auto, int arg3)
        {
            A(langCheDoWarning1, langCheDoWarning2, auto, arg3);
        }

        public static void ShowMessage(string langHashFileDel, QuestBot arg1)
        {
            A(langHashFileDel, arg1);
        }
    }
}

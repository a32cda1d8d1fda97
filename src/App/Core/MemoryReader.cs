using App;
using Automation;
using Localization;
using SydeDex;
using System;
using System.Text;
using System.Media;

namespace App.Core
{
    public partial class MemoryReader
    {
        public static void ParseIncomingPackets(QuestBot w)
        {
            if (w == null || w.Myself == null) return;

            // A read index past the write index means the writer has started over, so reading
            // restarts at 0.
            if (w.Myself.PacketReadIndex > w.Myself.PacketWriteIndex)
            {
                w.Myself.PacketReadIndex = 0;
            }
            long pTotal = w.Myself.PacketWriteIndex - w.Myself.PacketReadIndex;
            bool IsExit = false;
            UpdateBufferEmptyFlag(w);
            byte[] specialByte = new byte[2] { 0, 0 };
            byte[] requireByte = new byte[2] { 0, 0 };
            // Six bytes is the smallest complete packet, a header with an empty body.
            while (!w.Target.bufferEmpty && pTotal >= 6 && !IsExit)
            {
                UpdateBufferEmptyFlag(w);
                specialByte[0] = 0;
                specialByte[1] = 0;
                requireByte[0] = 0;
                requireByte[1] = 0;
                long PArrIndex = w.Myself.PacketReadIndex;
                // Header fields start one byte past the read index and wrap at the ring size: the
                // opcode is at read+1 and the length at read+3. PacketSize adds 6 to the length
                // field, so a length of 20 consumes 26 bytes.
                int tempArrIndex1 = (int)((PArrIndex + 0 + 1) % (uint)w.Target.RingPacketSize);
                int WORD1 = ByteReader.ReadUInt16(w.Target._RingRef, tempArrIndex1);
                tempArrIndex1 = (int)((PArrIndex + 2 + 1) % (uint)w.Target.RingPacketSize);
                int WORD2 = ByteReader.ReadUInt16(w.Target._RingRef, tempArrIndex1);
                int PacketSize = WORD2 + 6;
                int trueSize = PacketSize;
                pTotal = w.Myself.PacketWriteIndex - w.Myself.PacketReadIndex;
                int tempArrIndex = (int)((w.Myself.PacketReadIndex + 0 + 1) % (uint)w.Target.RingPacketSize);
                // Bytes left between the packet start and the ring end. CopyPacketToBuffer uses
                // this to split a wrapped packet.
                int maxBeforeRefresh = (int)(uint)w.Target.RingPacketSize - tempArrIndex;
                bool hasError = false;
                // Any of these header faults starts a 7-second error window. hasError is set only
                // when the window opens, so only that one pass skips dispatch. In this method the
                // stamp is cleared only by the reset below.
                if (WORD1 == 456 || WORD1 == 0x00 || PacketSize > 4000 || pTotal > (long)(ulong)w.Target.RingPacketSize)
                {
                    if (w.Myself.stampErrorPacket == 0)
                    {
                        w.Myself.stampErrorPacket = frmLogin.GlobalTimer.ElapsedMilliseconds;
                        hasError = true;
                    }
                }
                // If an error window has lasted 7000 ms, the ring is dropped and the read index is
                // reset to 0. The method returns without reading further.
                if (w.Myself.stampErrorPacket != 0 && frmLogin.GlobalTimer.ElapsedMilliseconds - w.Myself.stampErrorPacket >= 7000)
                {
                    if(GameHelper.IsExtendedMode())
                    GameHelper.Log(frmMain.langInvalidData, w, (int)w.Myself.PosX, (int)w.Myself.PosY, w.Myself.MapID);
                    w.Myself.PacketReadIndex = 0;
                    w.ResetRing();
                    w.Myself.stampErrorPacket = 0;
                    return;
                }
                if (!hasError)
                {
                    // A packet not yet fully written, or with a zero opcode or size, ends the
                    // loop. Reading resumes on a later call once more data has arrived.
                    if (!w.Target.bufferEmpty && pTotal >= trueSize && WORD1 != 0x00 && trueSize > 0)
                    {
                        // A size of exactly 4000 passes the check at the top but is not
                        // dispatched. It is still consumed below.
                        if (PacketSize < 4000)
                        {
                            if (w.Myself != null)
                            {
                                #region login
                                // Login replies are only handled while out of game with auto-login
                                // on. Each step acts only when InGameStatus is 3.
                                if (!w.MyFlag.IsInGame && w.MyFlag.NeedAutoLogin == true)
                                {

                                    if ((WORD1 == 319 && (w.Target.VersionNum == 0x01 || w.Target.VersionNum == 0x02 || w.Target.VersionNum == 0x04)) || (WORD1 == 622 && w.Target.VersionNum == 0x03))
                                    {
                                        if (w.MyFlag.InGameStatus == 3)
                                        {
                                            w.MyFlag.InGameStatus = 100;
                                            // Status 100 waits 4500 ms past now before loading
                                            // counts as finished.
                                            w.MyFlag.InGameFinishLoadingStamp = frmLogin.GlobalTimer.ElapsedMilliseconds + 4500;
                                        }
                                    }
                                    else if (WORD1 == 223 && (w.Target.VersionNum == 0x01 || w.Target.VersionNum == 0x02 || w.Target.VersionNum == 0x04))
                                    {
                                        if (w.MyFlag.InGameStatus == 3)
                                        {
                                            CopyPacketToBuffer(w, trueSize, maxBeforeRefresh, tempArrIndex);
                                            // Byte 56 of the decrypted reply decides the outcome:
                                            // 8 extends the loading wait to 22000 ms, and 1 marks
                                            // the password invalid and sets status 4. Other values
                                            // change nothing.
                                            if (w.Target.tempNewPacket[56] == 8)
                                            {
                                                w.MyFlag.InGameFinishLoadingStamp = frmLogin.GlobalTimer.ElapsedMilliseconds + 22000;
                                            }
                                            else if (w.Target.tempNewPacket[56] == 1 && w.AutoProfile != null)
                                            {
                                                w.AutoProfile.InvalidPassword = true;
                                                w.MyFlag.InGameStatus = 4;
                                            }
                                        }
                                    }
                                    else if ((WORD1 == 506 && (w.Target.VersionNum == 0x01 || w.Target.VersionNum == 0x02 || w.Target.VersionNum == 0x04)) || ((WORD1 == 670 && w.Target.VersionNum == 0x03)))
                                    {
                                        CopyPacketToBuffer(w, trueSize, maxBeforeRefresh, tempArrIndex);
                                        LoadCaptchaImage(w, WORD2, trueSize);
                                    }

                                }
                                #endregion
                                // While MapID is -1, no in-map handler runs.
                                if (w.Myself.MapID != -1)
                                {
                                    #region move
                                    // && binds tighter than ||, so the first clause is opcode 1062
                                    // together with version family 356. The same event has a
                                    // different opcode for each VersionNum.
                                    if (WORD1 == 1062 && GameHelper.GetVersionFamily(w.Target.VersionNum) == 356 || (WORD1 == 492 && w.Target.VersionNum == 0x03) || (WORD1 == 655 && w.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(w, trueSize, maxBeforeRefresh, tempArrIndex);
                                        UpdateInventoryFromPacket(w, WORD2, trueSize);
                                    }
                                    else if (WORD1 == 717 && GameHelper.GetVersionFamily(w.Target.VersionNum) == 356 || (WORD1 == 510 && w.Target.VersionNum == 0x03) || (WORD1 == 251 && w.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(w, trueSize, maxBeforeRefresh, tempArrIndex);
                                        ParsePartyRequestAlt(w, WORD2, trueSize);
                                    }
                                    else if (WORD1 == 188 && GameHelper.GetVersionFamily(w.Target.VersionNum) == 356 || (WORD1 == 514 && w.Target.VersionNum == 0x03) || (WORD1 == 537 && w.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(w, trueSize, maxBeforeRefresh, tempArrIndex);
                                        ParsePartyRequest(w, WORD2, trueSize);
                                    }
                                    else if (WORD1 == 642 && GameHelper.GetVersionFamily(w.Target.VersionNum) == 356 || (WORD1 == 504 && w.Target.VersionNum == 0x03) || (WORD1 == 673 && w.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(w, trueSize, maxBeforeRefresh, tempArrIndex);
                                        UpdateMonsterInfo(w, WORD2, trueSize);
                                    }
                                    else if ((WORD1 == 799 && GameHelper.GetVersionFamily(w.Target.VersionNum) == 356) || (WORD1 == 447 && w.Target.VersionNum == 0x03))
                                    {
                                        CopyPacketToBuffer(w, trueSize, maxBeforeRefresh, tempArrIndex);
                                        CheckMoveStuck(w, WORD2, trueSize);
                                    }
                                    else if (WORD1 == 964 && GameHelper.GetVersionFamily(w.Target.VersionNum) == 356 || (WORD1 == 206 && w.Target.VersionNum == 0x03) || (WORD1 == 806 && w.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(w, trueSize, maxBeforeRefresh, tempArrIndex);
                                        RemoveDisappearedObjects(w, WORD2, trueSize);
                                    }
                                    else if (WORD1 == 681 && GameHelper.GetVersionFamily(w.Target.VersionNum) == 356)
                                    {
                                        CopyPacketToBuffer(w, trueSize, maxBeforeRefresh, tempArrIndex);
                                        RemoveObjectOnLeave(w, WORD2, trueSize);
                                    }
                                    else if ((WORD1 == 129 && GameHelper.GetVersionFamily(w.Target.VersionNum) == 356) || (WORD1 == 606 && w.Target.VersionNum == 0x03) || (WORD1 == 696 && w.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(w, trueSize, maxBeforeRefresh, tempArrIndex);
                                        ParsePartyInvite(w, WORD2, trueSize);
                                    }
                                    else if (WORD1 == 793 && GameHelper.GetVersionFamily(w.Target.VersionNum) == 356 || (WORD1 == 0x16 && w.Target.VersionNum == 0x03 && w.Target.SubVersion != 0x04))
                                    {
                                        CopyPacketToBuffer(w, trueSize, maxBeforeRefresh, tempArrIndex);
                                        SetPartyFollowFlag(w, WORD2, trueSize);
                                    }
                                    else if (WORD1 == 1003 && GameHelper.GetVersionFamily(w.Target.VersionNum) == 356 || (WORD1 == 310 && w.Target.VersionNum == 0x03) || (WORD1 == 752 && w.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(w, trueSize, maxBeforeRefresh, tempArrIndex);
                                        HandlePacket(w, WORD2, trueSize);
                                    }
                                    else if (WORD1 == 1015 && GameHelper.GetVersionFamily(w.Target.VersionNum) == 356 || (WORD1 == 250 && w.Target.VersionNum == 0x03) || (WORD1 == 46 && w.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(w, trueSize, maxBeforeRefresh, tempArrIndex);
                                        ParseBocItems(w, WORD2, trueSize);
                                    }
                                    else if (WORD1 == 986 && GameHelper.GetVersionFamily(w.Target.VersionNum) == 356 || (WORD1 == 542 && w.Target.VersionNum == 0x03) || (WORD1 == 130 && w.Target.VersionNum == 0x04))
                                    {
                                        bool ChildPartyFix = false;
                                        // These tests read raw ring bytes at fixed offsets from
                                        // the packet start. They run before any copy or decryption
                                        // and wrap at the ring size, as the packet does.
                                        if (w.Target._RingRef[(tempArrIndex + 6) % w.Target.RingPacketSize] == 4 && w.Target._RingRef[(tempArrIndex + 11) % w.Target.RingPacketSize] == 196)
                                        {
                                            if (w.Target.VersionNum == 7 || w.Target.VersionNum == 8)
                                            {
                                                ChildPartyFix = true;
                                            }
                                        }
                                        // && binds tighter than ||, so this reads as ((byte8 or
                                        // byte11 is 64) and byte6 is 4) or (extended mode and
                                        // ChildPartyFix). ChildPartyFix also needs byte6 to be 4,
                                        // so this branch and the byte6 == 3 branch never both run.
                                        if ((w.Target._RingRef[(tempArrIndex + 8) % w.Target.RingPacketSize] == 64 || w.Target._RingRef[(tempArrIndex + 11) % w.Target.RingPacketSize] == 64) && w.Target._RingRef[(tempArrIndex + 6) % w.Target.RingPacketSize] == 4 || (GameHelper.IsExtendedMode() && ChildPartyFix))
                                        {
                                            CopyPacketToBuffer(w, trueSize, maxBeforeRefresh, tempArrIndex);
                                            HandlePacketPayload(w, WORD2, trueSize, 0);
                                        }

                                        if (w.Target._RingRef[(tempArrIndex + 6) % w.Target.RingPacketSize] == 3)
                                        {
                                            CopyPacketToBuffer(w, trueSize, maxBeforeRefresh, tempArrIndex);
                                            HandlePacketPayload(w, WORD2, trueSize, 1);
                                        }

                                    }
                                    else if (WORD1 == 651 && GameHelper.GetVersionFamily(w.Target.VersionNum) == 356 || (WORD1 == 295 && w.Target.VersionNum == 0x03) || (WORD1 == 62 && w.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(w, trueSize, maxBeforeRefresh, tempArrIndex);
                                        HandleCombatPacket(w, WORD2, trueSize);
                                    }
                                    else if (WORD1 == 0x44 && w.Target.VersionNum == 0x03 || (WORD1 == 824 && w.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(w, trueSize, maxBeforeRefresh, tempArrIndex);
                                        ParseNpcShop(w, WORD2, trueSize);
                                    }
                                    else if (WORD1 == 458 && w.Target.VersionNum == 3)
                                    {
                                        CopyPacketToBuffer(w, trueSize, maxBeforeRefresh, tempArrIndex);
                                        SetCaptchaTimeout(w, WORD2, trueSize);
                                    }
                                    else if (WORD1 == 1200 && GameHelper.GetVersionFamily(w.Target.VersionNum) == 356)
                                    {
                                        CopyPacketToBuffer(w, trueSize, maxBeforeRefresh, tempArrIndex);
                                        HandleChatMessage(w, WORD2, trueSize);
                                    }
                                    #endregion
                                }
                            }
                        }
                        #region cleanbuffer
                        // The read index only grows here, and ring positions are taken modulo the
                        // ring size. A packet is consumed even when no handler matched, when MapID
                        // is -1, or when it was not dispatched.
                        w.Myself.PacketReadIndex += PacketSize;
                        pTotal = w.Myself.PacketWriteIndex - w.Myself.PacketReadIndex;
                        #endregion
                    }
                    else IsExit = true;
                }
            }
        }
        /// <summary>
        /// Copies one packet from the ring into tempNewPacket and decrypts it there. The copy
        /// starts at arrIndex (read+1), so tempNewPacket[0] holds the opcode. If the packet runs
        /// past the ring end, it is split. Example: with a ring of 8192 and arrIndex 8190, a
        /// 10-byte packet takes 2 bytes from the end and 8 from index 0.
        /// </summary>
        public static void CopyPacketToBuffer(QuestBot w, int size, int maxBeforeRefresh, int arrIndex)
        {
            try
            {
                // The buffer is cleared so bytes from a longer earlier packet do not linger past
                // this packet's end.
                Array.Clear(w.Target.tempNewPacket, 0, w.Target.tempNewPacket.Length);
                int maxArrReading = 0, minArrReading = 0;
                if (size > maxBeforeRefresh)
                {
                    maxArrReading = maxBeforeRefresh;
                    minArrReading = size - maxBeforeRefresh;
                }
                else
                {
                    maxArrReading = size;
                    minArrReading = 0;
                }
                if (maxArrReading > 0)
                {
                    for (int i = arrIndex; i < arrIndex + maxArrReading; i++)
                    {
                        w.Target.tempNewPacket[i - arrIndex] = w.Target._RingRef[i];
                    }
                }
                if (minArrReading > 0)
                {
                    for (int k = 0; k < minArrReading; k++)
                    {
                        w.Target.tempNewPacket[k + maxArrReading] = w.Target._RingRef[k];
                    }
                }
                GameHelper.DecryptPacket(w.Target.tempNewPacket);
            }
            catch (Exception ex)
            {
                // Only the first exception is logged. HasException stays set, so later failures
                // are silent.
                if (!w.Target.HasException)
                {
                    GameHelper.Log(StringTable.Exception() + ex.Message + StringTable.Exception2() + ex.StackTrace.ToString(), w);
                }
                w.Target.HasException = true;
            }
        }
        public static void HandlePacketPayload(QuestBot w, int Packet3D, int TotalSize, int Packet7D = 0)
        {
            #region chat
            string PacketBuffer = GameHelper.BytesToString(w.Target.tempNewPacket, 0, TotalSize);
            if (w.Target.VersionNum == 7 || w.Target.VersionNum == 8 || w.Target.VersionNum == 5 || w.Target.VersionNum == 6)
            {
                // For versions 5 to 8, the text is decoded again from the whole buffer with the
                // named encoding, not just the first TotalSize bytes.
                PacketBuffer = Encoding.GetEncoding(StringTable.EncodingName()).GetString(w.Target.tempNewPacket);
                if (PacketBuffer.Contains(StringTable.ChatBlockMarker()) && GameHelper.IsExtendedMode())
                {
                    w.MyFlag.IsBlockedChat = true;
                    string matchvalue = GameHelper.ExtractBetween(PacketBuffer, StringTable.ChatBlockStart(), StringTable.ChatBlockEnd(), 1, 1);
                    int banmin = 0;
                    int.TryParse(matchvalue, out banmin);
                    // One minute is added to the parsed ban length, so "5" gives 6. A value that
                    // fails to parse gives 0 and then 1.
                    w.MyFlag.BlockChatMinutes = banmin + 1;
                    w.MyFlag.BlockChatStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
                    GameHelper.Log(StringTable.TMToChat() + banmin + StringTable.Minute(), w);
                }
            }
            if (Packet7D == 1)
            {
                try
                {
                    // The name length is one byte at offset 7, and the name starts at 8. Version
                    // family 356 uses a 4-byte length at offset 7 instead, so the name starts at
                    // 11.
                    int namelength = w.Target.tempNewPacket[7]; //byte
                    int adder = 0;
                    if (GameHelper.GetVersionFamily(w.Target.VersionNum) == 356)
                    {
                        adder = 3; //int
                        namelength = BitConverter.ToInt32(w.Target.tempNewPacket, 7);
                    }

                    int nameoffset = 8 + adder;

                    byte[] namev = new byte[260];
                    byte[] chatv = new byte[260];
                    int packetLimit = Math.Min(TotalSize, w.Target.tempNewPacket.Length);

                    // The name must fit the 260-byte array, and at least one byte must follow it
                    // for the message length. Otherwise the entry is only logged as an error.
                    if (namelength < 0 || namelength > namev.Length || (long)nameoffset + namelength >= packetLimit)
                    {
                        GameHelper.Log(StringTable.GetInfoError(), w);
                    }
                    else
                    {
                        //Reading name

                        int y = 0;
                        for (int i = nameoffset; i < nameoffset + namelength; i++)
                        {
                            namev[y] = w.Target.tempNewPacket[i];
                            y++;
                        }

                        string NameFrom = GameHelper.BytesToString(namev, 0, namelength);

                        //Reading Message

                        int messagelength = w.Target.tempNewPacket[namelength + nameoffset];
                        // The message length is the single byte right after the name, and the text
                        // starts one byte later.
                        int chatoffset = namelength + nameoffset + 1;
                        if (messagelength > chatv.Length || chatoffset + messagelength > packetLimit)
                        {
                            GameHelper.Log(StringTable.GetInfoError(), w);
                        }
                        else
                        {
                            y = 0;
                            for (int i = chatoffset; i < chatoffset + messagelength; i++)
                            {
                                chatv[y] = w.Target.tempNewPacket[i];
                                y++;
                            }
                            string MessageChat = GameHelper.BytesToString(chatv, 0, messagelength);
                            // A message from the trade contact gets an automatic reply and is not
                            // logged.
                            if (NameFrom == StringTable.AcceptTradeName())
                            {
                                w.SendChat(0, StringTable.TMToTrade(), false, StringTable.TradeChatTarget());
                            }
                            else GameHelper.Log(MessageChat + StringTable.FromPerson() + NameFrom, w);
                        }
                    }

                }
                catch (Exception)
                {
                    GameHelper.Log(StringTable.GetInfoError(), w);
                }
                // The alert plays for every private-message packet, even when parsing failed. Any
                // error from the sound player is ignored.
                if (w.Settings.ChatAlert == true)
                {
                    try
                    {

                        SoundPlayer player;

                        player = new SoundPlayer(StringTable.ChatFileMP3());

                        player.Play();
                    }
                    catch (Exception)
                    {

                    }
                }

            }
            if (PacketBuffer.Contains(StringTable.AcBaPhaiMarker()))
            {
                // The colour tags are matched against a lower-cased copy, so their case in the
                // packet does not matter.
                if (PacketBuffer.Contains(StringTable.AcBaPhaiKeyword()) || PacketBuffer.ToLower().Contains(StringTable.ColorTag1()) || PacketBuffer.ToLower().Contains(StringTable.ColorTag2()) || PacketBuffer.ToLower().Contains(StringTable.ColorTag3()))
                {
                    string matchvalue;
                    if (w.Target.VersionNum == 0x03)
                    {
                        matchvalue = GameHelper.ExtractBetween(PacketBuffer, StringTable.AcBaPhaiStartV3(), StringTable.AcBaPhaiEndV3(), 1, 1);
                    }
                    else
                    {
                        matchvalue = GameHelper.ExtractBetween(PacketBuffer, StringTable.AcBaPhaiStart(), StringTable.AcBaPhaiEnd(), 1, 1);
                    }
                    // Later patterns override earlier ones: SubVersion 12 replaces the
                    // version-based result, and VersionNum 4 replaces both.
                    if (w.Target.SubVersion == 12)
                    {
                        matchvalue = GameHelper.ExtractBetween(PacketBuffer, StringTable.AcBaPhaiStartSub12(), StringTable.AcBaPhaiEndSub12(), 1, 1);
                    }
                    if (w.Target.VersionNum == 0x04)
                    {
                        matchvalue = GameHelper.ExtractBetween(PacketBuffer, StringTable.AcBaPhaiStartV4(), StringTable.AcBaPhaiEndV4(), 1, 1);
                    }
                    if (matchvalue == StringTable.AcBaPhaiRawName())
                    {
                        matchvalue = StringTable.AcBaPhaiDisplayName();
                    }
                    // The sect-boss name and time are stored whatever the party role; only the log
                    // line depends on the role.
                    w.Settings.AcBaPhai = matchvalue;
                    w.Settings.AcBaPhaiStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
                    // Only party roles 2 and 0 write the announcement to the log.
                    if (w.GetPartyRole() == 2 || w.GetPartyRole() == 0)
                    {
                        GameHelper.Log(frmMain.langABPhaiLog, w, matchvalue);
                    }
                }
            }
            #endregion
        }
    }
}

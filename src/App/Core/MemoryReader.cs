/*
 * Drains a ring buffer of game packets for one QuestBot account, dispatching each complete packet
 * by opcode and client version, and updating that account's login, party, inventory, chat and
 * other state. ParseIncomingPackets reads the 6-byte header in place from the ring and advances
 * the account's read index by each packet's full size. Before any handler runs, CopyPacketToBuffer
 * unwraps the packet into the shared tempNewPacket buffer and decrypts it there, so every handler
 * reads that buffer rather than the ring. HandlePacketPayload is one such handler: it reads
 * chat-block notices, whispered messages and a faction name from the decrypted text.
 */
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
        /// <summary>
        /// Consumes as many complete packets as the ring holds. A partial packet at the tail stops
        /// the loop and stays unread until a later call. Positions are kept as plain longs and are
        /// wrapped with RingPacketSize only when they are used. For example, with a ring size of
        /// 100 and a read index of 197, the header starts at (197 + 1) % 100 = 98.
        /// </summary>
        public static void ParseIncomingPackets(QuestBot account)
        {
            if (account == null || account.Myself == null) return;

            // A read index past the write index cannot be a valid backlog, so reading restarts
            // from the front of the ring.
            if (account.Myself.PacketReadIndex > account.Myself.PacketWriteIndex)
            {
                account.Myself.PacketReadIndex = 0;
            }
            // pTotal is the count of bytes written but not yet consumed. It is recomputed inside
            // the loop and again after every packet.
            long pTotal = account.Myself.PacketWriteIndex - account.Myself.PacketReadIndex;
            bool isExit = false;
            UpdateBufferEmptyFlag(account);
            // These two buffers are cleared on every pass but are never read in this method.
            byte[] specialByte = new byte[2] { 0, 0 };
            byte[] requireByte = new byte[2] { 0, 0 };
            // Six bytes is the header size: an opcode at offset 0 and a body length at offset 2,
            // with the body after them. Fewer than six bytes cannot even be sized.
            while (!account.Target.bufferEmpty && pTotal >= 6 && !isExit)
            {
                UpdateBufferEmptyFlag(account);
                specialByte[0] = 0;
                specialByte[1] = 0;
                requireByte[0] = 0;
                requireByte[1] = 0;
                long PArrIndex = account.Myself.PacketReadIndex;
                // Every packet position is taken one byte past the read index. The opcode is read
                // at that position and the body length two bytes later.
                int tempArrIndex1 = (int)((PArrIndex + 0 + 1) % account.Target.RingPacketSize);
                int opcode = ByteReader.ReadUInt16(account.Target._RingRef, tempArrIndex1);
                tempArrIndex1 = (int)((PArrIndex + 2 + 1) % account.Target.RingPacketSize);
                int bodyLength = ByteReader.ReadUInt16(account.Target._RingRef, tempArrIndex1);
                // The total packet size is the body plus the 6-byte header. For example, a body
                // length of 20 gives a 26-byte packet, and 26 is added to the read index once the
                // packet is handled.
                int PacketSize = bodyLength + 6;
                int trueSize = PacketSize;
                pTotal = account.Myself.PacketWriteIndex - account.Myself.PacketReadIndex;
                // tempArrIndex is the ring position where the packet starts. maxBeforeRefresh is
                // how many bytes remain before the end of the ring. With a ring size of 100 and a
                // start of 98 that is 2, so CopyPacketToBuffer must wrap after two bytes.
                int tempArrIndex = (int)((account.Myself.PacketReadIndex + 0 + 1) % account.Target.RingPacketSize);
                int maxBeforeRefresh = account.Target.RingPacketSize - tempArrIndex;
                bool hasError = false;
                // An opcode of 456 or 0, a size over 4000, or a backlog larger than the ring marks
                // the data as bad. Only the first bad pass records the time. hasError is true only
                // on that pass, and it skips dispatch for that pass.
                if (opcode == 456 || opcode == 0x00 || PacketSize > 4000 || pTotal > account.Target.RingPacketSize)
                {
                    if (account.Myself.stampErrorPacket == 0)
                    {
                        account.Myself.stampErrorPacket = frmLogin.GlobalTimer.ElapsedMilliseconds;
                        hasError = true;
                    }
                }
                // Once the error stamp is at least 7000 ms old, the ring is reset, the stamp is
                // cleared and the method returns. This drops everything still unread.
                if (account.Myself.stampErrorPacket != 0 && frmLogin.GlobalTimer.ElapsedMilliseconds - account.Myself.stampErrorPacket >= 7000)
                {
                    if(GameHelper.IsExtendedMode())
                    GameHelper.Log(frmMain.langInvalidData, account, (int)account.Myself.PosX, (int)account.Myself.PosY, account.Myself.MapID);
                    account.Myself.PacketReadIndex = 0;
                    account.ResetRing();
                    account.Myself.stampErrorPacket = 0;
                    return;
                }
                if (!hasError)
                {
                    // Dispatch and consumption happen only when the whole packet is present.
                    // Otherwise isExit ends the loop, and the read index is left on this packet's
                    // header for the next call.
                    if (!account.Target.bufferEmpty && pTotal >= trueSize && opcode != 0x00 && trueSize > 0)
                    {
                        // A packet of exactly 4000 bytes passes the earlier check but is not
                        // dispatched here. It is still consumed by the read-index advance below.
                        if (PacketSize < 4000)
                        {
                            if (account.Myself != null)
                            {
                                #region login
                                // Login packets are examined only while the account is not yet in
                                // game and auto-login is wanted.
                                if (!account.MyFlag.IsInGame && account.MyFlag.NeedAutoLogin == true)
                                {

                                    if ((opcode == 319 && (account.Target.VersionNum == 0x01 || account.Target.VersionNum == 0x02 || account.Target.VersionNum == 0x04)) || (opcode == 622 && account.Target.VersionNum == 0x03))
                                    {
                                        // This opcode moves status 3 to 100 and sets a
                                        // finish-loading time 4500 ms ahead. Other status values
                                        // leave both unchanged.
                                        if (account.MyFlag.InGameStatus == 3)
                                        {
                                            account.MyFlag.InGameStatus = 100;
                                            account.MyFlag.InGameFinishLoadingStamp = frmLogin.GlobalTimer.ElapsedMilliseconds + 4500;
                                        }
                                    }
                                    else if (opcode == 223 && (account.Target.VersionNum == 0x01 || account.Target.VersionNum == 0x02 || account.Target.VersionNum == 0x04))
                                    {
                                        if (account.MyFlag.InGameStatus == 3)
                                        {
                                            CopyPacketToBuffer(account, trueSize, maxBeforeRefresh, tempArrIndex);
                                            // Byte 56 of the decrypted copy picks the outcome. A
                                            // value of 8 pushes the loading deadline 22000 ms
                                            // ahead. A value of 1 marks the profile's password
                                            // invalid and sets status 4, but only when an
                                            // AutoProfile exists.
                                            if (account.Target.tempNewPacket[56] == 8)
                                            {
                                                account.MyFlag.InGameFinishLoadingStamp = frmLogin.GlobalTimer.ElapsedMilliseconds + 22000;
                                            }
                                            else if (account.Target.tempNewPacket[56] == 1 && account.AutoProfile != null)
                                            {
                                                account.AutoProfile.InvalidPassword = true;
                                                account.MyFlag.InGameStatus = 4;
                                            }
                                        }
                                    }
                                    else if ((opcode == 506 && (account.Target.VersionNum == 0x01 || account.Target.VersionNum == 0x02 || account.Target.VersionNum == 0x04)) || ((opcode == 670 && account.Target.VersionNum == 0x03)))
                                    {
                                        CopyPacketToBuffer(account, trueSize, maxBeforeRefresh, tempArrIndex);
                                        LoadCaptchaImage(account, bodyLength, trueSize);
                                    }

                                }
                                #endregion
                                // In-game handlers run only once a map id other than -1 is known.
                                // Because && binds tighter than ||, each condition below reads as
                                // "opcode X with version family 356, or opcode Y with version 3,
                                // or opcode Z with version 4".
                                if (account.Myself.MapID != -1)
                                {
                                    #region move
                                    // Every branch copies and decrypts first, because each handler
                                    // reads tempNewPacket rather than the ring.
                                    if (opcode == 1062 && GameHelper.GetVersionFamily(account.Target.VersionNum) == 356 || (opcode == 492 && account.Target.VersionNum == 0x03) || (opcode == 655 && account.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(account, trueSize, maxBeforeRefresh, tempArrIndex);
                                        UpdateInventoryFromPacket(account, bodyLength, trueSize);
                                    }
                                    else if (opcode == 717 && GameHelper.GetVersionFamily(account.Target.VersionNum) == 356 || (opcode == 510 && account.Target.VersionNum == 0x03) || (opcode == 251 && account.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(account, trueSize, maxBeforeRefresh, tempArrIndex);
                                        ParsePartyRequestAlt(account, bodyLength, trueSize);
                                    }
                                    else if (opcode == 188 && GameHelper.GetVersionFamily(account.Target.VersionNum) == 356 || (opcode == 514 && account.Target.VersionNum == 0x03) || (opcode == 537 && account.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(account, trueSize, maxBeforeRefresh, tempArrIndex);
                                        ParsePartyRequest(account, bodyLength, trueSize);
                                    }
                                    else if (opcode == 642 && GameHelper.GetVersionFamily(account.Target.VersionNum) == 356 || (opcode == 504 && account.Target.VersionNum == 0x03) || (opcode == 673 && account.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(account, trueSize, maxBeforeRefresh, tempArrIndex);
                                        UpdateMonsterInfo(account, bodyLength, trueSize);
                                    }
                                    else if ((opcode == 799 && GameHelper.GetVersionFamily(account.Target.VersionNum) == 356) || (opcode == 447 && account.Target.VersionNum == 0x03))
                                    {
                                        CopyPacketToBuffer(account, trueSize, maxBeforeRefresh, tempArrIndex);
                                        CheckMoveStuck(account, bodyLength, trueSize);
                                    }
                                    else if (opcode == 964 && GameHelper.GetVersionFamily(account.Target.VersionNum) == 356 || (opcode == 206 && account.Target.VersionNum == 0x03) || (opcode == 806 && account.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(account, trueSize, maxBeforeRefresh, tempArrIndex);
                                        RemoveDisappearedObjects(account, bodyLength, trueSize);
                                    }
                                    else if (opcode == 681 && GameHelper.GetVersionFamily(account.Target.VersionNum) == 356)
                                    {
                                        CopyPacketToBuffer(account, trueSize, maxBeforeRefresh, tempArrIndex);
                                        RemoveObjectOnLeave(account, bodyLength, trueSize);
                                    }
                                    else if ((opcode == 129 && GameHelper.GetVersionFamily(account.Target.VersionNum) == 356) || (opcode == 606 && account.Target.VersionNum == 0x03) || (opcode == 696 && account.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(account, trueSize, maxBeforeRefresh, tempArrIndex);
                                        ParsePartyInvite(account, bodyLength, trueSize);
                                    }
                                    else if (opcode == 793 && GameHelper.GetVersionFamily(account.Target.VersionNum) == 356 || (opcode == 0x16 && account.Target.VersionNum == 0x03 && account.Target.SubVersion != 0x04))
                                    {
                                        CopyPacketToBuffer(account, trueSize, maxBeforeRefresh, tempArrIndex);
                                        SetPartyFollowFlag(account, bodyLength, trueSize);
                                    }
                                    else if (opcode == 1003 && GameHelper.GetVersionFamily(account.Target.VersionNum) == 356 || (opcode == 310 && account.Target.VersionNum == 0x03) || (opcode == 752 && account.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(account, trueSize, maxBeforeRefresh, tempArrIndex);
                                        HandlePacket(account, bodyLength, trueSize);
                                    }
                                    else if (opcode == 1015 && GameHelper.GetVersionFamily(account.Target.VersionNum) == 356 || (opcode == 250 && account.Target.VersionNum == 0x03) || (opcode == 46 && account.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(account, trueSize, maxBeforeRefresh, tempArrIndex);
                                        ParseBocItems(account, bodyLength, trueSize);
                                    }
                                    else if (opcode == 986 && GameHelper.GetVersionFamily(account.Target.VersionNum) == 356 || (opcode == 542 && account.Target.VersionNum == 0x03) || (opcode == 130 && account.Target.VersionNum == 0x04))
                                    {
                                        bool ChildPartyFix = false;
                                        // These tests read raw ring bytes at fixed offsets from
                                        // the packet start. They run before any copy or decryption
                                        // and wrap at the ring size, as the packet does.
                                        if (account.Target._RingRef[(tempArrIndex + 6) % account.Target.RingPacketSize] == 4 && account.Target._RingRef[(tempArrIndex + 11) % account.Target.RingPacketSize] == 196)
                                        {
                                            if (account.Target.VersionNum == 7 || account.Target.VersionNum == 8)
                                            {
                                                ChildPartyFix = true;
                                            }
                                        }
                                        // The second test also needs byte 6 to be 4, since
                                        // ChildPartyFix is set only in that case. The test at 183
                                        // needs byte 6 to be 3. So at most one of the two payload
                                        // calls runs for a given packet.
                                        if ((account.Target._RingRef[(tempArrIndex + 8) % account.Target.RingPacketSize] == 64 || account.Target._RingRef[(tempArrIndex + 11) % account.Target.RingPacketSize] == 64) && account.Target._RingRef[(tempArrIndex + 6) % account.Target.RingPacketSize] == 4 || (GameHelper.IsExtendedMode() && ChildPartyFix))
                                        {
                                            CopyPacketToBuffer(account, trueSize, maxBeforeRefresh, tempArrIndex);
                                            // Mode 0 parses only the generic text checks in
                                            // HandlePacketPayload. Mode 1 below also parses a
                                            // sender name and message.
                                            HandlePacketPayload(account, bodyLength, trueSize, 0);
                                        }

                                        if (account.Target._RingRef[(tempArrIndex + 6) % account.Target.RingPacketSize] == 3)
                                        {
                                            CopyPacketToBuffer(account, trueSize, maxBeforeRefresh, tempArrIndex);
                                            HandlePacketPayload(account, bodyLength, trueSize, 1);
                                        }

                                    }
                                    else if (opcode == 651 && GameHelper.GetVersionFamily(account.Target.VersionNum) == 356 || (opcode == 295 && account.Target.VersionNum == 0x03) || (opcode == 62 && account.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(account, trueSize, maxBeforeRefresh, tempArrIndex);
                                        HandleCombatPacket(account, bodyLength, trueSize);
                                    }
                                    else if (opcode == 0x44 && account.Target.VersionNum == 0x03 || (opcode == 824 && account.Target.VersionNum == 0x04))
                                    {
                                        CopyPacketToBuffer(account, trueSize, maxBeforeRefresh, tempArrIndex);
                                        ParseNpcShop(account, bodyLength, trueSize);
                                    }
                                    else if (opcode == 458 && account.Target.VersionNum == 3)
                                    {
                                        CopyPacketToBuffer(account, trueSize, maxBeforeRefresh, tempArrIndex);
                                        SetCaptchaTimeout(account, bodyLength, trueSize);
                                    }
                                    else if (opcode == 1200 && GameHelper.GetVersionFamily(account.Target.VersionNum) == 356)
                                    {
                                        CopyPacketToBuffer(account, trueSize, maxBeforeRefresh, tempArrIndex);
                                        HandleChatMessage(account, bodyLength, trueSize);
                                    }
                                    #endregion
                                }
                            }
                        }
                        #region cleanbuffer
                        // The advance happens whether or not any branch matched, so unrecognized
                        // opcodes are skipped by their declared size.
                        account.Myself.PacketReadIndex += PacketSize;
                        pTotal = account.Myself.PacketWriteIndex - account.Myself.PacketReadIndex;
                        #endregion
                    }
                    else isExit = true;
                }
            }
        }
        /// <summary>
        /// Unwraps a packet that may straddle the ring's end into tempNewPacket, starting at index
        /// 0, and then decrypts the whole buffer in place. The buffer is cleared first so that
        /// bytes from a longer earlier packet do not trail this one. For example, with size 10,
        /// arrIndex 98 and maxBeforeRefresh 2, ring bytes 98–99 land at 0–1 and ring bytes 0–7 land
        /// at 2–9.
        /// </summary>
        public static void CopyPacketToBuffer(QuestBot account, int size, int maxBeforeRefresh, int arrIndex)
        {
            try
            {
                Array.Clear(account.Target.tempNewPacket, 0, account.Target.tempNewPacket.Length);
                int maxArrReading = 0, minArrReading = 0;
                // When the packet is longer than the space left before the ring's end, it is split
                // into a tail segment and a wrapped segment from ring index 0. Otherwise it is
                // copied in one piece.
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
                        account.Target.tempNewPacket[i - arrIndex] = account.Target._RingRef[i];
                    }
                }
                if (minArrReading > 0)
                {
                    for (int k = 0; k < minArrReading; k++)
                    {
                        account.Target.tempNewPacket[k + maxArrReading] = account.Target._RingRef[k];
                    }
                }
                // Decryption covers the full buffer, including the cleared bytes after the packet.
                // Handlers read only up to the size they were given.
                GameHelper.DecryptPacket(account.Target.tempNewPacket);
            }
            catch (Exception ex)
            {
                // A failure, such as a packet longer than tempNewPacket, is logged only the first
                // time. HasException stays set afterwards, which suppresses later logs.
                if (!account.Target.HasException)
                {
                    GameHelper.Log(StringTable.Exception() + ex.Message + StringTable.Exception2() + ex.StackTrace.ToString(), account);
                }
                account.Target.HasException = true;
            }
        }
        /// <summary>
        /// Expects tempNewPacket to already hold the decrypted packet, with TotalSize as its
        /// length. Packet7D set to 1 adds sender-and-message parsing. Any other value runs only the
        /// chat-block and faction checks.
        /// </summary>
        public static void HandlePacketPayload(QuestBot account, int Packet3D, int TotalSize, int Packet7D = 0)
        {
            #region chat
            // The text used for marker searches is first built from the packet's own bytes. For
            // versions 5–8 it is then replaced by decoding the entire buffer with a named
            // encoding.
            string PacketBuffer = GameHelper.BytesToString(account.Target.tempNewPacket, 0, TotalSize);
            if (account.Target.VersionNum == 7 || account.Target.VersionNum == 8 || account.Target.VersionNum == 5 || account.Target.VersionNum == 6)
            {
                PacketBuffer = Encoding.GetEncoding(StringTable.EncodingName()).GetString(account.Target.tempNewPacket);
                if (PacketBuffer.Contains(StringTable.ChatBlockMarker()) && GameHelper.IsExtendedMode())
                {
                    account.MyFlag.IsBlockedChat = true;
                    string matchvalue = GameHelper.ExtractBetween(PacketBuffer, StringTable.ChatBlockStart(), StringTable.ChatBlockEnd(), 1, 1);
                    int banmin = 0;
                    // If the minutes cannot be parsed, banmin stays 0. Adding 1 gives a block of
                    // at least one minute, so a parsed "5" is stored as 6.
                    int.TryParse(matchvalue, out banmin);
                    account.MyFlag.BlockChatMinutes = banmin + 1;
                    account.MyFlag.BlockChatStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
                    GameHelper.Log(StringTable.TMToChat() + banmin + StringTable.Minute(), account);
                }
            }
            if (Packet7D == 1)
            {
                try
                {
                    // The name length is one byte at offset 7, with the name at offset 8. For
                    // version family 356 it is instead a 4-byte integer at offset 7, which moves
                    // the name to offset 11.
                    int namelength = account.Target.tempNewPacket[7]; //byte
                    int adder = 0;
                    if (GameHelper.GetVersionFamily(account.Target.VersionNum) == 356)
                    {
                        adder = 3; //int
                        namelength = BitConverter.ToInt32(account.Target.tempNewPacket, 7);
                    }

                    int nameoffset = 8 + adder;

                    byte[] namev = new byte[260];
                    byte[] chatv = new byte[260];
                    // Limits are taken from the smaller of the packet size and the buffer size, so
                    // neither can be overrun.
                    int packetLimit = Math.Min(TotalSize, account.Target.tempNewPacket.Length);

                    // The name must fit the 260-byte scratch array. It must also end strictly
                    // before the limit, because the message-length byte follows it.
                    if (namelength < 0 || namelength > namev.Length || (long)nameoffset + namelength >= packetLimit)
                    {
                        GameHelper.Log(StringTable.GetInfoError(), account);
                    }
                    else
                    {
                        //Reading name

                        int y = 0;
                        for (int i = nameoffset; i < nameoffset + namelength; i++)
                        {
                            namev[y] = account.Target.tempNewPacket[i];
                            y++;
                        }

                        string NameFrom = GameHelper.BytesToString(namev, 0, namelength);

                        //Reading Message

                        int messagelength = account.Target.tempNewPacket[namelength + nameoffset];
                        int chatoffset = namelength + nameoffset + 1;
                        // Unlike the name check, the message may end exactly at the packet limit.
                        if (messagelength > chatv.Length || chatoffset + messagelength > packetLimit)
                        {
                            GameHelper.Log(StringTable.GetInfoError(), account);
                        }
                        else
                        {
                            y = 0;
                            for (int i = chatoffset; i < chatoffset + messagelength; i++)
                            {
                                chatv[y] = account.Target.tempNewPacket[i];
                                y++;
                            }
                            string MessageChat = GameHelper.BytesToString(chatv, 0, messagelength);
                            // A sender whose name equals the accept-trade name gets an automatic
                            // chat reply instead of a log entry.
                            if (NameFrom == StringTable.AcceptTradeName())
                            {
                                account.SendChat(0, StringTable.TMToTrade(), false, StringTable.TradeChatTarget());
                            }
                            else GameHelper.Log(MessageChat + StringTable.FromPerson() + NameFrom, account);
                        }
                    }

                }
                catch (Exception)
                {
                    GameHelper.Log(StringTable.GetInfoError(), account);
                }
                // The alert plays for every mode-1 packet while ChatAlert is on, whether or not
                // parsing succeeded. Failures to load or play the sound are ignored.
                if (account.Settings.ChatAlert == true)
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
            // A faction name is taken only when the marker is present and either the keyword or
            // one of three color tags is also found. The tags are compared against lower-cased
            // text.
            if (PacketBuffer.Contains(StringTable.AcBaPhaiMarker()))
            {
                if (PacketBuffer.Contains(StringTable.AcBaPhaiKeyword()) || PacketBuffer.ToLower().Contains(StringTable.ColorTag1()) || PacketBuffer.ToLower().Contains(StringTable.ColorTag2()) || PacketBuffer.ToLower().Contains(StringTable.ColorTag3()))
                {
                    string matchvalue;
                    // The extractions are applied in a fixed order and later ones overwrite
                    // earlier ones. For example, a version-4 client with SubVersion 12 ends up
                    // with the version-4 result.
                    if (account.Target.VersionNum == 0x03)
                    {
                        matchvalue = GameHelper.ExtractBetween(PacketBuffer, StringTable.AcBaPhaiStartV3(), StringTable.AcBaPhaiEndV3(), 1, 1);
                    }
                    else
                    {
                        matchvalue = GameHelper.ExtractBetween(PacketBuffer, StringTable.AcBaPhaiStart(), StringTable.AcBaPhaiEnd(), 1, 1);
                    }
                    if (account.Target.SubVersion == 12)
                    {
                        matchvalue = GameHelper.ExtractBetween(PacketBuffer, StringTable.AcBaPhaiStartSub12(), StringTable.AcBaPhaiEndSub12(), 1, 1);
                    }
                    if (account.Target.VersionNum == 0x04)
                    {
                        matchvalue = GameHelper.ExtractBetween(PacketBuffer, StringTable.AcBaPhaiStartV4(), StringTable.AcBaPhaiEndV4(), 1, 1);
                    }
                    // One raw extracted value is replaced by its display form before being stored.
                    if (matchvalue == StringTable.AcBaPhaiRawName())
                    {
                        matchvalue = StringTable.AcBaPhaiDisplayName();
                    }
                    account.Settings.AcBaPhai = matchvalue;
                    // The stamp records when the faction name was last seen, measured on the
                    // shared login timer.
                    account.Settings.AcBaPhaiStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
                    // The name is stored for every role but logged only when the party role is 0
                    // or 2.
                    if (account.GetPartyRole() == 2 || account.GetPartyRole() == 0)
                    {
                        GameHelper.Log(frmMain.langABPhaiLog, account, matchvalue);
                    }
                }
            }
            #endregion
        }
    }
}

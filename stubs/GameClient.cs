// Stand-in for a running game client. The game client is a host program that is not rebuilt:
// this plain in-process replacement gives a launched client a process id, holds the ring of
// packets that the client received from the game server (a test or a try delivers server packets
// into it), and records every action that the bot posts to the client. It does no networking and
// no drawing, and it does not play the game.
using System;
using System.Collections.Generic;

namespace Native
{
    /// <summary>
    /// One action that the bot posted to a client: its code and its arguments, in order.
    /// </summary>
    public class ClientAction
    {
        public int Code;
        public object[] Args;

        public ClientAction(int code, object[] args)
        {
            this.Code = code;
            this.Args = args ?? new object[0];
        }

        public override string ToString()
        {
            return this.Code + "(" + string.Join(", ", this.Args) + ")";
        }
    }

    public class GameClient
    {
        public const int RingSize = 8192;
        /// <summary>
        /// The client's packet cipher covers the body from this offset on; the header and the
        /// first six body bytes travel as they are.
        /// </summary>
        public const int CipherStart = 12;
        public const byte CipherKey = 0x5A;

        private static readonly object ClientsLock = new object();
        private static readonly Dictionary<int, GameClient> Clients = new Dictionary<int, GameClient>();
        private static int nextProcessId = 4000;

        public readonly int ProcessId;
        public readonly int VersionNum;
        public readonly int SubVersion;
        public readonly byte[] Ring = new byte[RingSize];
        /// <summary>
        /// Bytes written into the ring since the client started; positions wrap at RingSize.
        /// </summary>
        public long WriteIndex;
        public bool HasExited;
        private readonly List<ClientAction> actions = new List<ClientAction>();

        private GameClient(int processId, int versionNum, int subVersion)
        {
            this.ProcessId = processId;
            this.VersionNum = versionNum;
            this.SubVersion = subVersion;
        }

        /// <summary>
        /// Starts a client of the given version and returns it.
        /// </summary>
        public static GameClient Launch(int versionNum = 1, int subVersion = 0)
        {
            lock (ClientsLock)
            {
                GameClient client = new GameClient(nextProcessId, versionNum, subVersion);
                nextProcessId += 4;
                Clients[client.ProcessId] = client;
                return client;
            }
        }

        public static GameClient Find(int processId)
        {
            lock (ClientsLock)
            {
                GameClient client;
                return Clients.TryGetValue(processId, out client) ? client : null;
            }
        }

        public void Exit()
        {
            lock (ClientsLock)
            {
                this.HasExited = true;
                Clients.Remove(this.ProcessId);
            }
        }

        /// <summary>
        /// Delivers one server packet: a six-byte header (opcode and body length, little-endian,
        /// then two zero bytes) and the body, written one byte past the write position and
        /// wrapping at the ring's end. The client's cipher is applied to the body from CipherStart on.
        /// </summary>
        public void Deliver(int opcode, byte[] body)
        {
            byte[] packet = new byte[6 + body.Length];
            packet[0] = (byte)(opcode & 0xFF);
            packet[1] = (byte)((opcode >> 8) & 0xFF);
            packet[2] = (byte)(body.Length & 0xFF);
            packet[3] = (byte)((body.Length >> 8) & 0xFF);
            Array.Copy(body, 0, packet, 6, body.Length);
            for (int i = CipherStart; i < packet.Length; i++)
            {
                packet[i] ^= CipherKey;
            }
            this.DeliverRaw(packet);
        }

        /// <summary>
        /// Writes bytes into the ring as they are, as a damaged or partial delivery would.
        /// </summary>
        public void DeliverRaw(byte[] bytes)
        {
            lock (this.Ring)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    this.Ring[(this.WriteIndex + 1 + i) % RingSize] = bytes[i];
                }
                this.WriteIndex += bytes.Length;
            }
        }

        public void Post(int code, object[] args)
        {
            lock (this.actions)
            {
                this.actions.Add(new ClientAction(code, args));
            }
        }

        /// <summary>
        /// A copy of the actions posted so far, oldest first.
        /// </summary>
        public List<ClientAction> Actions
        {
            get
            {
                lock (this.actions)
                {
                    return new List<ClientAction>(this.actions);
                }
            }
        }

        public void ClearActions()
        {
            lock (this.actions)
            {
                this.actions.Clear();
            }
        }
    }
}

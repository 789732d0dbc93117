using Fenmevan.Utils;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Fenmevan.Network
{
    /// <summary>
    /// Maps opcodes to handler delegates for one connection type, with exactly one handler per
    /// opcode.
    /// </summary>
    public abstract class PacketHandler<TConnection> : IPacketHandler<TConnection>
        where TConnection : FenmevanClient
    {
        public delegate void PacketHandlerFunc(TConnection conn, Packet packet);

        Dictionary<int, PacketHandlerFunc> _handlers;

        public PacketHandler()
        {
            _handlers = new Dictionary<int, PacketHandlerFunc>();
        }

        public void Handle(TConnection conn, Packet packet)
        {
            PacketHandlerFunc handler;

            // Registration and lookup share this lock. The handler runs outside it, so a slow
            // handler does not block registration.
            lock (_handlers)
            {
                _handlers.TryGetValue((int)packet.OpCode, out handler);
            }

            // Unregistered opcodes go to OnUnknownPacket, which ignores them unless overridden.
            if (handler == null)
            {
                OnUnknownPacket(conn, packet);
                return;
            }

            handler(conn, packet);
        }

        /// <summary>
        /// Called when a packet with an unknown op code is received..
        /// </summary>
        protected virtual void OnUnknownPacket(TConnection conn, Packet packet)
        {
        }

        /// <summary>
        /// Registers a new handler for the specified op.
        /// </summary>
        public void Register(int op, PacketHandlerFunc handler)
        {
            lock (_handlers)
            {
                // Indexer assignment replaces any existing handler, so the last registration for
                // an opcode wins.
                _handlers[op] = handler;
            }
        }

        /// <summary>
        /// Registers all ops that are in the derived handler class
        /// </summary>
        public void RegisterMethods()
        {
            // DeclaredMethods covers only the derived type itself, not its base classes.
            var typeInfo = this.GetType().GetTypeInfo();

            foreach (var method in typeInfo.DeclaredMethods)
            {
                // A method whose signature does not match PacketHandlerFunc fails in
                // CreateDelegate and is skipped. Async void methods match because the delegate
                // returns void.
                try
                {
                    // Only register op if method has PacketHandlerAttr attribute
                    foreach (PacketHandlerAttribute prop in method.GetCustomAttributes(typeof(PacketHandlerAttribute), false))
                    {
                        // Create a delegate for the method and register it for the op(s)
                        var handler = (PacketHandlerFunc)method.CreateDelegate(typeof(PacketHandlerFunc), this);
                        // One attribute may list several ops, and all of them share the same
                        // delegate.
                        foreach (int op in prop.Ops)
                            Register(op, handler);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }

    #region PacketHandler Attribute

    /// <summary>
    /// Used for easy packet handler registrations (Call RegisterMethods())
    /// </summary>
    public class PacketHandlerAttribute : Attribute
    {
        /// <summary>
        /// The ops that the handler can handle (can handle multiple ops :)
        /// </summary>
        public int[] Ops { get; private set; }

        public PacketHandlerAttribute(params int[] ops)
        {
            // An empty ops array makes RegisterMethods register nothing for that method.
            Ops = ops;
        }
    }

    #endregion

    #region Task Item

    /// <summary>
    /// Used to store information on an incoming packet.
    /// </summary>
    public class PacketHandlerVars
    {
        /// <summary>
        /// Keeps a handler together with its connection and packet so it can be invoked later.
        /// </summary>
        public FenmevanClient Connection { get; set; }
        public Packet Packet { get; set; }
        public PacketHandler<FenmevanClient>.PacketHandlerFunc Handler { get; set; }

        public PacketHandlerVars(PacketHandler<FenmevanClient>.PacketHandlerFunc handler, FenmevanClient client, Packet packet)
        {
            Handler = handler;
            Connection = client;
            Packet = packet;
        }
    }
    #endregion
}

using MonoGame.Extended.Entities;

namespace Fenmevan.Network
{
    /// <summary>
    /// Handles one received packet for a connection type derived from FenmevanClient.
    /// </summary>
    public interface IPacketHandler<TConnection> where TConnection : FenmevanClient
    {
        void Handle(TConnection conn, Packet packet);
    }
}

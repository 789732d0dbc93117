// Stand-in for the game's servers (not the real servers): the Nummus store. Billing here never takes a payment,
// so the stand-in has seen no purchase: it refuses every purchase token sent to be validated and every refund,
// with the messages the client shows.
using Fenmevan.Network;

namespace Fenmevan.Server
{
    public partial class FenmevanServer
    {
        void OnStore(Session session, Packet packet)
        {
            switch (packet.OpCode)
            {
                case Op.CP_VALIDATE_PURCHASE:
                    // Product and token: a token it has not seen counts as used.
                    Message(session, MsgType.PurchaseConsumed);
                    break;
                case Op.SP_REFUND:
                    // Hero name and purchase id: the account has no purchase to refund.
                    Message(session, MsgType.CannotRefund);
                    break;
            }
        }
    }
}

using Fenmevan.Database;
using Fenmevan.Gui.Controls;
using Fenmevan.Network;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using MonoGame.Extended.Gui.Controls;
using Xunit;

namespace Fenmevan.Tests.Server
{
    /// <summary>
    /// Trade between this hero and a scripted one against the stand-in: the request on both sides,
    /// the offers, both acceptances and the items moved in the kept inventories, a cancel on either
    /// side, and the heroes the stand-in refuses.
    /// </summary>
    public class TradeTests : ServerTestBase
    {
        const short WarpScroll = 18013, HpPotion = 18001;

        public TradeTests(GameFixture game) : base(game)
        {
        }

        static int Amount(short itemId) => Account.Instance.Player.Inventory.GetItems(i => i.Id == itemId).Values.Sum(i => i.Amount);

        /// <summary>
        /// The other hero asks for a trade with this one, which asks in turn from the other's card: the
        /// offer dialogs open.
        /// </summary>
        void OpenTrade(SecondClient other)
        {
            other.Channel.Send(Op.CP_REQ_TRADE, p => p.PutInt(Account.Instance.Player.Handle));
            other.Channel.Expect(Op.SP_REQ_TRADE);
            Card(other.Name);
            Press("Trade");
            other.Channel.Expect(Op.SP_REQ_TRADE_OK);
            Find(DbManager.FindMessage("YourOffer"));
        }

        /// <summary>
        /// This hero offers its warp scroll, the other its five HP potions; both offers are then shown.
        /// </summary>
        void MakeOffers(SecondClient other)
        {
            _game.Tap(Shown(c => c is ItemButton b && ((Item)b.Tag).Id == WarpScroll));
            Press("Offer");
            other.Channel.Send(Op.CP_OFFER, p =>
            {
                p.PutShort(1);
                p.PutInt(other.WorldIds[HpPotion]);
                p.PutShort(HpPotion);
                p.PutInt(5);
            });
            other.Channel.Expect(Op.SP_OFFERS_COMPLETE);
            Find(DbManager.FindMessage("TheirOffer"));
        }

        [Fact]
        public void OffersChangeHandsOnceBothAcceptAndAreKept()
        {
            using var other = MeetAnotherHero();
            OpenTrade(other);
            MakeOffers(other);
            var offer = other.Channel.Expect(Op.SP_OTHER_OFFER);
            Assert.Equal(1, offer.GetShort());
            offer.GetInt();
            Assert.Equal((WarpScroll, 1), (offer.GetShort(), offer.GetInt()));

            Press("AcceptTrade");
            Press("AreYouSure");
            other.Channel.Send(Op.CP_COMPLETE_TRADE);
            other.Channel.Expect(Op.SP_TRADE_OK);
            // This hero's trade emote, raised with its request, goes down for the heroes around.
            other.Channel.Expect(Op.SP_EMOTE);
            var emote = other.Channel.Expect(Op.SP_EMOTE);
            Assert.Equal((Account.Instance.Player.Handle, (byte)EmoteType.None), (emote.GetInt(), emote.GetByte()));
            Find(DbManager.FindMessage("TradeSuccessfull"));
            Assert.Equal((0, 10), (Amount(WarpScroll), Amount(HpPotion)));
            Press("OK");

            LogOutAndIn();
            Assert.Equal((0, 10), (Amount(WarpScroll), Amount(HpPotion)));
        }

        [Fact]
        public void CancelOnEitherSideEndsTheTradeWithNothingMoved()
        {
            using var other = MeetAnotherHero();
            OpenTrade(other);
            Press("Cancel");
            other.Channel.Expect(Op.SP_CANCEL_TRADE);
            Find("Trade cancelled!");
            Press("OK");

            OpenTrade(other);
            MakeOffers(other);
            other.Channel.Send(Op.CP_REQ_TRADE_CANCEL);
            Find("Trade cancelled!");
            Press("OK");

            LogOutAndIn();
            Assert.Equal((1, 5), (Amount(WarpScroll), Amount(HpPotion)));
        }

        [Fact]
        public void BusyOrDistantHeroIsRefused()
        {
            using var other = MeetAnotherHero();
            using var third = new SecondClient(GameConfig.LoginPort);
            // The other hero waits on a trade with a third one.
            other.Channel.Send(Op.CP_REQ_TRADE, p => p.PutInt(third.Handle));
            other.Channel.Expect(Op.SP_REQ_TRADE);
            Card(other.Name);
            Press("Trade");
            Find(DbManager.FindMessage("CannotTrade"));
            Press("OK");

            // Six tiles south of this hero.
            other.Channel.Send(Op.CP_REQ_TRADE_CANCEL);
            for (byte y = 10; y < 16; y++)
                other.Channel.Send(Op.CP_MOVE_PC, p =>
                {
                    p.PutByte(10);
                    p.PutByte(y);
                    p.PutByte(1);
                });
            other.Channel.Send(Op.CP_REQ_TRADE, p => p.PutInt(Account.Instance.Player.Handle));
            Assert.Equal((byte)MsgType.CannotTrade, other.Channel.Expect(Op.SP_MESSAGE).GetByte());
        }
    }
}

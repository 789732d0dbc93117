// Stand-in for the game's servers (not the real servers): the town NPC's talk. A tap on the NPC opens its
// greeting of dialogues-en.txt; the choices its dialogues send back open the shop, sell, skin and bank dialogs;
// it takes back the potion its quest asks for and pays for it; and a hero learns the spells it lacks from
// its spell books.
using Fenmevan.Network;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Server
{
    public partial class FenmevanServer
    {
        partial class Hero
        {
            // The quests it has handed in.
            public List<short> Quests = new List<short>();
        }

        // The NPC's dialogues: its greeting, the trade and bank choices, its quest and the answers to a hand-in.
        const int Greeting = 1, TradeDialogue = 2, BankDialogue = 3, QuestDialogue = 5, Thanks = 6, NoPotion = 7;

        // The quest its quest dialogue names ("q1") and the item the quest asks for, paid at its price.
        const short Quest = 1;
        const int QuestItem = 18001;

        // The spell of spells-en.txt a new hero does not know, to learn it from the NPC's spell books.
        const short TaughtSpell = 12002;

        /// <summary>
        /// The quests block of SP_CHANNEL_CONNECT_OK: none under way, then those handed in.
        /// </summary>
        static void PutQuests(Packet r, Hero hero)
        {
            r.PutShort(0);
            r.PutShort(hero.Quests.Count);
            foreach (short quest in hero.Quests)
                r.PutShort(quest);
        }

        /// <summary>
        /// The quest dialogue's hand-in (its CP_MAP_ACTION): the NPC takes the potion and pays its price, once;
        /// without a potion it says so.
        /// </summary>
        void HandIn(Session session, short dialogue)
        {
            var hero = session.Hero;
            if (dialogue != QuestDialogue || hero.Quests.Contains(Quest))
                return;
            if (!TakeItem(session, QuestItem, 1))
            {
                Send(session, Op.SP_DIALOG, r => r.PutInt(NoPotion));
                return;
            }
            int pay = (int)ItemData(QuestItem)["price"];
            hero.Quests.Add(Quest);
            AddItem(session, Money, pay);
            Send(session, Op.SP_QUEST_PASS, r =>
            {
                r.PutInt(Thanks);
                r.PutShort(Quest);
                r.PutShort(Money);
                r.PutInt(pay);
            });
        }

        void OnNpc(Session session, Packet packet)
        {
            var hero = session.Hero;
            switch (packet.OpCode)
            {
                case Op.CP_SET_TARGET:
                    // The target the world area has just set: the town's NPC greets the hero.
                    if (_monsters.Any(m => m.Handle == hero.Target && m.Type == EntityNpc && m.MapId == hero.MapId))
                        Send(session, Op.SP_DIALOG, r => r.PutInt(Greeting));
                    break;
                case Op.CP_DIALOG:
                    {
                        // The dialogue the talk ended on, and the number of the option chosen when it ended
                        // on one (a frame a byte longer).
                        int dialogue = packet.GetInt();
                        byte choice = packet.Length > 10 ? packet.GetByte() : (byte)0;
                        if (dialogue == TradeDialogue && choice == 1)
                            SendShop(session);
                        else if (dialogue == TradeDialogue && choice == 2)
                            Send(session, Op.SP_SELL_DIALOG);
                        else if (dialogue == TradeDialogue && choice == 3)
                            // Every skin shop's skins.
                            Send(session, Op.SP_SKIN_DIALOG, r => r.PutByte(0));
                        else if (dialogue == BankDialogue && choice > 0)
                            SendBank(session, _accounts.Values.First(a => a.Heroes.Contains(hero)), choice == 2);
                        break;
                    }
                case Op.CP_ACQUIRE_SPELL:
                    {
                        // A spell the hero lacks, at the level asked, for that level's points as the spells
                        // screen counts them.
                        short id = packet.GetShort();
                        byte level = packet.GetByte();
                        var spell = Table("spells").FirstOrDefault(s => (short)s["id"] == id);
                        if (spell == null || hero.Spells.ContainsKey(id) || level < 1 || level > (int)spell["maxLevel"] || SpellLevelPoints[level - 1] > hero.SpellPoints)
                            break;
                        hero.SpellPoints -= (short)SpellLevelPoints[level - 1];
                        hero.Spells[id] = level;
                        Send(session, Op.SP_SPELL, r =>
                        {
                            r.PutShort(id);
                            r.PutByte(level);
                            r.PutShort(hero.SpellPoints);
                        });
                        break;
                    }
            }
        }
    }
}

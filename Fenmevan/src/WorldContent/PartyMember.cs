/*
 * Pairs a party member's online, captain and ready flags with a Player created with false as its
 * second argument and filled with the given name, handle, id and appearance. Party changes both
 * the flags and the Player's fields after creation.
 */
using Microsoft.Xna.Framework.Graphics;
using Fenmevan.Entities.Components;

namespace Fenmevan.WorldContent
{
    public class PartyMember
    {
        public PartyMember(Microsoft.Xna.Framework.Game game, string name, long playerId, 
            int handle, bool isOnline, bool isCaptain, bool isReady, HeroAppearance appearance)
        {
            IsOnline = isOnline;
            IsCaptain = isCaptain;
            IsReady = isReady;
            Player = new Player(game, false);
            Player.Name = name;
            Player.Handle = handle;
            Player.Id = playerId;
            Player.Appearance = appearance;
        }
        public bool IsOnline { get; set; }
        public bool IsCaptain { get; set; }
        public bool IsReady { get; set; }
        public Player Player { get;}
    }
}

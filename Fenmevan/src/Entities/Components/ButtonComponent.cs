/*
 * Decides which clickable button shows over the local player's target and handles clicks on it.
 * Update sets ButtonType to Revive for a dead target, to PvP in pvp maps, or to None. HasClick
 * then dispatches a click that lands inside the target's raised bounds. A revive starts in
 * OnRevive, which requests the revive time and flags the player as reviving. UpdateRevive then
 * counts that time down each frame, cancelling if the player moves out of range and sending the
 * heal once less than a second remains.
 */
using Microsoft.Xna.Framework.Input;
using MonoGame.Extended.Input;
using Fenmevan.Gui;
using Fenmevan.Network;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System;
using Fenmevan.Database;

namespace Fenmevan.Entities.Components
{
    public class ButtonComponent
    {
        private GameplayControls _gameControls;

        public Player Character { get; set; }

        /// <summary>
        /// Reads and writes the account player's target rather than Character.Target. With no
        /// target it reads 0 and ignores writes. A value of -1 marks that no revive is in progress.
        /// </summary>
        public int ReviveTime {
            get {
                if (WorldContent.Account.Instance.Player.Target == null)
                    return 0;
                else
                   return WorldContent.Account.Instance.Player.Target.ReviveTime;

            }
            set  {
                if (WorldContent.Account.Instance.Player.Target != null)
                    WorldContent.Account.Instance.Player.Target.ReviveTime = value;

            }


        }
       
        /// <summary>
        /// Non-null only while ability 10031 is held; without it, HasClick and OnAttack do nothing.
        /// </summary>
        public ICharacter Target
        {
            get
            {
                if (Character.Abilities.Has(10031, 0))
                    return Character.Target;
                else
                    return null;
            }

        }

        public ButtonType ButtonType { get; internal set; }


        internal ButtonComponent(Microsoft.Xna.Framework.Game game, Player character)
        {
            Character = character;
            FenmevanGame Ggame = (FenmevanGame)game;
            _gameControls = Ggame.GameControls;            
            // Clears any revive countdown on the current target, if there is one.
            ReviveTime = -1;
            
        }

        public void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // A dead target gets a Revive button. A living character in a pvp or pvpArena map gets a
            // PvP button unless condition 8014 is present.
            if (!Target.IsAlive)
            {
                ButtonType = ButtonType.Revive;
                UpdateRevive(gameTime);
            }
            else if(Character.IsAlive && (Character.Map.MapType == Map.MapType.pvp ||Character.Map.MapType == Map.MapType.pvpArena ) && !Character.Conditions.Has(8014,0))
            {
                ButtonType = ButtonType.PvP;

            }
            else
            {
                ButtonType = ButtonType.None;
            }
        }

        /// <summary>
        /// Runs only while ReviveTime is positive and the player is reviving. Example: ReviveTime
        /// 1010 and a 16 ms frame give 994. The 16 ms elapsed is positive, so the distance is
        /// checked, and since 994 is below 1000 the heal is sent and the countdown cleared.
        /// </summary>
        private void UpdateRevive(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (ReviveTime > 0 && ReviveTime > -1)

                if (Character.IsRevivingPlayer)
                {
                    int time = ReviveTime - (int)gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (ReviveTime - time > 0 )
                    {
                        if(!WithinReviveDistance())
                        {
                            Character.IsRevivingPlayer = false;
                            ReviveTime = -1;
                            return;
                        }
                    }
                
                   
                    ReviveTime = time;


                    if (ReviveTime < 1000)
                    {
                        CharacterSend.CP_PC_HEAL((WorldContent.Player)WorldContent.Account.Instance.Player.Target);
                        Character.IsRevivingPlayer = false; 
                        ReviveTime = -1;
                    }
                }
        }
        internal bool HasClick(Microsoft.Xna.Framework.Vector2 position)
        {
            if (Target == null)
                return false;
            var bounds = Target.GetBounds(false);
            var spriteRectangle = new Microsoft.Xna.Framework.Rectangle(bounds.Location, bounds.Size);
            // The hit area is the target's bounds moved 20 px up.
            spriteRectangle.Offset(new Microsoft.Xna.Framework.Point(0,-20));


            if (ButtonType == ButtonType.Revive  && spriteRectangle.Contains(position))
            {
                OnRevive();
                return true;
            }
            if (ButtonType == ButtonType.PvP && spriteRectangle.Contains(position))
            {
                OnAttack();
                return true;
            }
            return false;
        }

        private void OnAttack()
        {
            if (Target == null)
                return;

            // The map type is checked again, so an attack is sent only from pvp or pvpArena maps;
            // the target is cleared afterwards.
            bool inPvpArena = WorldContent.Account.Instance.Player.Map.MapType == Map.MapType.pvp ||  WorldContent.Account.Instance.Player.Map.MapType == Map.MapType.pvpArena;

            if (inPvpArena)
            {

                CharacterSend.CP_ATTACK(Target.Handle, Target.EntityType);
                WorldContent.Account.Instance.Player.SetTarget(null);

            }


        }

        private void OnRevive()
        {

            if (WithinReviveDistance())
            {
                CharacterSend.CP_GET_REVIVETIME(Target.Handle);
                Character.IsRevivingPlayer = true; 

            }
            else
            {
                var item = DbManager.FindMessage("TooFarHeal");
                _gameControls.HudText = item;
            }
        }

        public void OnStopRevive()
        {
            ReviveTime = -1;
        }

        private bool WithinReviveDistance()
        {
     
            // In range means within 28.2 world units of the target's position.
            return Character.Position.WithinDistance(Target.Position, 28.2f);
 
        }
  
    }
}

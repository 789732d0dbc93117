/*
 * Draws status icons for each entity with an emote component, but only when it has a transform, is
 * inside the camera's map rectangle and is not hidden. EmoteRight picks one icon, drawn to the
 * right of the character. When EmoteLeft is set, a skull tinted with EmoteColor is drawn to the
 * left, and then the emote is advanced. The right icons use the Draw overload without a layer
 * depth, while the skull is given an explicit depth of 0.95 and a 1.2 scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoGame.Extended;
using MonoGame.Extended.Entities;
using MonoGame.Extended.Entities.Systems;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Entities.Components;
using Fenmevan.Utils;
using Fenmevan.WorldContent;

namespace Fenmevan.Entities.Systems.Draw
{
    /// <summary>
    /// Draws status icons to the right of a character and a tinted skull to the left.
    /// </summary>
    public class EmoteSystem : EntityDrawSystem
    {
        private readonly SpriteBatch _spriteBatch;
        private readonly Camera _camera;

        private ComponentMapper<EmoteComponent> _emoteMapper;
        private ComponentMapper<Transform2> _transformMapper;

        public EmoteSystem(SpriteBatch spriteBatch, Camera camera, Game game) : base(Aspect.All(typeof(EmoteComponent)))
        {
            _spriteBatch = spriteBatch;
            _camera = camera;
        }

        public override void Initialize(IComponentMapperService mapperService)
        {
            _transformMapper = mapperService.GetMapper<Transform2>();
            _emoteMapper = mapperService.GetMapper<EmoteComponent>();
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (var entityId in ActiveEntities)
            {
                var transform = _transformMapper.Get(entityId);
                var emote = _emoteMapper.Get(entityId);
                // Needed because the aspect asks only for EmoteComponent, so an active entity may
                // have no Transform2.
                if(transform == null || emote == null) continue;
                // Unlike AnimationSystem, the camera rectangle is not enlarged here, so a
                // character whose anchor is just off screen gets no emote even if its sprite
                // shows.
                if(!_camera.MapRectangle.Contains(transform.Position)) continue;
                if(emote.IsHidden) continue;

                // Shield uses the disconnect icon; NPC and Inventory draw nothing.
                if (emote.EmoteRight != Const.EmoteType.None)
                {
                    // The icon goes 12 units right of and 2 units above the character's position,
                    // drawn from its top-left corner with no origin or scaling.
                    var rotationPos = new Vector2(transform.Position.X + 12, transform.Position.Y - 2);
                    switch (emote.EmoteRight)
                    {
                        case Const.EmoteType.Chat:
                            // The atlas lookup runs every frame for each visible emote.
                            _spriteBatch.Draw(GameConfig.Atlas.GetRegion("chat-emote"), rotationPos, Color.White);
                            break;
                        case Const.EmoteType.Trade:
                            _spriteBatch.Draw(GameConfig.Atlas.GetRegion("trade-emote"), rotationPos, Color.White);
                            break;
                        case Const.EmoteType.Menu:
                            _spriteBatch.Draw(GameConfig.Atlas.GetRegion("menu-emote"), rotationPos, Color.White);
                            break;
                        case Const.EmoteType.Disconnected:
                            _spriteBatch.Draw(GameConfig.Atlas.GetRegion("disconnect-emote"), rotationPos,
                                Color.White);
                            break;
                        case Const.EmoteType.Shield:
                            _spriteBatch.Draw(GameConfig.Atlas.GetRegion("disconnect-emote"), rotationPos,
                                Color.White);
                            break;
                        case Const.EmoteType.NPC:
                            break;
                        case Const.EmoteType.Inventory:
                            break;
                    }
                }

                if (emote.EmoteLeft != Const.EmoteType.None)
                {
                    // With a zero origin, the 1.2 scale grows the skull right and down from this
                    // point, which is 2 left of and 2 above the character.
                    var skullPos = new Vector2(transform.Position.X - 2, transform.Position.Y - 2);
                    // 0.95 sits above the 0.5 to about 0.9 range that AnimationSystem gives
                    // character sprites.
                    var depth = 0.95f;
                    var skullScale = new Vector2(1.2f, 1.2f);
                    _spriteBatch.Draw(GameConfig.Atlas.GetRegion("skull-emote"), skullPos, emote.EmoteColor, 0, Vector2.Zero,
                        skullScale, SpriteEffects.None, depth);
                    // The emote only advances while a left emote is shown, so its timing pauses
                    // whenever EmoteLeft is None.
                    emote.Update(gameTime);
                }
            }
        }
    }
}

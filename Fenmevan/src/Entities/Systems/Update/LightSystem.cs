/*
 * Builds the list of lights on request from two sources. One is the entity light components,
 * shrunk with distance from the local player. The other is every individual attack in each attack
 * collection that has a light radius. Both lists are tracked per component type from the mappers'
 * add and remove events and are read only by GetLights, under the same lock. Update does no work.
 */
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Entities;
using MonoGame.Extended.Entities.Systems;
using Fenmevan.Entities.Components;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using Fenmevan.WorldContent;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Entities.Systems.Update
{
    public class LightSystem : EntityUpdateSystem
    {
        private ComponentMapper<AttackComponentCollection> _attackMapper;
        private ComponentMapper<LightComponent> _lightMapper;
        /// <summary>
        /// Each list is filled from its own mapper's events, independently of the other.
        /// </summary>
        private List<LightComponent> _lights;
        private List<AttackComponentCollection> _attacks;
        private object _objLock = new object();
        public LightSystem()
			: base(Aspect.All(typeof(AttackComponentCollection), typeof(LightComponent)))
		{
		}

		public override void Initialize(IComponentMapperService mapperService)
        {
            _attackMapper = mapperService.GetMapper<AttackComponentCollection>();
            _lightMapper = mapperService.GetMapper<LightComponent>();

            _lightMapper.EntityAdded += LightEntityAdded;
            _lightMapper.EntityRemoved += LightEntityRemoved;

            _attackMapper.EntityAdded += AttackEntityAdded;
            _attackMapper.EntityRemoved += AttackEntityRemoved;

            // The lists are created here rather than at declaration, so GetLights depends on
            // Initialize having run.
            _lights = new List<LightComponent>();
            _attacks = new List<AttackComponentCollection>();
        }

        protected void LightEntityAdded(object sender, int entityId)
        {
            if (!_lightMapper.Has(entityId))
                return;
            lock(_objLock)
            {
                var component = _lightMapper.Get(entityId);
                _lights.Add(component);
            }
        }

        protected void LightEntityRemoved(object sender, int entityId)
        {
            if (!_lightMapper.Has(entityId))
                return;
            lock(_objLock)
            {
                var component = _lightMapper.Get(entityId);
                _lights.Remove(component);
            }
        }
        protected void AttackEntityAdded(object sender, int entityId)
        {
            if (!_attackMapper.Has(entityId))
                return;
            lock (_objLock)
            {
                var component = _attackMapper.Get(entityId);
                _attacks.Add(component);
            }
        }

        protected void AttackEntityRemoved(object sender, int entityId)
        {
            if (!_attackMapper.Has(entityId))
                return;
            lock (_objLock)
            {
                var component = _attackMapper.Get(entityId);
                _attacks.Remove(component);
            }
        }
        public List<Light> GetLights()
        {
            lock(_objLock)
            {
                var lights = new List<Light>();
                //lights from entities
                foreach (var a in _lights.ToList())
                {
                    if (a != null)
                        if (a.Radius > 0)
                        {
                            var position = a.Position;
                            var radius = a.Radius;
                            //shadow
                            var distance = position.DistanceTo(Account.Instance.Player.AbsolutePosition);
                            if (distance > 200)
                            {
                                //0-145
                                //200-345
                                var b = 1 - (distance - 200) / 145;
                                radius = (int)(radius * b);
                            }

                            // Entity lights are offset by (10, 10) from the component position,
                            // while attack lights below use their position unchanged.
                            if (radius > 0)
                                lights.Add(new Light((position + new Vector2(10, 10)), radius, LightType.light));
                        }

                }
                //lights from attacks
                foreach (var a in _attacks.ToList())
                {
                    if (a != null)
                    {
                        // Each attack in a collection becomes its own light, with its float radius
                        // truncated to an int.
                        foreach (var b in a.AttackCollection.ToList())
                        {
                            if (b != null)
                                if (b.LightRadius > 0f)
                                    lights.Add(new Light(b.Position, (int)b.LightRadius, LightType.light));
                        }
                    }



                }
                return lights;
            }


        }
        /// <summary>
        /// Nothing happens per frame; lights are produced only when GetLights is called.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
        }
    }
}

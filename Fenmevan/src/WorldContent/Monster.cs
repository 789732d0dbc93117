/*
 * Client-side model of a non-player character. It keeps stats, abilities, appearance, a queue of
 * pending movements and the current animation state, and pushes changes into the components
 * attached to its Entity: health bar, rising text, chat text, emotes, light and animation. Most
 * methods skip the component work when Entity is null, so the model can be built and updated
 * before it is placed in the world. Attack, SetTile and SetSpeed read components from Entity
 * without checking it, so they need Entity set first. Clone builds a new instance with copied
 * stats and abilities.
 */
using MonoGame.Extended;
using Fenmevan.Database;
using Fenmevan.Entities.Components;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using static Fenmevan.Entities.Components.AnimationComponent;
using Microsoft.Xna.Framework;
using MonoGame.Extended.Sprites;
using MonoGame.Extended.Entities;

namespace Fenmevan.WorldContent
{
    public class Monster : ICharacter, IHandle
    {
        /// <summary>
        /// Raw weapon type as assigned; reads go through GetWeaponType, so callers only ever see
        /// the mapped kind.
        /// </summary>
        private EquipType _weaponType = EquipType.None;
        /// <summary>
        /// Backs IsHidden; only SetHidden changes it.
        /// </summary>
        private bool _hidden = false;
        private Vector2 _absolutePosition;
        #region Properties
        public short Id { get; }
        public int Handle { get; }
        public bool CanDestroy { get; set; }
        public int MapId { get; set; }
        public EntityType EntityType { get; set; }
        public string Name { get; set; }
        public MonoGame.Extended.Entities.Entity Entity { get; set; }
        public IAppearance Appearance { get; set; }
        public short Level { get; set; }
        public byte Size { get; set; }
        public Vector2 Position { get; set; }
        public Vector2 AbsolutePosition
        {
            get
            {
                // Vector2.Zero means unset. The first read then copies the current Position and
                // keeps it, so later Position changes are not followed until this is zeroed again.
                if (_absolutePosition == Vector2.Zero)
                    _absolutePosition = Position;
                return _absolutePosition;
            }
            set
            {
                _absolutePosition = value;
            }
        }
        public Vector2 OffsetPosition { get; set; } = Vector2.Zero;
        public byte Z { get; set; }
        public ConcurrentQueue<Movement> Movements { get; set; }
        public Vector2 Velocity { get; set; }
        public bool IsStartMove { get; set; } = false;
        public EmoteType EmoteRight { get; set; }
        public EmoteType EmoteLeft { get; set; }
        public int ReviveTime { get; set; }
        public AttackAnimation AttackAnimation1 { get; set; }
        public AttackAnimation AttackAnimation2 { get; set; }
        public Vector2 Direction { get; set; }
        public ICharacter Target { get; set; }
        public float Speed { get; set; }
        public bool IsMoving { get; set; }
        public Stats Stats { get; set; }
        public Abilities Abilities { get; set; }
        public bool IsAlive
        {
            get
            {
                // Depends only on Hp; MaxHp and the Dead animation state are not consulted.
                return Stats.Hp > 0;
            }
        }
        public EquipType WeaponType
        {
            get
            {
                // Axe, Spear, Gloves, None and every type without its own case read as Sword;
                // SlingShot, Bow, ThrowingKnife and Wand pass through unchanged.
                return GetWeaponType(_weaponType);
            }
            set
            {
                _weaponType = value;
            }
        }
        public AnimationState Animation { get; private set; } = AnimationState.Idle;
        public TileTypes Tile { get; } = TileTypes.Empty;
        public bool IsHidden { get { return _hidden; } }
        public bool HasCollision { get; set; } = true;
        public byte SpriteIndex { get; set; }
        public Dictionary<long, Entity> Animations { get; set; }
        public bool DirectionUpdated { get; set; }
        /// <summary>
        /// Reads always give None and assignments are ignored.
        /// </summary>
        public MountIds Mount { get { return MountIds.None; } set { } }
        public bool IsJumping { get; set; }

        #endregion
        public Monster(short id, int handle, string name, byte imageIndex, EntityType et, Microsoft.Xna.Framework.Game game)
        {
            Id = id;
            SpriteIndex = imageIndex;
            Stats = new Stats();
            this.Abilities = new Abilities(this);
            Name = name;
            Appearance = new CharacterAppearance(game, et, imageIndex);
            Handle = handle;
            Movements = new ConcurrentQueue<Movement>();
            // Default facing is down (positive Y), which GetRotation maps to angle 0.
            Direction = new Vector2(0, 1);
            Animations = new Dictionary<long, Entity>();
            Speed = 0.5f;
        }
        /// <summary>
        /// Move the character in the world
        /// </summary>
        /// <param name="position"></param>
        /// <param name="direction"></param>
        /// <param name="processCollision"></param>
        public void Move(Vector2 position, Vector2 direction, bool processCollision)
        {
            // The movement starts 20 units behind the destination along the direction: position
            // (100,60) with direction (1,0) gives a start of (80,60).
            var from = position- (direction * 20f);
            var movement = new Movement(from, position, direction, Speed);
            movement.ProcessCollision = processCollision;
            Movements.Enqueue(movement);

            // Position jumps to the destination at once, while the queued Movement carries the
            // visible step.
            Position = position;
            // The PlayerComponent distance is reset to float.MaxValue only when this is the sole
            // queued step and nothing was already moving.
            if (Movements.Count <= 1 && !IsMoving)
            {
                PlayerComponent pc = Entity?.Get<PlayerComponent>();
                if (pc != null)
                    pc.Distance = float.MaxValue;
            }
            SetAnimation(AnimationState.Walking);

            IsMoving = true;
        }
        /// <summary>
        /// Initiate an attack
        /// </summary>
        /// <param name="target"></param>
        public void Attack(ICharacter target, AttackAnimation[] animations)
        {
            AttackComponentCollection ac = Entity.Get<AttackComponentCollection>();
            MonoGame.Extended.Size size = new MonoGame.Extended.Size(20, 20);
            ac.AddAttack(target.Entity, animations);
            
            // Only when the target is the local account's player is this monster registered as one
            // of its attackers; the cast expects that target to be a Player.
            if (target.Handle == Account.Instance.Player.Handle)
            {
                Player p = target as Player;
                p.AddAttacker(this);

            }
            // A Monster entity regains collision when it attacks.
            if (EntityType == Utils.Const.EntityType.Monster)
                HasCollision = true;
        }
        /// <summary>
        /// Modify_HPs the MP.
        /// </summary>
        /// <param name="hp">The HP.</param>
        /// <param name="mp">The MP.</param>
        public void Modify_HP_MP(int hp, int mp)
        {
            // Values are stored as given, and the HealthComponent works out its own ratio from
            // them; AddDamage instead passes the ratio in.
            Stats.Hp = hp;
            Stats.Mp = mp;
            if (Entity != null)
            {
                HealthComponent hc = Entity.Get<HealthComponent>();
                if (hc != null)
                    hc.CalculateRatio();
            }
        }
        /// <summary>
        /// Adds the damage.
        /// </summary>
        /// <param name="damage">The Damage.</param>
        public void AddDamage(short damage, int hp, int maxHp)
        {
            // The damage argument is not used: the hp and maxHp values replace the stats, and an
            // Hp below zero is stored as 0.
            Stats.Hp = hp;
            Stats.MaxHp = maxHp;
            if (Stats.Hp < 0)
                Stats.Hp = 0;
            if (Entity != null)
            {
                HealthComponent hc = Entity.Get<HealthComponent>();
                if (hc != null)
                    hc.SetRatio((float)hp / (float)maxHp);
                // The Dead state is set only when an Entity exists.
                if (Stats.Hp <= 0)
                    SetAnimation(AnimationState.Dead);
            }
        }
        /// <summary>
        /// Adds a rising text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="textType">The kind of text.</param>
        public void AddText(string text, TextRenderType textType)
        {
            if (Entity != null)
            {
                var rt = Entity.Get<RisingTextComponent>();
                // Miss and Block ignore the text; text types without a case add nothing.
                switch (textType)
                {
                    case TextRenderType.Attack:
                        rt.AddDamage(text, false);
                        break;
                    case TextRenderType.Critical:
                        rt.AddDamage(text, true);
                        break;
                    case TextRenderType.Miss:
                        rt.AddMiss();
                        break;
                    case TextRenderType.Block:
                        rt.AddBlock();
                        break;
                    case TextRenderType.HP:
                        rt.AddHP(text);
                        break;
                    case TextRenderType.MP:
                        rt.AddMP(text);
                        break;
                }
            }
        }
        public void SetChat(string name, string message)
        {
            if (Entity != null)
            {
                ChatTextComponent ct = Entity.Get<ChatTextComponent>();
                ct.SetText(name, message);
            }
        }
        /// <summary>
        /// Sets the animation.
        /// </summary>
        public void SetAnimation(AnimationState state)
        {
            // Dead is final. Once it is set, later calls never change Animation; they only turn
            // the light off by setting its radius to 0.
            if (Animation == AnimationState.Dead)
            {
                LightComponent lc = Entity?.Get<LightComponent>();
                if (lc != null)
                    lc.Radius = 0;
            }
            else
                Animation = state;
        }
        public void SetTarget(ICharacter character)
        {

        }
        public Rectangle GetBounds(bool finite)
        {
            if (Entity != null)
            {
                AnimationComponent ac = Entity.Get<AnimationComponent>();
                Transform2 transform = Entity.Get<Transform2>();
                if (transform != null && ac != null)
                {
                    // Taking one 20-unit tile off the height puts the rectangle's bottom 20 below
                    // the position: a 60-high sprite at y 100 gives a top of 60 and a bottom of
                    // 120.
                    int height = ac.Sprite.TextureRegion.Bounds.Height - 20;
                    if (finite)
                    {
                        // With finite, each coordinate snaps to the nearest multiple of 20: x 47
                        // becomes round(2.35) * 20 = 40.
                        int x = (int)(Math.Round(transform.Position.X / 20f) * 20);
                        int y = (int)(Math.Round(transform.Position.Y / 20f) * 20);
                        return new Rectangle(x, y - height, ac.Sprite.TextureRegion.Bounds.Width, ac.Sprite.TextureRegion.Bounds.Height);
                    }
                    return new Rectangle((int)transform.Position.X, (int)transform.Position.Y - height, ac.Sprite.TextureRegion.Bounds.Width, ac.Sprite.TextureRegion.Bounds.Height);
                }
                return Rectangle.Empty;
            }
            return Rectangle.Empty;
        }
        public float GetRotation()
        {
            // A zero direction is replaced with down, and this also changes Direction itself.
            if (Direction == Vector2.Zero)
                Direction = new Vector2(0, 1);
            // Subtracting a quarter turn makes down (0,1) angle 0. Right (1,0) gives -π/2, which
            // is wrapped below to 3π/2, so results fall in [0, 2π).
            float angle = (float)Math.Atan2((double)Direction.Y, (double)Direction.X) - 1.5707964f;
            if ((double)angle < 0.0)
                angle += 6.28318548f;
            return angle;
        }
        public Vector2 GetPosition()
        {
            if (Entity != null)
            {
                Transform2 transform = Entity.Get<Transform2>();
                if (transform != null)
                {
                    Vector2 offset = Vector2.Zero;
                    // Size 3 bodies report a point 20 units above the transform position.
                    if (Size == 3)
                        offset = new Vector2(0, 20f);
                        return transform.GetPosition() - offset;
                }
            }
            return Vector2.Zero;
        }
        public Vector2 GetSize()
        {
            switch (Size)
            {
                case 1:
                    return new Vector2(20, 20);
                case 2:
                    // Size 2 is 40 by 40 when facing sideways and 20 by 40 otherwise.
                    if (Direction.X != 0)
                        return new Vector2(40, 40);
                    return new Vector2(20, 40);
                case 3:
                    return new Vector2(40, 40);
                // Sizes other than 1 to 3, including 0, fall back to a single 20 by 20 tile.
                default:
                    return new Vector2(20, 20);
            }
        }
        private EquipType GetWeaponType(EquipType equipType1)
        {
            switch (equipType1)
            {
                case EquipType.SlingShot:
                    return EquipType.SlingShot;
                case EquipType.Bow:
                    return EquipType.Bow;
                case EquipType.ThrowingKnife:
                    return EquipType.ThrowingKnife;
                case EquipType.Axe:
                    return EquipType.Sword;
                case EquipType.Spear:
                    return EquipType.Sword;
                case EquipType.Sword:
                case EquipType.None:
                    return EquipType.Sword;
                case EquipType.Wand:
                    return EquipType.Wand;
                case EquipType.Gloves:
                    return EquipType.Sword;
                case EquipType.Quiver:
                case EquipType.Shield:
                case EquipType.Book:
                    break;
            }
            return EquipType.Sword;
        }

        public void SetTile(TileTypes tileType)
        {
            // The tile is stored as an int on the PlayerComponent; the Tile property keeps its
            // Empty value.
            PlayerComponent pc = Entity.Get<PlayerComponent>();
            pc.Tile = (int)tileType;
        }

        public void SetHidden(bool hidden)
        {
            // The flag is stored even without an Entity; with one, the health, emote and chat text
            // components must all be attached.
            _hidden = hidden;
            if (Entity != null)
            {
                HealthComponent hc = Entity.Get<HealthComponent>();
                hc.IsHidden = _hidden;
                EmoteComponent ec = Entity.Get<EmoteComponent>();
                ec.IsHidden = _hidden;
                ChatTextComponent ct = Entity.Get<ChatTextComponent>();
                ct.IsHidden = _hidden;
            }
        }
        public void SetSpeed(float speed)
        {
            Speed = speed;
            // The sprite reset is skipped when no AnimationComponent is attached.
            var ac = Entity.Get<AnimationComponent>();
            if (ac != null)
                ac.ResetSprite();
        }
        public ICharacter Clone(Microsoft.Xna.Framework.Game game)
        {
            // The appearance built by the constructor is replaced below by this instance's
            // Appearance, so both share it. Entity, positions, movements and animation start from
            // their defaults.
            Monster foe = new Monster(Id,
            Handle,
            Name,
            SpriteIndex,
            EntityType, game);
            // Stats are copied through Stats.Clone and each ability item is re-added, so the two
            // ability lists are separate containers.
            foe.Stats = Stats.Clone();
            foreach (var item in Abilities.GetList())
                foe.Abilities.Add(item);
            foe.Appearance = Appearance;
            return foe;
        }

    }
}

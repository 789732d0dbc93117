/*
 * Holds the client-side state of one character, local or remote, and copies each change onto the
 * components of its entity so that drawing and animation follow. Calls such as Move, Warp,
 * Collision, Modify_HP_MP, LevelUp, AddDamage and SetEmote first update the plain properties,
 * then, if Entity is set, push the new values to AnimationComponent, PlayerComponent, Transform2,
 * HealthComponent or RisingTextComponent. Entity may be null, so most methods check it, but
 * SetMount, SetSpeed and Attack do not. Only an instance built with currentPlayer true gets
 * Inventory, Party, Attackers and the other per-account collections, and Account.Instance.Player
 * is reached directly from Attack, Warp and SetTarget.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MonoGame.Extended;
using MonoGame.Extended.Entities;
using Fenmevan.Database;
using Fenmevan.Entities.Components;
using Fenmevan.Network;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;

namespace Fenmevan.WorldContent
{
    /// <summary>
    /// Handle identifies a character at run time: it keys the Attackers dictionary and is compared
    /// with Account.Instance.Player.Handle to tell whether this instance is the local player.
    /// </summary>
    public class Player : ICharacter, IHandle
    {
        /// <summary>
        /// Backing field for AbsolutePosition; Vector2.Zero here means "not set yet".
        /// </summary>
        private Vector2 _absolutePosition;

        private bool _canMove = true;
        private bool _hidden;

        public bool IsRevivingPlayer { get; internal set; }

        private Vector2 _velocity;
        private EquipType _weaponType;
        private MountIds _mount;

        public bool CanDestroy { get; set; }
        public long Id { get; set; }
        public DateTime LastPlayed { get; set; }
        public long AccountId { get; set; }
        public byte Index { get; set; }
        public string Name { get; set; }
        public string TeamName { get; set; }
        public IAppearance Appearance { get; set; }
        public Entity Entity { get; set; }

        public Inventory Inventory { get; private set; }
        public Party Party { get; private set; }

        public short Level { get; set; }
        public int Channel { get; set; }
        public int MapId { get; set; }

        public Vector2 Position { get; set; }

        /// <summary>
        /// The first read while the field is zero copies Position in and keeps it, e.g. Position
        /// (40,60) gives (40,60), and later Position changes are not seen until the setter runs. A
        /// real position of (0,0) is treated as unset and replaced by Position on every read.
        /// </summary>
        public Vector2 AbsolutePosition
        {
            get
            {
                if (_absolutePosition == Vector2.Zero)
                    _absolutePosition = Position;
                return _absolutePosition;
            }
            set => _absolutePosition = value;
        }

        public Vector2 OffsetPosition { get; set; }

        public byte Z { get; set; }
        /// <summary>
        /// Filled by Move and emptied by Warp; a concurrent queue lets the entries be produced and
        /// consumed from different threads.
        /// </summary>
        public ConcurrentQueue<Movement> Movements { get; set; }
        public int RandomSeed { get; set; }
        public int ReviveTime { get; set; }
        public Vector2 Velocity { get => _velocity; set => _velocity = value; }
        public Vector2 WarpPosition { get; set; }
        public Abilities Abilities { get; set; }
        public Stats Stats { get; set; }
        /// <summary>
        /// AddDamage clamps Hp at zero, so a killing hit makes this false rather than leaving a
        /// negative value.
        /// </summary>
        public bool IsAlive => Stats.Hp > 0;
        public bool IsMounted { get; set; }
        public HashSet<string> IgnoreList { get; set; }
        public Dictionary<string, bool> FriendList { get; set; }
        public int Handle { get; internal set; }
        public Vector2 Direction { get; set; }
        public EntityType EntityType { get; set; }
        public float Speed { get; set; }
        public EmoteType EmoteRight { get; private set; }
        public EmoteType EmoteLeft { get; private set; }
        public AttackAnimation AttackAnimation1 { get; set; }
        public AttackAnimation AttackAnimation2 { get; set; }
        public bool IsMoving { get; set; }

        public bool CanMove
        {
            get => _canMove;
            set => _canMove = value;
        }

        public float PotTime { get; set; }
        public float EquipCoolTime { get; set; }
        public float EscapeTime { get; set; }
        public ICharacter Target { get; private set; }

        /// <summary>
        /// The getter reads the weapon slot from Inventory, so it needs an instance built with
        /// currentPlayer true; the setter only stores into _weaponType.
        /// </summary>
        public EquipType WeaponType
        {
            get => Inventory.GetItem(EquipSlot.Weapon).EquipType;
            set => _weaponType = value;
        }

        public AnimationComponent.AnimationState Animation { get; private set; }
        public Trade Trade { get; set; }
        public Conditions Conditions { get; set; }
        public Quests Quests { get; set; }

        public TileTypes Tile { get; set; }

        public ClientSettings Settings { get; set; }

        public Direction WarpDirection { get; internal set; }

        public string IpAddress { get; internal set; }

        public QuestEnum QuestLine { get; internal set; }

        /// <summary>
        /// Keyed by attacker Handle, so AddAttacker counts each attacker once.
        /// </summary>
        public Dictionary<long, ICharacter> Attackers { get; internal set; }

        public bool HasActiveAbility { get; internal set; }

        public bool IsHidden => _hidden;

        public bool HasCollision { get; set; }
        public bool DirectionUpdated { get; set; }
        public Map Map { get; set; }

        /// <summary>
        /// The setter runs SetMount on every assignment, even with the same value, and needs Entity
        /// to be set.
        /// </summary>
        public MountIds Mount
        {
            get => _mount;
            set
            {
                _mount = value;
                SetMount(value);
            }
        }

        public bool IsJumping { get; set; }

        /// <summary>
        /// Defaults are level 1, channel 1 and speed 1. Collision is off until Attack hits a
        /// monster.
        /// </summary>
        public Player(Game game, bool currentPlayer)
        {
            Level = 1;
            Channel = 1;
            Speed = 1;
            EntityType = EntityType.Player;

            Movements = new ConcurrentQueue<Movement>();
            Stats = new Stats();
            Conditions = new Conditions(this);
            Appearance = new HeroAppearance(game);
            Map = new Map();
            Settings = new ClientSettings();

            // Only the local player gets the social, inventory, trade and combat collections; on
            // other instances they stay null.
            if (currentPlayer)
            {
                IgnoreList = new HashSet<string>();
                FriendList = new Dictionary<string, bool>();
                Abilities = new Abilities(this);
                Quests = new Quests();
                Inventory = new Inventory(game);
                Trade = new Trade();
                Attackers = new Dictionary<long, ICharacter>();
                Party = new Party(game, this);
                // The session key is cast to int, so higher bits that do not fit are lost.
                RandomSeed = (int) Account.Instance.SessionKey;
            }

            HasCollision = false;
        }

        /// <summary>
        /// Reads the account's rap sheet, not this character's. For each mute it takes minutes from
        /// now until the offense date, keeping the largest. A date 30 minutes ahead gives 30 and
        /// returns true; past dates give negatives, leaving 0 and false.
        /// </summary>
        public bool IsMuted()
        {
            var minute = 0.0;
            foreach (var offense in Account.Instance.RapSheet)
            {
                if (offense.Punishment == Punishment.Mute)
                    minute = Math.Max(offense.Date.Subtract(DateTime.Now).TotalMinutes, minute);
            }

            if (minute > 0)
                return true;
            return false;
        }


        /// <summary>
        /// Melee kinds Axe, Gloves and Spear fold into Sword, as do None and any value not listed.
        /// Ranged and magic kinds map to themselves.
        /// </summary>
        public EquipType GetWeaponType(EquipType type)
        {
            switch (type)
            {
                case EquipType.SlingShot:
                    return EquipType.SlingShot;
                case EquipType.Bow:
                    return EquipType.Bow;
                case EquipType.ThrowingKnife:
                    return EquipType.ThrowingKnife;
                case EquipType.Axe:
                    return EquipType.Sword;
                case EquipType.Gloves:
                    return EquipType.Sword;
                case EquipType.Spear:
                    return EquipType.Sword;
                case EquipType.Sword:
                    return EquipType.Sword;
                case EquipType.Wand:
                    return EquipType.Wand;
                case EquipType.HandMagic:
                    return EquipType.HandMagic;
                case EquipType.None:
                    return EquipType.Sword;
            }

            return EquipType.Sword;
        }

        /// <summary>
        ///     Player Animation
        /// </summary>
        public void SetEmote(EmoteType emote, bool isRight = true, bool serverSend = true)
        {
            if (isRight)
            {
                if (EmoteRight != emote)
                {
                    EmoteRight = emote;
                    if (Entity == null)
                        return;

                    var emoteComponent = Entity.Get<EmoteComponent>();
                    if (emoteComponent != null)
                        emoteComponent.EmoteRight = EmoteRight;
                    if (serverSend)
                        CharacterSend.CP_EMOTE(emote);
                }
            }
            else
            {
                EmoteLeft = emote;
                if (Entity == null)
                    return;

                var emoteComponent = Entity.Get<EmoteComponent>();
                if (emoteComponent != null)
                    emoteComponent.EmoteLeft = EmoteLeft;
            }
        }

        /// <summary>
        /// Screen axes run with Y downward, so North is (0,-1). A value not listed leaves Direction
        /// unchanged.
        /// </summary>
        internal void SetDirection(Direction direction)
        {
            switch (direction)
            {
                case WorldContent.Direction.East:
                    Direction = new Vector2(1, 0);
                    break;
                case WorldContent.Direction.North:
                    Direction = new Vector2(0, -1);
                    break;
                case WorldContent.Direction.West:
                    Direction = new Vector2(-1, 0);
                    break;
                case WorldContent.Direction.South:
                    Direction = new Vector2(0, 1);
                    break;
            }
        }

        /// <summary>
        /// Takes absolute values, not deltas. A positive Hp moves a Dead animation back to Idle,
        /// which is how a revive shows on screen.
        /// </summary>
        public void Modify_HP_MP(int hp, int mp)
        {
            Stats.Hp = hp;
            Stats.Mp = mp;
            if (Entity != null)
            {
                var health = Entity.Get<HealthComponent>();
                if (health != null)
                    health.CalculateRatio();

                var animation = Entity.Get<AnimationComponent>();
                if (animation != null)
                    if (Stats.Hp > 0 && animation.State == AnimationComponent.AnimationState.Dead)
                        animation.SetState(AnimationComponent.AnimationState.Idle);
            }
        }

        /// <summary>
        /// Adds to the stored total and lets the rising-text component show the gain.
        /// </summary>
        internal void ExpUp(int exp)
        {
            Stats.Exp += exp;
            if (Entity != null)
            {
                var rising = Entity.Get<RisingTextComponent>();
                rising?.ExpUp(exp);
            }
        }

        /// <summary>
        /// Accuracy and Agility are recomputed from the new level and truncated, e.g. level 10
        /// gives 12 and level 7 gives 8.4, stored as 8. MaxHp is lowered by BonusHP before
        /// Inventory.OnEquipChanged runs, and Inventory must exist, so this only works on the local
        /// player instance.
        /// </summary>
        internal void LevelUp(short lvl, short statPoints, short vitalityPoints, short spellPoints)
        {
            var diff = lvl - Level;
            Level = lvl;
            Stats.StatPoints = statPoints;
            Stats.VitalityPoints = vitalityPoints;
            Stats.SpellPoints = spellPoints;

            Stats.Accuracy = (int)(Level * 1.2f); 
            Stats.Agility = (int)(Level * 1.2f);
            Stats.MaxHp = Stats.MaxHp - Stats.BonusHP;

            Inventory.OnEquipChanged();

            if (Entity != null)
            {
                var rising = Entity.Get<RisingTextComponent>();
                rising?.LevelUp(lvl);
            }
        }

        /// <summary>
        /// The movement starts 20 units behind the target along the direction, e.g. position
        /// (100,100) with direction (1,0) starts at (80,100). Position jumps to the destination at
        /// once while the queued Movement carries the visual step. The walk animation starts only
        /// on the change from not moving to moving.
        /// </summary>
        public void Move(Vector2 position, Vector2 direction, bool processColiision)
        {
            var pos = position - direction * 20f;
            var movement = new Movement(pos, position, direction, Speed);

            movement.ProcessCollision = processColiision;
            Movements.Enqueue(movement);

            Position = position;

            // Setting Distance to float.MaxValue on the PlayerComponent is also done by
            // SetAnimation(None) and Warp whenever the character is moved or reset.
            var playerComponent = Entity?.Get<PlayerComponent>();
            if (playerComponent != null)
                playerComponent.Distance = float.MaxValue;

            if (Entity != null)
            {
                var anim = Entity.Get<AnimationComponent>();
                if (anim != null)
                    if (!IsMoving)
                    {
                        anim.StartWalking();
                        IsMoving = true;
                    }
            }
        }

        /// <summary>
        /// Unlike Move, no movement is queued. Position, Z, direction and the entity transform are
        /// set at once, and the PlayerComponent is flagged so it can react to the hit.
        /// </summary>
        internal void Collision(Vector2 position, byte z, Vector2 direction)
        {
            Position = position;
            Z = z;
            Direction = direction;

            if (Entity != null)
            {
                var anc = Entity.Get<PlayerComponent>();
                if (anc != null)
                    anc.Collision = true;

                var transform = Entity.Get<Transform2>();
                if (transform != null)
                    transform.Position = position;
            }
        }

        /// <summary>
        /// Entity is used without a null check. When the target is the local player, this attacker
        /// is recorded on it, which also adds a condition through AddAttacker.
        /// </summary>
        public void Attack(ICharacter target, AttackAnimation[] animations)
        {
            var attackComp = Entity.Get<AttackComponentCollection>();
            attackComp?.AddAttack(target.Entity, animations);

            if (target.Handle == Account.Instance.Player.Handle)
                Account.Instance.Player.AddAttacker(this);

            // This reads the target parameter, so the Target property need not be set before
            // Attack is called.
            if (target.EntityType == EntityType.Monster)
                HasCollision = true;
        }

        /// <summary>
        /// Only damage is applied, subtracted from the current Hp and clamped, e.g. Hp 15 and
        /// damage 20 gives -5 and then 0.
        /// </summary>
        public void AddDamage(short damage, int hp, int maxHp)
        {
            Stats.Hp -= damage;

            if (Stats.Hp < 0)
                Stats.Hp = 0;

            if (Entity != null)
            {
                var health = Entity.Get<HealthComponent>();
                health?.CalculateRatio();
            }
        }

        /// <summary>
        /// Text kinds not listed are ignored. For LevelUp the text must parse as a short, otherwise
        /// Convert.ToInt16 throws.
        /// </summary>
        public void AddText(string text, TextRenderType textType)
        {
            if (Entity != null)
            {
                var rising = Entity.Get<RisingTextComponent>();
                if (rising != null)
                    switch (textType)
                    {
                        case TextRenderType.Attack:
                            rising.AddDamage(text, false);
                            break;
                        case TextRenderType.Critical:
                            rising.AddDamage(text, true);
                            break;
                        case TextRenderType.Miss:
                            rising.AddMiss();
                            break;
                        case TextRenderType.Block:
                            rising.AddBlock();
                            break;
                        case TextRenderType.HP:
                            rising.AddHP(text);
                            break;
                        case TextRenderType.MP:
                            rising.AddMP(text);
                            break;
                        case TextRenderType.LevelUp:
                            rising.LevelUp(Convert.ToInt16(text));
                            break;
                    }
            }
        }

        /// <summary>
        /// Shows a name and message through the entity's chat-text component when there is one.
        /// </summary>
        public void SetChat(string name, string message)
        {
            if (Entity != null)
            {
                var chatText = Entity.Get<ChatTextComponent>();
                chatText?.SetText(name, message);
            }
        }

        /// <summary>
        /// Only stores the state; the early return keeps the side effects from running again for a
        /// repeated state. Dead stops drifting by zeroing Velocity, and None resets the
        /// PlayerComponent distance.
        /// </summary>
        public void SetAnimation(AnimationComponent.AnimationState state)
        {
            if (Animation == state)
                return;

            if (state == AnimationComponent.AnimationState.Dead)
                Velocity = Vector2.Zero;

            if (state == AnimationComponent.AnimationState.None)
            {
                var cancel = Entity?.Get<PlayerComponent>();
                if (cancel != null)
                    cancel.Distance = float.MaxValue;
            }

            Animation = state;
        }

        /// <summary>
        /// Target is always stored, but the TargetComponent is marked dirty only when this instance
        /// is the local player.
        /// </summary>
        public void SetTarget(ICharacter character)
        {
            Target = character;

            if (Handle == Account.Instance.Player.Handle)
            {
                if (Entity != null)
                {
                    var target = Entity.Get<TargetComponent>();
                    if (target != null)
                        target.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// With finite set, the corner snaps to the 20-unit grid using Math.Round, which rounds
        /// halves to even: X 47 gives 40, X 50 gives 2.5, rounded to 2, so 40, and X 70 gives 3.5,
        /// rounded to 4, so 80. Size comes from the current sprite frame. A missing entity,
        /// transform or animation, or any exception, yields Rectangle.Empty.
        /// </summary>
        public Rectangle GetBounds(bool finite)
        {
            try
            {
                if (Entity != null)
                {
                    var animation = Entity.Get<AnimationComponent>();
                    var transform = Entity.Get<Transform2>();

                    if (transform != null && animation != null)
                    {
                        if (finite)
                        {
                            var finiteX = (int) Math.Round(AbsolutePosition.X / 20f) * 20;
                            var finiteY = (int) Math.Round(AbsolutePosition.Y / 20f) * 20;
                            return new Rectangle(finiteX, finiteY, animation.Sprite.TextureRegion.Bounds.Width,
                                animation.Sprite.TextureRegion.Bounds.Height);
                        }

                        return new Rectangle((int) AbsolutePosition.X, (int) AbsolutePosition.Y,
                            animation.Sprite.TextureRegion.Bounds.Width, animation.Sprite.TextureRegion.Bounds.Height);
                    }
                    return Rectangle.Empty;
                }
                return Rectangle.Empty;
            }
            catch
            {
                return Rectangle.Empty;
            }
        }

        /// <summary>
        /// A zero direction is first set to South, so this call can change Direction. Adding
        /// PiOver2 makes North 0, East PiOver2, South Pi and West 3*PiOver2, and negative results
        /// are wrapped into the range from 0 to TwoPi.
        /// </summary>
        public float GetRotation()
        {
            if (Direction == Vector2.Zero)
                SetDirection(WorldContent.Direction.South);

            var angle = (float) Math.Atan2(Direction.Y, Direction.X) + MathHelper.PiOver2;
            if (angle < 0)
                angle += MathHelper.TwoPi;

            return angle;
        }

        /// <summary>
        /// Returns zero for a character with no entity, even if it has a stored position.
        /// </summary>
        public Vector2 GetPosition()
        {
            if (Entity != null)
            {
                return AbsolutePosition;
            }
            return Vector2.Zero;
        }

        /// <summary>
        /// Fixed 20 by 20, matching the grid used by GetBounds and the 20-unit step in Move.
        /// </summary>
        public Vector2 GetSize()
        {
            return new Vector2(20, 20);
        }

        /// <summary>
        /// MapId is set on this instance, but the queue, Position and Direction are reset on
        /// Account.Instance.Player, and Direction comes from its WarpDirection. The ConcurrentQueue
        /// enumerator works on a snapshot, so the loop dequeues once per entry present at the
        /// start.
        /// </summary>
        public void Warp(int mapId, Vector2 position, bool animation, bool isMoving)
        {
            MapId = mapId;

            foreach (var move in Account.Instance.Player.Movements)
                Account.Instance.Player.Movements.TryDequeue(out var removed);

            Account.Instance.Player.Position = position;
            Account.Instance.Player.Direction = Account.Instance.Player.WarpDirection.ToVector();

            if (Entity != null)
            {
                var animationComponent = Entity.Get<AnimationComponent>();
                if (animationComponent != null)
                    if (animation)
                        animationComponent.SetState(AnimationComponent.AnimationState.Appearing);

                var playerComponent = Entity?.Get<PlayerComponent>();
                if (playerComponent != null)
                {
                    playerComponent.Distance = float.MaxValue;
                    // The absolute position is written through the component's Character, so a
                    // later AbsolutePosition read starts from the warp point rather than the old
                    // place.
                    playerComponent.Character.AbsolutePosition = position;
                }

                var collisionComponent = Entity.Get<CollisionComponent>();
                if (collisionComponent != null)
                    collisionComponent.Reset();

                var transform = Entity.Get<Transform2>();
                if (transform != null)
                    transform.Position = position;
            }
        }

        public void SetTile(TileTypes tileType)
        {
            Tile = tileType;
            if (Entity != null)
            {
                var player = Entity.Get<PlayerComponent>();
                if (player != null)
                    player.Tile = (int) tileType;
            }
        }

        /// <summary>
        /// Appearance must be a HeroAppearance and Entity must be set. Removing a mount copies
        /// BackupParts back into HeroPart; BlockCopy counts bytes, so Length times 2 covers every
        /// short. Mounting overwrites parts 0 and 2 through 5 and puts the mount id in part 6. Both
        /// paths end in the Appearing state.
        /// </summary>
        private void SetMount(MountIds mount)
        {
            var appearance = (HeroAppearance) Appearance;
            var anim = Entity.Get<AnimationComponent>();

            if (mount == MountIds.None)
            {
                Buffer.BlockCopy(appearance.BackupParts, 0, appearance.HeroPart, 0, appearance.BackupParts.Length * 2);
                appearance.HeroPart[6] = (short) 8;
                IsMounted = false;
            }
            else
            {
                appearance.HeroPart[0] = (short) 8;
                appearance.HeroPart[3] = (short) 8;
                appearance.HeroPart[2] = (short) 8;
                appearance.HeroPart[5] = (short) 8;
                appearance.HeroPart[4] = (short) 8;
                appearance.HeroPart[6] = (short) mount;
                IsMounted = true;
                if (anim != null)
                    anim.ResetSprite();
            }

            anim?.SetState(AnimationComponent.AnimationState.Appearing);
        }

        /// <summary>
        /// A shallow copy: reference members such as Stats, Inventory, Movements and Entity are
        /// shared with the original. The game argument is not used.
        /// </summary>
        public ICharacter Clone(Game game)
        {
            return (ICharacter) MemberwiseClone();
        }

        /// <summary>
        /// Only the first attack from a given handle is recorded, and only then is a condition
        /// added from DbManager.FindCondition(2), so repeat hits stack nothing. Attackers must
        /// exist, which holds only for the local player instance.
        /// </summary>
        internal void AddAttacker(ICharacter attacker)
        {
            if (!Attackers.ContainsKey(attacker.Handle))
            {
                Attackers.Add(attacker.Handle, attacker);
                var condition = DbManager.FindCondition(2);
                Conditions.Add(new Condition(condition, 1));
            }
        }

        /// <summary>
        /// Backs IsHidden; nothing else is changed.
        /// </summary>
        public void SetHidden(bool hidden)
        {
            _hidden = hidden;
        }

        /// <summary>
        /// The new speed is used by Movements queued from the next Move on. Entity is used without
        /// a null check, and the sprite is reset so the animation can change with the new speed.
        /// </summary>
        public void SetSpeed(float speed)
        {
            Speed = speed;
            var anim = Entity.Get<AnimationComponent>();
            if (anim != null)
                anim.ResetSprite();
        }
    }
}

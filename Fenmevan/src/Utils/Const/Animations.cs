/*
 * Holds the template table of animations and the pattern objects that turn a template into
 * concrete, positioned animations. The static constructor fills the table, whose list index is the
 * animation id. It also creates one instance of every concrete IAnimationPattern type in the
 * loaded assemblies. Each lookup scans those instances for the requested pattern Id and copies the
 * template at the given id, so the stored entry never changes. It fills in character and id where
 * the overload has them and lets the pattern build the result; an unmatched pattern gives an empty
 * array.
 */
using Microsoft.Xna.Framework;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenmevan.Utils.Const
{
    public class Animations
    {
        /// <summary>
        /// This is shared by every instance, and an entry's list position is its id, so inserting
        /// or reordering entries shifts every later id and the numbers written beside the entries.
        /// </summary>
        private static List<AnimationData> _animations = new List<AnimationData>();
        /// <summary>
        /// This holds one instance per discovered pattern type, searched in discovery order, so the
        /// first with a matching Id wins.
        /// </summary>
        private static List<AnimationClasses.IAnimationPattern> _patternClasses = new List<AnimationClasses.IAnimationPattern>();

        static Animations()
        {
            _animations.Add(new AnimationData("heal_anim", 12, 50, 1f));
            _animations.Add(new AnimationData("regen", 5, 100, 1f));
            _animations.Add(new AnimationData("howl", 7, 100, 2f));
            _animations.Add(new AnimationData("impact", 6, 100, 1f));
            _animations.Add(new AnimationData("bubbles", 8, 80, 1f));
            _animations.Add(new AnimationData("tidal-wave", 7, 100, 1f));
            _animations.Add(new AnimationData("ink", 7, 100, 1f));
            // The five-argument constructor takes the size as a byte and sets LoopCount, here 2;
            // the four-argument one leaves LoopCount at 0.
            _animations.Add(new AnimationData("whirlpool", 4, 100, 1, 2));//7
            _animations.Add(new AnimationData("leaf-cut", 4, 100, 1, 3));//8
            _animations.Add(new AnimationData("roots", 6, 100, 1f));
            _animations.Add(new AnimationData("electricity", 4, 100, 1, 2) { LightRadius = 50 });//10
            _animations.Add(new AnimationData("bell-impact", 4, 100, 1f));
            _animations.Add(new AnimationData("roots", 1, 60, 1, 1));//12
            _animations.Add(new AnimationData("lightning-bolt-big", 8, 80, 1f) { LightRadius = 50 });//13
            _animations.Add(new AnimationData("leaf", 12, 70, 1f));//14
            _animations.Add(new AnimationData("earthquake", 4, 100, 1, 3));
            _animations.Add(new AnimationData("black-hole", 6, 100, 1, 3));
            _animations.Add(new AnimationData("laser-beam", 7, 80, 1f) { LightRadius = 50 });
            _animations.Add(new AnimationData("wave", 6, 80, 1f));
            _animations.Add(new AnimationData("sword-spin", 5, 50, 1, 3) { LightRadius = 50 });//19
            _animations.Add(new AnimationData("fireball", 6, 80, 1f) { LightRadius = 50 });
            _animations.Add(new AnimationData("berserk", 3, 150, 1, 22));//21
            _animations.Add(new AnimationData("backstab", 7, 80, 1f));
            _animations.Add(new AnimationData("slime-burst", 9, 80, 1f));
            _animations.Add(new AnimationData("weakness", 9, 80, 1f));
            _animations.Add(new AnimationData("bear-trap", 7, 80, 1f));
            _animations.Add(new AnimationData("arrow-rain", 10, 80, 1f));
            _animations.Add(new AnimationData("fire", 4, 120, 1f) { LightRadius = 50 });//27
            _animations.Add(new AnimationData("meteor", 8, 80, 1f) { LightRadius = 50 });//28
            _animations.Add(new AnimationData("blizzard", 28, 50, 1f));
            _animations.Add(new AnimationData("explosion", 6, 80, 1f) { LightRadius = 50 });//30
            _animations.Add(new AnimationData("health-regen", 17, 58, 1, 5));//31
            _animations.Add(new AnimationData("mana-regen", 17, 58, 1, 5));//32
            _animations.Add(new AnimationData("mana-shield", 6, 60, 1, 145));//33
            _animations.Add(new AnimationData("areaAtkUp", 7, 80, 1f));//34
            _animations.Add(new AnimationData("areaDefUp", 9, 75, 1f));//35
            _animations.Add(new AnimationData("thunderStruck", 19, 60, 1f) { LightRadius = 50 });
            _animations.Add(new AnimationData("areaHpRegen", 7, 80, 1f));
            _animations.Add(new AnimationData("areaMpRegen", 7, 80, 1f));
            _animations.Add(new AnimationData("quickstep", 7, 80, 1f));//39
            _animations.Add(new AnimationData("punch-charge", 7, 75, 1, 3));//40
            _animations.Add(new AnimationData("glove-punch", 4, 50, 1, 25));//41
            _animations.Add(new AnimationData("agro", 6, 80, 1, 4));//42
            // NextAnimation chains entries: 43 leads to 44, which holds one frame and leads to 45,
            // the same sheet with IsReverse set.
            _animations.Add(new AnimationData("wing-shield", 9, 70, 1f) { NextAnimation = AnimationIDs.WingShieldHold });//43
            // The two-argument constructor gives one held frame with 3740 as its Duration and
            // scale 1.
            _animations.Add(new AnimationData("wing-shield9", 3740) { NextAnimation = AnimationIDs.WingShieldReverse });//44
            _animations.Add(new AnimationData("wing-shield", 9, 70, 1f) { IsReverse = true });//45
            _animations.Add(new AnimationData("quickstep-punch", 6, 80, 1f));
            _animations.Add(new AnimationData("shadow", 4, 90, 1f) { NextAnimation = AnimationIDs.ShadowBackward });//47
            _animations.Add(new AnimationData("shadow", 4, 90, 1f) { IsReverse = true });//48
            // This overrides the 20 by 20 AnimationSize every constructor sets.
            _animations.Add(new AnimationData("energy-ball", 15, 300, 1.5f) { AnimationSize = new Vector2(40, 40) });//49
            _animations.Add(new AnimationData("bats", 9, 80, 1f));
            _animations.Add(new AnimationData("eye-beam", 7, 80, 1f) { NextAnimation = AnimationIDs.BeamExplosion });
            _animations.Add(new AnimationData("beam-explosion", 9, 80, 1f));//52
            _animations.Add(new AnimationData("casket", 8, 80, 1f) { AnimationSize = new Vector2(40, 40) });
            _animations.Add(new AnimationData("bat-summon", 7, 100, 1f) { AnimationSize = new Vector2(40, 40) });//54
            _animations.Add(new AnimationData("beam-prep", 10, 80, 1f));//55
            _animations.Add(new AnimationData("pumpkin-seed", 13, 70, 1f));//56
            _animations.Add(new AnimationData("sand-rain", 13, 70, 1f));//57
            _animations.Add(new AnimationData("zap", 8, 75, 1f));//58

            var type = typeof(AnimationClasses.IAnimationPattern);
            // This scans every type of every assembly loaded when this static constructor runs;
            // types in assemblies loaded afterwards are not found.
            var types = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(s => s.GetTypes())
                .Where(p => type.IsAssignableFrom(p) && !p.IsInterface);
            foreach (var t in types)
            {
                // Activator.CreateInstance needs a parameterless constructor on each pattern type;
                // without one it throws and the type initializer fails.
                var instance = Activator.CreateInstance(t);
                _patternClasses.Add((AnimationClasses.IAnimationPattern)instance);
            }
        }

        /// <summary>
        /// NextAnimation stores these values, with None (-1) as its default meaning no follow-up is
        /// set.
        /// </summary>
        public enum AnimationIDs
        {
            None = -1,
            Heal,//0
            Revive,//1
            Howl,//2
            Impact,//3
            Bubbles,//4
            TidalWave,//5
            Warning,//6
            Whirlpool,//7
            LeafCut,//8
            RootGrab,//9
            ChainLightning,//10
            BellImpact,//11
            Roots,//12
            LightBoltBig,//13
            LeafFall,//14
            Earthquake,//15
            BlackHole,//16
            LaserBeam,//17
            Wave,//18
            SwordSpin,//19
            Fireball,//20
            Berserker,//21
            Backstab,//22
            SlimeBurst,//23
            Weakness,//24
            BearTrap,//25
            ArrowRain,//26
            Fire,//27
            Meteor,//28
            Blizzard,//29
            Explosion,//30
            HpRecharge,//31
            MpRecharge,//32
            ManaShield,//33
            PartyAtkUp,//34
            PartyDefUp,//35
            ThunderStruck, //36
            PartyHPRegen,//37
            PartyMPRegen,//38
            QuickStep,//39
            PunchCharge,//40
            ComboAttack,//41
            Agro,//42
            WingShield,//43
            WingShieldHold,//44
            WingShieldReverse,//45
            QuickPunch,//46
            Shadow,//47
            ShadowBackward,//48
            PumpkingEnergy,//49
            PumpkingBats,//50
            PumpkingBeam,//51
            BeamExplosion,//52
            Casket,//53
            BatSummon,//54
            EyeBeamPrep,//55
            PumpkinSeeds,//56
            SandRain,//57
            Zap//58
        }

        /// <summary>
        /// For the character-bound lookup, the template is copied, the character and id are
        /// attached, and GetAnimation is called on the matching pattern. An id outside 0 to the
        /// list count minus one throws from the List indexer, as does -1.
        /// </summary>
        public AnimationData[] GetAnimations(short animationId, ICharacter character, AnimationPatternId pattern)
        {
            foreach (var p in _patternClasses)
            {
                if (p.Id == pattern)
                {
                    // Copying keeps the shared template unchanged when the pattern sets Position,
                    // Pattern and similar fields.
                    var anim = _animations[animationId].Copy();
                    anim.Character = character;
                    anim.Id = animationId;
                    return p.GetAnimation(anim);
                }
            }
            return new AnimationData[0];
        }
        /// <summary>
        /// For the position-bound lookup, unlike the other overloads, neither Character nor Id is
        /// set on the copy, so both stay as copied from the template.
        /// </summary>
        public AnimationData[] GetAnimations(short animationId, Position startPos, AnimationPatternId pattern)
        {
            foreach (var p in _patternClasses)
            {
                if (p.Id == pattern)
                    return p.GetAnimation2(startPos, _animations[animationId].Copy());
            }
            return new AnimationData[0];
        }
        /// <summary>
        /// This passes the copy to GetAnimation3; for AreaRed, AreaBlue and AreaGreen that yields
        /// an empty array.
        /// </summary>
        public AnimationData[] GetAnimations(short animationId, ICharacter character, Position targetPos, AnimationPatternId pattern)
        {
            foreach (var p in _patternClasses)
            {
                if (p.Id == pattern)
                {
                    var anim = _animations[animationId].Copy();
                    anim.Character = character;
                    anim.Id = animationId;
                    return p.GetAnimation3(anim, targetPos);
                }
            }
            return new AnimationData[0];
        }
        /// <summary>
        /// Both positions go straight to the pattern's CreateWarning, and no template entry is
        /// read.
        /// </summary>
        public AnimationData[] CreateWarning(Position startPos, AnimationPatternId pattern, Position endPos)
        {
            foreach (var p in _patternClasses)
            {
                if (p.Id == pattern)
                    return p.CreateWarning(startPos, endPos);
            }
            return new AnimationData[0];
        }
        /// <summary>
        /// The pattern is cast to its concrete class to reach CreateWarning(ICharacter). A pattern
        /// Id other than the four compared here matches no branch, so the loop continues and the
        /// method returns an empty array.
        /// </summary>
        internal AnimationData[] CreateWarning(ICharacter character, AnimationPatternId pattern)
        {
            foreach (var p in _patternClasses)
            {
                if (p.Id == pattern)
                {
                    if (pattern == AnimationPatternId.AreaRed)
                        return (p as AnimationClasses.AreaRed).CreateWarning(character);
                    else if (pattern == AnimationPatternId.AreaBlue)
                        return (p as AnimationClasses.AreaBlue).CreateWarning(character);
                    else if (pattern == AnimationPatternId.AreaGreen)
                        return (p as AnimationClasses.AreaGreen).CreateWarning(character);
                    else if (pattern == AnimationPatternId.AreaYellow)
                        return (p as AnimationClasses.AreaYellow).CreateWarning(character);
                }
            }
            return new AnimationData[0];
        }

        /// <summary>
        /// Vector2 is a struct, so the delegate keeps the values passed in. Atan2 gets the X
        /// difference first and π is added: offset (0,10) with target (0,0) gives Atan2(0,10)=0, so
        /// the result is π.
        /// </summary>
        private Func<float> GetRotationFromOffset(Vector2 target, Vector2 offset)
        {
            return () =>
            {
                return (float)Math.Atan2(offset.X - target.X, offset.Y - target.Y) + (float)Math.PI;
            };
        }

        /// <summary>
        /// One animation template or instance: the sprite sheet name, the frame count and a
        /// per-frame Duration, since SetTime treats Frames times Duration as one pass. It also
        /// carries the delegates read when drawing, plus the loop and rotation counters.
        /// </summary>
        public class AnimationData
        {
            public string Name { get; set; }//name of the spritesheet
            public int Frames { get; set; }
            public int Duration { get; set; }
            public Vector2 Scale { get; set; }
            public float RotationOffset { get; set; } = 0;
            public Func<float> Rotation { get; set; }
            public Func<Vector2> Position { get; set; }
            public Color Color { get; set; }
            /// <summary>
            /// PositionOffset, Depth, LoopCount, DoesMove, DoesRotate and Id have internal setters,
            /// so they are read-only outside this assembly.
            /// </summary>
            public Vector2 PositionOffset { get; internal set; }
            public float Depth { get; internal set; }
            public int LoopCount { get; internal set; }
            public bool DoesMove { get; internal set; }
            public bool DoesRotate { get; internal set; }
            public int StartDelay { get; set; }
            public bool HoldFrame { get; set; }
            public bool IsReverse { get; set; } = false;
            public AnimationIDs NextAnimation { get; set; } = AnimationIDs.None;
            public AnimationPatternId Pattern { get; set; }
            public short Id { get; internal set; }
            public ICharacter Character { get; set; }
            public int LightRadius { get; set; }
            public bool NeedsRefresh { get; set; }
            public Vector2 AnimationSize { get; set; }

            /// <summary>
            /// The event is raised through OnTerminate with this instance as sender; Copy does not
            /// carry subscribers over.
            /// </summary>
            public event EventHandler Terminate;

            /// <summary>
            /// These count DoRotate and DoMove calls; both start at 0 in each new instance,
            /// including copies.
            /// </summary>
            private int _rotationIndex;
            private int _moveIndex;

            public AnimationData()
            {

            }
            /// <summary>
            /// This is the default template: scale is size on both axes, rotation 0, white, depth
            /// 0.6, LoopCount 0 and a 20 by 20 size.
            /// </summary>
            public AnimationData(string name, int frames, int duration, float size = 1f)
            {
                Name = name;
                Frames = frames;
                Duration = duration;
                Scale = new Vector2(size);
                Rotation = () => 0f;
                Color = Color.White;
                PositionOffset = Vector2.Zero;
                Depth = 0.6f;
                LoopCount = 0;
                AnimationSize = new Vector2(20, 20);
            }
            /// <summary>
            /// This makes a single held frame: Frames 1, HoldFrame true, scale 1, otherwise the
            /// same defaults.
            /// </summary>
            public AnimationData(string name, int duration)
            {
                Name = name;
                Frames = 1;
                Duration = duration;
                Scale = new Vector2(1);
                Rotation = () => 0f;
                Color = Color.White;
                PositionOffset = Vector2.Zero;
                Depth = 0.6f;
                LoopCount = 0;
                HoldFrame = true;
                AnimationSize = new Vector2(20, 20);
            }
            /// <summary>
            /// This matches the four-argument constructor except that size is a byte, so only whole
            /// scales fit, and loopCount is stored.
            /// </summary>
            public AnimationData(string name, int frames, int duration, byte size, int loopCount)
            {
                Name = name;
                Frames = frames;
                Duration = duration;
                Scale = new Vector2(size);
                Rotation = () => 0f;
                Color = Color.White;
                PositionOffset = Vector2.Zero;
                Depth = 0.6f;
                LoopCount = loopCount;
                AnimationSize = new Vector2(20, 20);
            }

            /// <summary>
            /// The new instance is built through the four-argument constructor, and most settable
            /// state is copied, including the Position and Rotation delegates themselves. Scale is
            /// rebuilt from Scale.X alone. DoesMove, DoesRotate, NeedsRefresh, Terminate handlers
            /// and both counters start fresh.
            /// </summary>
            internal AnimationData Copy()
            {
                return new AnimationData(Name, Frames, Duration, Scale.X) { Id = Id, Pattern = Pattern, Character = Character, Color = Color, PositionOffset = PositionOffset, Rotation = Rotation, Position = Position, RotationOffset = RotationOffset, Depth = Depth, LoopCount = LoopCount, NextAnimation = NextAnimation, HoldFrame = HoldFrame, IsReverse = IsReverse, StartDelay = StartDelay, LightRadius = LightRadius, AnimationSize = AnimationSize };
            }
            internal void DoRotate()
            {
                // The angle is that of PositionOffset relative to (40,40), plus the fraction
                // _rotationIndex / LoopCount of a full turn; with LoopCount 4 the second call adds
                // π/2.
                float rotation = (float)Math.Atan2(PositionOffset.X - 40, PositionOffset.Y - 40) + (float)Math.PI + ((float)Math.PI * 2 * (_rotationIndex / (float)LoopCount));
                // Capturing the local fixes the delegate to this value until the next DoRotate
                // call.
                Rotation = () => rotation;
                _rotationIndex++;
            }
            internal void DoMove()
            {
                // This only advances the move counter.
                _moveIndex++;
            }
            internal void SetTime(int time)
            {
                // Frames times Duration is one pass through the sheet, and rounding up covers the
                // whole time; e.g. 7 frames of 80 and time 1000 give 1000/560≈1.79, so 2 loops.
                LoopCount = (int)Math.Ceiling(time / (float)(Frames * Duration));
            }
            internal void OnTerminate()
            {
                Terminate(this, EventArgs.Empty);
            }
        }
    }
}

/*
 * Defines numeric condition ids and maps them to icon names. Null, Map and Combat take 0 to 2, and
 * the rest sit between 8001 and 8045 with gaps at 8028 to 8029 and 8038 to 8040. GetIcon takes an
 * id as a short and walks a chain of comparisons. It returns the sprite name of the first match,
 * or an empty string.
 */
namespace Fenmevan.Utils.Const
{
    public static class ConditionIds
    {
        public const int Null = 0;
        public const int Map = 1;
        public const int Combat = 2;        
        /// <summary>
        /// Status conditions start here at 8001; no value in this class exceeds the short range
        /// that GetIcon accepts.
        /// </summary>
        public const int Bleeding = 8001;
        public const int Fracture = 8002;
        public const int Concussion = 8003;
        public const int Drowning = 8004;
        public const int HpRegen1 = 8005;
        public const int Rage = 8006;
        public const int Confusion = 8007;
        /// <summary>
        /// In GetIcon, GodMode, HulkMode, Luck and SecondChance map to scroll-blue, scroll-pink,
        /// scroll-green and scroll-cyan.
        /// </summary>
        public const int GodMode = 8008;
        public const int HulkMode = 8009;
        public const int Luck = 8010;
        public const int SecondChance = 8011;
        public const int Overload = 8012;
        public const int Fatigue = 8013;
        public const int Safe = 8014;
        public const int Dizziness = 8015;
        public const int Burn = 8016;
        public const int Freeze = 8017;
        public const int Weakness = 8018;
        public const int Immobilize = 8019;
        public const int Poison = 8020;
        public const int Camouflage = 8021;
        public const int HpAutoRegen = 8022;
        public const int MpAutoRegen = 8023;
        public const int SecondLife = 8024;
        public const int Berserk = 8025;
        public const int MpRegen = 8026;
        public const int DefUp = 8027;        
        public const int PartyHpRegen = 8030;
        public const int PartyMpRegen = 8031;
        public const int PartyAttack = 8032;
        public const int PartyDefense = 8033;
        public const int HpRecharge = 8034;
        public const int MpRecharge = 8035;
        public const int ManaShield = 8036;
        public const int WingShield = 8037;
        public const int Slowness = 8041;
        public const int ManaDrain = 8042;
        public const int DamageToHp = 8043;
        public const int Blindness = 8044;
        public const int Paralyze = 8045;

        /// <summary>
        /// Each constant is below 32767, so casting it to short keeps its value and the comparisons
        /// are exact. Ids without a branch, such as Null, Map, Confusion, HpAutoRegen, Berserk,
        /// ManaShield and WingShield, fall through to the empty string.
        /// </summary>
        internal static string GetIcon(short conditionId)
        {
            // Several ids share an icon: DefUp and PartyDefense give "defUp", HpRegen1 and
            // PartyHpRegen "hpRegen", MpRegen and PartyMpRegen "mpRegen". Dizziness gives
            // "confusion", while Confusion itself has no branch.
            if(conditionId == (short)Combat)
                return "combat";
            else if(conditionId == (short)Bleeding)
                return "bleeding";
            else if(conditionId == (short)Fracture)
                return "fracture";
            else if(conditionId == (short)Concussion)
                return "concussion";
            else if(conditionId == (short)Drowning)
                return "drown";
            else if(conditionId == (short)HpRegen1)
                return "hpRegen";
            else if(conditionId == (short)Rage)
                return "rage";
            else if(conditionId == (short)GodMode)
                return "scroll-blue";
            else if(conditionId == (short)HulkMode)
                return "scroll-pink";
            else if(conditionId == (short)Luck)
                return "scroll-green";
            else if(conditionId == (short)SecondChance)
                return "scroll-cyan";
            else if(conditionId == (short)Overload)
                return "overload";
            else if(conditionId == (short)Fatigue)
                return "fatigue";
            else if(conditionId == (short)Safe)
                return "safe-zone";
            else if(conditionId == (short)Dizziness)
                return "confusion";
            else if(conditionId == (short)Burn)
                return "burn";
            else if(conditionId == (short)Freeze)
                return "freeze";
            else if(conditionId == (short)Weakness)
                return "weakness";
            else if(conditionId == (short)Immobilize)
                return "immobile";
            else if(conditionId == (short)Camouflage)
                return "invisible";
            else if(conditionId == (short)Poison)
                return "poisoning";
            else if(conditionId == (short)MpRegen)
                return "mpRegen";
            else if(conditionId == (short)DefUp)
                return "defUp";
            else if(conditionId == (short)PartyDefense)
                return "defUp";
            else if(conditionId == (short)PartyAttack)
                return "atkUp";
            else if(conditionId == (short)PartyHpRegen)
                return "hpRegen";
            else if(conditionId == (short)PartyMpRegen)
                return "mpRegen";
            else if(conditionId == (short)Blindness)
                return "blindness";
            else if(conditionId == (short)Paralyze)
                return "paralyze";
            else
                return string.Empty;
        }
    }
}

/*
 * A character stat block. The base values of max Hp, max Mp, attack and armor sit in private
 * fields, and their public getters add separate bonus values, while the other stats are plain
 * properties. IncreaseStat, SetStat and GetStat address stats by StatIndex and always work on base
 * values, keeping bonuses apart. Reset zeroes most values, and Clone copies a subset into a new
 * instance.
 */
using Fenmevan.Utils;

namespace Fenmevan.WorldContent
{
	public class Stats
	{
		private int _hp;
		private int _maxHp;
		private int _mp;
		private int _maxMp;
		private int _stamina;
		private int _attack;
		private int _armor;

		/// <summary>
		/// Each primary attribute starts at 1 and AttackRate at 2500. Hp, Mp and their maximums
		/// start at 0.
		/// </summary>
		public Stats()
		{
			this.Strength = 1;
			this.Defense = 1;
			this.Magic = 1;
			this.Agility = 1;
			this.Accuracy = 1;
			this.Dexterity = 1;
			this.AttackRate = 2500;
		}
	
		public float CritChance { get; set; } = 0.075f;
		public float CritMultiplier { get; set; } = 1.5f;
		public bool IsDirty { get; set; }
		public int Exp { get; set; }
		public int MaxExp { get; set; }
		public int TotalExp { get; set; }
		public int Hp { get => _hp; set => _hp = value; }
		/// <summary>
		/// MaxHp reads base plus bonus but writes only the base. With base 100 and BonusHP 10 it
		/// reads 110, and setting it to 120 makes it read 130.
		/// </summary>
		public int MaxHp { get => _maxHp + BonusHP; set => _maxHp = value; }
		public int BonusHP { get; set; }
		public int Mp { get => _mp; set => _mp = value; }
		public int MaxMp { get => _maxMp + BonusMP; set => _maxMp = value; }
		public int BonusMP { get; set; }
		/// <summary>
		/// The value passes through Math2.Clamp together with 0 and the current MaxStamina, so
		/// MaxStamina should be set before Stamina.
		/// </summary>
		public int Stamina { get => _stamina; set => _stamina = Math2.Clamp(0, MaxStamina, value); }
		public int MaxStamina { get; set; }
		public int Attack { get => _attack + BonusAttack; set => _attack = value; }
		public int BonusAttack { get; set; }
		public int Armor { get => _armor + BonusArmor; set => _armor = value; }
		public int BonusArmor { get; set; }
		public int Defense { get; set; }
		public int Strength { get; set; }
		public int Magic { get; set; }
		public int Dexterity { get; set; }
		public int Accuracy { get; set; }
		public int Agility { get; set; }
		public float Block { get; set; }
		public int StatPoints { get; set; }
		public int SpellPoints { get; set; }
		public int SpellCapacity { get; set; }
		public int VitalityPoints { get; set; }
		public float Speed { get; set; }
		public int HpRegen { get; internal set; }
		public int MpRegen { get; internal set; }
		public int AttackRate { get; internal set; }

		/// <summary>
		/// The six attribute stats rise one for one with val. Any StatIndex without a case is
		/// ignored.
		/// </summary>
		internal void IncreaseStat(StatIndex stat, int val)
		{
			switch (stat)
			{
				case StatIndex.Hp:
					// One point of Hp or Mp adds 5 to the maximum. Only the base is raised, so the
					// bonus stays out of it: base 100, bonus 10 and val 1
					// give a base of 105.
					this._maxHp += val * 5;
					break;
				case StatIndex.Mp:
					this._maxMp += val * 5;
					break;
				case StatIndex.Agility:
					this.Agility += val;
					break;
				case StatIndex.Defense:
					this.Defense += val;
					break;
				case StatIndex.Strength:
					this.Strength += val;
					break;
				case StatIndex.Magic:
					this.Magic += val;
					break;
				case StatIndex.Accuracy:
					this.Accuracy += val;
					break;
				case StatIndex.Dexterity:
					this.Dexterity += val;
					break;
			}
		}

		/// <summary>
		/// Hp and Mp go through the MaxHp and MaxMp setters, so val becomes the base and any bonus
		/// still adds on top. Unlisted stats are ignored.
		/// </summary>
		internal void SetStat(StatIndex stat, short val)
		{
			switch (stat)
			{
				case StatIndex.Hp:
					this.MaxHp = val;
					break;
				case StatIndex.Mp:
					this.MaxMp = val;
					break;
				case StatIndex.Agility:
					this.Agility = val;
					break;
				case StatIndex.Defense:
					this.Defense = val;
					break;
				case StatIndex.Strength:
					this.Strength = val;
					break;
				case StatIndex.Magic:
					this.Magic = val;
					break;
				case StatIndex.Accuracy:
					this.Accuracy = val;
					break;
				case StatIndex.Dexterity:
					this.Dexterity = val;
					break;
			}
		}

		/// <summary>
		/// Hp and Mp subtract the bonus again and return the base, so base 100 with BonusHP 10
		/// returns 100. For each handled stat, a SetStat followed by GetStat returns the same
		/// number, and unlisted stats return 0.
		/// </summary>
		public int GetStat(StatIndex stat)
		{
			switch (stat)
			{
				case StatIndex.Hp:
					return this.MaxHp - this.BonusHP;
				case StatIndex.Mp:
					return this.MaxMp - this.BonusMP;
				case StatIndex.Agility:
					return this.Agility;
				case StatIndex.Defense:
					return this.Defense;
				case StatIndex.Strength:
					return this.Strength;
				case StatIndex.Magic:
					return this.Magic;
				case StatIndex.Accuracy:
					return this.Accuracy;
				case StatIndex.Dexterity:
					return this.Dexterity;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Hp, Mp, Stamina, experience, points, regeneration and the attack and armor bonuses are
		/// left unchanged. Afterwards Attack equals BonusAttack and Armor equals BonusArmor.
		/// </summary>
		internal void Reset()
		{
			this.Accuracy = 0;
			this.Agility = 0;
			this.Block = 0;
			this.CritChance = 0;
			this.CritMultiplier = 0;
			this.Defense = 0;
			this.Magic = 0;
			this.MaxHp = 0;
			this.MaxMp = 0;
			this.BonusMP = 0;
			this.BonusHP = 0;
			this.Speed = 0;
			this.Strength = 0;
			this.Dexterity = 0;
			this.Attack = 0;
			this.Armor = 0;
			this.AttackRate = 0;
		}

		/// <summary>
		/// Only the assigned properties are copied, and the rest keep constructor defaults. MaxHp
		/// and MaxMp are read with their bonus but written as base, so base 100 with bonus 10
		/// clones to base 110 with bonus 0.
		/// </summary>
		internal Stats Clone()
		{
			var clone = new Stats();
			clone.Accuracy = this.Accuracy;
			clone.Agility = this.Agility;
			clone.Block = this.Block;
			clone.CritChance = this.CritChance;
			clone.CritMultiplier = this.CritMultiplier;
			clone.Defense = this.Defense;
			clone.Dexterity = this.Dexterity;
			clone.Magic = this.Magic;
			clone.MaxHp = this.MaxHp;
			clone.MaxMp = this.MaxMp;
			clone.Speed = this.Speed;
			clone.Strength = this.Strength;

			return clone;
		}
	}
}

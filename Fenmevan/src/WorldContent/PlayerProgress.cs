/*
 * Player progress records. Quests keeps lists of current and completed quest ids, and RuneData
 * holds one rune's id, upgrade state and database-derived ability id.
 */
using Fenmevan.Database;
using Fenmevan.Utils.Const;
using System.Collections.Generic;

namespace Fenmevan.WorldContent
{
	public class Quests
	{
		public List<short> CurrentQuests { get; set; }
		public List<short> CompletedQuests { get; set; }

		public Quests()
		{
			// Both lists start empty and not null.
			this.CurrentQuests = new List<short>();
			this.CompletedQuests = new List<short>();
		}
	}

	public class RuneData
	{
		public short Id { get; set; }
		public byte Upgrade { get; set; }
		public bool CanUpgrade { get; set; }
		public short AbilityId { get; }

		public RuneData(short id, byte upgrade, bool canUpgrade)
		{
			this.Id = id;
			this.Upgrade = upgrade;
			this.CanUpgrade = canUpgrade;
			// AbilityId is read from the item database once, here. Building a RuneData therefore
			// needs that database, and a later change to Id does not refresh it.
			this.AbilityId = DbManager.FindItem(Id).ability;
		}

		/// <summary>
		/// If another rune shares the same Id the should be considered matching.
		/// </summary>
		internal bool MatchesRune(short otherId)
		{
			return this.Id == otherId;
		}
	}
}

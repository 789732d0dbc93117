/*
 * Holds one recorded punishment against an account: the account and character, the infraction and
 * punishment, when it was made, its duration and reason, who created it, and whether and by whom
 * it was revoked. The constructor copies each of its twelve arguments into a property; id goes to
 * InfractionID and name to CharacterName.
 */
using Fenmevan.Utils.Const;
using System;

namespace Fenmevan.WorldContent
{
    public class Offense
    {
        public Offense(long id, long accountId, string name, Punishment punishment, Infraction infraction, DateTime date, int duration, string reason, string createdBy,
            bool isRevoked, string revokeReason, string revokedBy)
        {
            this.InfractionID = id;
            this.AccountId = accountId;
            this.CharacterName = name;
            this.Punishment = punishment;
            this.Infraction = infraction;
            this.Date = date;
            this.Duration = duration;
            this.Reason = reason;
            this.CreatedBy = createdBy;
            this.IsRevoked = isRevoked;
            this.RevokeReason = revokeReason;
            this.RevokedBy = revokedBy;
        }

        public long AccountId { get; set; }
        public Punishment Punishment { get; set; }
        public Infraction Infraction { get; set; }
        public DateTime Date { get; set; }
        public int Duration { get; set; }
        public string CreatedBy { get; set; }
        public string Reason { get; set; }
        /// <summary>
        /// Id, revoked flag and character name can be set only inside the assembly; the other
        /// properties are publicly settable.
        /// </summary>
        public long InfractionID { get; internal set; }
        public bool IsRevoked { get; internal set; }
        public string RevokeReason { get; set; }
        public string RevokedBy { get; set; }
        public string CharacterName { get; internal set; }
    }
}

/*
 * Tracks the local player's party on the client. Members are keyed by player id and capped at
 * four; sent and received invites are keyed by handle, each with a 30000 ms lifetime that Update
 * counts down. Membership changes call the player's Abilities.PartyChanged. Removing the local
 * player or the captain, or leaving a single member, disbands the party and sends a disband for
 * its chat room. IsDirty marks changes to received invites or to members; this class only ever
 * sets it to true.
 */
using Fenmevan.Database;
using Fenmevan.Network;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Fenmevan.Utils.Const;
using Fenmevan.Entities.Components;
using Microsoft.Xna.Framework;

namespace Fenmevan.WorldContent
{
    public class Party
    {
        private Player _player;
        private ConcurrentDictionary<long, PartyMember> _members { get; set; }
        private Microsoft.Xna.Framework.Game _game;
        private object _lockObject = new object();
        public Party(Microsoft.Xna.Framework.Game game, Player thisPlayer)
        {
            _game = game;
            _player = thisPlayer;
            _members = new ConcurrentDictionary<long, PartyMember>();
            ReceivedInvites = new ConcurrentDictionary<int, PartyInvite>();
            SentInvites = new ConcurrentDictionary<int, PartyInvite>();
        }
        public bool IsCaptain
        {
            get
            {
                // A player with no members counts as captain; otherwise the local player's own id
                // must be present in the member table.
                return _members.Count == 0 || _members[_player.Id].IsCaptain;
            }
        }
        public bool IsDirty { get; set; }
        public ConcurrentDictionary<int, PartyInvite> ReceivedInvites { get; internal set; }
        public ConcurrentDictionary<int, PartyInvite> SentInvites { get; internal set; }
        public int PartyId { get; internal set; }
        public int ChatRoomId { get; internal set; }

        public bool HasMember(long id)
        {
            PartyMember pm;
            return _members.TryGetValue(id, out pm);
        }

        internal void SentInvite(int handle, string playerName)
        {
            // The time is in milliseconds because Update subtracts elapsed milliseconds. Inviting
            // the same handle again replaces the entry and restarts its timer.
            PartyInvite invite = new PartyInvite() { Name = playerName, Time = 30000 };
            SentInvites[handle] = invite;
        }

        internal void RemoveSentInvite(int handle)
        {
            PartyInvite pi;
            SentInvites.TryRemove(handle, out pi);
        }

        internal void ReceiveInvite(int handle, string captain)
        {
            PartyInvite invite = new PartyInvite() { Name = captain, Time = 30000 };
            ReceivedInvites[handle] = invite;
            // Received invites mark the party dirty; sent invites do not.
            IsDirty = true;
        }

        internal void RemoveReceivedInvite(int handle)
        {
            PartyInvite pi;
            ReceivedInvites.TryRemove(handle, out pi);
            IsDirty = true;
        }

        internal void RemoveMember(long id)
        {
            PartyMember pm;
            if (_members.TryGetValue(id, out pm))
            {
                // Looked up before removal; if no member is flagged captain, the name is empty.
                var captain = _members.Where(f => f.Value.IsCaptain).FirstOrDefault();
                string captainName = captain.Value != null ? captain.Value.Player.Name : string.Empty;

                // Removing the local player or the captain dissolves the whole party; anyone else
                // is removed alone.
                if (id == Account.Instance.Player.Id)
                    ClearParty(captainName);
                else if(captain.Value != null && id == captain.Value.Player.Id)
                    ClearParty(captainName);
                else
                    _members.TryRemove(id, out pm);

                // After a plain removal, a single remaining member ends the party: with two
                // members, removing the other clears everything. After ClearParty the count is 0,
                // so the else branch calls PartyChanged again.
                if (_members.Count == 1)
                    ClearParty(captainName);
                else
                    _player.Abilities.PartyChanged();
            }
        }

        internal void ResetReady()
        {
            foreach (var item in _members.Values)
                item.IsReady = false;
        }

        private void ClearParty(string captainName)
        {
            _members.Clear();
            // The disband is sent before ChatRoomId is reset, because it carries the current room
            // id.
            Send.CP_DISBAND_PARTY_CHAT(ChatRoomId, captainName);
            ChatRoomId = 0;
            PartyId = 0;
            _player.Abilities.PartyChanged();
        }

        internal List<PartyMember> GetMembers()
        {
            return _members.Values.ToList();
        }

        internal PartyMember GetMember(long id)
        {
            PartyMember pm;
            _members.TryGetValue(id, out pm);
            return pm;
        }

        internal PartyMember GetHandle(long id)
        {
            PartyMember pm;
            _members.TryGetValue(id, out pm);
            return pm;
        }

        internal bool AddMember(int handle, string name, long id, bool isReady, HeroAppearance appearance, bool isCaptain)
        {
            // A new captain who is able to join takes the flag from every current member, so the
            // newcomer becomes the only member flagged captain.
            if (isCaptain && _members.Count < 4 && !_members.ContainsKey(id))
            {
                foreach (var m in _members.Values)
                    m.IsCaptain = false;
            }
            // A fifth member is refused: with four entries the method returns false and changes
            // nothing else. A positive handle marks the member as online.
            if (_members.Count == 0 )
                _members.TryAdd(id, new PartyMember(_game, name, id, handle, handle > 0, isCaptain, isReady, appearance));
            else if(_members.Count < 4)
                _members.TryAdd(id, new PartyMember(_game, name, id, handle, handle > 0, isCaptain, isReady, appearance));
            else
                return false;

            // Joining uses up the invites: the sent invite for this handle is dropped and all
            // received invites are cleared.
            Account.Instance.Player.Party.RemoveSentInvite(handle);
            IsDirty = true;
            ReceivedInvites.Clear();
            Account.Instance.Player.Abilities.PartyChanged();
            return true;
        }

        internal void RemoveFromSentInvites(int handle)
        {
            PartyInvite pi;
            SentInvites.TryRemove(handle, out pi);
        }

        internal void Update(GameTime gameTime)
        {
            // Uses the Milliseconds part of the frame's elapsed time; at 16 ms per frame, a 30000
            // ms invite lasts 1875 frames.
            int elapsedTime = gameTime.ElapsedGameTime.Milliseconds;

            if (SentInvites.Count > 0)
            {
                // Iterating over a ToList snapshot lets expired entries be removed inside the
                // loop.
                foreach (var item in SentInvites.ToList())
                {
                    item.Value.Time -= elapsedTime;
                    if (item.Value.Time <= 0)
                    {
                        PartyInvite pi;
                        SentInvites.TryRemove(item.Key, out pi);
                    }
                }
            }
            if(ReceivedInvites.Count > 0)
            {
                foreach (var item in ReceivedInvites.ToList())
                {
                    item.Value.Time -= elapsedTime;
                    if (item.Value.Time <= 0)
                    {
                        PartyInvite pi;
                        ReceivedInvites.TryRemove(item.Key, out pi);
                        IsDirty = true;
                    }
                }
            }
        }

        internal void ClearMembers()
        {
            _members.Clear();
            _player.Abilities.PartyChanged();
            IsDirty = true;
        }

        internal void UpdateMember(int playerHandle, long id, bool isOnline, HeroAppearance appearance)
        {
            PartyMember pm;
            if (_members.TryGetValue(id, out pm))
            {
                pm.Player.Handle = playerHandle;
                pm.IsOnline = isOnline;
                // Going offline also clears the ready flag.
                if(!isOnline)
                    pm.IsReady = false;
                pm.Player.Appearance = appearance;
                IsDirty = true;
            }
        }

        internal bool HasMemberByHandle(long handle)
        {
            foreach (var item in _members.Values)
                if (item.Player.Handle == handle)
                    return true;
            return false;
        }

        internal void UpdateMember(long handle, Player player)
        {
            // Members are matched by scanning for the handle, so every member with that handle
            // receives the given appearance and Stats.
            foreach (var item in _members.Values)
                if (item.Player.Handle == handle)
                {
                    item.Player.Appearance = player.Appearance;
                    item.Player.Stats = player.Stats;
                }
        }

        internal void UpdateMemberAppearance(long handle, IAppearance appearance)
        {
            foreach (var item in _members.Values)
                if (item.Player.Handle == handle)
                {
                    item.Player.Appearance = appearance;
                }
        }

        internal void UpdateMemberHP(int handle, Stats stats)
        {
            foreach (var item in _members.Values)
                if (item.Player.Handle == handle)
                    item.Player.Stats = stats;
        }

        internal void UpdateMemberCondition(int handle, ConditionData data)
        {
            foreach (var item in _members.Values)
                if (item.Player.Handle == handle)
                {
                    // Each call adds a new Condition built with 1 as its second argument.
                    item.Player.Conditions.Add(new Condition(data, 1));
                }
        }

        internal void RemoveMemberCondition(int handle, short condId)
        {
            foreach (var item in _members.Values)
                if (item.Player.Handle == handle)
                    item.Player.Conditions.Remove(condId);
        }
    }
}

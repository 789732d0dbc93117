/*
 * Holds the client's single signed-in account: identity, session values, purchases, achievements,
 * offenses and the characters, including the one being played. The character list is locked on
 * itself in its getters and in AddCharacter, and changing the team name pushes it to every
 * character. Reset returns the account to a signed-out state. CheckPurchases scans the local
 * folder for saved store and purchase files, either finishing a pending purchase or asking the
 * server to validate it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Fenmevan.Network;
using Fenmevan.Utils;
using Fenmevan.Database;
using Fenmevan.WorldContent;

namespace Fenmevan.WorldContent
{
    public class Account
    {
        /// <summary>
        /// The one shared instance, read elsewhere as Account.Instance, for example by
        /// Abilities.Toggle and Ability.Activate.
        /// </summary>
        public static readonly Account Instance = new Account();

        public long Id { get; set; }
        public byte Authority { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public Dictionary<EventType, RealmEvent> RealmEvents { get; set; }
        public Achievements Achievements { get; set; }
        public List<Offense> RapSheet { get; set; }

        private List<Player> _characters;
        private string _teamName;
        /// <summary>
        /// Setting the team name also copies it onto every character already in the list.
        /// </summary>
        public string TeamName
        {
            get { return _teamName; }
            set
            {
                _teamName = value;
                lock (_characters)
                    foreach (var item in _characters)
                        item.TeamName = value;
            }
        }
        public Purchases Purchases { get; }
        public Player Player { get; set; }
        public int CharacterCount { get { lock (_characters) return _characters.Count; } }
        public bool SwitchCharacter { get; internal set; }
        public bool Verified { get; internal set; }
        public short Nummus { get; internal set; }
        public long SessionKey { get; internal set; }
        public int ClientId { get; internal set; }
        public byte[] PublicKey { get; internal set; }
        public DateTime ServerTime { get; internal set; }
        public bool ChatConnected { get; internal set; }

        public Account()
        {
            _characters = new List<Player>();
            Purchases = new Purchases();
            RealmEvents = new Dictionary<EventType, RealmEvent>();

            Achievements = new Achievements();
            RapSheet = new List<Offense>();
        }
        
        public Player[] GetCharacters() { lock (_characters) return _characters.ToArray(); }
        public Player GetCharacterByIndex(byte index) { lock (_characters) return _characters.FirstOrDefault(a => a.Index == index); }
        public Player GetCharacterById(long id) { lock (_characters) return _characters.FirstOrDefault(a => a.Id == id); }

        private object _moneyLock = new object();

        /// <summary>
        /// Gives the character the lowest Index from 1 upward that is not yet used, so indexes
        /// freed by removed characters are reused. Example: with 1 and 3 taken the new character
        /// gets 2. It also takes the current TeamName.
        /// </summary>
        private void AddCharacter(Player character)
        {
            lock (_characters)
            {
                for (byte i = 1; i <= 0xFF; i++)
                {
                    if (!_characters.Any(a => a.Index == i))
                    {
                        character.Index = i;
                        break;
                    }
                }
                character.TeamName = TeamName;
                _characters.Add(character);
            }
        }

        public void CreateCharacter(Player character)
        {
            AddCharacter(character);
        }
        public void ResetCharacters()
        {
            _characters.Clear();
        }

        /// <summary>
        /// Sets Authority to 10 and replaces RealmEvents and Achievements with new objects instead
        /// of clearing them, so references to the old objects still hold their old contents.
        /// </summary>
        public void Reset()
        {
            _characters.Clear();
            Player = null;
            Authority = 10;
            Id = 0;
            Name = "";
            Password = "";
            Purchases.Reset();
            TeamName = "";
            Verified = false;
            RealmEvents = new Dictionary<EventType, RealmEvent>();
            Achievements = new Achievements();
            RapSheet.Clear();
            ChatConnected = false;
        }

        internal void CheckPurchases(Game game, long accountId)
        {
            JsonManager<PurchaseData> jsonManager = new JsonManager<PurchaseData>();
            string folder = GameConfig.LocalFolder;

            // A file whose name starts with Store and whose Payload matches this account id
            // triggers OnCheckPurchases and is then deleted, while files for other accounts stay.
            // A file starting with Purchase is sent for validation and kept.
            foreach (var file in Directory.EnumerateFiles(folder))
            {
                if (Path.GetFileName(file).StartsWith("Store"))
                {
                    PurchaseData data = jsonManager.Load(file);
                    if (data.Payload == accountId.ToString())
                    {
                        ((FenmevanGame)game).OnCheckPurchases(accountId);
                        File.Delete(file);
                    }
                }
                else if (Path.GetFileName(file).StartsWith("Purchase"))
                {
                    PurchaseData data = jsonManager.Load(file);
                    CharacterSend.CP_VALIDATE_PURCHASE(data.ProductId, data.Token);
                }
            }
        }
    }
}

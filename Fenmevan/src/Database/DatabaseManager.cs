/*
 * Loads the game's JSON data tables into static arrays and answers lookups on them. GetFiles maps
 * each DatabaseFileTypes value to an embedded resource name and a per-language path under
 * GameConfig.LocalFolder/Data. CheckLocalFiles then compares a stored version stamp against the
 * local copies; when anything is stale or missing it writes every table from the embedded English
 * resources, points every entry at those copies and resets the language to English. LoadFiles runs
 * those two steps in that order and then deserializes each table, while WriteFile later replaces
 * one table on disk and reloads it through LoadFile. The find methods scan the loaded arrays, so
 * they depend on LoadFiles having run.
 */
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using Fenmevan.Utils;
using Fenmevan.WorldContent;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Fenmevan.Gui;
using Fenmevan.Utils.Const;
using DialogueData = Fenmevan.Database.DialogueData;

namespace Fenmevan.Database
{
    /// <summary>
    /// Describes one data table: the embedded resource name, the path of its local copy, the
    /// language that copy was chosen for, and the version number read from its first line. Entries
    /// are replaced whole in the dictionary rather than edited in place, because a struct read
    /// through a Dictionary indexer is a copy.
    /// </summary>
    public struct DbFile
    {
        public DbFile(string name)
        {
            // Only ManifestFile is set here; LocalFile stays null and Version stays 0 until
            // ReloadFileList replaces the entry.
            this = new DbFile
            {
                ManifestFile = name
            };
        }

        public string ManifestFile { get; set; }
        public string LocalFile { get; set; }
        public Const.Languages Language { get; set; }
        public int Version { get; set; }
    }


    internal static class DbManager
    {
        /// <summary>
        /// Keyed by table type. GetFiles rebuilds it, CheckLocalFiles and WriteFile rewrite entries
        /// in it, and every loader reads its path from here.
        /// </summary>
        public static Dictionary<DatabaseFileTypes, DbFile> FenmevanFiles { get; set; }
        public static ItemData[] Items { get; set; }
        public static AbilityData[] Spells { get; set; }
        public static AbilityData[] Abilities { get; set; }
        public static ChatCommands[] ChatCommands { get; set; }
        public static AchievementData[] Achievements { get; set; }
        public static DialogueData[] Dialogues { get; set; }
        public static MapData[] Maps { get; set; }
        public static ConditionData[] Conditions { get; set; }
        public static UpgradeData[] Upgrades { get; set; }
        public static Dictionary<string, string> Messages { get; set; }
        public static ExpData[] Exp { get; set; }
        /// <summary>
        /// Set only at the end of LoadFiles, after every table has been read.
        /// </summary>
        public static bool IsLoaded { get; internal set; }
        public static LanguageManager LanguageManager { get; } = new LanguageManager();

        #region File Management

        /// <summary>
        /// Runs the whole load in this order: language, file list, local file check, then each
        /// table. The callback gets a label and a number rising from 31 to 44, and its bool result
        /// is not consulted. Privacy policy, rules and credits are registered but not read here;
        /// they are read when requested.
        /// </summary>
        static internal void LoadFiles(Func<ProgressReport, bool> reportProgress)
        {
            reportProgress(new ProgressReport("Loading Language", 31));
            Utility.LoadLanguage();
            reportProgress(new ProgressReport("Retrieving files", 32));
            // GetFiles must come before CheckLocalFiles, which walks the entries GetFiles creates
            // and may point them at English copies before any table is read.
            GetFiles();
            reportProgress(new ProgressReport("Checking Local Files", 33));
            CheckLocalFiles();

            reportProgress(new ProgressReport("Loading Items", 34));
            JsonManager<ItemData[]> itemManager = new JsonManager<ItemData[]>();
            Items = itemManager.Load(FenmevanFiles[DatabaseFileTypes.Items].LocalFile);
            reportProgress(new ProgressReport("Loading Chat", 35));

            JsonManager<ChatCommands[]> chatManager = new JsonManager<ChatCommands[]>();
            ChatCommands = chatManager.Load(FenmevanFiles[DatabaseFileTypes.Commands].LocalFile);
            reportProgress(new ProgressReport("Loading Abilities", 36));

            JsonManager<AbilityData[]> abilityManager = new JsonManager<AbilityData[]>();
            // The same deserializer instance serves both Spells and Abilities, which share the
            // AbilityData shape.
            Spells = abilityManager.Load(FenmevanFiles[DatabaseFileTypes.Spells].LocalFile);
            reportProgress(new ProgressReport("Loading Spells", 37));

            Abilities = abilityManager.Load(FenmevanFiles[DatabaseFileTypes.Abilities].LocalFile);


            reportProgress(new ProgressReport("Loading Dialogues", 38));
            JsonManager<DialogueData[]> dialogueManager = new JsonManager<DialogueData[]>();
            Dialogues = dialogueManager.Load(FenmevanFiles[DatabaseFileTypes.ClientDialogues].LocalFile);
            reportProgress(new ProgressReport("Loading Maps", 39));

            JsonManager<MapData[]> mapManager = new JsonManager<MapData[]>();
            Maps = mapManager.Load(FenmevanFiles[DatabaseFileTypes.Maps].LocalFile);
            reportProgress(new ProgressReport("Loading Conditions", 40));

            JsonManager<ConditionData[]> conditionManager = new JsonManager<ConditionData[]>();
            Conditions = conditionManager.Load(FenmevanFiles[DatabaseFileTypes.Conditions].LocalFile);
            reportProgress(new ProgressReport("Loading Messages", 41));

            JsonManager<Dictionary<string, string>> messageManager = new JsonManager<Dictionary<string, string>>();
            Messages = messageManager.Load(FenmevanFiles[DatabaseFileTypes.Messages].LocalFile);
            reportProgress(new ProgressReport("Loading Achievements", 42));

            JsonManager<AchievementData[]> achievementManager = new JsonManager<AchievementData[]>();
            Achievements = achievementManager.Load(FenmevanFiles[DatabaseFileTypes.Achievements].LocalFile);
            reportProgress(new ProgressReport("Loading Upgrades", 43));

            JsonManager<UpgradeData[]> upgradeManager = new JsonManager<UpgradeData[]>();
            Upgrades = upgradeManager.Load(FenmevanFiles[DatabaseFileTypes.Upgrades].LocalFile);

            reportProgress(new ProgressReport("Loading XP", 44));
            JsonManager<ExpData[]> expManager = new JsonManager<ExpData[]>();
            Exp = expManager.Load(FenmevanFiles[DatabaseFileTypes.Exp].LocalFile);

            // If any earlier step throws, this line is skipped and IsLoaded keeps its previous
            // value.
            IsLoaded = true;
        }

        /// <summary>
        /// Decides whether the local copies can be used as they are. If not, it rebuilds all of
        /// them from the embedded English resources.
        /// </summary>
        private static void CheckLocalFiles()
        {
            var deleteLanguages = false;
            var file = Path.Combine(GameConfig.LocalFolder, "version.txt");
            // A missing stamp file, or one whose text differs from the running version, forces a
            // rebuild.
            if (!File.Exists(file))
                deleteLanguages = true;
            else
                deleteLanguages = Utility.GetVersion().ToString() != File.ReadAllText(file);

            // The English items copy serves as a marker: if it is missing, the whole set is
            // treated as absent.
            var version = Path.Combine(GameConfig.LocalFolder,Path.Combine("Data","items-en.txt"));
            if (!deleteLanguages && !File.Exists(version))
                deleteLanguages = true;

            for (var i = 0; i < FenmevanFiles.Count; i++)
            {
                var fileEntry = FenmevanFiles.ElementAt(i);
                // For example, ".../Data/items-fr.txt" with Language fr gives
                // ".../Data/items-en.txt". For English entries and for tables that are never
                // translated, the two paths are the same.
                var fallBackLocal = fileEntry.Value.LocalFile.Replace("-" + fileEntry.Value.Language.ToString() + ".txt",
                    "-" + Const.Languages.en + ".txt");
                var hasFallbackStage = File.Exists(fallBackLocal);
                // An entry passes only when both the English copy and the copy for its own
                // language exist.
                var hasStagedVersion = hasFallbackStage && File.Exists(fileEntry.Value.LocalFile);
                if (!hasStagedVersion || deleteLanguages)
                {
                    // Once set, every entry is rewritten. The first missing copy starts the loop
                    // again, so the entries already passed read English too.
                    if (!deleteLanguages)
                    {
                        deleteLanguages = true;
                        i = -1;
                        continue;
                    }
                    // The entry now points at the English copy, but it keeps its previous Language
                    // and Version values.
                    FenmevanFiles[fileEntry.Key] = new DbFile
                    {
                        LocalFile = fallBackLocal,
                        ManifestFile = fileEntry.Value.ManifestFile,
                        Language =  fileEntry.Value.Language,
                        Version = fileEntry.Value.Version
                    };
                    var assembly = Assembly.GetExecutingAssembly();
                    // The stored resource name is the full "-en.txt" name set by ReloadFileList.
                    // If no resource has that name, an empty file is written.
                    var stream = assembly.GetManifestResourceStream(fileEntry.Value.ManifestFile);
                    var data = "";
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            data = reader.ReadToEnd();
                        }
                        stream.Dispose();
                    }

                    // WriteAllText creates or overwrites the English copy, so any local changes to
                    // it are lost on a rebuild.
                    File.WriteAllText(fallBackLocal, data);
                }
            }

            // After a rebuild the game language is forced to English, and the stamp is rewritten
            // so that the next start passes the version check.
            if (deleteLanguages)
            {
                GameConfig.Language = Const.Languages.en;
                File.WriteAllText(file, Utility.GetVersion());
                LanguageManager.DeleteLanguages();
            }
        }

        // clears and loads the int the file
        public static void LoadFile(Const.DatabaseFileTypes fileType)
        {
            // Only the eight types with a case are reloaded. Others, among them Maps, Upgrades,
            // Exp, Credits, Rules and PrivacyPolicy, fall through with no effect, so a WriteFile
            // on those changes the disk but not the loaded data.
            switch (fileType)
            {
                case Const.DatabaseFileTypes.Spells:
                    {
                        var abilityManager = new JsonManager<AbilityData[]>();
                        Spells = abilityManager.Load(FenmevanFiles[DatabaseFileTypes.Spells].LocalFile);
                    }

                    break;
                case Const.DatabaseFileTypes.Items:
                    {
                        var itemManager = new JsonManager<ItemData[]>();
                        Items = itemManager.Load(FenmevanFiles[DatabaseFileTypes.Items].LocalFile);
                    }

                    break;
                case Const.DatabaseFileTypes.Abilities:
                    {
                        var abilityManager = new JsonManager<AbilityData[]>();
                        Abilities = abilityManager.Load(FenmevanFiles[DatabaseFileTypes.Abilities].LocalFile);
                    }

                    break;
                case Const.DatabaseFileTypes.Conditions:
                    {
                        var conditionManager = new JsonManager<ConditionData[]>();
                        Conditions = conditionManager.Load(FenmevanFiles[DatabaseFileTypes.Conditions].LocalFile);
                    }
                    break;
                case Const.DatabaseFileTypes.Achievements:
                    {
                        var achievementManager = new JsonManager<AchievementData[]>();
                        Achievements = achievementManager.Load(FenmevanFiles[DatabaseFileTypes.Achievements].LocalFile);
                    }
                    break;
                case Const.DatabaseFileTypes.ClientDialogues:
                    {
                        var dialogueManager = new JsonManager<DialogueData[]>();
                        Dialogues = dialogueManager.Load(FenmevanFiles[DatabaseFileTypes.ClientDialogues].LocalFile);
                    }
                    break;
                case Const.DatabaseFileTypes.Commands:
                    {
                        var chatManager = new JsonManager<ChatCommands[]>();
                        ChatCommands = chatManager.Load(FenmevanFiles[DatabaseFileTypes.Commands].LocalFile);
                    }
                    break;
                case Const.DatabaseFileTypes.Messages:
                    {
                        var messageManager = new JsonManager<Dictionary<string, string>>();
                        Messages = messageManager.Load(FenmevanFiles[DatabaseFileTypes.Messages].LocalFile);
                    }
                    break;
            }
        }

        /// <summary>
        /// Registers the fourteen tables by the base name of their embedded resource and makes sure
        /// the Data folder exists. ReloadFileList then fills in the paths and versions for each
        /// table.
        /// </summary>
        private static void GetFiles()
        {
            //keep in mind that the folder name s/b included in the namespace of the  .txt file name
            FenmevanFiles = new Dictionary<Const.DatabaseFileTypes, DbFile>
            {
                {DatabaseFileTypes.Items, new DbFile("Fenmevan.Data.items")},
                {DatabaseFileTypes.Conditions, new DbFile("Fenmevan.Data.conditions")},
                {DatabaseFileTypes.Commands, new DbFile("Fenmevan.Data.commands")},
                {DatabaseFileTypes.Spells, new DbFile("Fenmevan.Data.spells")},
                {DatabaseFileTypes.Abilities, new DbFile("Fenmevan.Data.abilities")},
                {DatabaseFileTypes.ClientDialogues, new DbFile("Fenmevan.Data.dialogues")},
                {DatabaseFileTypes.Maps, new DbFile("Fenmevan.Data.maps")},
                {DatabaseFileTypes.Messages, new DbFile("Fenmevan.Data.messages")},
                {DatabaseFileTypes.Achievements, new DbFile("Fenmevan.Data.achievements")},
                {DatabaseFileTypes.PrivacyPolicy, new DbFile("Fenmevan.Data.privacy-policy")},
                {DatabaseFileTypes.Rules, new DbFile("Fenmevan.Data.rules")},
                {DatabaseFileTypes.Credits, new DbFile("Fenmevan.Data.credits")},
                {DatabaseFileTypes.Upgrades, new DbFile("Fenmevan.Data.upgrades")},
                {DatabaseFileTypes.Exp, new DbFile("Fenmevan.Data.exp")},
            };

            // The folder has to exist before CheckLocalFiles writes copies into it.
            if (!Directory.Exists(Path.Combine(GameConfig.LocalFolder,"Data")))
                Directory.CreateDirectory(Path.Combine(GameConfig.LocalFolder,"Data"));

            // ToList takes a snapshot of the entries, because ReloadFileList assigns new values
            // into the dictionary during the loop.
            foreach (var databaseFileType in FenmevanFiles.ToList())
                ReloadFileList(databaseFileType.Key);
        }
        
        /// <summary>
        /// Turns an entry's base name into its full resource name, its local path and its version.
        /// </summary>
        private static void ReloadFileList(Const.DatabaseFileTypes fileType)
        {
            // For example, with language fr, "Fenmevan.Data.items" gives local
            // "<LocalFolder>/Data/items-fr.txt" and resource "Fenmevan.Data.items-en.txt". The
            // dot-to-separator replace touches only the relative part.
            var manifestFile = FenmevanFiles[fileType].ManifestFile.Replace("-" + Const.Languages.en + ".txt", "");
            // Only the text after the last dot is kept, so "Fenmevan.Data.privacy-policy" yields
            // "privacy-policy".
            var localFile = Path.Combine("Data", manifestFile.Substring(manifestFile.LastIndexOf('.') + 1));
            localFile = Path.Combine(
                GameConfig.LocalFolder, 
                (localFile+"-"+GameConfig.Language)
                            .Replace('.', Path.DirectorySeparatorChar) 
                + ".txt");
            
            var manifestenFile = manifestFile + "-" + Const.Languages.en + ".txt";
            var fallBackLocalFile = localFile.Replace("-" + GameConfig.Language + ".txt", "-" + Const.Languages.en + ".txt");
            
            var allLangFiles = new DatabaseFileTypes[]
            {
                DatabaseFileTypes.Messages,
                DatabaseFileTypes.Items,
                DatabaseFileTypes.Abilities,
                DatabaseFileTypes.Spells,
                DatabaseFileTypes.Achievements,
                DatabaseFileTypes.ClientDialogues,
                DatabaseFileTypes.Conditions
            };
            // Tables outside this list exist only in English, so their local path ends in
            // "-en.txt" whatever the game language is.
            if (!allLangFiles.Contains(fileType))
                localFile =  fallBackLocalFile;

            FenmevanFiles[fileType] = new DbFile
            {
                ManifestFile = manifestenFile,
                LocalFile = localFile,
                Language = GameConfig.Language,
                Version = GetVersion(localFile, manifestenFile),
            };
        }

        /// <summary>
        /// Reads the version from the first line of a table, taking the third space-separated word.
        /// For a first line "a b 7 c" the result is 7. A missing local file gives 1.
        /// </summary>
        private static int GetVersion(string localFile, string manifestFile)
        {
            var local = localFile;
            if (!File.Exists(local))
                return 1;

            var assembly = Assembly.GetExecutingAssembly();
            // The local path is first tried as a resource name. When no resource matches, the
            // first line of the file itself is read.
            var stream = assembly.GetManifestResourceStream(local);
            var data = "";
            if (stream != null)
            {
                using (var reader = new StreamReader(stream))
                {
                    data = reader.ReadLine();
                }
                stream.Dispose();
            }
            else
                data = File.ReadLines(local).ToArray()[0];

            var versionNumber = 1;
            // TryParse sets the out value to 0 on failure, so a non-numeric third word gives 0,
            // not 1. A line with fewer than three words throws.
            int.TryParse(data.Split(' ')[2], out versionNumber);

            return versionNumber;
        }

        /// <summary>
        /// Saves new content for one table in the given language, updates its entry and reloads it.
        /// Null or empty content is ignored.
        /// </summary>
        internal static void WriteFile(DatabaseFileTypes file, string content, Const.Languages language)
        {
            if (string.IsNullOrEmpty(content)) return;

            var locals = FenmevanFiles[file];
            var localFile = Path.GetFileName(locals.LocalFile);
            localFile = Path.Combine(GameConfig.LocalFolder,"Data",localFile);
            // The language tag is swapped only if the name contains the current game language.
            // With GameConfig.Language fr, "items-fr.txt" written for de becomes "items-de.txt",
            // but an entry holding "items-en.txt" keeps that name.
            localFile = localFile.Replace($"-"+GameConfig.Language, $"-" + language);

            var versionNumber = 0;
            using (StringReader reader = new StringReader(content))
            {
                var data = reader.ReadLine();
                // Follows the same rule as GetVersion: the third word of the first line, or 0 if
                // that word is not a number.
                int.TryParse(data.Split(' ')[2], out versionNumber);
            }
            // The entry is updated before the write and the reload, so LoadFile reads the new
            // path.
            FenmevanFiles[file] = new DbFile
            {
                ManifestFile = FenmevanFiles[file].ManifestFile,
                LocalFile = localFile,
                Language = language,
                Version = versionNumber
            };

            // A StreamWriter opened on a path overwrites any existing file.
            using (StreamWriter writer = new StreamWriter(localFile))
            {
                writer.Write(content);
            }

            // now clear and load the changes
            LoadFile(file);
        }
        

        /// <summary>
        /// Copies from the current position of input to its end, in blocks of up to 8192 bytes.
        /// Read may return fewer bytes than requested, so only r bytes are written on each pass.
        /// Neither stream is flushed, rewound or closed.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            var b = new byte[8192];
            int r;
            while ((r = input.Read(b, 0, b.Length)) > 0)
            {
                output.Write(b, 0, r);
            }
        }
        #endregion

        /// <summary>
        /// Credits are not kept in memory, so each call deserializes them again, and it passes the
        /// resource name rather than the local path.
        /// </summary>
        internal static CreditData[] GetCredits()
        {
            var manager = new JsonManager<CreditData[]>();
            return manager.Load(FenmevanFiles[DatabaseFileTypes.Credits].ManifestFile);
        }

        #region Item Searches

        /// <summary>
        /// Each find method is a linear scan that returns the first match, or the default value
        /// when nothing matches. Before LoadFiles has run the array is null, and Where throws.
        /// </summary>
        internal static ItemData FindItem(short id)
        {
            return Items.Where(f => f.itemId == id).FirstOrDefault();
        }

        /// <summary>
        /// Names are compared exactly, including case.
        /// </summary>
        internal static ItemData FindItem(string name)
        {
            return Items.Where(f => f.name == name).FirstOrDefault();
        }

        #endregion

        #region Spell Searches

        /// <summary>
        /// Searches Abilities only; a spell with the same id is found through FindSpell.
        /// </summary>
        internal static AbilityData FindAbility(int id)
        {
            return Abilities.Where(f => f.id == id).FirstOrDefault();
        }

        internal static AbilityData FindSpell(int id)
        {
            return Spells.Where(f => f.id == id).FirstOrDefault();
        }

        #endregion

        #region Command Searches

        /// <summary>
        /// Matches the command text exactly, including case.
        /// </summary>
        internal static ChatCommands FindCommand(string command)
        {
            return ChatCommands.Where(f => f.command == command).FirstOrDefault();
        }

        #endregion

        #region Map Searches

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        internal static DialogueData FindDialog(int id)
        {
            return Dialogues.Where(f => f.dialogId == id).FirstOrDefault();
        }

        /// <summary>
        /// Matches on engName only.
        /// </summary>
        internal static MapData FindMap(string name)
        {
            return Maps.Where(f => f.engName == name).FirstOrDefault();
        }

        #endregion

        #region Conditions

        internal static ConditionData FindCondition(short id)
        {
            return Conditions.Where(f => f.id == id).FirstOrDefault();
        }

        #endregion

        #region Message Searches

        /// <summary>
        /// Unlike the find methods, a missing key throws instead of returning a default.
        /// </summary>
        internal static string FindMessage(string name)
        {
            string message;
            if (Messages.TryGetValue(name, out message))
                return message;
            throw new Exception("Message " + name + " not found");
        }

        #endregion

        #region Rules and Privacy Policy

        /// <summary>
        /// Prefers the local copy, which for rules is always the English one. Otherwise the local
        /// path is tried as a resource name, and an empty string is returned if that also fails.
        /// The local branch joins lines with "\n" and drops any trailing newline, while the
        /// resource branch keeps the text as stored.
        /// </summary>
        internal static string GetRules()
        {
            var file = FenmevanFiles[DatabaseFileTypes.Rules].LocalFile;
            // The local copy starts with the version line too, and it is skipped the same way.
            if (File.Exists(file))
                return string.Join("\n", File.ReadLines(file).Skip(1));

            var assembly = Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream(file);
            var data = "";
            if (stream != null)
            {
                using (var reader = new StreamReader(stream))
                {
                    // Reading this line discards the version header.
                    var versionNumber = reader.ReadLine();
                    data = reader.ReadToEnd();
                }
                stream.Dispose();
            }
            return data;
        }

        /// <summary>
        /// Reads only the embedded resource, never a local copy, and skips its first line. It
        /// returns an empty string if the resource is absent.
        /// </summary>
        internal static string GetPrivacyPolicy()
        {
            var file = FenmevanFiles[DatabaseFileTypes.PrivacyPolicy].ManifestFile;
            var assembly = Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream(file);
            var data = "";
            if (stream != null)
            {
                using (var reader = new StreamReader(stream))
                {
                    var versionNumber = reader.ReadLine();
                    data = reader.ReadToEnd();
                }
                stream.Dispose();
            }
            return data;
        }

        #endregion

        #region Achievement Searches

        internal static AchievementData FindAchievement(short id)
        {
            return Achievements.Where(f => f.id == id).FirstOrDefault();
        }

        #endregion
        #region Upgrade Searches

        /// <summary>
        /// Both the tier and the upgrade number must match, and the first such entry is returned.
        /// </summary>
        internal static UpgradeData GetUpgrade(int tier, int upgrade)
        {
            return Upgrades.Where(u => u.T == tier && u.L == upgrade).FirstOrDefault();
        }

        #endregion
        #region Experience Management

        /// <summary>
        /// Indexes Exp by position, not by each entry's level field, so level 3 returns Exp[2].exp.
        /// Levels beyond the table return int.MaxValue, and levels below 1 throw.
        /// </summary>
        public static int GetNextExp(int level)
        {
            if (level < 1)
                throw new ArgumentException("Invalid level (too low).");
            else if (level > Exp.Length)
            {
                return int.MaxValue;
            }
            var index = level - 1;
            ExpData exp = Database.DbManager.Exp[index];
            return exp.exp;
        }

        #endregion
    }

    /// <summary>
    /// Shape of one dialogue entry as deserialized; dialogId is the key that FindDialog matches.
    /// </summary>
    public class DialogueData
    {
        public short dialogId { get; set; }
        public string title { get; set; }
        public string name { get; set; }
        public string dialog { get; set; }
        public string dialog2 { get; set; }
        public string image { get; set; }
        public Dictionary<string, string> options { get; set; }
    }

    /// <summary>
    /// GetNextExp reads only exp and relies on array order rather than on level.
    /// </summary>
    public class ExpData
    {
        public short level { get; set; }
        public int exp { get; set; }
    }

    /// <summary>
    /// FindMap matches on engName.
    /// </summary>
    public class MapData
    {
        public int mapId { get; set; }
        public string engName { get; set; }
    }

    /// <summary>
    /// This is not the type of DbManager.Messages, which is a string dictionary.
    /// </summary>
    public class Messages
    {
        public int name { get; set; }
        public string msg { get; set; }
    }

    /// <summary>
    /// GetUpgrade matches T against its tier argument and L against its upgrade argument.
    /// </summary>
    public class UpgradeData
    {
        public int id { get; set; }
        public int T { get; set; }
        public int L { get; set; }
        public int[] mats { get; set; }
    }
}

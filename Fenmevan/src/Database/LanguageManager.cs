using System.IO;
using Fenmevan.Utils;
using Fenmevan.Utils.Const;

namespace Fenmevan.Database
{
    /// <summary>
    /// Language packs are the per-language copies of the data files in LocalFolder/Data, such as
    /// messages-pt.txt, which SP_RETURN_LANGUAGE writes. English ships inside the game.
    /// </summary>
    public class LanguageManager
    {
        /// <summary>
        /// The messages file marks a pack as present, as items-en.txt marks the English copies.
        /// </summary>
        public bool HasLanguage(Languages language)
        {
            return language == Languages.en || File.Exists(Path.Combine(GameConfig.LocalFolder, "Data", "messages-" + language + ".txt"));
        }

        /// <summary>
        /// Stores the choice, then reloads every data file in that language.
        /// </summary>
        public void ChangeLanguage(Languages language)
        {
            Utility.ChangeLanguage(language);
            DbManager.LoadFiles(progress => true);
        }

        /// <summary>
        /// Deletes every downloaded pack, keeping only the English copies.
        /// </summary>
        public void DeleteLanguages()
        {
            foreach (var file in Directory.EnumerateFiles(Path.Combine(GameConfig.LocalFolder, "Data")))
            {
                if (!file.EndsWith("-" + Languages.en + ".txt"))
                    File.Delete(file);
            }
        }
    }
}

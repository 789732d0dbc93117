/*
 * A status condition on a character, built from its database data, with an icon looked up by id.
 */
using Fenmevan.Database;
using Fenmevan.Utils;
using MonoGame.Extended.TextureAtlases;
using Fenmevan.Utils.Const;

namespace Fenmevan.WorldContent
{
    public class Condition
    {
        /// <summary>
        /// Leaves every property unset so subclasses such as MapCondition can fill them in.
        /// </summary>
        public Condition() { }

        /// <summary>
        /// The icon region is looked up only when ConditionIds gives a non-empty icon name;
        /// otherwise Icon stays null.
        /// </summary>
        public Condition(ConditionData data, int level = 1)
        {
            Id = data.id;
            IconName = ConditionIds.GetIcon(data.id);

            if (!string.IsNullOrEmpty(IconName))
                Icon = GameConfig.Atlas.GetRegion(IconName);

            Data = data;
            Level = level;
        }

        public ConditionData Data { get; set; }
        public short Id { get; set; }
        public string IconName { get; set; }
        public TextureRegion2D Icon { get; set; }
        public int Level { get; set; }
    }
}

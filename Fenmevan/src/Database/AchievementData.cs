/*
 * Stores one achievement record and converts its reward code into a display label and a numeric
 * amount. The two methods must recognise the same codes.
 */
using System;

namespace Fenmevan.Database
{
    public class AchievementData
    {
        public int id { get; set; }
        public string className { get; set; }
        public string name { get; set; }
        public string category { get; set; }
        public string desc { get; set; }
        public string reward { get; set; }

        /// <summary>
        /// Maps the codes "num1" to "num5" to text such as "3 Nummus". Any other code, null
        /// included, falls to the default case and returns an empty string.
        /// </summary>
        internal string GetRewardFormatted()
        {
            switch (reward)
            {
                case "num1":
                    return "1 Nummus";
                case "num2":
                    return "2 Nummus";
                case "num3":
                    return "3 Nummus";
                case "num4":
                    return "4 Nummus";
                case "num5":
                    return "5 Nummus";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Recognises the same codes as GetRewardFormatted and returns 1 to 5. Any other code
        /// returns 0. Add new codes to both methods so the label and the amount stay in step.
        /// </summary>
        internal Int16 GetReward()
        {
            switch (reward)
            {
                case "num1":
                    return 1;
                case "num2":
                    return 2;
                case "num3":
                    return 3;
                case "num4":
                    return 4;
                case "num5":
                    return 5;
                default:
                    return 0;
            }
        }
    }
}

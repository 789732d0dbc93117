/*
 * Per-client settings: eight quick slots, UI scaling, PvP and boss options, PK points and reset
 * times.
 */
using System;

using Fenmevan.Utils.Const;

namespace Fenmevan.WorldContent
{
    public class ClientSettings
    {
        /// <summary>
        /// Creates all eight slots up front, each knowing its own index, so no slot is null.
        /// </summary>
        public ClientSettings()
        {
            Slots = new QuickSlot[8];
            for (int i = 0; i < Slots.Length; i++)
                Slots[i] = new QuickSlot(i);
        }

        public QuickSlot[] Slots { get; set; }
        public ScalingEnum Scaling { get; internal set; }
        public PvPModeSetting PvPMode { get; internal set; }
        public byte BossDifficulty { get; internal set; }
        public int PkPoints { get; internal set; }
        public DateTime LastPkPoint { get; internal set; }
        public DateTime SpellResetTime { get; set; }
        public DateTime StatResetTime { get; set; }

        /// <summary>
        /// Maps the scaling choice to a factor from 0.8 to 1.2 in steps of 0.1; any value not
        /// listed gives 1.0.
        /// </summary>
        internal float GetScaling()
        {
            switch (Scaling)
            {
                case ScalingEnum.xsmall:
                    return 0.8f;
                case ScalingEnum.small:
                    return 0.9f;
                case ScalingEnum.normal:
                    return 1.0f;
                case ScalingEnum.large:
                    return 1.1f;
                case ScalingEnum.xlarge:
                    return 1.2f;
            }

            return 1.0f;
        }
    }
}

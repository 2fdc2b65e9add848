namespace IxneNor.CBus.Core.Classes
{
    /// <summary>
    /// Helper for mapping cbus and dali levels
    /// </summary>
    public static class DaliLevelHelper
    {
        #region public methods

        /// <summary>
        /// Calculate dali level from given cbus level
        /// </summary>
        /// <param name="cbusLevel">cbus level to map [0..255]</param>
        /// <returns>dali level [1..g_maxDaliLevel] or 0</returns>
        public static int CbusLevelToDaliLevel(int minLevel, int maxLevel, int cbusLevel)
        {
            // The 0, 1 and 255 checks come before the degenerate ones, so they hold even when min
            // is above max. In the scaled case with min 1 and max 254, cbus 128 gives floor(254 *
            // 128 / 256) + 1 = 128. Cbus 254 gives 253, so only 255 reaches maxLevel.
            if (cbusLevel == 0)
                return 0;           // cbus 0   -> dali 0's (OFF is equivalent)
            if (cbusLevel == 1)
                return minLevel;    // cbus 1   -> dali for the settings
            if (cbusLevel == 255)
                return maxLevel;    // cbus 255 -> dali 254 - there is no last-known 255 in dali - that is a cbus hack for unchanging
            if (minLevel == maxLevel)
                return maxLevel;    // degenerate HW with levels equal - in this case return maximum level (i.e. treat as a light that does not dim)
            if (minLevel > maxLevel)
                return 0;           // degenerate HW with minimum above maximum - in this case return off
            // cbus 1   .. 254  -> dali minlevel .. maxlevel
            return System.Convert.ToInt32(System.Math.Floor((((maxLevel - minLevel + 1) * cbusLevel) / 256.0) + minLevel));
        }

        /// <summary>
        /// Calculate cbus level from given dali level
        /// </summary>
        /// <param name="daliLevel">dali level to map [0..g_maxDaliLevel]</param>
        /// <returns>cbus level [0..255] or 0</returns>
        public static int DaliLevelToCbusLevel(int minLevel, int maxLevel, int daliLevel)
        {
            // This uses Ceiling where CbusLevelToDaliLevel uses Floor. With min 1 and max 254,
            // dali 3 gives ceil(2 * 256 / 254) = 3, and cbus 3 maps back to dali 3.
            if (daliLevel == 0)
                return 0;               // dali 0  -> cbus 0 (OFF is equivalent)
            if (minLevel == maxLevel)
                return 255;             // degenerate HW with levels equal - in this case return maximum level (i.e. treat as a light that does not dim)
            if (daliLevel <= minLevel)
                return 1;               // dali minlevel or below -> cbus 1
            if (daliLevel >= maxLevel)
                return 255;             // dali maxlevel or above -> cbus 255
            if (minLevel > maxLevel)
                return 0;               // degenerate HW with minimum above maximum - in this case return off
            // dali minlevel .. maxlevel -> cbus 1 .. 255
            return System.Convert.ToInt32(System.Math.Ceiling((System.Convert.ToDouble((daliLevel - minLevel) * 256) / (maxLevel - minLevel + 1))));
        }

        /// <summary>
        /// Calculate percent level from given cbus level
        /// </summary>
        /// <param name="cbusLevel">cbus level to map [0..255]</param>
        /// <returns>normalised percent level [0..100]</returns>
        public static int CbusLevelToPercent(int cbusLevel) => DataHelper.LevelToPercentage(cbusLevel);

        /// <summary>
        /// Calculate cbus level from given percent level
        /// </summary>
        /// <param name="percent">percent level to map [0..100]</param>
        /// <returns>normalised cbus level [0..255]</returns>
        public static int PercentToCbusLevel(int percent) => DataHelper.PercentageToLevel(percent);

        /// <summary>
        /// Calculate normalised cbus level from given raw cbus level.
        /// Uses CbusLevelToPercent and PercentToCbusLevel.
        /// Mainly used for 'normalising' daliMinLevel and daliMaxLevel.
        /// </summary>
        /// <param name="cbusLevel">raw cbus level [0..255]</param>
        /// <returns>normalised cbus level [0..255]</returns>
        public static int CbusLevelToNormalisedCbusLevel(int cbusLevel, bool includeMin = true)
        {
            // With includeMin false, 1 goes through the percentage round trip like any other
            // level. 0 and 255 always pass through unchanged.
            if (cbusLevel == 0)
                return 0;           // cbus     0 -> cbus 0 (OFF is equivalent)
            if (includeMin && cbusLevel == 1)
                return 1;           // cbus     1 -> cbus 1 (MIN is equivalent)
            if (cbusLevel == 255)
                return 255;         // cbus   255 -> cbus 255 (special case for LASTKNOWN i.e. unchanging)
            return PercentToCbusLevel(CbusLevelToPercent(cbusLevel));
        }

        #endregion public methods
    }
}

/*
 * Builds property names for the four dimmer channel lamp profiles by prefixing a field name with a
 * profile-specific stem. Each public method passes the 1-based profile index to one private mapper
 * and joins the stem with a fixed suffix, so every field of one profile shares the same prefix.
 */
namespace IxneNor.CBus.Core.Classes
{
    public static class StringHelper
    {
        public static string GetLoadBrandPropertyNameForLampProfile(int indx)
        {
            // For example, index 2 gives "DimChProfile2LoadBrand".
            return string.Format("{0}{1}", GetNamePredecessorForLampProfile(indx), "LoadBrand");
        }

        public static string GetLoadModelPropertyNameForLampProfile(int indx)
        {
            return string.Format("{0}{1}", GetNamePredecessorForLampProfile(indx), "LoadModel");
        }

        public static string GetLoadQuantityPropertyNameForLampProfile(int indx)
        {
            return string.Format("{0}{1}", GetNamePredecessorForLampProfile(indx), "LoadQuantity");
        }

        public static string GetCustomNotesPropertyNameForLampProfile(int indx)
        {
            return string.Format("{0}{1}", GetNamePredecessorForLampProfile(indx), "CustomNotes");
        }

        public static string GetLoadTypePropertyNameForLampProfile(int indx)
        {
            return string.Format("{0}{1}", GetNamePredecessorForLampProfile(indx), "LoadType");
        }

        public static string GetDimmingModePropertyNameForLampProfile(int indx)
        {
            return string.Format("{0}{1}", GetNamePredecessorForLampProfile(indx), "DimmingMode");
        }

        public static string GetMainsFrequencyPropertyNameForLampProfile(int indx)
        {
            return string.Format("{0}{1}", GetNamePredecessorForLampProfile(indx), "MainsFrequency");
        }

        /// <summary>
        /// Only indexes 1 to 4 have stems; any other index, including 0 or 5, yields an empty stem,
        /// so callers get back the bare suffix, such as "LoadBrand" or "MainsFrequency", with no
        /// profile prefix.
        /// </summary>
        private static string GetNamePredecessorForLampProfile(int indx)
        {
            switch (indx)
            {
                case 1:
                    return "DimChProfile1";
                case 2:
                    return "DimChProfile2";
                case 3:
                    return "DimChProfile3";
                case 4:
                    return "DimChProfile4";
                default:
                    return string.Empty;
            }         
        }
    }
}

/*
 * Formats scene and item usage against the fixed maxima in NccKeyInputWidgetConstants, either as
 * display text or as a percentage number.
 */
using IxneNor.CBus.Language;
using System;
using System.Diagnostics.CodeAnalysis;

namespace IxneNor.CBus.Core
{
    public static class NccKeyInputWidgetStorageUsedHelper
    {
        public static string GetSceneUsedText(int sceneUsed)
        {
            return $"{sceneUsed}/{NccKeyInputWidgetConstants.MAX_SCENE_COUNT}";
        }
        public static double ConvertToSceneUsedPercentage(int sceneUsed)
        {
            // Converting the maximum to float avoids integer division, and the result is not
            // clamped, so counts above the maximum give more than 100.
            return (sceneUsed / (Convert.ToSingle(NccKeyInputWidgetConstants.MAX_SCENE_COUNT))) * 100;
        }
        public static string GetItemUsedText(int itemUsed)
        {
            // Unlike the scene text, this shows a whole-number percentage, rounded by
            // Convert.ToInt32.
            return $"{Convert.ToInt32(itemUsed / (Convert.ToSingle(NccKeyInputWidgetConstants.MAX_SCENE_ITEMS_COUNT)) * 100)}%";       
        }
        public static double ConvertToItemUsedPercentage(int itemUsed)
        {
            return (itemUsed / (Convert.ToSingle(NccKeyInputWidgetConstants.MAX_SCENE_ITEMS_COUNT))) * 100;
        }
    }
}

/*
 * Applies the conversion map to every Smelter as it wakes, so that a kiln placed in the world gets
 * the map too; KilnConversionSetup.ApplyToInstance leaves any Smelter that is not a kiln alone.
 */
using System;
using HarmonyLib;

namespace CoalGrades.Kiln
{
    [HarmonyPatch(typeof(Smelter), "Awake")]
    internal static class KilnInstancePatch
    {
        private static void Postfix(Smelter __instance)
        {
            try
            {
                KilnConversionSetup.ApplyToInstance(__instance);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[CoalGrades] 숯가마 인스턴스 변환 설정 중 오류: {e}");
            }
        }
    }
}

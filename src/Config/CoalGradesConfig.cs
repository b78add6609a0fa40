/*
 * Binds the add-on's two settings in the BepInEx config file: whether the kiln conversions are
 * applied, and the conversion map itself as comma-separated "from:to" entries. The map is parsed
 * again on every call, in the order written, with names trimmed; an empty or malformed entry is
 * skipped with a warning.
 */
using System.Collections.Generic;
using BepInEx.Configuration;

namespace CoalGrades.Config
{
    // 숯가마 변환 설정(사용 여부, 입력 → 등급 석탄 변환표)을 BepInEx 설정 파일에 바인딩한다.
    internal static class CoalGradesConfig
    {
        private const string DefaultConversionMap =
            "RoundLog:DALSAVEX_Lignite,ElderBark:DALSAVEX_Subbituminous,YggdrasilWood:DALSAVEX_Bituminous,Blackwood:DALSAVEX_Anthracite";

        public static ConfigEntry<bool> EnableKilnConversions;
        private static ConfigEntry<string> s_conversionMap;

        public static void Init(ConfigFile config)
        {
            EnableKilnConversions = config.Bind("Kiln", "EnableKilnConversions", true,
                "Adds the ConversionMap entries to the charcoal kiln.");
            s_conversionMap = config.Bind("Kiln", "ConversionMap", DefaultConversionMap,
                "Comma-separated from:to entries, from an input prefab to the coal prefab the kiln makes of it.");
        }

        public static List<KeyValuePair<string, string>> ParseConversionMap()
        {
            var map = new List<KeyValuePair<string, string>>();
            foreach (string entry in s_conversionMap.Value.Split(','))
            {
                string[] sides = entry.Split(':');
                string fromName = sides[0].Trim();
                string toName = sides.Length == 2 ? sides[1].Trim() : "";
                if (fromName.Length == 0 || toName.Length == 0)
                {
                    Plugin.Log.LogWarning($"[CoalGrades] ConversionMap 항목 \"{entry}\"의 형식이 \"from:to\"가 아니어서 건너뜁니다.");
                    continue;
                }
                map.Add(new KeyValuePair<string, string>(fromName, toName));
            }
            return map;
        }
    }
}

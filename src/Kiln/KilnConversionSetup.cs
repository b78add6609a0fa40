/*
 * When the config option is on, merges a config-defined map from input prefab to coal prefab into
 * the charcoal kiln's Smelter conversion list. Apply targets the kiln prefab itself, while
 * ApplyToInstance targets a single Smelter whose object name starts with the kiln name. Each map
 * entry is resolved to ItemDrops by prefab name and skipped with a warning if either side is
 * missing. An existing conversion for the same input has its output replaced, so running the merge
 * again adds no duplicate entries.
 */
using CoalGrades.Config;
using Jotunn.Managers;
using UnityEngine;

namespace CoalGrades.Kiln
{
    // 숯가마(charcoal_kiln)의 Smelter.m_conversion에 설정된 변환표(입력 → 등급 석탄)를 주입한다.
    internal static class KilnConversionSetup
    {
        private const string KilnPrefabName = "charcoal_kiln";

        // 등록된 숯가마 프리팹 자체의 Smelter에 변환표를 적용한다.
        public static void Apply()
        {
            // With the option off, the kiln keeps whatever conversions it already has.
            if (!CoalGradesConfig.EnableKilnConversions.Value)
            {
                return;
            }

            GameObject kilnPrefab = PrefabManager.Instance.GetPrefab(KilnPrefabName);
            if (kilnPrefab == null)
            {
                Plugin.Log.LogWarning($"[CoalGrades] 프리팹 \"{KilnPrefabName}\"을 찾을 수 없어 숯가마 변환 설정을 건너뜁니다.");
                return;
            }

            Smelter smelter = kilnPrefab.GetComponent<Smelter>();
            if (smelter == null)
            {
                Plugin.Log.LogWarning($"[CoalGrades] \"{KilnPrefabName}\"에 Smelter 컴포넌트가 없어 숯가마 변환 설정을 건너뜁니다.");
                return;
            }

            ApplyMapping(smelter);
        }

        // 이미 생성된 Smelter 인스턴스 중 숯가마인 것에만 변환표를 적용한다.
        public static void ApplyToInstance(Smelter smelter)
        {
            if (!CoalGradesConfig.EnableKilnConversions.Value)
            {
                return;
            }

            if (smelter == null || smelter.gameObject == null)
            {
                return;
            }
            // A prefix match also accepts spawned names such as "charcoal_kiln(Clone)".
            if (!smelter.gameObject.name.StartsWith(KilnPrefabName))
            {
                return;
            }

            ApplyMapping(smelter);
        }

        // 설정의 변환표를 기존 Smelter.m_conversion에 병합한다.
        // 같은 입력의 엔트리가 이미 있으면 그 엔트리의 m_to를 덮어쓰고, 없으면 새로 추가한다.
        private static void ApplyMapping(Smelter smelter)
        {
            // The map is parsed again on every call, so a changed config value takes effect on the
            // next call.
            var map = CoalGradesConfig.ParseConversionMap();
            foreach (var pair in map)
            {
                string fromName = pair.Key;
                string toName = pair.Value;

                GameObject fromPrefab = PrefabManager.Instance.GetPrefab(fromName);
                if (fromPrefab == null)
                {
                    Plugin.Log.LogWarning($"[CoalGrades] ConversionMap 입력 프리팹 \"{fromName}\"을 찾을 수 없어 이 항목을 건너뜁니다.");
                    continue;
                }

                GameObject toPrefab = PrefabManager.Instance.GetPrefab(toName);
                if (toPrefab == null)
                {
                    Plugin.Log.LogWarning($"[CoalGrades] ConversionMap 산출 프리팹 \"{toName}\"을 찾을 수 없어 이 항목을 건너뜁니다.");
                    continue;
                }

                ItemDrop fromItem = fromPrefab.GetComponent<ItemDrop>();
                ItemDrop toItem = toPrefab.GetComponent<ItemDrop>();
                if (fromItem == null || toItem == null)
                {
                    Plugin.Log.LogWarning($"[CoalGrades] \"{fromName}:{toName}\"에 ItemDrop이 없어 이 항목을 건너뜁니다.");
                    continue;
                }

                // Conversions are matched on the input GameObject's name, and only the first
                // matching entry is updated.
                var existing = FindConversion(smelter, fromName);
                if (existing != null)
                {
                    // 같은 입력의 엔트리가 있으면 m_to만 덮어쓰고 중복 추가하지 않는다.
                    existing.m_to = toItem;
                }
                else
                {
                    // An input the kiln did not have before is appended after the existing
                    // entries.
                    smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = fromItem, m_to = toItem });
                }
            }
        }

        private static Smelter.ItemConversion FindConversion(Smelter smelter, string fromName)
        {
            foreach (var conversion in smelter.m_conversion)
            {
                // Entries with no input item are skipped instead of dereferenced.
                if (conversion.m_from != null && conversion.m_from.gameObject.name == fromName)
                {
                    return conversion;
                }
            }
            return null;
        }
    }
}

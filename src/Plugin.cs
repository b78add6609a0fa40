/*
 * Sets up the add-on in a fixed order: config first, then translations, then every Harmony patch
 * in the assembly, then a handler on Jotunn's vanilla-prefabs event. When that event fires, the
 * handler registers the grade items, logs their localized names, and fills the kiln conversion
 * table. Each step has its own try/catch, so a failure in one step is logged and the later steps
 * still run. The kiln step finds its output prefabs by name, so any grade item that failed to
 * register is skipped there with a warning.
 */
using BepInEx;
using BepInEx.Logging;
using CoalGrades.Items;
using CoalGrades.Kiln;
using CoalGrades.Config;
using CoalGrades.Localization;
using CoalGrades.Visuals;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace CoalGrades
{
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string ModGuid = "DALSAVEX.CoalGrades";
        public const string ModName = "CoalGrades";
        public const string ModVersion = "0.1.4";

        /// <summary>
        /// Shared logger that the other classes use through Plugin.Log; it is null until Awake
        /// assigns it.
        /// </summary>
        internal static ManualLogSource Log;

        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;

            // 설정을 가장 먼저 초기화한다.
            CoalGradesConfig.Init(Config);

            // 아이템 등록은 ObjectDB가 완성된 시점에 해야 한다 → PrefabManager 이벤트를 사용
            CoalGradeLocalization.Register();

            _harmony = new Harmony(ModGuid);
            // PatchAll applies every [HarmonyPatch] class in this assembly, including the
            // SetupLanguage postfix that rewrites the coal translations.
            _harmony.PatchAll();

            // The handler runs later, when Jotunn reports that the vanilla prefabs are available,
            // not during Awake.
            PrefabManager.OnVanillaPrefabsAvailable += OnVanillaPrefabsAvailable;
            Log.LogInfo($"[CoalGrades] {ModName} v{ModVersion} 로드 완료");
        }

        private void OnVanillaPrefabsAvailable()
        {
            try
            {
                CoalGradeItems.RegisterItems();
            }
            catch (System.Exception e)
            {
                Log.LogError($"[CoalGrades] 아이템 등록 중 오류: {e}");
            }

            try
            {
                LogLocalizedNames();
            }
            catch (System.Exception e)
            {
                Log.LogError($"[CoalGrades] 등급 석탄 표시 이름 로그 출력 중 오류: {e}");
            }

            try
            {
                KilnConversionSetup.Apply();
            }
            catch (System.Exception e)
            {
                Log.LogError($"[CoalGrades] 숯가마 변환 설정 중 오류: {e}");
            }
        }

        /// <summary>
        /// Grades whose ItemDrop cannot be found are skipped, and the rest are resolved through the
        /// game's current language.
        /// </summary>
        private static void LogLocalizedNames()
        {
            foreach (string id in CoalGradeItems.AllGradeIds)
            {
                var drop = CoalGradeItems.GetItemDrop(id);
                if (drop == null)
                {
                    continue;
                }
                string localized = global::Localization.instance.Localize(drop.m_itemData.m_shared.m_name);
                Log.LogInfo($"[CoalGrades] {id} 표시 이름: {localized}");
            }
        }
    }
}

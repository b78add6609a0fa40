/*
 * Holds the English and Korean token tables for the coal grades and registers both with Jotunn
 * once at startup. A Harmony postfix on Localization.SetupLanguage then writes the newly chosen
 * language's table straight into the game's Localization instance. It does this through a delegate
 * bound to the private AddWord method, which is built the first time it is needed. Any language
 * other than Korean receives the English table. A failure to build the delegate, or an error while
 * reapplying, is logged and otherwise ignored, so the game keeps whatever words it already had.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;

namespace CoalGrades.Localization
{
    // 등급별 표시 이름과 설명을 Jotunn의 CustomLocalization으로 영어/한국어 모두 등록한다.
    internal static class CoalGradeLocalization
    {
        private const string KoreanLanguage = "Korean";
        private const string EnglishLanguage = "English";

        /// <summary>
        /// Both tables use the same ten keys: a name and a _desc description for each of the five
        /// grades.
        /// </summary>
        private static readonly Dictionary<string, string> s_english = new Dictionary<string, string>
        {
            { "item_dalsavex_lignite", "Lignite" },
            { "item_dalsavex_lignite_desc", "Coal baked from logs. Burns longer than ordinary coal." },
            { "item_dalsavex_subbituminous", "Subbituminous Coal" },
            { "item_dalsavex_subbituminous_desc", "Coal baked from ancient bark. Noticeably hotter burning." },
            { "item_dalsavex_bituminous", "Bituminous Coal" },
            { "item_dalsavex_bituminous_desc", "Glossy black coal baked from Yggdrasil wood." },
            { "item_dalsavex_anthracite", "Anthracite" },
            { "item_dalsavex_anthracite_desc", "Premium coal baked from Ashwood. Burns hot and smokeless." },
            { "item_dalsavex_graphite", "Graphite" },
            { "item_dalsavex_graphite_desc", "The final stage of carbonization for wood of the far north. Burns the hottest of all." },
        };

        private static readonly Dictionary<string, string> s_korean = new Dictionary<string, string>
        {
            { "item_dalsavex_lignite", "갈탄" },
            { "item_dalsavex_lignite_desc", "통나무를 구워 낸 석탄. 보통 석탄보다 오래 탄다." },
            { "item_dalsavex_subbituminous", "아역청탄" },
            { "item_dalsavex_subbituminous_desc", "고대 나무껍질로 구운 석탄. 화력이 한층 좋다." },
            { "item_dalsavex_bituminous", "역청탄" },
            { "item_dalsavex_bituminous_desc", "이그드라실 나무로 구운, 검게 윤이 나는 석탄." },
            { "item_dalsavex_anthracite", "무연탄" },
            { "item_dalsavex_anthracite_desc", "잿가루나무로 구운 최상급 석탄. 연기 없이 뜨겁게 탄다." },
            { "item_dalsavex_graphite", "흑연" },
            { "item_dalsavex_graphite_desc", "북부의 나무가 도달한 석탄화의 끝. 가장 뜨겁게 탄다." },
        };

        /// <summary>
        /// This flag makes repeated Register calls do nothing after the first.
        /// </summary>
        private static bool s_registered;

        // Localization.AddWord는 private이므로 델리게이트로 만들어 언어 전환 시 직접 기록한다.
        private static Action<global::Localization, string, string> s_addWord;
        private static bool s_addWordBuilt;

        public static void Register()
        {
            if (s_registered)
            {
                return;
            }

            var customLocalization = LocalizationManager.Instance.GetLocalization();

            {
                string language = EnglishLanguage;
                // Jotunn receives a copy of each table, and AddTranslation takes the language name
                // by ref, hence the local variable.
                customLocalization.AddTranslation(
                    ref language,
                    new Dictionary<string, string>(s_english)
                );
            }

            {
                string language = KoreanLanguage;
                customLocalization.AddTranslation(
                    ref language,
                    new Dictionary<string, string>(s_korean)
                );
            }

            s_registered = true;
        }

        // 런타임 언어 전환(Localization.SetupLanguage) 시 해당 언어의 사전으로 다시 기록한다.
        // 한국어 외 언어는 영어 사전으로 폴백한다.
        public static void ReapplyTo(global::Localization instance, string language)
        {
            if (instance == null)
            {
                return;
            }

            // The comparison is an exact string match. For example, "Korean" selects the Korean
            // table, while "German" or "korean" selects English.
            Dictionary<string, string> dict = language == KoreanLanguage ? s_korean : s_english;

            EnsureAddWordBuilt();
            // If the lookup failed, the delegate stays null, and every later language switch
            // returns here without retrying.
            if (s_addWord == null)
            {
                return;
            }

            foreach (var pair in dict)
            {
                s_addWord(instance, pair.Key, pair.Value);
            }
        }

        private static void EnsureAddWordBuilt()
        {
            if (s_addWordBuilt)
            {
                return;
            }

            // The flag is set before the attempt, so a failed lookup is tried and logged only
            // once.
            s_addWordBuilt = true;
            try
            {
                var method = AccessTools.Method(typeof(global::Localization), "AddWord");
                // The delegate is an open instance delegate, whose first argument is the
                // Localization instance to write into.
                s_addWord = AccessTools.MethodDelegate<Action<global::Localization, string, string>>(method);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[CoalGrades] Localization.AddWord 델리게이트 생성 실패: {e}");
            }
        }
    }

    [HarmonyPatch(typeof(global::Localization), "SetupLanguage")]
    internal static class LocalizationSetupLanguagePatch
    {
        /// <summary>
        /// The postfix runs after the game's own SetupLanguage, so these words are written last.
        /// Harmony fills __instance and language by matching the parameter names.
        /// </summary>
        private static void Postfix(global::Localization __instance, string language)
        {
            try
            {
                CoalGradeLocalization.ReapplyTo(__instance, language);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[CoalGrades] 언어 전환 시 번역 재적용 중 오류: {e}");
            }
        }
    }
}

/*
 * Stand-in for the Jotunn modding library: its plug-in id, the prefab and item managers that clone
 * and find prefabs by name, the vanilla-prefabs event, and the localization manager that keeps each
 * language's words and adds them to the game's Localization when that language is set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    [BepInPlugin(ModGuid, "JotunnLib", "2.0.0")]
    public class Main : BaseUnityPlugin
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Configs
{
    public class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }
}

namespace Jotunn.Entities
{
    public class CustomItem
    {
        // The item is a clone of the named game prefab, renamed to its id, with the config's name
        // and description tokens.
        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            GameObject basePrefab = Managers.PrefabManager.Instance.GetPrefab(basePrefabName)
                ?? throw new ArgumentException($"No prefab named {basePrefabName}");
            ItemPrefab = UnityEngine.Object.Instantiate(basePrefab);
            ItemPrefab.name = name;
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            ItemDrop.m_itemData.m_shared.m_name = itemConfig.Name;
            ItemDrop.m_itemData.m_shared.m_description = itemConfig.Description;
        }

        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
    }

    public class CustomLocalization
    {
        private readonly Dictionary<string, Dictionary<string, string>> m_languages =
            new Dictionary<string, Dictionary<string, string>>();

        public void AddTranslation(ref string language, Dictionary<string, string> words)
        {
            if (!m_languages.TryGetValue(language, out var table))
            {
                m_languages[language] = table = new Dictionary<string, string>();
            }
            foreach (var pair in words)
            {
                table[pair.Key] = pair.Value;
            }
            // Words for the language already in use take effect at once.
            if (global::Localization.instance.Language == language)
            {
                global::Localization.instance.AddWords(words);
            }
        }

        internal void AddTo(global::Localization localization, string language)
        {
            if (m_languages.TryGetValue(language, out var table))
            {
                localization.AddWords(table);
            }
        }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        public static event Action OnVanillaPrefabsAvailable;

        // Called by the host once the game's prefabs exist.
        public static void InvokeOnVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        // Added items are found first, then the game's objects with that exact name.
        public GameObject GetPrefab(string name) =>
            ItemManager.Instance.m_items.LastOrDefault(i => i.ItemPrefab.name == name)?.ItemPrefab
            ?? Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(go => go.name == name && go.transform.parent == null);
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();

        internal readonly List<CustomItem> m_items = new List<CustomItem>();

        public bool AddItem(CustomItem customItem)
        {
            if (m_items.Any(i => i.ItemPrefab.name == customItem.ItemPrefab.name))
            {
                return false;
            }
            m_items.Add(customItem);
            return true;
        }
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        private readonly CustomLocalization m_localization = new CustomLocalization();

        private LocalizationManager() =>
            global::Localization.LanguageSetUp += (localization, language) => m_localization.AddTo(localization, language);

        public CustomLocalization GetLocalization() => m_localization;
    }
}

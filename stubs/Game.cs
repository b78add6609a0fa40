/*
 * Stand-in for the game's own types that the plug-in reads and patches: the Localization table,
 * the ItemDrop item data and the Smelter conversion list. Words are really stored per language
 * and looked up by Localize; nothing else of the game is here.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class Localization
{
    public static Localization instance { get; } = new Localization();

    // The loader's libraries add their words for the chosen language when it is set up.
    internal static event Action<Localization, string> LanguageSetUp;

    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public string Language { get; private set; }

    // Kept out of line so that Harmony can patch it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupLanguage(string language)
    {
        m_words.Clear();
        Language = language;
        LanguageSetUp?.Invoke(this, language);
    }

    private void AddWord(string key, string value) => m_words[key] = value;

    internal void AddWords(IEnumerable<KeyValuePair<string, string>> words)
    {
        foreach (var pair in words)
        {
            AddWord(pair.Key, pair.Value);
        }
    }

    // Every "$token" with a stored word is replaced by it; an unknown token is left as it is.
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_words.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        [Serializable]
        public class SharedData
        {
            public string m_name;
            public string m_description;
        }
    }
}

public class Smelter : MonoBehaviour
{
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    // Kept out of line so that Harmony can patch it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
    }
}

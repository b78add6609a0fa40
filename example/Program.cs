/*
 * Stands in for the game and the BepInEx loader, doing their part and no more: the game makes the
 * vanilla prefabs that the plug-in reads and sets up its language; the loader starts each plug-in
 * whose hard dependencies are present, with its config under <game folder>/BepInEx/config. Then
 * Jotunn reports the vanilla prefabs, the language is switched once, and a kiln is placed.
 * Usage: Example [English|Korean] [game folder]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.Rendering;

public static class Program
{
    public static void Main(string[] args) => Run(args);

    public static void Run(string[] args)
    {
        string language = args.Length > 0 ? args[0] : "English";
        string gameFolder = args.Length > 1 ? args[1] : Directory.GetCurrentDirectory();

        // The game's part.
        MakeVanillaPrefabs();
        Localization.instance.SetupLanguage(language);

        // The loader's part.
        Paths.ConfigPath = Path.Combine(gameFolder, "BepInEx", "config");
        var started = new List<string>();
        foreach (var assembly in new[] { typeof(Jotunn.Main).Assembly, typeof(CoalGrades.Plugin).Assembly })
        {
            foreach (var type in assembly.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
            {
                string guid = type.GetCustomAttribute<BepInPlugin>().GUID;
                var missing = type.GetCustomAttributes<BepInDependency>()
                    .Where(d => d.Flags == BepInDependency.DependencyFlags.HardDependency && !started.Contains(d.DependencyGUID))
                    .Select(d => d.DependencyGUID).ToList();
                if (missing.Count > 0)
                {
                    Console.WriteLine($"Skipping {guid}: missing {string.Join(", ", missing)}");
                    continue;
                }
                new GameObject(guid).AddComponent(type);
                started.Add(guid);
            }
        }

        PrefabManager.InvokeOnVanillaPrefabsAvailable();

        string other = language == "Korean" ? "English" : "Korean";
        Localization.instance.SetupLanguage(other);
        Console.WriteLine($"Language switched to {other}:");
        foreach (var prefab in Resources.FindObjectsOfTypeAll<GameObject>().Where(go => go.name.StartsWith("DALSAVEX_")))
        {
            Console.WriteLine($"  {prefab.name}: {Localization.instance.Localize(prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name)}");
        }

        var kiln = UnityEngine.Object.Instantiate(PrefabManager.Instance.GetPrefab("charcoal_kiln"));
        Console.WriteLine($"{kiln.name} converts:");
        foreach (var conversion in kiln.GetComponent<Smelter>().m_conversion)
        {
            Console.WriteLine($"  {Name(conversion.m_from)} → {Name(conversion.m_to)}");
        }
    }

    private static string Name(ItemDrop item) => Localization.instance.Localize(item.m_itemData.m_shared.m_name);

    private static void MakeVanillaPrefabs()
    {
        // Coal: a mesh whose UVs cover the lower-left quarter of a grey gradient texture that only
        // the GPU can read, grey vertex colours, and a tinted _Color.
        var texture = new Texture2D(8, 8, TextureFormat.RGBA32, false) { name = "coal_d" };
        texture.SetPixels32(Enumerable.Range(0, 64).Select(i => new Color32((byte)(i * 4), (byte)(i * 4), (byte)(i * 4), 255)).ToArray());
        texture.Apply(false, true);
        var shader = new Shader("Standard", ("_Color", ShaderPropertyType.Color), ("_MainTex", ShaderPropertyType.Texture));
        var material = new Material(shader) { name = "coal_mat", mainTexture = texture };
        material.SetColor("_Color", new Color(0.6f, 0.6f, 0.6f, 1f));
        var mesh = new Mesh
        {
            name = "coal_mesh",
            uv = new[] { new Vector2(0f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, 0.5f), new Vector2(0.5f, 0.5f) },
            colors32 = Enumerable.Repeat(new Color32(80, 80, 80, 200), 4).ToArray(),
        };
        var coal = MakeItem("Coal");
        var model = new GameObject("model");
        model.transform.parent = coal.transform;
        model.AddComponent<MeshFilter>().sharedMesh = mesh;
        model.AddComponent<MeshRenderer>().sharedMaterials = new[] { material };

        foreach (string input in new[] { "Wood", "RoundLog", "ElderBark", "YggdrasilWood", "Blackwood" })
        {
            MakeItem(input);
        }

        var kilnPrefab = new GameObject("charcoal_kiln");
        kilnPrefab.AddComponent<Smelter>().m_conversion.Add(new Smelter.ItemConversion
        {
            m_from = PrefabManager.Instance.GetPrefab("Wood").GetComponent<ItemDrop>(),
            m_to = coal.GetComponent<ItemDrop>(),
        });
    }

    private static GameObject MakeItem(string name)
    {
        var item = new GameObject(name);
        item.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = name;
        return item;
    }
}

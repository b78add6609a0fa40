/*
 * Registers the five coal grades as Jotunn custom items cloned from the game's coal, each with the
 * name and description tokens of CoalGradeLocalization, and recolours each new drop model. A grade
 * that fails is logged and skipped while the others still register, and a grade already registered
 * is not added again.
 */
using System.Collections.Generic;
using CoalGrades.Visuals;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;

namespace CoalGrades.Items
{
    // 바닐라 석탄(Coal)을 복제해 등급별 석탄 아이템 다섯 종을 등록한다.
    internal static class CoalGradeItems
    {
        private const string BasePrefabName = "Coal";

        public static readonly string[] AllGradeIds =
        {
            "DALSAVEX_Lignite",
            "DALSAVEX_Subbituminous",
            "DALSAVEX_Bituminous",
            "DALSAVEX_Anthracite",
            "DALSAVEX_Graphite",
        };

        private static readonly Dictionary<string, ItemDrop> s_drops = new Dictionary<string, ItemDrop>();

        public static void RegisterItems()
        {
            foreach (string id in AllGradeIds)
            {
                if (s_drops.ContainsKey(id))
                {
                    continue;
                }
                try
                {
                    string token = "$item_" + id.ToLowerInvariant();
                    var item = new CustomItem(id, BasePrefabName, new ItemConfig { Name = token, Description = token + "_desc" });
                    ItemManager.Instance.AddItem(item);
                    CoalGradeDropVisuals.Apply(item.ItemPrefab, id);
                    s_drops[id] = item.ItemDrop;
                }
                catch (System.Exception e)
                {
                    Plugin.Log.LogError($"[CoalGrades] {id} 아이템 등록 실패: {e}");
                }
            }
        }

        public static ItemDrop GetItemDrop(string id) => s_drops.TryGetValue(id, out ItemDrop drop) ? drop : null;
    }
}

/*
 * Checks what starting the example produces. The in-process Korean start must print each grade's
 * Korean name and, after switching to English, the English one. It must also register every
 * grade's item name token and prefab, and list the kiln conversions. Child-process starts on one
 * folder check that config edits take effect, and a cloned kiln checks the instance hook.
 */
using System.IO;
using System.Linq;
using CoalGrades.Items;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace CoalGrades.Tests
{
    public class JobTests
    {
        [Fact]
        public void StartRegistersGradesNamesThemInBothLanguagesAndMapsTheKiln()
        {
            string output = Start.Output;

            Assert.Contains("DALSAVEX_Lignite 표시 이름: 갈탄", output);
            Assert.Contains("DALSAVEX_Graphite 표시 이름: 흑연", output);
            // Only the text after the language switch is searched; if that marker is missing,
            // IndexOf gives -1 and Substring throws.
            Assert.Contains("DALSAVEX_Subbituminous: Subbituminous Coal", output.Substring(output.IndexOf("switched to English")));
            foreach (string id in CoalGradeItems.AllGradeIds)
            {
                // The token is "$item_" plus the lowercased id, so DALSAVEX_Graphite becomes
                // $item_dalsavex_graphite.
                Assert.Equal("$item_" + id.ToLowerInvariant(), CoalGradeItems.GetItemDrop(id).m_itemData.m_shared.m_name);
                Assert.Same(CoalGradeItems.GetItemDrop(id).gameObject, PrefabManager.Instance.GetPrefab(id));
            }
            Assert.Contains("Wood → Coal", output);
            Assert.Contains("RoundLog → Lignite", output);
            Assert.Contains("Blackwood → Anthracite", output);
        }

        [Fact]
        public void EditedSettingsAreReadBackOnTheNextStart()
        {
            string game = Start.NewGameFolder();
            string first = Start.InNewProcess("English", game);
            Assert.Contains("DALSAVEX_Lignite 표시 이름: Lignite", first);
            string cfg = Path.Combine(game, "BepInEx", "config", "DALSAVEX.CoalGrades.cfg");
            Assert.Contains("EnableKilnConversions = True", File.ReadAllText(cfg));

            // The map replaces the defaults rather than merging with them: only Wood is listed and
            // RoundLog drops out.
            File.WriteAllText(cfg, "[Kiln]\nConversionMap = Wood:DALSAVEX_Graphite\n");
            string edited = Start.InNewProcess("English", game);
            Assert.Contains("Wood → 흑연", edited);
            Assert.DoesNotContain("RoundLog →", edited);

            File.WriteAllText(cfg, "[Kiln]\nEnableKilnConversions = false\n");
            string disabled = Start.InNewProcess("English", game);
            Assert.Contains("Wood → Coal", disabled);
            Assert.DoesNotContain("RoundLog →", disabled);
        }

        [Fact]
        public void PlacedKilnGetsTheMapOverItsOwnList()
        {
            // Forces the one-time start, then resets the shared config to defaults in case an
            // earlier test edited it.
            string _ = Start.Output;
            Rules.UseConfig("");
            var kiln = new GameObject("charcoal_kiln").AddComponent<Smelter>();
            var roundLog = PrefabManager.Instance.GetPrefab("RoundLog").GetComponent<ItemDrop>();
            kiln.m_conversion.Clear();
            kiln.m_conversion.Add(new Smelter.ItemConversion { m_from = roundLog, m_to = PrefabManager.Instance.GetPrefab("Coal").GetComponent<ItemDrop>() });

            // The clone's own RoundLog → Coal entry is replaced by the default map, in its order,
            // starting with RoundLog → Lignite.
            var placed = Object.Instantiate(kiln.gameObject).GetComponent<Smelter>();

            Assert.Equal(new[] { "RoundLog", "ElderBark", "YggdrasilWood", "Blackwood" }, placed.m_conversion.Select(c => c.m_from.name));
            Assert.Equal("DALSAVEX_Lignite", placed.m_conversion[0].m_to.name);
        }
    }
}

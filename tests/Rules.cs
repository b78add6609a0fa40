/*
 * Unit checks of config parsing, the kiln instance hook, drop recolouring and language fallback,
 * all run after the shared Korean start. Tests that depend on kiln settings first reinitialise the
 * static config from a freshly written file, because that state persists between tests.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using CoalGrades.Config;
using CoalGrades.Kiln;
using CoalGrades.Visuals;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace CoalGrades.Tests
{
    public class Rules
    {
        /// <summary>
        /// Ends of the Lignite gradient: the darkest pixel in the recoloured area becomes the
        /// shadow colour and the brightest becomes the highlight.
        /// </summary>
        private static readonly Color32 LigniteShadow = new Color32(0x3E, 0x26, 0x12, 0xFF);
        private static readonly Color32 LigniteHighlight = new Color32(0xBC, 0x8C, 0x5C, 0xFF);

        /// <summary>
        /// xUnit builds a new instance for each test, so every test here runs after the one-time
        /// start has registered the prefabs.
        /// </summary>
        public Rules()
        {
            string _ = Start.Output;
        }

        /// <summary>
        /// Each call uses a new temp folder, so no earlier file leaks in; an empty section gives
        /// the defaults. It is internal so JobTests can reset the config too.
        /// </summary>
        internal static void UseConfig(string kilnSection)
        {
            string path = Path.Combine(Start.NewGameFolder(), "test.cfg");
            File.WriteAllText(path, "[Kiln]\n" + kilnSection);
            CoalGradesConfig.Init(new ConfigFile(path));
        }

        [Fact]
        public void ConversionMapKeepsOrderTrimsAndSkipsMalformedEntries()
        {
            // Traced: Z:Y is kept and the spaces around A and B are trimmed. The empty entry, C
            // without a colon, :D and E: with an empty side, and F:G:H with three parts are
            // dropped. Z stays before A, so entries are not sorted.
            UseConfig("ConversionMap = Z:Y,  A : B ,,C,:D,E:,F:G:H\n");

            var map = CoalGradesConfig.ParseConversionMap();

            Assert.Equal(new[] { ("Z", "Y"), ("A", "B") }, map.Select(p => (p.Key, p.Value)));
        }

        [Fact]
        public void KilnInstanceIsLeftAloneWhenNotAKilnOrWhenDisabled()
        {
            // A Smelter on an object not named as the kiln gets no conversions, even with the
            // defaults on.
            UseConfig("");
            var forge = new GameObject("forge").AddComponent<Smelter>();
            Assert.Empty(forge.m_conversion);

            UseConfig("EnableKilnConversions = false\n");
            // Named as a placed kiln, but with conversions disabled ApplyToInstance leaves the
            // list empty.
            var kiln = new GameObject("charcoal_kiln(Clone)").AddComponent<Smelter>();
            KilnConversionSetup.ApplyToInstance(kiln);
            Assert.Empty(kiln.m_conversion);
        }

        [Fact]
        public void GradeDropIsWhitenedAndRecolouredInsideItsUvBoxOnly()
        {
            var vanilla = Model(Jotunn.Managers.PrefabManager.Instance.GetPrefab("Coal"));
            var grade = Model(Jotunn.Managers.PrefabManager.Instance.GetPrefab("DALSAVEX_Lignite"));

            // The grade's mesh colours turn white with alpha 200 kept, while vanilla Coal keeps
            // its grey, so the grade works on its own mesh copy.
            Assert.All(grade.GetComponent<MeshFilter>().sharedMesh.colors32, c => Assert.Equal(new Color32(255, 255, 255, 200), c));
            Assert.All(vanilla.GetComponent<MeshFilter>().sharedMesh.colors32, c => Assert.Equal(new Color32(80, 80, 80, 200), c));
            var material = grade.GetComponent<MeshRenderer>().sharedMaterials[0];
            Assert.Equal(new Color(1f, 1f, 1f, 1f), material.GetColor("_Color"));
            Assert.Equal(0.6f, vanilla.GetComponent<MeshRenderer>().sharedMaterials[0].GetColor("_Color").r);

            // The example's coal texture is 8x8 with grey level 4 * index; its UVs cover the 4x4
            // lower-left quarter, whose darkest pixel is 0 and brightest 27.
            var pixels = ((Texture2D)material.mainTexture).GetPixels32();
            Assert.Equal(LigniteShadow, pixels[0]);
            Assert.Equal(LigniteHighlight, pixels[27]);
            // Pixels 4 and 63 lie outside the box and keep grey 4*4=16 and 4*63=252; pixel 27 is
            // row 3, column 3, the box's far corner.
            Assert.Equal(new Color32(16, 16, 16, 255), pixels[4]);
            Assert.Equal(new Color32(252, 252, 252, 255), pixels[63]);
        }

        [Fact]
        public void DropWithoutUvsIsRecolouredWholeAndUnknownIdIsUntouched()
        {
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            texture.SetPixels32(new[] { new Color32(10, 10, 10, 255), new Color32(90, 90, 90, 255), new Color32(170, 170, 170, 255), new Color32(250, 250, 250, 128) });
            var material = new Material(new Shader("Plain", ("_MainTex", ShaderPropertyType.Texture))) { mainTexture = texture };
            var drop = new GameObject("drop");
            drop.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            drop.AddComponent<MeshRenderer>().sharedMaterials = new[] { material };

            // Coal is not a grade id, so the same material object is left in place.
            CoalGradeDropVisuals.Apply(drop, "Coal");
            Assert.Same(material, drop.GetComponent<MeshRenderer>().sharedMaterials[0]);

            // With no UVs the whole texture is recoloured: grey 10 becomes the shadow and grey 250
            // the highlight, which keeps its alpha of 128.
            CoalGradeDropVisuals.Apply(drop, "DALSAVEX_Lignite");
            var pixels = ((Texture2D)drop.GetComponent<MeshRenderer>().sharedMaterials[0].mainTexture).GetPixels32();
            Assert.Equal(LigniteShadow, pixels[0]);
            Assert.Equal(new Color32(LigniteHighlight.r, LigniteHighlight.g, LigniteHighlight.b, 128), pixels[3]);
        }

        [Fact]
        public void LanguagesOtherThanKoreanGetTheEnglishWords()
        {
            global::Localization.instance.SetupLanguage("German");

            Assert.Equal("Graphite", global::Localization.instance.Localize("$item_dalsavex_graphite"));
        }

        /// <summary>
        /// Takes the first MeshRenderer among the prefab's children, including inactive ones.
        /// </summary>
        private static GameObject Model(GameObject prefab) => prefab.GetComponentsInChildren<MeshRenderer>(true)[0].gameObject;
    }
}

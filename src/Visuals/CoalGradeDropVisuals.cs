/*
 * Recolours a grade's dropped-item prefab in place. For each renderer under the prefab, it copies
 * the mesh with vertex colours set to white (alpha kept), clones each material, sets a non-white
 * _Color to white, and swaps the main texture for a ramped copy. The shadow, highlight and gamma
 * values come from CoalGradeVisualDefs, and a prefab ID with no entry there is left untouched. The
 * ramp covers only the pixel box spanned by the mesh UVs, and the rest of the texture is copied
 * through unchanged. Failures are caught per renderer mesh and per material slot, and a failed
 * slot keeps its vanilla material.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BepInEx.Logging;
using UnityEngine;

namespace CoalGrades.Visuals
{
    // 5개 등급 아이템(Prefab 이름)별 재색칠 파라미터를 한곳에서 관리하는 정의 클래스.
    internal static class CoalGradeVisualDefs
    {
        // Key = Prefab 이름(DALSAVEX_Lignite 등), Value = 어두운 구간/밝은 구간/대비(gamma) 설정.
        public static readonly Dictionary<string, RecolorParams> Params = new Dictionary<string, RecolorParams>
        {
            { "DALSAVEX_Lignite",      new RecolorParams(new Color32(0x3E, 0x26, 0x12, 0xFF), new Color32(0xBC, 0x8C, 0x5C, 0xFF), 0.95f) },
            { "DALSAVEX_Subbituminous", new RecolorParams(new Color32(0x2A, 0x1C, 0x0E, 0xFF), new Color32(0x92, 0x66, 0x3C, 0xFF), 1.05f) },
            { "DALSAVEX_Bituminous",    new RecolorParams(new Color32(0x0A, 0x0B, 0x11, 0xFF), new Color32(0x78, 0x84, 0xA0, 0xFF), 1.3f) },
            { "DALSAVEX_Anthracite",    new RecolorParams(new Color32(0x05, 0x05, 0x08, 0xFF), new Color32(0xCD, 0xD4, 0xE6, 0xFF), 1.6f) },
            { "DALSAVEX_Graphite",      new RecolorParams(new Color32(0x2C, 0x30, 0x38, 0xFF), new Color32(0xBE, 0xC6, 0xD2, 0xFF), 1.0f) },
        };
    }

    // 아이템 드랍 모델의 버텍스 컬러를 흰색으로 바꾸고 머티리얼 텍스처를 등급별로 재색칠하는 static 헬퍼.
    internal static class CoalGradeDropVisuals
    {
        // itemPrefab: 드랍 아이템 프리팹의 루트 GameObject. 이 안의 Renderer들에 대해
        // 버텍스 컬러 흰색화 → 메시 사본 만들기 → 머티리얼별 재색칠을 수행한다.
        // CoalGradeVisualDefs에 등록된 prefabId일 때만 재색칠한다.
        public static void Apply(GameObject itemPrefab, string prefabId)
        {
            if (itemPrefab == null)
            {
                return;
            }

            // An ID with no entry returns before any renderer is touched.
            if (!CoalGradeVisualDefs.Params.TryGetValue(prefabId, out RecolorParams p))
            {
                return;
            }

            // Passing true includes inactive child objects, so disabled renderers are recoloured
            // as well.
            var renderers = itemPrefab.GetComponentsInChildren<Renderer>(true);
            if (renderers.Length == 0)
            {
                Plugin.Log.LogWarning($"[CoalGrades] {prefabId} 드랍 모델에서 Renderer를 찾을 수 없어 외형 재색칠을 건너뜁니다(바닐라 석탄 외형 유지).");
                return;
            }

            // These flags accumulate over every renderer and slot, and they pick the final log
            // line. For example, one slot that succeeds and one that throws gives the
            // partial-success warning. If no slot was processed at all, such as when every slot is
            // null, neither flag is set and the all-failed warning is logged.
            bool anySuccess = false;
            bool anyFailure = false;

            foreach (var renderer in renderers)
            {
                string path = GetHierarchyPath(renderer.transform);
                string rendererTypeName = renderer.GetType().Name;

                // The mesh is null for a MeshRenderer that has no MeshFilter, and for renderer
                // types that GetMesh does not handle.
                Mesh originalMesh = GetMesh(renderer);
                Mesh patchedMesh = null;
                bool hadVertexColors = false;
                if (originalMesh == null)
                {
                    Plugin.Log.LogWarning($"[CoalGrades] {prefabId} 렌더러={path}({rendererTypeName}) 메시를 찾을 수 없어 버텍스 컬러 처리를 건너뜁니다.");
                }
                else
                {
                    // 버텍스 컬러를 건드리기 전에 상태를 로그로 남긴다.
                    try
                    {
                        // The mesh is copied so that whitening its colours changes only this
                        // prefab, not the original mesh asset that other objects may share.
                        patchedMesh = UnityEngine.Object.Instantiate(originalMesh);
                        patchedMesh.name = originalMesh.name + "_" + prefabId;
                        // The copy is assigned before its colours are read. If a later line
                        // throws, the renderer keeps the copy, while UVs are read from the
                        // original mesh, which has the same UVs.
                        AssignMesh(renderer, patchedMesh);

                        // An empty array means the mesh carries no vertex colours, which leaves
                        // hadVertexColors false.
                        var colors = patchedMesh.colors32;
                        if (colors != null && colors.Length > 0)
                        {
                            hadVertexColors = true;
                            // These minimum and maximum values feed only the diagnostic log. They
                            // do not affect the recolour.
                            byte minR = 255, minG = 255, minB = 255, maxR = 0, maxG = 0, maxB = 0;
                            foreach (var c in colors)
                            {
                                if (c.r < minR) minR = c.r;
                                if (c.r > maxR) maxR = c.r;
                                if (c.g < minG) minG = c.g;
                                if (c.g > maxG) maxG = c.g;
                                if (c.b < minB) minB = c.b;
                                if (c.b > maxB) maxB = c.b;
                            }
                            Plugin.Log.LogInfo($"[CoalGrades] {prefabId} 렌더러={path}({rendererTypeName}) 버텍스컬러 {colors.Length}개 RGB최소=({minR},{minG},{minB}) RGB최대=({maxR},{maxG},{maxB})");

                            // R/G/B를 전부 255로 통일하고 알파는 원본을 유지한다 — 밝기는 머티리얼 텍스처가 전담한다.
                            var newColors = new Color32[colors.Length];
                            for (int i = 0; i < colors.Length; i++)
                            {
                                newColors[i] = new Color32(255, 255, 255, colors[i].a);
                            }
                            patchedMesh.colors32 = newColors;
                            Plugin.Log.LogInfo($"[CoalGrades] {prefabId} 렌더러={path} 버텍스컬러 {colors.Length}개 흰색 처리(알파 유지)");
                        }
                        else
                        {
                            Plugin.Log.LogInfo($"[CoalGrades] {prefabId} 렌더러={path}({rendererTypeName}) 버텍스컬러 없음(정점색은 원인이 아님)");
                        }
                    }
                    catch (Exception e)
                    {
                        Plugin.Log.LogWarning($"[CoalGrades] {prefabId} 렌더러={path} 메시 사본/버텍스컬러 처리 실패, 원본 메시를 UV 계산에만 사용: {e}");
                        patchedMesh = null;
                    }
                }

                // The copy and the original share the same UVs, so falling back to the original
                // mesh does not change the pixel region.
                Mesh meshForUv = patchedMesh != null ? patchedMesh : originalMesh;

                // ---- 머티리얼별 재색칠: 실패한 슬롯은 바닐라 유지, 성공한 슬롯만 적용 ----
                Material[] mats = renderer.sharedMaterials;
                // The new array keeps the original slot order, so each recoloured material stays
                // on the same submesh index.
                var newMats = new Material[mats.Length];

                for (int i = 0; i < mats.Length; i++)
                {
                    Material original = mats[i];
                    if (original == null)
                    {
                        // Empty slots stay empty and count as neither success nor failure.
                        newMats[i] = null;
                        continue;
                    }

                    try
                    {
                        // 원본 머티리얼 자산 보호 — 바닐라 머티리얼을 직접 건드리지 않는다.
                        Material newMat = new Material(original);

                        bool hadColor = newMat.HasProperty("_Color");
                        Color originalColor = hadColor ? newMat.GetColor("_Color") : default;
                        string shaderName = newMat.shader != null ? newMat.shader.name : "(no shader)";

                        Plugin.Log.LogInfo($"[CoalGrades] {prefabId} 렌더러={path} 슬롯={i} 셰이더={shaderName} _Color보유={hadColor} _Color원래값={(hadColor ? originalColor.ToString() : "N/A")}");

                        // The 0.98 threshold treats near-white as white. For example, (0.99, 0.99,
                        // 0.99) is left as it is, while (0.5, 0.5, 0.5) is replaced with white.
                        bool colorIsWhite = hadColor
                                            && originalColor.r > 0.98f && originalColor.g > 0.98f && originalColor.b > 0.98f;
                        if (hadColor && !colorIsWhite)
                        {
                            // 명암 차이가 뭉개지지 않도록 _Color를 흰색으로 바꾸고 원본 알파는 보존한다.
                            newMat.SetColor("_Color", new Color(1f, 1f, 1f, originalColor.a));
                            Plugin.Log.LogInfo($"[CoalGrades] {prefabId} 렌더러={path} 슬롯={i} _Color ({originalColor.r:F2},{originalColor.g:F2},{originalColor.b:F2}) → 흰색(알파 {originalColor.a:F2} 유지)");
                        }
                        // The shader's colour properties are dumped only when neither vertex
                        // colours nor a tinted _Color was found on the material.
                        if (!hadVertexColors && (!hadColor || colorIsWhite))
                        {
                            Plugin.Log.LogInfo($"[CoalGrades] {prefabId} 렌더러={path} 슬롯={i} 버텍스컬러도 없고 _Color도 흰색 — 원인 재확인용 셰이더 Color 프로퍼티 전체 나열:");
                            LogAllShaderColorProperties(newMat, prefabId, path, i);
                        }

                        // ---- UV 기반 영역 재색칠 ----
                        if (newMat.HasProperty("_MainTex") && newMat.mainTexture != null)
                        {
                            Texture mainTex = newMat.mainTexture;
                            // The texture is read through a copy because the source texture may
                            // not be CPU-readable. The copy has the same width and height as the
                            // source.
                            Texture2D readable = ReadableTextureHelper.CopyWholeReadable(mainTex);

                            // The pixel region is computed in the copy's pixel size, which matches
                            // the source.
                            if (TryGetUvPixelRegion(meshForUv, readable.width, readable.height, out RectInt uvRegion))
                            {
                                Texture2D recolored = TextureRecolor.RecolorRegion(readable, uvRegion, p, out float lo, out float hi);
                                Plugin.Log.LogInfo($"[CoalGrades] {prefabId} 드랍텍스처 크기={readable.width}x{readable.height} UV영역=({uvRegion.x},{uvRegion.y},{uvRegion.width},{uvRegion.height}) lo={lo:F1} hi={hi:F1}");
                                // The lo and hi values are luminance on a 0–255 scale. If they are
                                // equal, the 0.0001 range floor maps pixels at lo to Shadow and
                                // any pixel brighter than lo almost fully to Highlight.
                                if (Mathf.Abs(hi - lo) < 1f)
                                {
                                    Plugin.Log.LogWarning($"[CoalGrades] {prefabId} UV 영역이 단색에 가까워(lo≈hi) 명암 램프가 거의 작동하지 않을 수 있습니다.");
                                }
                                recolored.name = prefabId + "_dropTex";
                                newMat.mainTexture = recolored;
                            }
                            else
                            {
                                Plugin.Log.LogWarning($"[CoalGrades] {prefabId} 메시/UV를 가져올 수 없어 전체 텍스처 기준으로 재색칠합니다(폴백).");
                                Texture2D recolored = TextureRecolor.Recolor(readable, p);
                                recolored.name = prefabId + "_dropTex";
                                newMat.mainTexture = recolored;
                            }
                        }

                        // A slot counts as a success after all of its steps finish. This includes
                        // materials without _MainTex, which receive only the _Color change.
                        newMats[i] = newMat;
                        anySuccess = true;
                    }
                    catch (Exception e)
                    {
                        Plugin.Log.LogWarning($"[CoalGrades] {prefabId} 머티리얼 재색칠 실패, 해당 슬롯은 바닐라 외형 유지: {e}");
                        // The slot falls back to the original material that was read from the
                        // renderer, so that slot keeps its vanilla look.
                        newMats[i] = original;
                        anyFailure = true;
                    }
                }

                // The materials are assigned on the prefab's renderer, so every drop spawned from
                // this prefab afterwards uses them.
                renderer.sharedMaterials = newMats;
            }

            if (anySuccess && !anyFailure)
            {
                Plugin.Log.LogInfo($"[CoalGrades] {prefabId} 드랍 모델 텍스처 재색칠 성공");
            }
            else if (anySuccess)
            {
                Plugin.Log.LogWarning($"[CoalGrades] {prefabId} 드랍 모델 텍스처 재색칠 일부 성공(일부 슬롯은 바닐라 외형 유지)");
            }
            else
            {
                Plugin.Log.LogWarning($"[CoalGrades] {prefabId} 드랍 모델 텍스처 재색칠 전부 실패, 바닐라 석탄 외형 유지");
            }
        }

        // SkinnedMeshRenderer(sharedMesh)와 MeshRenderer(MeshFilter.sharedMesh) 모두에서 메시를 꺼낸다.
        private static Mesh GetMesh(Renderer renderer)
        {
            // A skinned renderer holds its mesh itself. Any other renderer is read through a
            // MeshFilter on the same GameObject.
            if (renderer is SkinnedMeshRenderer skinned)
            {
                return skinned.sharedMesh;
            }

            var filter = renderer.GetComponent<MeshFilter>();
            return filter != null ? filter.sharedMesh : null;
        }

        /// <summary>
        /// If the renderer is neither skinned nor paired with a MeshFilter, nothing is assigned.
        /// </summary>
        private static void AssignMesh(Renderer renderer, Mesh mesh)
        {
            if (renderer is SkinnedMeshRenderer skinned)
            {
                skinned.sharedMesh = mesh;
                return;
            }

            var filter = renderer.GetComponent<MeshFilter>();
            if (filter != null)
            {
                filter.sharedMesh = mesh;
            }
        }

        // 로그에서 렌더러를 구분할 수 있도록 렌더러 이름뿐 아니라 계층 경로도 남긴다.
        private static string GetHierarchyPath(Transform t)
        {
            // Builds a path such as "Root/Child/Renderer" by prepending each parent's name until
            // it reaches the top of the hierarchy.
            var sb = new StringBuilder(t.name);
            var parent = t.parent;
            while (parent != null)
            {
                sb.Insert(0, parent.name + "/");
                parent = parent.parent;
            }
            return sb.ToString();
        }

        // 셰이더가 실제로 어떤 Color 타입 프로퍼티를 갖는지 전부 이름과 값으로 나열한다.
        private static void LogAllShaderColorProperties(Material material, string prefabId, string path, int slotIndex)
        {
            Shader shader = material.shader;
            if (shader == null)
            {
                Plugin.Log.LogWarning($"[CoalGrades] {prefabId} 렌더러={path} 슬롯={slotIndex} 셰이더가 없어 Color 프로퍼티를 열거할 수 없습니다.");
                return;
            }

            // Only properties that are Color-typed and also present on the material are logged.
            int propertyCount = shader.GetPropertyCount();
            bool found = false;
            for (int i = 0; i < propertyCount; i++)
            {
                if (shader.GetPropertyType(i) != UnityEngine.Rendering.ShaderPropertyType.Color)
                {
                    continue;
                }
                string propName = shader.GetPropertyName(i);
                if (!material.HasProperty(propName))
                {
                    continue;
                }
                found = true;
                Color value = material.GetColor(propName);
                Plugin.Log.LogInfo($"[CoalGrades] {prefabId} 렌더러={path} 슬롯={slotIndex} 셰이더Color프로퍼티 {propName} = ({value.r:F2},{value.g:F2},{value.b:F2},{value.a:F2})");
            }
            if (!found)
            {
                Plugin.Log.LogInfo($"[CoalGrades] {prefabId} 렌더러={path} 슬롯={slotIndex} 셰이더({shader.name})에 Color 타입 프로퍼티가 없습니다.");
            }
        }

        // mesh.uv(정규화 0~1)의 경계 bounds를 구해 텍스처 픽셀 좌표계의 영역으로 변환한다.
        private static bool TryGetUvPixelRegion(Mesh mesh, int textureWidth, int textureHeight, out RectInt pixelRegion)
        {
            // The out value is a zero-sized rect whenever the method returns false.
            pixelRegion = default;
            if (mesh == null)
            {
                return false;
            }

            var uvs = mesh.uv;
            if (uvs == null || uvs.Length == 0)
            {
                return false;
            }

            float minU = float.MaxValue, maxU = float.MinValue, minV = float.MaxValue, maxV = float.MinValue;
            foreach (var uv in uvs)
            {
                if (uv.x < minU) minU = uv.x;
                if (uv.x > maxU) maxU = uv.x;
                if (uv.y < minV) minV = uv.y;
                if (uv.y > maxV) maxV = uv.y;
            }

            // Clamping the UVs to 0–1 keeps tiled or out-of-range UVs inside the texture. Both UV
            // v and texture rows start at the bottom, so no flip is needed.
            minU = Mathf.Clamp01(minU);
            maxU = Mathf.Clamp01(maxU);
            minV = Mathf.Clamp01(minV);
            maxV = Mathf.Clamp01(maxV);

            // The minimum is floored and the maximum ceiled, with at least one pixel kept. For
            // example, with width 256 and U from 0.25 to 0.5, x is 64, xMax is 128 and the width
            // is 64. With U equal to 1 at both ends, x is 255 and the width is 1.
            int x = Mathf.Clamp(Mathf.FloorToInt(minU * textureWidth), 0, textureWidth - 1);
            int y = Mathf.Clamp(Mathf.FloorToInt(minV * textureHeight), 0, textureHeight - 1);
            int xMax = Mathf.Clamp(Mathf.CeilToInt(maxU * textureWidth), x + 1, textureWidth);
            int yMax = Mathf.Clamp(Mathf.CeilToInt(maxV * textureHeight), y + 1, textureHeight);

            pixelRegion = new RectInt(x, y, xMax - x, yMax - y);
            return true;
        }
    }
}

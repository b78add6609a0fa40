/*
 * Maps each pixel's luminance inside a region onto a two-colour ramp. Luminance is stretched
 * between its 2nd and 98th percentiles, raised to the gamma, and interpolated from Shadow to
 * Highlight. Alpha and the pixels outside the region are unchanged, and the result is a new
 * texture. Recolor is the whole-texture case.
 */
using System;
using UnityEngine;

namespace CoalGrades.Visuals
{
    // 재색칠용 색상 램프 매개변수: 어두운 쪽 색, 밝은 쪽 색, 감마.
    internal readonly struct RecolorParams
    {
        public readonly Color32 Shadow;
        public readonly Color32 Highlight;
        /// <summary>
        /// Because t lies between 0 and 1, a gamma above 1 pulls midtones toward Shadow. For
        /// example, t of 0.5 with gamma 1.6 gives about 0.33.
        /// </summary>
        public readonly float Gamma;

        public RecolorParams(Color32 shadow, Color32 highlight, float gamma)
        {
            Shadow = shadow;
            Highlight = highlight;
            Gamma = gamma;
        }
    }

    // 원본 텍스처의 명암 패턴을 유지한 채 밝은 영역은 하이라이트 쪽으로, 어두운 영역은
    // 쉐도우 쪽으로 보간해 등급별 색의 텍스처를 만든다. 알파는 그대로 둔다.
    internal static class TextureRecolor
    {
        // 이상치가 지배하지 않도록 하위 2% / 상위 98% 백분위수로 잘라낸다.
        private const float LowPercentile = 0.02f;
        private const float HighPercentile = 0.98f;

        public static Texture2D Recolor(Texture2D source, RecolorParams p)
        {
            // 전체 텍스처를 영역으로 삼아 동일한 알고리즘을 적용한다.
            return RecolorRegion(source, new RectInt(0, 0, source.width, source.height), p, out _, out _);
        }

        // UV 기반 영역 재색칠: region은 텍스처 범위 안으로 잘라 방어적으로 처리한다.
        // lo/hi(하위/상위 백분위 밝기값)를 바깥으로 내보내 호출부에서 로그에 활용할 수 있게 한다.
        public static Texture2D RecolorRegion(Texture2D source, RectInt region, RecolorParams p, out float lo, out float hi)
        {
            int width = source.width;
            int height = source.height;
            // A zero-sized texture throws, and the caller catches this per material slot.
            if (width <= 0 || height <= 0)
            {
                throw new InvalidOperationException("재색칠할 픽셀이 없습니다(텍스처 크기 0).");
            }

            var sourcePixels = source.GetPixels32();

            // Clamping keeps the region inside the texture with at least one pixel per side. For
            // example, x of 300 on a 256-wide texture becomes x of 255 with w of 1.
            int x = Mathf.Clamp(region.x, 0, width - 1);
            int y = Mathf.Clamp(region.y, 0, height - 1);
            int w = Mathf.Clamp(region.width, 1, width - x);
            int h = Mathf.Clamp(region.height, 1, height - y);

            // 영역 안의 픽셀 밝기를 모아 하위/상위 백분위수로 리니어 스트레치한다.
            int area = w * h;
            var indices = new int[area];
            var luminance = new float[area];
            int idx = 0;
            for (int row = y; row < y + h; row++)
            {
                // GetPixels32 is row-major starting from the bottom row, so the index is row times
                // width plus the column.
                int rowOffset = row * width;
                for (int col = x; col < x + w; col++)
                {
                    int pixelIndex = rowOffset + col;
                    indices[idx] = pixelIndex;
                    var c = sourcePixels[pixelIndex];
                    // The 0.299, 0.587 and 0.114 weights are the ITU-R BT.601 luma coefficients
                    // applied to 0–255 bytes, so lo and hi are on the same 0–255 scale.
                    luminance[idx] = 0.299f * c.r + 0.587f * c.g + 0.114f * c.b;
                    idx++;
                }
            }

            // A sorted copy is used so that luminance stays aligned with indices for the write
            // pass.
            float[] sortedLuminance = (float[])luminance.Clone();
            Array.Sort(sortedLuminance);

            lo = Percentile(sortedLuminance, LowPercentile);
            hi = Percentile(sortedLuminance, HighPercentile);
            float range = Mathf.Max(hi - lo, 0.0001f);

            var result = (Color32[])sourcePixels.Clone();
            for (int i = 0; i < area; i++)
            {
                int pixelIndex = indices[i];
                // For example, lo of 40, hi of 200 and luminance of 120 give t of 0.5, which with
                // gamma 1.0 lands halfway between the two colours.
                float t = Mathf.Clamp01((luminance[i] - lo) / range);
                float eased = Mathf.Pow(t, p.Gamma);

                byte r = (byte)Mathf.RoundToInt(Mathf.Lerp(p.Shadow.r, p.Highlight.r, eased));
                byte g = (byte)Mathf.RoundToInt(Mathf.Lerp(p.Shadow.g, p.Highlight.g, eased));
                byte b = (byte)Mathf.RoundToInt(Mathf.Lerp(p.Shadow.b, p.Highlight.b, eased));
                result[pixelIndex] = new Color32(r, g, b, sourcePixels[pixelIndex].a);
            }

            var dest = new Texture2D(width, height, TextureFormat.RGBA32, false);
            dest.SetPixels32(result);
            dest.Apply(updateMipmaps: false, makeNoLongerReadable: false);
            return dest;
        }

        /// <summary>
        /// Nearest-rank percentile by rounding. For 100 values, 0.98 × 99 = 97.02 gives index 97,
        /// and a single value is returned for both percentiles.
        /// </summary>
        private static float Percentile(float[] sortedAscending, float percentile)
        {
            int last = sortedAscending.Length - 1;
            int idx = Mathf.Clamp(Mathf.RoundToInt(percentile * last), 0, last);
            return sortedAscending[idx];
        }
    }
}

/*
 * Makes CPU-readable RGBA32 copies of any texture by blitting it into a temporary render target
 * and reading the pixels back. CopyWholeReadable is the full-size case of CopyRegionReadable.
 */
using UnityEngine;

namespace CoalGrades.Visuals
{
    // 읽기 불가능한 텍스처도 RenderTexture를 거쳐 픽셀을 읽을 수 있는 Texture2D 사본으로 만든다.
    internal static class ReadableTextureHelper
    {
        public static Texture2D CopyRegionReadable(Texture source, RectInt pixelRect)
        {
            RenderTexture previous = RenderTexture.active;
            // The temporary target has the source's full size, so pixelRect must lie within the
            // source bounds.
            RenderTexture temporary = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32);
            try
            {
                Graphics.Blit(source, temporary);
                RenderTexture.active = temporary;
                var copy = new Texture2D(pixelRect.width, pixelRect.height, TextureFormat.RGBA32, false);
                copy.ReadPixels(new Rect(pixelRect.x, pixelRect.y, pixelRect.width, pixelRect.height), 0, 0);
                // The copy is uploaded without mipmaps and stays readable, so GetPixels32 works on
                // it later.
                copy.Apply(false, false);
                return copy;
            }
            finally
            {
                // The previous active target is restored and the temporary is released even if the
                // blit or the read throws.
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(temporary);
            }
        }

        public static Texture2D CopyWholeReadable(Texture source)
        {
            return CopyRegionReadable(source, new RectInt(0, 0, source.width, source.height));
        }
    }
}

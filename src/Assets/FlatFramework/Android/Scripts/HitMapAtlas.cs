/*
 * Answers whether a point of an image is opaque, caching one hit map per image under its resource
 * path without extension. GetMap turns the url into that key, loads the Texture2D through Bundles
 * on first use, and, when Atlas lists the image as an expanded texture, reads only that
 * sub-rectangle. Each pixel's alpha is compared with the threshold once, and the results are kept
 * for every later Hit.
 */
using System.Collections.Generic;
using FlatFramework;
using UnityEngine;

// Per image, which pixels are opaque enough to be hit (alpha above 5/255); (x, y) from the bottom left.
public static class HitMapAtlas
{
    private const float alphaHitLevel = 5f / 255f;

    private class HitMap
    {
        public int width;
        public int height;
        public bool[] opaque;
    }

    private static readonly Dictionary<string, HitMap> maps = new Dictionary<string, HitMap>();

    /// <summary>
    /// This is true once GetMap has run for the url, even if its texture failed to load, because a
    /// null map is stored under the same key.
    /// </summary>
    public static bool ContainsMap(string url)
    {
        return maps.ContainsKey(Utils.UrlConvertCached(url, UrlType.ResourcesRelative, UrlType.ResourcesRelativeWithoutExtension));
    }

    public static bool Hit(string url, int x, int y)
    {
        var map = GetMap(url);
        if (map == null || x < 0 || y < 0 || x >= map.width || y >= map.height)
            return false;
        // The map is row-major with rows bottom up, as GetPixels returns them, so in a 4-wide map
        // the point (2, 1) reads entry 1 * 4 + 2 = 6.
        return map.opaque[y * map.width + x];
    }

    private static HitMap GetMap(string url)
    {
        url = Utils.UrlConvertCached(url, UrlType.ResourcesRelative, UrlType.ResourcesRelativeWithoutExtension);
        HitMap map;
        if (maps.TryGetValue(url, out map))
            return map;

        var texture = Bundles.LoadResource(url, typeof(Texture2D)) as Texture2D;
        if (texture != null)
        {
            // an expanded bitmap is a part of its texture
            int left = 0, top = 0, width = texture.width, height = texture.height;
            Atlas.ExpandedTextureDescriptor expanded;
            if (Atlas.expandedTextures.TryGetValue(url, out expanded))
            {
                left = expanded.Left;
                top = expanded.Top;
                width = expanded.Width;
                height = expanded.Height;
            }
            var pixels = texture.GetPixels(left, top, width, height);
            map = new HitMap { width = width, height = height, opaque = new bool[pixels.Length] };
            for (int i = 0; i < pixels.Length; i++)
                map.opaque[i] = pixels[i].a > alphaHitLevel;
        }
        // The map is stored even when null, so a texture that fails to load is not looked up again
        // and its hits stay false.
        maps[url] = map;
        return map;
    }
}

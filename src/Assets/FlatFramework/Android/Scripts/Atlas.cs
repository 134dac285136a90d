/*
 * Packs individually loaded images into shared ARGB32 atlas textures and returns, per image, a
 * rectangle with its pixel placement and UV offset and scale. GetTexture is the entry point: it
 * converts the URL, serves images listed in the settings whole from their own texture, bypasses
 * packing when UseAtlas is false, and otherwise caches one rectangle per URL. allocate picks a
 * free rectangle, a fresh power-of-two texture, or a dedicated texture. The image is then copied
 * in with its edges repeated into a padding border. All state is static and shared, including the
 * free and allocated rectangle lists, the created textures and the access times that CleanEasy
 * uses to destroy atlases idle for more than 15 seconds. The static constructor loads the settings
 * before any other member runs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using FlatFramework;
using UnityEngine;
using LitJson;

public class Atlas
{
    public class ExpandedTextureDescriptor
    {
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool HasAlpha { get; private set; }

        public ExpandedTextureDescriptor(int left, int top, int width, int height, bool hasAlpha)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
            HasAlpha = hasAlpha;
        }
    }

    /// <summary>
    /// One-pixel border that allocate adds on every side of a packed image; useExistingTexture also
    /// uses it as the gap between the allocated slot and the leftover rectangles.
    /// </summary>
    private const int paddingSize = 1;
    /// <summary>
    /// Leftover free rectangles narrower or shorter than this are discarded, and a new atlas is
    /// never smaller than this in either dimension.
    /// </summary>
    private const int MIN_TEXTURE_SIZE = 16;
    /// <summary>
    /// Images wider or taller than this skip packing and get a texture of their own.
    /// </summary>
    private const int MAX_TEXTURE_SIZE = 512;
    private const int SECONDS_TO_EVICT_TEXTURE = 15;

    /// <summary>
    /// Cache from converted URL to placed rectangle, holding both expanded and packed images;
    /// evictTexture removes entries whose texture it destroys.
    /// </summary>
    static readonly Dictionary<string, TextureRect> imageTextureRects = new Dictionary<string, TextureRect>();
    /// <summary>
    /// Filled once by LoadSettings from the ExpandedBitmaps list, keyed by URL without extension.
    /// </summary>
    public static readonly Dictionary<string, ExpandedTextureDescriptor> expandedTextures = new Dictionary<string, ExpandedTextureDescriptor>();

    /// <summary>
    /// Record of each texture this class created, with its power-of-two size.
    /// </summary>
    class TextureDesc
    {
        public readonly Texture2D texture;
        public readonly int width;
        public readonly int height;

        public TextureDesc(Texture2D texture, int width, int height)
        {
            this.texture = texture;
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>
    /// Used both for free regions and for allocated slots; left, top, width and height are pixels
    /// within texture, and margin is the padding inside the slot that the UVs exclude.
    /// </summary>
    public class TextureRect
    {
        public readonly Texture2D texture;
        public int left;
        public int top;
        public int width;
        public int height;
        public int square;
        public int margin;
        public Vector2 uvOffset;
        public Vector2 uvScale;

        public TextureRect(Texture2D texture, int left, int top, int width, int height, int margin)
        {
            this.texture = texture;
            this.left = left;
            this.top = top;
            this.width = width;
            this.height = height;
            this.margin = margin;
            EndUpdate();
        }

        /// <summary>
        /// Must be called again after changing the position, size or margin fields, because the
        /// area and UVs are cached. Example: on a 256-wide texture with left 10, width 34 and
        /// margin 1, uvOffset.x is 11/256 and uvScale.x is 32/256.
        /// </summary>
        public void EndUpdate()
        {
            square = width*height;
            float uvPerPixelX = 1.0f/texture.width;
            float uvPerPixelY = 1.0f/texture.height;
            uvOffset = new Vector2((left + margin)*uvPerPixelX, (top + margin)*uvPerPixelY);
            uvScale = new Vector2((width - 2*margin)*uvPerPixelX, (height - 2*margin)*uvPerPixelY);
        }
    }
    
    /// <summary>
    /// addFreeRect keeps this list in descending order of area, so scanning it from the end tries
    /// smaller rectangles first.
    /// </summary>
    static readonly List<TextureRect> freeRects = new List<TextureRect>();
    static readonly List<TextureRect> allocatedRects = new List<TextureRect>();
    static readonly List<TextureDesc> textures = new List<TextureDesc>();
    static readonly Dictionary<string, float> imageLastAccessTime = new Dictionary<string, float>();
    static readonly Dictionary<Texture2D, float> atlasLastAccessTime = new Dictionary<Texture2D, float>();
    /// <summary>
    /// When false, every GetTexture call loads the image again and returns an uncached rectangle
    /// covering the whole texture.
    /// </summary>
    public static bool UseAtlas = true;

    static Atlas()
    {
        LoadSettings();
    }

    /// <summary>
    /// The texture is filled with default Color values; the caller must call Apply before the
    /// pixels reach the GPU.
    /// </summary>
    private static Texture2D createTexture(int width, int height)
    {
        Texture2D newTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
        newTexture.filterMode = FilterMode.Bilinear;
        newTexture.wrapMode = TextureWrapMode.Clamp;


        var pixels = new Color[height*width];
        newTexture.SetPixels(pixels);
        return newTexture;
    }

    /// <summary>
    /// Removes every reference to the texture from the caches, the rectangle lists and textures,
    /// then destroys it; keys are copied first so the dictionary can be changed while looping.
    /// </summary>
    private static void evictTexture(Texture2D texture)
    {
        string[] keys = new string[imageTextureRects.Keys.Count];
        imageTextureRects.Keys.CopyTo(keys, 0);
        atlasLastAccessTime.Remove(texture);
        for (int i = 0; i < keys.Length; i++)
        {
            if (imageTextureRects[keys[i]].texture == texture)
            {
                imageTextureRects.Remove(keys[i]);
                imageLastAccessTime.Remove(keys[i]);
            }
        }

        // Iterating backwards keeps RemoveAt from skipping the element after each removed one.
        for (var index = freeRects.Count - 1; index >= 0; index--)
        {
            if (freeRects[index].texture == texture)
            {
                freeRects.RemoveAt(index);
            }
        }
        for (var index = allocatedRects.Count - 1; index >= 0; index--)
        {
            if (allocatedRects[index].texture == texture)
            {
                allocatedRects.RemoveAt(index);
            }
        }

        // The break is required, since continuing the foreach after Remove would throw.
        foreach (var textureDesc in textures)
        {
            if (textureDesc.texture == texture)
            {
                textures.Remove(textureDesc);
                break;
            }
        }
        Texture2D.Destroy(texture);
    }

    /// <summary>
    /// Gives the image its own texture with a zero-margin slot at the origin; no free rectangle is
    /// recorded, so space beyond the image is not reused. Example: 600x300 gets a 1024x512 texture.
    /// </summary>
    private static TextureRect newPow2Texture(int width, int height)
    {
        int pow2Width = Mathf.NextPowerOfTwo(width);
        int pow2Height = Mathf.NextPowerOfTwo(height);
        Texture2D newTexture = createTexture(pow2Width, pow2Height);
        if (newTexture == null)
        {
            return null;
        }
        textures.Add(new TextureDesc(newTexture, pow2Width, pow2Height));
        var result = new TextureRect(newTexture, 0, 0, width, height, 0);
        allocatedRects.Add(result);
        return result;
    }

    /// <summary>
    /// Inserts after the last rectangle whose area is at least as large, so equal areas keep
    /// insertion order. Example: areas [400,100] plus 200 gives [400,200,100]; on an empty list the
    /// rectangle goes to index 0.
    /// </summary>
    private static void addFreeRect(TextureRect rect)
    {
        for (int i = freeRects.Count - 1; i >= 0; --i)
        {
            if (freeRects[i].square >= rect.square)
            {
                freeRects.Insert(i + 1, rect);
                return;
            }
        }
        freeRects.Insert(0, rect);
    }

    /// <summary>
    /// Guillotine split: removes the free rectangle, shrinks it in place to the requested size at
    /// its corner and returns the space to the right and below as up to two new free rectangles.
    /// </summary>
    private static TextureRect useExistingTexture(int index, int width, int height, int margin)
    {
        TextureRect currentRect = freeRects[index];
        freeRects.RemoveAt(index);

        var rightWidth = currentRect.width - width;
        var rightHeight = currentRect.height;

        var bottomWidth = currentRect.width;
        var bottomHeight = currentRect.height - height;

        TextureRect rightRect;
        TextureRect bottomRect;
        // Chooses between cutting the right part full height or the bottom part full width.
        // Example: 64x64 split for 34x18 gives right 30x64 and bottom 64x46. 64*46 is not less
        // than 64*30, so the else branch makes right 29x18 at (35,0) and bottom 64x45 at (0,19).
        if (Mathf.Max(rightWidth, rightHeight)*Mathf.Min(bottomWidth, bottomHeight) < Mathf.Max(bottomWidth, bottomHeight)*Mathf.Min(rightWidth, rightHeight))
        {
            rightRect = new TextureRect(currentRect.texture, width + paddingSize, 0, currentRect.width - width - paddingSize, currentRect.height, 0);
            bottomRect = new TextureRect(currentRect.texture, 0, height + paddingSize, width, currentRect.height - height - paddingSize, 0);    
        }
        else
        {
            rightRect = new TextureRect(currentRect.texture, width + paddingSize, 0, currentRect.width - width - paddingSize, height, 0);
            bottomRect = new TextureRect(currentRect.texture, 0, height + paddingSize, currentRect.width, currentRect.height - height - paddingSize, 0);    
        }
        

        // The leftover rectangles were built relative to the split rectangle, so its origin is
        // added to make them absolute.
        rightRect.left += currentRect.left;
        rightRect.top += currentRect.top;
        bottomRect.left += currentRect.left;
        bottomRect.top += currentRect.top;

        currentRect.width = width;
        currentRect.height = height;
        currentRect.margin = margin;
        currentRect.EndUpdate();

        allocatedRects.Add(currentRect);
        // Leftovers below the minimum size, including ones made zero or negative by the padding
        // gap, are dropped and that space is never reused.
        if (rightRect.width >= MIN_TEXTURE_SIZE && rightRect.height >= MIN_TEXTURE_SIZE)
        {
            addFreeRect(rightRect);            
        }
        if (bottomRect.width >= MIN_TEXTURE_SIZE && bottomRect.height >= MIN_TEXTURE_SIZE)
        {
            addFreeRect(bottomRect);            
        }
        return currentRect;
    }

    /// <summary>
    /// Creates a texture just large enough, registers its whole area as a free rectangle at the end
    /// of the list, and splits it at once by that last index. Example: a 34x18 request gets a 64x32
    /// texture.
    /// </summary>
    private static TextureRect useNewTexture(int width, int height, int margin)
    {
        int newTextureWidth = Mathf.Max(Mathf.NextPowerOfTwo(width), MIN_TEXTURE_SIZE);
        int newTextureHeight = Mathf.Max(Mathf.NextPowerOfTwo(height), MIN_TEXTURE_SIZE);
        Texture2D newTexture = createTexture(newTextureWidth, newTextureHeight);
        if (newTexture == null)
        {
            return null;
        }
        textures.Add(new TextureDesc(newTexture, newTextureWidth, newTextureHeight));
        freeRects.Add(new TextureRect(newTexture, 0, 0, newTextureWidth, newTextureHeight, 0));
        return useExistingTexture(freeRects.Count - 1, width, height, margin);
    }

    private static TextureRect allocate(int width, int height)
    {
        // Power-of-two images and oversize images get a dedicated texture with margin 0, so the
        // edge-copying loop in GetTexture does nothing for them.
        if ((Mathf.IsPowerOfTwo(width) && Mathf.IsPowerOfTwo(height)) || width > MAX_TEXTURE_SIZE || height > MAX_TEXTURE_SIZE)
        {
            return newPow2Texture(width, height);
        }
        // Example: a 30x20 image requests a 32x22 slot, leaving a 1-pixel border on each side.
        int widthWithPadding = width + 2*paddingSize;
        int heightWithPadding = height + 2*paddingSize;
        for (int i = freeRects.Count - 1; i >= 0; i--)
        {
            if (freeRects[i].width >= widthWithPadding && freeRects[i].height >= heightWithPadding)
            {
                if (freeRects[i].texture == null)
                {
                    evictTexture(freeRects[i].texture);
                    return allocate(width, height);
                }
                // Passing paddingSize as the margin makes the slot's UVs cover only the image, not
                // its border.
                return useExistingTexture(i, widthWithPadding, heightWithPadding, paddingSize);
            }
        }

        return useNewTexture(widthWithPadding, heightWithPadding, paddingSize);
    }

    /// <summary>
    /// Returns null for a null or empty URL and throws if a packed image cannot be loaded.
    /// </summary>
    public static TextureRect GetTexture(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return null;
        }
        url = Utils.UrlConvertCached(url, UrlType.ResourcesRelative, UrlType.ResourcesRelativeWithoutExtension);
        // Expanded images are loaded whole and use the sub-rectangle from the settings. They never
        // enter atlasLastAccessTime, so CleanEasy never evicts them.
        if (expandedTextures.ContainsKey(url))
        {
            if (!imageTextureRects.ContainsKey(url))
            {
                var descriptor = expandedTextures[url];
                Texture2D expandedTexture = Bundles.LoadResource(url, typeof(Texture2D)) as Texture2D;
                var exTextureRect = new TextureRect(expandedTexture,
                                                    descriptor.Left,
                                                    descriptor.Top,
                                                    descriptor.Width,
                                                    descriptor.Height,
                                                    0);
                imageTextureRects.Add(url, exTextureRect);
            }
            return imageTextureRects[url];
        }

        if (!UseAtlas)
        {
            Texture2D texture = Bundles.LoadResource(url, typeof(Texture2D)) as Texture2D;
            return new TextureRect(texture, 0, 0, texture.width, texture.height, 0);
        }

        // The access time is recorded before the cache lookup, so it is set even if the load below
        // then fails.
        float currentTime = Time.time;
        imageLastAccessTime[url] = currentTime;
        if (imageTextureRects.ContainsKey(url))
        {
            TextureRect cachedTexture = imageTextureRects[url];
            atlasLastAccessTime[cachedTexture.texture] = currentTime;
            return cachedTexture;
        }
        Texture2D newLoadedTexture = Bundles.LoadResource(url, typeof(Texture2D)) as Texture2D;
        if (newLoadedTexture == null)
        {
            throw new System.Exception(string.Format("Image {0} is not found", url));
        }
        TextureRect place = allocate(newLoadedTexture.width, newLoadedTexture.height);            
        // Copies the image inside the margin, leaving the border to be filled below.
        place.texture.SetPixels(place.left + place.margin, place.top + place.margin, newLoadedTexture.width, newLoadedTexture.height, newLoadedTexture.GetPixels()); 

        // Inner bounds of the image. Example: left 35, width 32 and margin 1 give pixelLeft 36,
        // pixelRight 65 and innerWidth 30.
        int margin = place.margin;
        int pixelLeft = place.left + margin;
        int pixelTop = place.top + margin;
        int pixelRight = place.left + place.width - margin - 1;
        int pixelBottom = place.top + place.height - margin - 1;
        int innerWidth = place.width - 2*margin;
        int innerHeight = place.height - 2*margin;
        var topLeft = newLoadedTexture.GetPixel(0, 0);
        var topRight = newLoadedTexture.GetPixel(innerWidth - 1, 0);
        var bottomLeft = newLoadedTexture.GetPixel(0, innerHeight - 1);
        var bottomRight = newLoadedTexture.GetPixel(innerWidth - 1, innerHeight - 1);
        // Each pass repeats the image's outermost columns and rows one pixel further out, and the
        // inner loop fills the corners with the corner colours. Bilinear sampling at the edge then
        // blends with matching colours instead of the cleared background or a neighbouring image.
        for (int i = 1; i <= margin; ++i)
        {
            place.texture.SetPixels(pixelLeft - i, pixelTop, 1, innerHeight, newLoadedTexture.GetPixels(0, 0, 1, innerHeight));
            place.texture.SetPixels(pixelLeft, pixelTop - i, innerWidth, 1, newLoadedTexture.GetPixels(0, 0, innerWidth, 1));
            place.texture.SetPixels(pixelRight + i, pixelTop, 1, innerHeight, newLoadedTexture.GetPixels(innerWidth - 1, 0, 1, innerHeight));
            place.texture.SetPixels(pixelLeft, pixelBottom + i, innerWidth, 1, newLoadedTexture.GetPixels(0, innerHeight - 1, innerWidth, 1));
            for (int j = 1; j <= margin; ++j)
            {
                place.texture.SetPixel(pixelLeft - j, pixelTop - i, topLeft);
                place.texture.SetPixel(pixelRight + j, pixelTop - i, topRight);
                place.texture.SetPixel(pixelLeft - j, pixelBottom + i, bottomLeft);
                place.texture.SetPixel(pixelRight + j, pixelBottom + i, bottomRight);
            }
        }
        // Uploads all the SetPixels changes to the GPU; without it the atlas would render stale
        // contents.
        place.texture.Apply();
        imageTextureRects.Add(url, place);
        atlasLastAccessTime[place.texture] = currentTime;
        return place;
    }

    /// <summary>
    /// Reads the AtlasSettings text asset as JSON. Each ExpandedBitmaps entry supplies URL, Left,
    /// Top, Width, Height and HasAlpha, and a repeated URL makes Add throw.
    /// </summary>
    private static void LoadSettings()
    {
        using (TextReader reader = new StringReader((Bundles.LoadResource("AtlasSettings", typeof(TextAsset)) as TextAsset).text))
        {
            var settings = JsonMapper.ToObject(reader);
            var images = settings["ExpandedBitmaps"];
            for (int i = 0; i < images.Count; ++i)
            {
                // The URL is converted between the same two forms as in GetTexture so that lookups
                // there match.
                string url = Utils.UrlConvert(images[i]["URL"].ToString(), UrlType.ResourcesRelative, UrlType.ResourcesRelativeWithoutExtension);
                int left = images[i]["Left"].AsInt32();
                int top = images[i]["Top"].AsInt32();
                int width = images[i]["Width"].AsInt32();
                int height = images[i]["Height"].AsInt32();
                bool hasAlpha = images[i]["HasAlpha"].AsBool();
                expandedTextures.Add(url, new ExpandedTextureDescriptor(left, top, width, height, hasAlpha));
            }
        }
    }

    /// <summary>
    /// Destroys every atlas whose last recorded access is more than SECONDS_TO_EVICT_TEXTURE
    /// seconds old, dropping all images packed in it; their next GetTexture call loads and packs
    /// them again.
    /// </summary>
    public static void CleanEasy()
    {
        float currentTime = Time.time;
        List<Texture2D> textureToEvict = new List<Texture2D>();
        // Textures are collected first because evictTexture removes entries from
        // atlasLastAccessTime, which cannot change while it is being enumerated.
        foreach (var texture in atlasLastAccessTime.Keys)
        {
            if (currentTime - atlasLastAccessTime[texture] > SECONDS_TO_EVICT_TEXTURE)
            {
                textureToEvict.Add(texture);
            }
        }
        foreach (var texture in textureToEvict)
        {
            evictTexture(texture);
        }
    }

    public static void GenerateReport()
    {
    }

    static int reportNumber;

    static int[] timeIntervals = new int[] { 0, 1, 10, 30, 60, 90};
}

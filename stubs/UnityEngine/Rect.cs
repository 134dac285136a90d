// Part of the stand-in for the Unity engine: an axis-aligned rectangle.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Rect, Equals uses ==, so Rects holding NaN never compare equal.
    /// </summary>
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public float xMin { get { return x; } }
        public float xMax { get { return x + width; } }

        public override bool Equals(object o) { return o is Rect r && r.x == x && r.y == y && r.width == width && r.height == height; }
        public override int GetHashCode() { return System.HashCode.Combine(x, y, width, height); }
        public override string ToString() { return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
    }
}

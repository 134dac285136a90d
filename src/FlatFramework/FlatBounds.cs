/*
 * Stores a rectangle as min and size, and derives Max, Center and Extents from them. Setting Min
 * moves the rectangle, setting Center moves min, and setting Size resizes around the centre. Since
 * this is a struct, a setter called on a copy returned from a property changes only that copy.
 * LoadFromJson keeps the current value for any key that is absent.
 */
using LitJson;
using UnityEngine;

namespace FlatFramework {

    // An axis-aligned rectangle: Min is the corner with the smallest coordinates.
    // JSON form: {"Left": min.x, "Top": min.y, "Width": size.x, "Height": size.y}.
    public struct FlatBounds {

        private Vector2 min;
        private Vector2 size;

        public FlatBounds(Vector2 min, Vector2 size) {
            this.min = min;
            this.size = size;
        }

        public FlatBounds(float left, float top, float width, float height)
            : this(new Vector2(left, top), new Vector2(width, height)) {
        }

        public static FlatBounds OriginSize(Vector2 origin, Vector2 size) {
            return new FlatBounds(origin, size);
        }

        public static FlatBounds MinMax(Vector2 min, Vector2 max) {
            // Size is max minus min: min (1, 2) and max (4, 6) give size (3, 4). A max below min
            // gives a negative size, and Contains is then false everywhere.
            return new FlatBounds(min, max - min);
        }

        public void SetOriginSize(Vector2 origin, Vector2 size) {
            min = origin;
            this.size = size;
        }

        public void SetMinMax(Vector2 min, Vector2 max) {
            this.min = min;
            size = max - min;
        }

        // Setting Min keeps Size.
        public Vector2 Min {
            get { return min; }
            set { min = value; }
        }

        public Vector2 Max {
            get { return min + size; }
        }

        // Setting Size keeps Center.
        public Vector2 Size {
            get { return size; }
            set {
                // For example, min (0, 0) and size (10, 10) have centre (5, 5); setting Size to
                // (4, 4) moves min to (3, 3).
                var center = Center;
                size = value;
                Center = center;
            }
        }

        public Vector2 Center {
            get { return min + 0.5f * size; }
            set { min = value - 0.5f * size; }
        }

        public Vector2 Extents {
            get { return 0.5f * size; }
        }

        public bool Contains(Vector2 v) {
            // The test is half-open, inclusive at min and exclusive at max. Bounds from (0, 0)
            // with size (10, 10) contain (0, 0) but not (10, 5), and a zero size contains nothing.
            return v.x >= min.x && v.y >= min.y && v.x < min.x + size.x && v.y < min.y + size.y;
        }

        public void LoadFromJson(JsonData data) {
            // An absent key keeps the current component, so loading into a default struct leaves
            // that component at 0.
            min = new Vector2(data.AsSingle("Left", min.x), data.AsSingle("Top", min.y));
            size = new Vector2(data.AsSingle("Width", size.x), data.AsSingle("Height", size.y));
        }

        public JsonData SaveToJson() {
            var data = new JsonData(JsonType.Object);
            data["Left"] = min.x;
            data["Top"] = min.y;
            data["Width"] = size.x;
            data["Height"] = size.y;
            return data;
        }
    }
}

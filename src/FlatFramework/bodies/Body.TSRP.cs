using UnityEngine;

public abstract partial class Body {

    // Translation t places the pivot (a fraction of size); returns the position of the local origin
    // for that scale and rotation (degrees). Scale and rotation pass through.
    public static void TSRPToTSR(Vector2 t, Vector2 s, float r, Vector2 pivot, Vector2 size, out Vector2 pos, out Vector2 scale, out float rot) {
        var offset = Vector2.Scale(Vector2.Scale(s, pivot), size);
        var radians = r * Mathf.Deg2Rad;
        var cos = Mathf.Cos(radians);
        var sin = Mathf.Sin(radians);
        pos = t - new Vector2(offset.x * cos - offset.y * sin, offset.x * sin + offset.y * cos);
        scale = s;
        rot = r;
    }
}

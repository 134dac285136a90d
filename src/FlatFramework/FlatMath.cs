/*
 * Plane geometry helpers: the axis-aligned bounds of a box after a matrix transform, and the
 * single scale factor that fits one size inside another.
 */
using FlatFramework;
using UnityEngine;

public static class FlatMath {

    // The axis-aligned box around the four transformed corners.
    public static FlatBounds GetTransformedBounds(FlatBounds bounds, Matrix4x4 matrix) {
        // All four corners are needed because a rotation can move any of them to an extreme. For
        // example, the box (0,0)-(1,1) rotated 45° spans about -0.71 to 0.71 in x. The z that
        // MultiplyPoint3x4 returns is dropped on conversion back to Vector2.
        Vector2 a = matrix.MultiplyPoint3x4(bounds.Min);
        Vector2 b = matrix.MultiplyPoint3x4(bounds.Max);
        Vector2 c = matrix.MultiplyPoint3x4(new Vector2(bounds.Min.x, bounds.Max.y));
        Vector2 d = matrix.MultiplyPoint3x4(new Vector2(bounds.Max.x, bounds.Min.y));
        return FlatBounds.MinMax(Vector2.Min(Vector2.Min(a, b), Vector2.Min(c, d)), Vector2.Max(Vector2.Max(a, b), Vector2.Max(c, d)));
    }

    // The uniform scale that fits size into box.
    public static Vector2 GetProportionalScale(Vector2 size, Vector2 box) {
        // The smaller ratio wins so both sides fit. For example, size (200,100) in box (100,100)
        // gives min(0.5, 1) = 0.5.
        float scale = Mathf.Min(box.x / size.x, box.y / size.y);
        return new Vector2(scale, scale);
    }
}

/*
 * Animation channel whose curves drive a SlideFilm on the same object, with helpers that write one
 * keyframe per component and a per-frame check that restarts a nested FlatAnimation whenever a
 * looping parent clip wraps.
 */
using UnityEngine;

[RequireComponent(typeof(SlideFilm))]
public class BodyAnimationChannel : AnimationChannel {

    private float previousTime;

    private SlideFilm slideFilm;
    public SlideFilm SlideFilm {
        get {
            if (slideFilm == null) slideFilm = GetComponent<SlideFilm>();
            return slideFilm;
        }
    }

    public override CurveParams GetCurveParams(string paramName) {
        // Every curve of this channel targets the SlideFilm component, whatever the parameter
        // name.
        return new CurveParams(paramName, typeof(SlideFilm));
    }

    public void SetPivot(float time, Vector2 value, bool replaceIfExists) {
        // Vectors and colors are split into one keyframe per component curve, such as pivot.x and
        // pivot.y.
        SetKeyframeValue("pivot.x", time, value.x, replaceIfExists);
        SetKeyframeValue("pivot.y", time, value.y, replaceIfExists);
    }

    public void SetPosition(float time, Vector2 value, bool replaceIfExists) {
        SetKeyframeValue("position.x", time, value.x, replaceIfExists);
        SetKeyframeValue("position.y", time, value.y, replaceIfExists);
    }

    public void SetScale(float time, Vector2 value, bool replaceIfExists) {
        SetKeyframeValue("scale.x", time, value.x, replaceIfExists);
        SetKeyframeValue("scale.y", time, value.y, replaceIfExists);
    }

    public void SetRotation(float time, float value, bool replaceIfExists) {
        SetKeyframeValue("rotationZ", time, value, replaceIfExists);
    }

    public void SetColor(float time, Color value, bool replaceIfExists) {
        SetKeyframeValue("color.r", time, value.r, replaceIfExists);
        SetKeyframeValue("color.g", time, value.g, replaceIfExists);
        SetKeyframeValue("color.b", time, value.b, replaceIfExists);
        SetKeyframeValue("color.a", time, value.a, replaceIfExists);
    }

    /// <summary>
    /// These shorter overloads always replace an existing keyframe at that time.
    /// </summary>
    public void SetScale(float time, Vector2 value) {
        SetScale(time, value, true);
    }

    public void SetRotation(float time, float value) {
        SetRotation(time, value, true);
    }

    public void SetColor(float time, Color value) {
        SetColor(time, value, true);
    }

    public void SetBlending(float time, Body.Blending value, bool replaceIfExists) {
        // Blending is stored as its enum integer, since animation curves hold only numbers.
        SetKeyframeValue("blending", time, (int)value, replaceIfExists);
    }

    #region Update

    public override void CustomUpdate() {
        base.CustomUpdate();

        if (FlatAnimation == null || FlatAnimation.animation.clip == null) return;
        var animationState = FlatAnimation.animation[FlatAnimation.animation.clip.name];
        if (animationState.wrapMode == WrapMode.Loop) {
            // Time within the current cycle: with time 5.5 and length 2, floor(2.75) is 2, giving
            // 5.5 - 4 = 1.5.
            var curTime = animationState.time - Mathf.Floor(animationState.time / animationState.length) * animationState.length;
            // A drop below the previous cycle time means the loop wrapped, so the nested
            // FlatAnimation is rewound to the same point and replayed to restart in step.
            if (curTime < previousTime) {
                var flatAnimation = SlideFilm.GetBody() as FlatAnimation;
                if (flatAnimation != null) {
                    flatAnimation.Rewind(curTime);
                    flatAnimation.animation.Play();
                }
            }
            previousTime = curTime;
        }
    }

    #endregion
}

/*
 * Drives a Unity Animation whose curves target child AnimationChannel objects, and exposes play
 * state, speed, rewind and a Stopped callback. Channels are found lazily among direct children and
 * cached, and curve edits raised by a channel are written into the clip under that channel's name.
 * Dynamic bounds and hit tests combine the SlideFilm bodies held by BodyAnimationChannel children,
 * while the static bounds come from two serialized fields.
 */
using UnityEngine;
using CustomCollections;

[ExecuteInEditMode]
public class FlatAnimation : Body {

    public delegate void Callback();

    [HideInInspector]
    [SerializeField]
    public Vector2 localBoundsStaticMin; // could've derived, but to be evaluated to static-typed values when applied to GameObject -- and dynamic-typed in all channels

    [HideInInspector]
    [SerializeField]
    public Vector2 localBoundsStaticSize; // see above

    public float speed;

    [SerializeField]
    [HideInInspector]
    private List<AnimationChannel> channels;
    private CustomCollections.Dictionary<string, AnimationChannel> animationChannels;
    public IImmutableDictionary<string, AnimationChannel> AnimationChannels {
        get {
            if (animationChannels == null) {
                animationChannels = new CustomCollections.Dictionary<string, AnimationChannel>();
                // Built once from Channels and keyed by the channel names at that moment;
                // GetChannel looks names up only in this map.
                foreach (var channel in Channels) {
                    animationChannels[channel.name] = channel;
                }
            }
            return animationChannels;
        }
    }
    public List<AnimationChannel> Channels {
        get {
            // Only direct children are scanned, and the list is kept after the first read, so
            // channels added later are not picked up.
            if (channels == null) {
                channels = new List<AnimationChannel>();
                for (int i = 0; i < transform.GetChildCount(); i++) {
                    var channel = gameObject.transform.GetChild(i).GetComponent<AnimationChannel>();
                    if (channel != null) {
                        channels.Add(channel);
                    }
                }
            }
            return channels;
        }
    }

    bool isPlaying;
    public bool IsPlaying {
        get { return isPlaying; }
        private set {
            if (isPlaying != value) {
                isPlaying = value;
                // The speed field is pushed to the clip's state each time playback starts, not
                // only in SetSpeed.
                if (isPlaying && animation[animation.clip.name].speed != speed) {
                    animation[animation.clip.name].speed = speed; // HACK: because of problem with new animation framework: it loses speed value
                }
            }
        }
    }

    public Callback Stopped;

    public float Length {
        get {
            return animation.clip.length;
        }
    }

    private void OnCurveChanged(AnimationChannel channel, string paramName, AnimationCurve curve) {
        AnimationChannel.CurveParams curveParams = channel.GetCurveParams(paramName);
        animation.clip.SetCurve(channel.name, curveParams.componentType, curveParams.parameterName, curve);
    }

    public void SetSpeed(float value) {
        speed = value;
        animation[animation.clip.name].speed = speed;
    }

    public void Rewind(float time) {
        animation[animation.clip.name].time = time;
        animation.Sample();
    }

    protected override FlatFramework.FlatBounds GetLocalBoundsStatic() {
        return FlatFramework.FlatBounds.OriginSize(localBoundsStaticMin, localBoundsStaticSize);
    }

    protected override FlatFramework.FlatBounds GetLocalBoundsDynamic() {
        // Starts inverted so the first body channel's bounds replace it; with no
        // BodyAnimationChannel, min stays at +infinity and max at -infinity.
        var min = new Vector2(Mathf.Infinity, Mathf.Infinity); // parent coordinate system
        var max = new Vector2(-Mathf.Infinity, -Mathf.Infinity);
        foreach (var channel in Channels) {
            var bodyChannel = channel as BodyAnimationChannel;
            if (bodyChannel != null) {
                min = Vector2.Min(min, bodyChannel.SlideFilm.ParentBoundsStatic.Min);
                max = Vector2.Max(max, bodyChannel.SlideFilm.ParentBoundsStatic.Max);
            }
        }
        var result = new FlatFramework.FlatBounds();
        result.SetMinMax(min, max);
        return result;
    }

    public T GetChannel<T>(string name) where T : AnimationChannel {
        return AnimationChannels[name] as T;
    }

    public override bool HitLocal(Vector2 v) {
        for (int i = 0; i < Channels.Count; i++) {
            if (Channels[i] is BodyAnimationChannel && (Channels[i] as BodyAnimationChannel).SlideFilm.HitParent(v))
                return true;
        }
        return false;
    }

    #region MonoBehavior

    public override void OnActivate() {
        // Sampling applies the clip's current pose before Body.CustomUpdate recomputes color and
        // transform; this class's own stop detection is not run here.
        animation.Sample();
        base.CustomUpdate();
    }

    public override void CustomUpdate() {
        base.CustomUpdate();
        // This must read the old IsPlaying before it is reassigned below: a true-to-false change
        // means the clip just ended, so the final pose is sampled and Stopped fires once for that
        // change.
        if (IsPlaying && !animation.isPlaying) {
            animation.Sample();
            if (Stopped != null) {
                Stopped();
            }
        }
        IsPlaying = animation.isPlaying;
    }

    public override void Awake() {
        foreach (var channel in Channels) {
            // Removing before adding keeps a single subscription if Awake runs more than once.
            channel.CurveChanged -= OnCurveChanged;
            channel.CurveChanged += OnCurveChanged;
            if (channel is BodyAnimationChannel) {
                (channel as BodyAnimationChannel).SlideFilm.SetBodiesSpeed(speed);
            }
        }
        IsPlaying = animation.isPlaying;
    }

    #endregion
}

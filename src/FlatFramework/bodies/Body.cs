/*
 * Base for 2D bodies: it holds a local pose (position, scale, rotationZ, pivot) plus color and
 * blending, and turns them into the Unity Transform and inherited render state on each
 * CustomUpdate. Subclasses supply local bounds and hit tests, from which parent and world bounds
 * and HitParent follow through the transform matrices. Activation combines a stored flag with the
 * nearest ancestor body's state and is pushed down through child bodies, firing OnActivate or
 * OnDeactivate on real changes. Static helpers walk the hierarchy, build transforms and create
 * bodies from resource URLs.
 */
using UnityEngine;
using System.Collections.Generic;
using FF = FlatFramework;

public abstract partial class Body : CustomMonoBehaviour, IZWritable {

    public HOGFramework.Callback<Body> Destroyed;

    public float rotationZ; // In degrees

    public enum Blending {
        Parent,
        Diffuse,
        Intense
    }

    public Blending blending;
    public float? forcedZ;

    protected abstract FF.FlatBounds GetLocalBoundsStatic();

    // if hideFlags = 8, editor hides object properties and does not allow to save

    public static Blending CombineBlending(Blending parent, Blending value) {
        // Example: parent Intense with value Parent gives Intense; parent Parent with value Parent
        // gives Diffuse, so the result is never Parent.
        var result = value;
        if (result == Blending.Parent) {
            result = parent;
        }
        if (result == Blending.Parent) {
            result = Blending.Diffuse;
        }
        return result;
    }

    /// <summary>
    /// Work queue shared by every GetChildBodies call; it is cleared at the start of each call, so
    /// calls must not overlap.
    /// </summary>
    private static readonly Queue<GameObject> GetChildBodies_gameObjects = new Queue<GameObject>();

    // Returns every child if all = true and only first-level children if all = false
    public static void GetChildBodies(List<Body> accumulator, GameObject parent, bool all) {
        accumulator.Clear();
        GetChildBodies_gameObjects.Clear();
        GetChildBodies_gameObjects.Enqueue(parent);

        while (GetChildBodies_gameObjects.Count > 0) {
            var go = GetChildBodies_gameObjects.Dequeue();
            // The parent itself is never added. With all false, descent stops at the first Body on
            // each branch, so a Body under a plain GameObject child still counts as first-level
            // while bodies under another Body do not; results come in breadth-first order.
            if (go != parent) {
                Body body;
                if ((body = go.transform.GetComponent<Body>()) != null) {
                    accumulator.Add(body);
                    if (!all) continue;
                }
            }
            for (int i = 0; i < go.transform.childCount; i++) {
                var childGo = go.transform.GetChild(i).gameObject;
                GetChildBodies_gameObjects.Enqueue(childGo);
            }
        }
    }

    public static Body GetParentBody(GameObject gameObject) {
        Body parentBody = null;
        // Starts at the parent, skipping the object itself, and returns the nearest ancestor
        // carrying a Body, or null if none does.
        for (var parentTransform = gameObject.transform.parent;
            parentTransform != null;
            parentTransform = parentTransform.parent) {
                parentBody = parentTransform.gameObject.GetComponent<Body>();
                if (parentBody != null) break;
        }
        return parentBody;
    }

    public static void TSRPToTransform(Vector3 inTranslation, Vector2 inScale, float inRotation, Vector2 inPivot, Vector2 inSize, bool fightBlurring, Transform result) {
        if (fightBlurring) {
            // this hack partially fights blurring due to floating point position, but introduces level aligning with one penny
            inTranslation.x = Mathf.Floor(inTranslation.x);
            inTranslation.y = Mathf.Floor(inTranslation.y);
        }

        Vector2 p, s; float r;
        TSRPToTSR((Vector2)inTranslation, inScale, inRotation, inPivot, inSize, out p, out s, out r);

        bool nan = float.IsNaN(s.x) || float.IsInfinity(s.x) || float.IsNaN(s.y) || float.IsInfinity(s.y) || float.IsNaN(p.x) || float.IsInfinity(p.x) || float.IsNaN(p.y) || float.IsInfinity(p.y);
        // Any NaN or infinite scale or position collapses the transform to zero scale at the
        // origin, which hides the object instead of passing non-finite values on.
        if (nan) {
            result.localScale = Vector3.zero;
            result.localRotation = Quaternion.identity;
            result.localPosition = Vector3.zero;
        } else {
            result.localScale = new Vector3(s.x, s.y, 1f);
            result.localRotation = Quaternion.AngleAxis(r, Vector3.forward);
            // z comes straight from the input translation, not from the converted position.
            result.localPosition = new Vector3(p.x, p.y, inTranslation.z);
        }
    }

    public static GameObject GetByUrl(string url) {
        try {
            // The extension is lowercased so "A.PNG" matches; the file name without extension
            // becomes the GameObject name.
            var extension = System.IO.Path.GetExtension(url).ToLower();
            var filename = System.IO.Path.GetFileNameWithoutExtension(url);

            if (extension == ".png" || extension == ".jpg") {
                GameObject go = new GameObject(filename);
                go.AddComponent<Sprite>().Content = url;
                return go;
            } else if (extension == ".ogv") {
                // Unity resource paths are given without extension, hence the conversion before
                // loading the MovieTexture.
                url = FlatFramework.Utils.UrlConvert(url, FlatFramework.UrlType.ResourcesRelative, FlatFramework.UrlType.ResourcesRelativeWithoutExtension);
                GameObject go = new GameObject(filename);
                var movieTexture = FlatFramework.Bundles.LoadResource(url, typeof(MovieTexture)) as MovieTexture;
                go.AddComponent<VideoClip> ().clip = movieTexture;
                return go;
            } else if (extension == ".ani" || extension == ".locani") {
                var resource = FlatFramework.Bundles.LoadResource(url, typeof(Object));
                if (resource == null)
                    Debug.Log(string.Format("Cannot instantiate '{0}'", url));
                GameObject go = Object.Instantiate(resource) as GameObject;
                go.name = filename;
                return go;
            }

        } catch {
            // Errors are logged with the URL and rethrown unchanged; any extension not handled
            // above falls through to the exception below.
            Debug.Log(string.Format("Error during instantiating {0}", url));
            throw;
        }

        throw new System.Exception(string.Format("Unknown resource type \"{0}\"", url));
    }

    public ZOrderer ZOrderer {
        // Reading this property adds a ZOrderer component when none exists, so it has a side
        // effect.
        get { ZOrderer zOrderer = GetComponent<ZOrderer>(); return zOrderer != null ? zOrderer : gameObject.AddComponent<ZOrderer>(); }
    }

    public virtual int ZOrdererChildrenLowBound {
        get { return 0; }
    }

    // Note that if rotated, returned value is bounding rectangle rather than actual size (deformed back by rotation angle and flip)
    public FF.FlatBounds LocalBoundsStatic { // without scale, rotation
        get { return GetLocalBoundsStatic(); }
    }
    public FF.FlatBounds ParentBoundsStatic {
        // Parent bounds map the local ones through the local TRS matrix and world bounds through
        // localToWorldMatrix; static and dynamic variants differ only in which local bounds they
        // start from.
        get { return FlatMath.GetTransformedBounds(LocalBoundsStatic, GetLocalToParentMatrix()); }
    }
    public FF.FlatBounds WorldBoundsStatic {
        get { return FlatMath.GetTransformedBounds(LocalBoundsStatic, transform.localToWorldMatrix); }
    }
    public FF.FlatBounds LocalBoundsDynamic {
        get { return GetLocalBoundsDynamic(); }
    }
    protected virtual FF.FlatBounds GetLocalBoundsDynamic() {
        return LocalBoundsStatic;
    }
    public FF.FlatBounds ParentBoundsDynamic {
        get { return FlatMath.GetTransformedBounds(LocalBoundsDynamic, GetLocalToParentMatrix()); }
    }
    public FF.FlatBounds WorldBoundsDynamic {
        get { return FlatMath.GetTransformedBounds(LocalBoundsDynamic, transform.localToWorldMatrix); }
    }

    [SerializeField]
    private bool _active;
    public bool Active {
        get { return _active; }
        set {
            // Returns only when the stored flag and the GameObject state both already match the
            // value, so setting the same value still realigns a GameObject whose state differs,
            // and every change is propagated through UpdateActive.
            if (value == _active && value == gameObject.active) return; // prevent logical recursion
            _active = value;
            UpdateActive();
        }
    }

    public Vector2 pivot = Vector2.zero; // normalized (0 .. 1), pivot is in the middle of size, analog to pivot in Sprite
    public Vector3 position = Vector3.zero;
    public Vector2 scale = Vector2.one;
    public Color color = Color.white;
    public Color calculatedColor = Color.white;
    public Blending calculatedBlending = Blending.Diffuse;

    public Shader Shader {
        get {
            return GetShader(calculatedBlending);
        }
    }

    public float? GetForcedZ() {
        return forcedZ;
    }

    // returns if successful
    public bool SetZ(float value) {
        // An inactive body refuses the change and reports false; an active one rebuilds its
        // transform at once.
        if (!gameObject.active) return false;
        position.z = value;
        UpdateTransform();
        return true;
    }

    #region MonoBehavior

    public virtual void Awake() {
        _active = true;
    }

    public virtual void Start() {
    }

    public virtual void OnActivate() {
        CustomUpdate();
    }

    public virtual void OnDeactivate() {
    }

    public virtual void AddChild(Body child) {
        // After reparenting, the child's ZOrderer is registered in this body's ZOrderer from
        // ZOrdererChildrenLowBound upward.
        FlatFramework.Utils.ControlledSetParentTransform(child, this);
        ZOrderer.AddStartingAt(ZOrdererChildrenLowBound, child.ZOrderer);
    }

    #endregion

    #region update

    private readonly List<Body> UpdateActive_childBodies = new List<Body>();
    void UpdateActive(bool parentActive) {
        var prevActive = gameObject.active; // for event firing
        // Effective state is parent AND own flag: a body with _active true stays inactive under an
        // inactive parent and becomes active when the parent does.
        gameObject.active = parentActive && _active;
        if (gameObject.active != prevActive) {
            if (gameObject.active) OnActivate();
            else OnDeactivate();
        }

        // Only first-level child bodies are visited here; each of them recurses, so the whole
        // subtree follows.
        GetChildBodies(UpdateActive_childBodies, gameObject, false);
        foreach (var child in UpdateActive_childBodies) {
            child.UpdateActive(gameObject.active);
        }
    }

    public void UpdateActive() {
        var parent = GetParentBody(gameObject);
        // A body with no Body ancestor treats its parent as active.
        var parentActive = parent == null || parent.gameObject.active;
        UpdateActive(parentActive);
    }

    public virtual Shader GetShader(Blending blending) {
        switch (blending) {
        case Blending.Intense:
            return Shader.Find("FlatFramework/Intense");
        default:
            return Shader.Find("FlatFramework/Diffuse");
        }
    }

    public virtual void UpdateTransform() {
        TSRPToTransform(position, scale, rotationZ, pivot, LocalBoundsStatic.Size, false, transform);
    }

    public override void CustomUpdate() {
        base.CustomUpdate();

        // Marks the transform read-only in the editor, since it is rebuilt from position, scale,
        // rotationZ and pivot on each update.
        transform.hideFlags = HideFlags.NotEditable;

        var parentBody = transform.parent == null ? null : transform.parent.gameObject.GetComponent<Body>();
        if (parentBody != null) {
            // Uses the values the parent computed in its own last update. Example: parent
            // calculatedColor (1,1,1,0.5) times color (1,0,0,1) gives (1,0,0,0.5).
            calculatedColor = parentBody.calculatedColor * color;
            calculatedBlending = CombineBlending(parentBody.calculatedBlending, blending);
        } else {
            calculatedColor = color;
            calculatedBlending = CombineBlending(Blending.Diffuse, blending);
        }

        UpdateTransform();
    }

    public virtual void OnDestroy() {
        if (Destroyed != null)
            Destroyed(this);
    }

    #endregion

    #region assistance

    public Vector3 TransformPoint(Vector3 v, CoordinateSystem from, CoordinateSystem to) {
        // Parent-space conversions use the local TRS matrix or its inverse; the Parent-to-World
        // and World-to-Parent cases need a parent transform, and unlisted pairs return the point
        // unchanged.
        if (from == to)
            return v;
        else if (from == CoordinateSystem.Local && to == CoordinateSystem.Parent) {
            var localToParentMatrix = GetLocalToParentMatrix();
            return localToParentMatrix.MultiplyPoint(v);
        } else if (from == CoordinateSystem.Local && to == CoordinateSystem.World) {
            return transform.TransformPoint(v);
        } else if (from == CoordinateSystem.Parent && to == CoordinateSystem.Local) {
            var localToParentMatrix = GetLocalToParentMatrix();
            return localToParentMatrix.inverse.MultiplyPoint(v);
        } else if (from == CoordinateSystem.Parent && to == CoordinateSystem.World) {
            return transform.parent.TransformPoint(v);
        } else if (from == CoordinateSystem.World && to == CoordinateSystem.Local) {
            return transform.InverseTransformPoint(v);
        } else if (from == CoordinateSystem.World && to == CoordinateSystem.Parent) {
            return transform.parent.InverseTransformPoint(v);
        } else return v;
    }

    public Matrix4x4 GetLocalToParentMatrix() {
        return Matrix4x4.TRS(transform.localPosition, transform.localRotation, transform.localScale);
    }

    public virtual bool HitParent(Vector2 v) {
        // Rejects points outside the parent-space bounds first, then maps the point into local
        // space for the subclass's HitLocal.
        if (!ParentBoundsStatic.Contains(v)) return false;
        return HitLocal((Vector2)(GetLocalToParentMatrix().inverse.MultiplyPoint3x4(v)));
    }

    public virtual bool HitLocal(Vector2 v) {
        return false;
    }

    #endregion
}

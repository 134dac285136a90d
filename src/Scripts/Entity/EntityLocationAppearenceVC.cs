/*
 * Mirrors a location appearance onto a scene object: it loads the graphics child, places and
 * scales this object to the appearance bounds, rotates it, and adds or replaces a performance
 * component. Change events mark what is stale and call Tweak, which redoes only the stale parts.
 * Between composite-update start and finish, Tweak returns at once, and the finish call applies
 * all gathered changes together. Enabled changes bypass the flags, and color is applied every
 * frame in CustomUpdate.
 */
using FlatFramework;
using HOGFramework.model.entity;
using UnityEngine;
using Utils = FlatFramework.Utils;

public class EntityLocationAppearenceVC : CustomMonoBehaviour
{
    private bool compositeUpdate;
    private LocationAppearence locationAppearence;
    #region VC's External Interface

    public Body Graphics { get; private set; }
    private bool graphicsURLDirty;
    private bool boundsDirty;
    private bool rotationDirty;
    private bool colorDirty;
    private bool performanceDirty;

    public EntityLocationPerformanceVC PerformanceVC { get; private set; }
    
    public LocationAppearence LocationAppearence
    {
        get { return locationAppearence; }
        set
        {
            if (HOGFramework.Utils.SetReadOnly(ref locationAppearence, value))
            {
                locationAppearence.BoundsChanged += BoundsChanged;
                locationAppearence.RotationChanged += RotationChanged;
                locationAppearence.ColorChanged += ColorChanged;
                locationAppearence.PerformanceChanged += PerformanceChanged;
                locationAppearence.EnabledChanged += EnabledChanged;
                locationAppearence.GraphicsURLChanged += GraphicsURLChanged;
                locationAppearence.CompositeUpdateStarted += CompositeUpdateStarted;
                locationAppearence.CompositeUpdateFinished += CompositeUpdateFinished;

                // A new appearance makes everything stale, and Tweak builds the whole view at
                // once.
                graphicsURLDirty = boundsDirty = rotationDirty = colorDirty = performanceDirty = true;
                Tweak();
            }
        }
    }

    private LocationVC LocationVC
    {
        // Expects the direct parent to carry a LocationVC.
        get { return transform.parent.gameObject.GetComponent<LocationVC>(); }
    }

    #endregion

    private void EnabledChanged(LocationAppearence sender)
    {
        UpdateEnabled();
    }
    private void GraphicsURLChanged(LocationAppearence sender)
    {
        graphicsURLDirty = true;
        Tweak();
    }
    private void BoundsChanged(LocationAppearence sender)
    {
        boundsDirty = true;
        Tweak();
    }
    private void RotationChanged(LocationAppearence sender)
    {
        rotationDirty = true;
        Tweak();
    }
    private void ColorChanged(LocationAppearence sender)
    {
        colorDirty = true;
        Tweak();
    }
    private void PerformanceChanged(LocationAppearence sender)
    {
        performanceDirty = true;
        Tweak();
    }
    private void CompositeUpdateStarted(LocationAppearence sender)
    {
        compositeUpdate = true;
    }
    private void CompositeUpdateFinished(LocationAppearence sender)
    {
        compositeUpdate = false;
        Tweak();
    }
    private void UpdateEnabled()
    {
        enabled = LocationAppearence.Enabled;
        if (Graphics != null)
        {
            Graphics.Active = LocationAppearence.Enabled;
        }
    }
    private void Tweak()
    {
        if (compositeUpdate)
        {
            return;
        }
        
        if (graphicsURLDirty)
        {
            if (Graphics != null)
            {
                Utils.ControlledDestroy(Graphics.gameObject);
                Graphics = null;
            }
            if (!string.IsNullOrEmpty(LocationAppearence.GraphicsURL))
            {
                GameObject body = Body.GetByUrl(LocationAppearence.GraphicsURL);
                body.ControlledSetParentTransform(this);
                body.transform.localPosition = Vector3.zero;
                Graphics = body.GetComponent<Body>();
                // Shifts the graphics so its static bounds start at this object's origin, floored
                // to whole units: a minimum of (-10.5, -3.2) gives (10.5, 3.2), then (10, 3).
                Graphics.position = -Graphics.LocalBoundsStatic.Min;
                Graphics.position.x = Mathf.Floor(Graphics.position.x);
                Graphics.position.y = Mathf.Floor(Graphics.position.y);
                
            }
            // Slot 0 of the entity's z-order tracks the current graphics, or is cleared when there
            // is none.
            if (Graphics != null)
                GetComponent<EntityVC>().ZOrderer.Set(0, Graphics.ZOrderer);
            else
                GetComponent<EntityVC>().ZOrderer.Set(0, null);
            UpdateEnabled();
            // New graphics can have a different size, so the bounds scale must be redone below.
            boundsDirty = true;
            colorDirty = true;
            graphicsURLDirty = false;
        }
        // Positions this object at the bounds minimum and scales it so the graphics fill the
        // bounds: bounds of 200 by 100 over graphics of 100 by 50 give scale (2, 2). Without
        // graphics the previous scale stays.
        if (boundsDirty)
        {
            var v = gameObject.transform.localPosition;
            var s = gameObject.transform.localScale;
            v.x = LocationAppearence.Bounds.Min.x;
            v.y = LocationAppearence.Bounds.Min.y;
            if (Graphics != null)
            {
                s.x = LocationAppearence.Bounds.Size.x / Graphics.LocalBoundsStatic.Size.x;
                s.y = LocationAppearence.Bounds.Size.y / Graphics.LocalBoundsStatic.Size.y;
            }
            gameObject.transform.localPosition = v;
            gameObject.transform.localScale = s;
            boundsDirty = false;
        }
        if (rotationDirty)
        {
            // Rotation is in degrees about the z axis.
            gameObject.transform.localRotation = Quaternion.Euler(0, 0, LocationAppearence.Rotation);
            rotationDirty = false;
        }
        if (colorDirty)
        {
            // Nothing to apply here; CustomUpdate recomputes the color each frame.
            colorDirty = false;
        }
        if (performanceDirty)
        {
            // The old performance component is destroyed, which also removes its hit-test
            // component, and a new one is added for the current performance if any.
            if (PerformanceVC != null)
            {
                Utils.ControlledDestroy(PerformanceVC);
                PerformanceVC = null;
            }
            if (LocationAppearence.Performance != null)
            {
                PerformanceVC = gameObject.AddComponent<EntityLocationPerformanceVC>();
                PerformanceVC.LocationPerformance = LocationAppearence.Performance;
                PerformanceVC.LocationAppearence = LocationAppearence;
            }
            performanceDirty = false;
        }
    }

    public override void CustomUpdate()
    {
        base.CustomUpdate();
        if (Graphics != null)
        {
            // Multiplies the parent location's computed color by the appearance color, so a tint
            // on the location reaches this entity.
            Graphics.color = LocationVC.calculatedColor * LocationAppearence.Color;
        }
    }

    public void OnDestroy()
    {
        if (locationAppearence != null)
        {
            locationAppearence.BoundsChanged -= BoundsChanged;
            locationAppearence.RotationChanged -= RotationChanged;
            locationAppearence.ColorChanged -= ColorChanged;
            locationAppearence.PerformanceChanged -= PerformanceChanged;
            locationAppearence.EnabledChanged -= EnabledChanged;
            locationAppearence.GraphicsURLChanged -= GraphicsURLChanged;
            locationAppearence.CompositeUpdateStarted -= CompositeUpdateStarted;
            locationAppearence.CompositeUpdateFinished -= CompositeUpdateFinished;
        }
        // The graphics is destroyed only while it is still a child of this object.
        if (Graphics != null && Graphics.transform.parent == transform)
        {
            Utils.ControlledDestroy(Graphics.gameObject);
            Graphics = null;
        }
    }
}

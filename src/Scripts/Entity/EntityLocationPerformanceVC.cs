/*
 * Decides whether an entity can be clicked. It is enabled only while both the appearance and the
 * performance are enabled, and it owns a hit-test component chosen by the type of the
 * performance's hit-test behaviour. Tweak replaces that component on start and whenever the
 * behaviour changes. HitWorld answers false while disabled or when there is no such component.
 */
using HOGFramework.model;
using HOGFramework.model.entity;
using UnityEngine;
using Utils = FlatFramework.Utils;

public class EntityLocationPerformanceVC : CustomMonoBehaviour
{
    private LocationAppearence locationAppearence;
    private LocationPerformance locationPerformance;
    #region VC's External Interface
    public HitTestBehaviourVC HitTestBehaviourVC { get; private set; }

    public LocationAppearence LocationAppearence
    {
        get { return locationAppearence; }
        set
        {
            if (HOGFramework.Utils.SetReadOnly(ref locationAppearence, value))
            {
                LocationAppearence.EnabledChanged += AppearenceEnabledChangedHandler;
                UpdateEnabled();
            }
        }
    }
    public LocationPerformance LocationPerformance
    {
        get { return locationPerformance; }
        set
        {
            if (HOGFramework.Utils.SetReadOnly(ref locationPerformance, value))
            {
                locationPerformance.HitTestBehaviourChanged += HitTestBehaviourChangedHandler;
                locationPerformance.EnabledChanged += EnabledChangedHandler;
                UpdateEnabled();
            }
        }
    }
    #endregion

    private void HitTestBehaviourChangedHandler(LocationPerformance sender)
    {
        Tweak();
    }

    private void AppearenceEnabledChangedHandler(LocationAppearence sender)
    {
        UpdateEnabled();
    }

    private void EnabledChangedHandler(LocationPerformance sender)
    {
        UpdateEnabled();
    }

    private void UpdateEnabled()
    {
        // Until both models are assigned, the enabled state is left as it is; both setters call
        // this, so whichever is set second applies it.
        if (LocationAppearence != null && LocationPerformance != null)
            enabled = LocationAppearence.Enabled && LocationPerformance.Enabled;
    }
    
    /// <summary>
    /// Always destroys the current hit-test component first. A behaviour that is neither alpha nor
    /// bounds, or null, leaves none, so HitWorld then returns false.
    /// </summary>
    public void Tweak()
    {
        if (HitTestBehaviourVC != null)
        {
            Utils.ControlledDestroy(HitTestBehaviourVC);
            HitTestBehaviourVC = null;
        }
        if (LocationPerformance.HitTestBehaviour is AlphaHitTestBehaviour)
            HitTestBehaviourVC = gameObject.AddComponent<AlphaHitTestBehaviourVC>();
        else if (LocationPerformance.HitTestBehaviour is BoundsHitTestBehaviour)
            HitTestBehaviourVC = gameObject.AddComponent<BoundsHitTestBehaviourVC>();
        if (HitTestBehaviourVC != null)
        {
            HitTestBehaviourVC.HitTestBehaviour = LocationPerformance.HitTestBehaviour;
        }
    }

    public void Start()
    {
        Tweak();
    }
    /// <summary>
    /// The Vector3 is narrowed to a Vector2 for the hit-test component, dropping z.
    /// </summary>
    public bool HitWorld(Vector3 point)
    {
        return enabled && HitTestBehaviourVC != null && HitTestBehaviourVC.HitWorld(point);
    }

    private void OnDestroy()
    {
        if (locationAppearence != null)
        {
            locationAppearence.EnabledChanged -= AppearenceEnabledChangedHandler;
        }
        if (locationPerformance != null)
        {
            locationPerformance.EnabledChanged -= EnabledChangedHandler;
            locationPerformance.HitTestBehaviourChanged -= HitTestBehaviourChangedHandler;
        }
        // Removes the owned hit-test component together with this one.
        if (HitTestBehaviourVC != null)
        {
            Utils.ControlledDestroy(HitTestBehaviourVC);
            HitTestBehaviourVC = null;
        }
    }
}

/*
 * Hit-tests an entity against a rectangle in its local space, using the behaviour's own bounds
 * when set and otherwise a box at the origin sized like the graphics.
 */
using FlatFramework;
using HOGFramework.model;
using UnityEngine;

public class BoundsHitTestBehaviourVC : HitTestBehaviourVC
{
    #region VC's External Interface

    public BoundsHitTestBehaviour BoundsHitTestBehaviour
    {
        get { return HitTestBehaviour as BoundsHitTestBehaviour; }
    }

    #endregion

    protected override Vector2 GetCalculatedCenter()
    {
        return GetLocalBounds().Center;
    }
    
    private FlatBounds GetLocalBounds()
    {
        // Explicit bounds are used as given, with no origin shift; without graphics the appearance
        // bounds' size stands in.
        if (BoundsHitTestBehaviour.Bounds != null)
            return BoundsHitTestBehaviour.Bounds.Value;
        var appearenceVC = GetComponent<EntityLocationAppearenceVC>();
        var bounds = appearenceVC.LocationAppearence.Bounds;
        FlatBounds localBounds = new FlatBounds();
        // the entity is scaled so that its graphics fill the bounds: in local space they span the graphics
        localBounds.SetOriginSize(Vector2.zero, appearenceVC.Graphics != null ? appearenceVC.Graphics.LocalBoundsStatic.Size : bounds.Size);
        return localBounds;
    }

    protected override bool HitLocal(Vector2 v)
    {
        return GetLocalBounds().Contains(v);
    }
}

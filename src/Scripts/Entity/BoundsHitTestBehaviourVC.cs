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
        if (BoundsHitTestBehaviour.Bounds != null)
            return BoundsHitTestBehaviour.Bounds.Value;
        var bounds = GetComponent<EntityLocationAppearenceVC>().LocationAppearence.Bounds;
        FlatBounds localBounds = new FlatBounds();
        localBounds.SetOriginSize(Vector2.zero, bounds.Size);
        return localBounds;
    }

    protected override bool HitLocal(Vector2 v)
    {
        return GetLocalBounds().Contains(v);
    }
}

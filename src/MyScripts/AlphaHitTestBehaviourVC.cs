/*
 * Hit-tests an entity against its loaded graphics rather than a rectangle: a point hits only when
 * the entity has graphics and they report a hit, and the fallback center comes from the appearance
 * bounds.
 */
using HOGFramework.model;
using UnityEngine;

public class AlphaHitTestBehaviourVC : HitTestBehaviourVC
{
    #region VC's External Interface

    public AlphaHitTestBehaviour AlphaHitTestBehaviour
    {
        get { return HitTestBehaviour as AlphaHitTestBehaviour; }
    }

    #endregion
    protected override Vector2 GetCalculatedCenter()
    {
        var bound = GetComponent<EntityLocationAppearenceVC>().LocationAppearence.Bounds;
        bound.Center = bound.Extents;
        return bound.Extents;
    }

    protected override bool HitLocal(Vector2 v)
    {
        EntityLocationAppearenceVC appearanceVC = GetComponent<EntityLocationAppearenceVC>();
        if (appearanceVC.Graphics == null)
            return false;
        return appearanceVC.Graphics.HitParent(v);
    }
}

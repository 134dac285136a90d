/*
 * Base for hit-test components: subclasses test a point in local space and supply a fallback
 * center, used when the behaviour has no explicit center. HitWorld first converts a world point
 * into this object's local space.
 */
using FlatFramework;
using HOGFramework.model;
using UnityEngine;

public abstract class HitTestBehaviourVC : CustomMonoBehaviour
{
    private HitTestBehaviour hitTestBehaviour;
    #region VC's External Interface
    public HitTestBehaviour HitTestBehaviour
    {
        get { return hitTestBehaviour; }
        set
        {
            HOGFramework.Utils.SetReadOnly(ref hitTestBehaviour, value);   
        }
    }

    public Vector2 Center
    {
        get
        {
            return HitTestBehaviour.Center ?? GetCalculatedCenter();
        }
    }

    protected abstract bool HitLocal(Vector2 v);
    #endregion

    protected abstract Vector2 GetCalculatedCenter();

    public bool HitWorld(Vector2 v)
    {
        return HitLocal(transform.worldToLocalMatrix.MultiplyPoint3x4(v));
    }
}

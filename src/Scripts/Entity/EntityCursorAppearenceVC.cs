/*
 * Shows the graphics named by a cursor appearance: a URL change only sets a flag, and the next
 * CustomUpdate destroys the old body and loads the new one under this object.
 */
using HOGFramework.model.entity;
using UnityEngine;
using FlatFramework;
using Utils = FlatFramework.Utils;

public class EntityCursorAppearenceVC : CustomMonoBehaviour
{
    private CursorAppearence cursorAppearence;
    #region VC's External Interface

    public Body Graphics { get; private set; }
    private bool graphicsURLDirty;

    public CursorAppearence CursorAppearence
    {
        get { return cursorAppearence; }
        set
        {
            // Subscribes only when SetReadOnly reports the value was taken; OnDestroy removes the
            // handler.
            if (HOGFramework.Utils.SetReadOnly(ref cursorAppearence, value))
            {
                cursorAppearence.GraphicsURLChanged += GraphicsURLChanged;
            }
        }
    }
    #endregion

    private void GraphicsURLChanged(CursorAppearence sender)
    {
        graphicsURLDirty = true;
    }
    public void Start()
    {
        // Forces the first CustomUpdate to build the graphics even if no URL change arrives.
        graphicsURLDirty = true;
    }

    public void OnDestroy()
    {
        if (cursorAppearence != null)
            cursorAppearence.GraphicsURLChanged -= GraphicsURLChanged;
    }

    public override void CustomUpdate()
    {
        base.CustomUpdate();
        if (graphicsURLDirty)
        {
            if (Graphics != null)
            {
                Utils.ControlledDestroy(Graphics.gameObject);
                Graphics = null;
            }
            // With no appearance or an empty URL the old body is still removed and nothing
            // replaces it.
            if (CursorAppearence != null && !string.IsNullOrEmpty(CursorAppearence.GraphicsURL))
            {
                GameObject body = Body.GetByUrl(CursorAppearence.GraphicsURL); 
                body.ControlledSetParentTransform(this);
                body.transform.localPosition = Vector3.zero;
                Graphics = body.GetComponent<Body>();
            }
            graphicsURLDirty = false;
        }
    }
}

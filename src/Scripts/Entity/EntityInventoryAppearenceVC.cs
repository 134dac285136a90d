/*
 * A body that displays an inventory appearance: URL and color changes only set flags, and
 * CustomUpdate rebuilds the graphics child or recolors it on the next frame. Its static local
 * bounds follow the child graphics, so they match the loaded picture's extent.
 */
using FlatFramework;
using HOGFramework.model.entity;
using UnityEngine;

public class EntityInventoryAppearenceVC : Body
{
    private InventoryAppearence inventoryAppearence;

    #region VC's External Interface

    public Body Graphics { get; private set; }
    private bool graphicsURLDirty;
    private bool colorDirty;

    public InventoryAppearence InventoryAppearence
    {
        get { return inventoryAppearence; }
        set
        {
            if (HOGFramework.Utils.SetReadOnly(ref inventoryAppearence, value))
            {
                inventoryAppearence.ColorChanged += ColorChanged;
                inventoryAppearence.GraphicsURLChanged += GraphicsURLChanged;
            }
        }
    }

    #endregion

    private void GraphicsURLChanged(InventoryAppearence sender)
    {
        graphicsURLDirty = true;
    }
    private void ColorChanged(InventoryAppearence sender)
    {
        colorDirty = true;
    }

    /// <summary>
    /// Transforms the child's bounds by the child's local-to-parent matrix so they are expressed in
    /// this body's space; with no graphics the bounds are zero-sized at the origin.
    /// </summary>
    protected override FlatBounds GetLocalBoundsStatic()
    {
        if (Graphics != null)
        {
            return FlatMath.GetTransformedBounds(Graphics.LocalBoundsStatic, Graphics.GetLocalToParentMatrix());
        }
        return new FlatBounds(Vector2.zero, Vector2.zero);
    }

    public override void Start()
    {
        base.Start();
        // Both flags start set so the first frame loads the graphics and applies the color.
        graphicsURLDirty = colorDirty = true;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (inventoryAppearence != null)
        {
            inventoryAppearence.ColorChanged -= ColorChanged;
            inventoryAppearence.GraphicsURLChanged -= GraphicsURLChanged;
        }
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
            if (!string.IsNullOrEmpty(InventoryAppearence.GraphicsURL))
            {
                GameObject body = Body.GetByUrl(InventoryAppearence.GraphicsURL);
                body.ControlledSetParentTransform(this);
                body.transform.localPosition = Vector3.zero;
                Graphics = body.GetComponent<Body>();
            }
            graphicsURLDirty = false;
        }
        // Runs after the rebuild, so on the first frame the color lands on the freshly loaded
        // graphics; with no graphics the flag is still cleared.
        if (colorDirty)
        {
            if (Graphics != null)
            {
                Graphics.color = InventoryAppearence.Color;
            }
            colorDirty = false;
        }
    }
}

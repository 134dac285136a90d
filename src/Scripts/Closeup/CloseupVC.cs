/*
 * Runs a close-up view on top of a location. On start it adds a half-transparent dark rectangle
 * and a close button placed near the Back entity's corner and layered just above the Frame or Back
 * entity. Clicks outside the Back bounds (when closing is allowed) and presses on the button both
 * ask the location script to exit, provided the player may leave the close-up. CustomUpdate keeps
 * the button's enabled state in step each frame.
 */
using System;
using FlatFramework;
using HOGFramework;
using HOGFramework.model;
using HOGFramework.model.entity;
using UnityEngine;

public class CloseupVC : LocationVC
{
    private Button exitButton;
    private ColoredRectangle background;
    private bool allowClosing;
    #region Event handlers

    protected virtual void OnExitButtonMouseDown(Widget sender, UnityEngine.Vector2 localPosition, MouseButton mouseButton)
    {
        // Checked here too because outside clicks reach this handler directly, not only through
        // the button.
        if (!Player.currentPlayer.CanExitFromCurrentCloseUp())
            return;
        Location.LocationScript.ExitCloseUpButtonMouseDown();
    }
    #endregion

    public bool IsBackgroundInZOrderer()
    {
        return background != null && background.ZOrderer != null && ZOrderer.IndexOf(background.ZOrderer) >= 0;
    }

    /// <summary>
    /// Without a Back entity nothing counts as inside, so every click lands outside.
    /// </summary>
    public override bool HitLocal(UnityEngine.Vector2 v)
    {
        return Location.Entities.ContainsKey("Back") && Location.Entities["Back"].LocationAppearence.Bounds.Contains(v);
    }

    public override void MouseDown(UnityEngine.Vector2 localPosition, MouseButton mouseButton)
    {
        base.MouseDown(localPosition, mouseButton);
        // An outside click is forwarded as a left press with no sender and a zero position.
        if (!HitLocal(localPosition) && allowClosing)
            OnExitButtonMouseDown(null, UnityEngine.Vector2.zero, MouseButton.Left);
    }

    public void SetAllowClosing(bool allow)
    {
        allowClosing = allow;
    }

    public override void Start()
    {
        base.Start();
        allowClosing = true;
        // Fallback position when there is no Back entity or it has no appearance; otherwise the
        // button sits 74 by 54 units in from the Back bounds' maximum corner.
        UnityEngine.Vector2 exitButtonPosition = new UnityEngine.Vector2(1100f, 630f);
        EntityVC backVC = null;
        if (Location.Entities.ContainsKey("Back"))
        {
            backVC = GetEntityVC(Location.Entities["Back"]);
            EntityLocationAppearenceVC backAppearenceVC = backVC.gameObject.GetComponent<EntityLocationAppearenceVC>();
            if (backAppearenceVC != null)
                exitButtonPosition = backAppearenceVC.LocationAppearence.Bounds.Max - new UnityEngine.Vector2(74f, 54f);
        }

        // Dims the scene behind the close-up, inserted into the z-order at the
        // ZOrdererChildrenLowBound slot.
        background = new GameObject("DarkBackground").AddComponent<ColoredRectangle>();
        background.color = new Color(0f, 0f, 0f, 0.5f);
        background.position = new Vector3(-128f, -24f);
        background.Size = new UnityEngine.Vector2(1280f, 768f);
        background.ControlledSetParentTransform(this);
        ZOrderer.Insert(ZOrdererChildrenLowBound, background.ZOrderer);
        background.Reveal();

        exitButton = new GameObject("ExitCloseup").AddComponent<Button>();
        exitButton.allowMouse = true;
        exitButton.alphaHitTest = false;
        exitButton.Enabled = true;
        exitButton.ControlledSetParentTransform(this);
        exitButton.position = exitButtonPosition;
        exitButton.UpBody = Body.GetByUrl("UI/Buttons/BtnClose01Up.ani").GetComponent<Body>();
        exitButton.OverBody = Body.GetByUrl("UI/Buttons/BtnClose01Over.ani").GetComponent<Body>();
        exitButton.DownBody = Body.GetByUrl("UI/Buttons/BtnClose01Down.ani").GetComponent<Body>();
        exitButton.DisabledBody = Body.GetByUrl("UI/Buttons/BtnClose01Disable.ani").GetComponent<Body>();
        exitButton.Size = new UnityEngine.Vector2(61f, 59f);
        exitButton.OnMouseDown = OnExitButtonMouseDown;

        // The button goes just above the Frame entity, else above Back, else at the first child
        // slot.
        EntityVC frameVC;
        if (Location.Entities.ContainsKey("Frame"))
            frameVC = GetEntityVC(Location.Entities["Frame"]);
        else
            frameVC = backVC;
        if (frameVC != null)
        {
            int frameIndex = ZOrderer.IndexOf(frameVC.ZOrderer);
            ZOrderer.Insert(frameIndex + 1, exitButton.ZOrderer);
        }
        else
        {
            ZOrderer.AddStartingAt(ZOrdererChildrenLowBound, exitButton.ZOrderer);
        }
    }

    public override void CustomUpdate()
    {
        base.CustomUpdate();
        // Re-evaluated each frame from the SetAllowClosing flag and the player's current
        // permission.
        if (exitButton != null)
            exitButton.Enabled = allowClosing && Player.currentPlayer.CanExitFromCurrentCloseUp();
    }
}

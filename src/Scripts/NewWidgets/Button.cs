/*
 * Mouse events set the over and pressed flags, and every such change, plus each CustomUpdate, runs
 * UpdateBodies. UpdateBodies asks CurrentBody which body to show, activates only that one among
 * Bodies, fits it into Size and puts its z orderer in slot 0. Subclasses such as CheckBox bring
 * their own body set by overriding Bodies and CurrentBody, and reuse ReplaceBody in their setters.
 */
using UnityEngine;
using FlatFramework;

/// <summary>
/// Clickable widget showing one body, fitted into its Size, for its state: up, over (hovered), down
/// (pressed while hovered) or disabled; a missing one falls back to the up body. A disabled button
/// ignores the mouse. Its optional caption is a Label child centred in its Size.
/// </summary>
public class Button : Widget {
	[SerializeField]
	private Body upBody;
	[SerializeField]
	private Body overBody;
	[SerializeField]
	private Body downBody;
	[SerializeField]
	private Body disabledBody;
	[SerializeField]
	private bool isEnabled = true;
	[SerializeField]
	private Label label;

	protected bool over;
	protected bool pressed;

	public bool Enabled {
		get {
			return isEnabled;
		}
		set {
			isEnabled = value;
			// Because pressed is cleared here, re-enabling while the mouse is still held shows the
			// over or up body, not the down one.
			if (!isEnabled) pressed = false;
			UpdateBodies();
		}
	}

	public Body UpBody {
		get { return upBody; }
		set { ReplaceBody(ref upBody, value); }
	}

	public Body OverBody {
		get { return overBody; }
		set { ReplaceBody(ref overBody, value); }
	}

	public Body DownBody {
		get { return downBody; }
		set { ReplaceBody(ref downBody, value); }
	}

	public Body DisabledBody {
		get { return disabledBody; }
		set { ReplaceBody(ref disabledBody, value); }
	}

	public string Text {
		get {
			return label != null ? label.Text : null;
		}
		set {
			if (label == null) {
				// The label is made on first set, and CustomUpdate keeps its size equal to Size
				// from then on.
				label = new GameObject("Text").AddComponent<Label>();
				label.Align = TextOut.Alignment.Center;
				label.VerticalAlign = TextOut.VerticalAlignment.Middle;
				AddChild(label);
			}
			label.Size = Size;
			label.Text = value;
		}
	}

	// z order slot 0 is the shown body's
	public override int ZOrdererChildrenLowBound {
		get { return 1; }
	}

	protected virtual Body CurrentBody {
		get {
			Body result;
			if (!isEnabled) {
				result = disabledBody;
			} else if (pressed && over) {
				result = downBody;
			} else if (over) {
				result = overBody;
			} else {
				result = upBody;
			}
			// When pressed is set but the mouse has moved off, over is false, so the up body
			// shows. Any null choice, such as a missing over or disabled body, becomes upBody.
			return result != null ? result : upBody;
		}
	}

	protected void ReplaceBody(ref Body slot, Body value) {
		// Returning on the same body keeps it from being destroyed below. An old body already
		// moved to another parent is left alone.
		if (value == slot) return;
		if (slot != null && slot.transform.parent == transform) {
			FlatFramework.Utils.ControlledDestroy(slot.gameObject);
		}
		slot = value;
		if (value != null) {
			value.ControlledSetParentTransform(this);
			// The new body is hidden here, and the UpdateBodies call just after activates it only
			// if it is the current body.
			value.Active = false;
		}
		UpdateBodies();
	}

	private static void Show(Body body, Body current) {
		if (body != null) body.Active = body == current;
	}

	// every body the widget may show
	protected virtual Body[] Bodies {
		get { return new[] { upBody, overBody, downBody, disabledBody }; }
	}

	protected void UpdateBodies() {
		Body current = CurrentBody;
		foreach (Body body in Bodies) {
			Show(body, current);
		}
		if (current != null) {
			Image.Fit(current, Size, false);
			ZOrderer.Set(0, current.ZOrderer);
		} else {
			ZOrderer.Set(0, null);
		}
	}

	public override bool HitLocal(Vector2 v) {
		if (alphaHitTest) {
			Body current = CurrentBody;
			return current != null && current.gameObject.active && current.HitParent(v);
		}
		return base.HitLocal(v);
	}

	/// <summary>
	/// Over is tracked even while disabled, so enabling the button under the mouse shows the over
	/// body at once. Only the base notification is held back.
	/// </summary>
	public override void MouseEnter(Vector2 localPosition) {
		over = true;
		UpdateBodies();
		if (isEnabled) base.MouseEnter(localPosition);
	}

	public override void MouseLeave(Vector2 localPosition) {
		over = false;
		UpdateBodies();
		base.MouseLeave(localPosition);
	}

	public override void MouseDown(Vector2 localPosition, MouseButton mouseButton) {
		if (!isEnabled) return;
		pressed = true;
		UpdateBodies();
		base.MouseDown(localPosition, mouseButton);
	}

	public override void MouseUp(Vector2 localPosition, MouseButton mouseButton) {
		pressed = false;
		UpdateBodies();
		if (isEnabled) base.MouseUp(localPosition, mouseButton);
	}

	public override void CustomUpdate() {
		base.CustomUpdate();
		UpdateBodies();
		if (label != null) label.Size = Size;
	}
}

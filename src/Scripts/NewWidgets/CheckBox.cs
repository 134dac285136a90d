using UnityEngine;
using FlatFramework;

/// <summary>
/// Widget that a left click toggles between checked and unchecked. It shows one body, fitted into its
/// Size, for its value and state: up, over (hovered) or down (pressed while hovered); a missing one falls
/// back to the up body.
/// </summary>
public class CheckBox : Widget {
	[SerializeField]
	private Body checkedUpBody;
	[SerializeField]
	private Body checkedOverBody;
	[SerializeField]
	private Body checkedDownBody;
	[SerializeField]
	private Body uncheckedUpBody;
	[SerializeField]
	private Body uncheckedOverBody;
	[SerializeField]
	private Body uncheckedDownBody;
	[SerializeField]
	private bool isChecked;

	private bool over;
	private bool pressed;

	public bool Checked {
		get {
			return isChecked;
		}
		set {
			isChecked = value;
			UpdateBodies();
		}
	}

	public Body CheckedUpBody {
		get { return checkedUpBody; }
		set { ReplaceBody(ref checkedUpBody, value); }
	}

	public Body CheckedOverBody {
		get { return checkedOverBody; }
		set { ReplaceBody(ref checkedOverBody, value); }
	}

	public Body CheckedDownBody {
		get { return checkedDownBody; }
		set { ReplaceBody(ref checkedDownBody, value); }
	}

	public Body UncheckedUpBody {
		get { return uncheckedUpBody; }
		set { ReplaceBody(ref uncheckedUpBody, value); }
	}

	public Body UncheckedOverBody {
		get { return uncheckedOverBody; }
		set { ReplaceBody(ref uncheckedOverBody, value); }
	}

	public Body UncheckedDownBody {
		get { return uncheckedDownBody; }
		set { ReplaceBody(ref uncheckedDownBody, value); }
	}

	// z order slot 0 is the shown body's
	public override int ZOrdererChildrenLowBound {
		get { return 1; }
	}

	private Body CurrentBody {
		get {
			Body up = isChecked ? checkedUpBody : uncheckedUpBody;
			Body result;
			if (pressed && over) {
				result = isChecked ? checkedDownBody : uncheckedDownBody;
			} else if (over) {
				result = isChecked ? checkedOverBody : uncheckedOverBody;
			} else {
				result = up;
			}
			return result != null ? result : up;
		}
	}

	private void ReplaceBody(ref Body slot, Body value) {
		if (value == slot) return;
		if (slot != null && slot.transform.parent == transform) {
			FlatFramework.Utils.ControlledDestroy(slot.gameObject);
		}
		slot = value;
		if (value != null) {
			value.ControlledSetParentTransform(this);
			value.Active = false;
		}
		UpdateBodies();
	}

	private static void Show(Body body, Body current) {
		if (body != null) body.Active = body == current;
	}

	private void UpdateBodies() {
		Body current = CurrentBody;
		Show(checkedUpBody, current);
		Show(checkedOverBody, current);
		Show(checkedDownBody, current);
		Show(uncheckedUpBody, current);
		Show(uncheckedOverBody, current);
		Show(uncheckedDownBody, current);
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

	public override void MouseEnter(Vector2 localPosition) {
		over = true;
		UpdateBodies();
		base.MouseEnter(localPosition);
	}

	public override void MouseLeave(Vector2 localPosition) {
		over = false;
		UpdateBodies();
		base.MouseLeave(localPosition);
	}

	public override void MouseDown(Vector2 localPosition, MouseButton mouseButton) {
		if (mouseButton == MouseButton.Left) {
			isChecked = !isChecked;
			pressed = true;
		}
		UpdateBodies();
		base.MouseDown(localPosition, mouseButton);
	}

	public override void MouseUp(Vector2 localPosition, MouseButton mouseButton) {
		if (mouseButton == MouseButton.Left) pressed = false;
		UpdateBodies();
		base.MouseUp(localPosition, mouseButton);
	}

	public override void CustomUpdate() {
		base.CustomUpdate();
		UpdateBodies();
	}
}

using UnityEngine;
using FlatFramework;

/// <summary>
/// Button that a left click toggles between checked and unchecked. It shows one body, fitted into its
/// Size, for its value and state: up, over (hovered) or down (pressed while hovered); a missing one falls
/// back to the up body.
/// </summary>
public class CheckBox : Button {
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

	protected override Body[] Bodies {
		get { return new[] { checkedUpBody, checkedOverBody, checkedDownBody, uncheckedUpBody, uncheckedOverBody, uncheckedDownBody }; }
	}

	protected override Body CurrentBody {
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

	public override void MouseDown(Vector2 localPosition, MouseButton mouseButton) {
		if (mouseButton == MouseButton.Left) isChecked = !isChecked;
		base.MouseDown(localPosition, mouseButton);
	}
}

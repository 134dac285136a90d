using UnityEngine;
using FlatFramework;

/// <summary>
/// Widget showing a progress from 0 to 100 through its body: an animation held at the time that is
/// that share of its length. With AllowMouseScroll the mouse wheel over the bar moves it by 5.
/// </summary>
public class ProgressBar : Widget {
	public delegate void ProgressChangeCallback();

	private const float scrollStep = 5f;

	[SerializeField]
	private Body body;
	[SerializeField]
	private float progress;

	public bool AllowMouseScroll;

	/// <summary>
	/// Called when Progress changes.
	/// </summary>
	public ProgressChangeCallback OnProgressChange;

	public float Progress {
		get {
			return progress;
		}
		set {
			value = Mathf.Clamp(value, 0f, 100f);
			if (value == progress) return;
			progress = value;
			ShowProgress();
			if (OnProgressChange != null) OnProgressChange();
		}
	}

	/// <summary>
	/// The bar: a FlatAnimation from empty (time 0) to full (its length).
	/// </summary>
	public Body Body {
		get {
			return body;
		}
		set {
			if (value == body) return;
			if (body != null && body.transform.parent == transform) {
				FlatFramework.Utils.ControlledDestroy(body.gameObject);
			}
			body = value;
			if (body != null) {
				body.ControlledSetParentTransform(this);
				ZOrderer.Set(0, body.ZOrderer);
				ShowProgress();
			} else {
				ZOrderer.Set(0, null);
			}
		}
	}

	// z order slot 0 is the bar's
	public override int ZOrdererChildrenLowBound {
		get { return 1; }
	}

	private void ShowProgress() {
		FlatAnimation bar = body as FlatAnimation;
		if (bar == null) return;
		if (bar.animation.isPlaying) bar.animation.Stop();
		// a stopped clip is sampled only while its state is enabled
		AnimationState state = bar.animation[bar.animation.clip.name];
		state.enabled = true;
		bar.Rewind(progress / 100f * bar.Length);
		state.enabled = false;
	}

	public override void MouseUpdate(Vector2 mouseLocalPosition, IImmutableSet<Widget> mouseCapture) {
		base.MouseUpdate(mouseLocalPosition, mouseCapture);
		if (!AllowMouseScroll || State != WidgetState.Normal || !mouseCapture.Contains(this)) return;
		float wheel = Input.GetAxis("Mouse ScrollWheel");
		if (wheel > 0f) {
			Progress += scrollStep;
		} else if (wheel < 0f) {
			Progress -= scrollStep;
		}
	}

	public override void Start() {
		base.Start();
		ShowProgress();
	}

	public override void CustomUpdate() {
		base.CustomUpdate();
		FlatAnimation bar = body as FlatAnimation;
		// the bar's clip may start on its own: hold it at the progress
		if (bar != null && bar.animation.isPlaying) ShowProgress();
	}
}

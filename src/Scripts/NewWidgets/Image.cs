using UnityEngine;
using FlatFramework;

/// <summary>
/// Widget showing a body (a sprite, an animation or a video) fitted into its Size: stretched, or, with
/// SaveProportions, scaled evenly and centred. With no Size the body keeps its own size.
/// </summary>
public class Image : Widget {
	[SerializeField]
	private Body body;
	[SerializeField]
	private bool saveProportions;

	/// <summary>
	/// The body shown. A body replaced while still a child of this image is destroyed with it; a body
	/// moved elsewhere before is left alone.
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
				FitBody();
			} else {
				ZOrderer.Set(0, null);
			}
		}
	}

	public bool SaveProportions {
		get {
			return saveProportions;
		}
		set {
			saveProportions = value;
			FitBody();
		}
	}

	// z order slot 0 is the body's
	public override int ZOrdererChildrenLowBound {
		get { return 1; }
	}

	private void FitBody() {
		Fit(body, Size, saveProportions);
	}

	/// <summary>
	/// Places body so that its bounds fill a widget of the given size from the widget's origin: stretched,
	/// or scaled evenly and centred when saveProportions; at its own size from the origin if either size is 0.
	/// </summary>
	public static void Fit(Body body, Vector2 size, bool saveProportions) {
		if (body == null) return;
		FlatBounds bounds = body.LocalBoundsStatic;
		Vector2 bodySize = bounds.Size;
		Vector2 bodyScale = Vector2.one;
		Vector2 offset = Vector2.zero;
		if (bodySize.x > 0f && bodySize.y > 0f && size.x > 0f && size.y > 0f) {
			if (saveProportions) {
				bodyScale = FlatMath.GetProportionalScale(bodySize, size);
			} else {
				bodyScale = new Vector2(size.x / bodySize.x, size.y / bodySize.y);
			}
			offset = 0.5f * (size - Vector2.Scale(bodyScale, bodySize));
		}
		// the body's bounds start at offset; its position is where its pivot goes
		Vector2 pivotOffset = Vector2.Scale(bodyScale, Vector2.Scale(body.pivot, bodySize) - bounds.Min);
		body.scale = bodyScale;
		body.position = new Vector3(offset.x + pivotOffset.x, offset.y + pivotOffset.y, body.position.z);
		body.UpdateTransform();
	}

	public override bool HitLocal(Vector2 v) {
		if (alphaHitTest) {
			return body != null && body.gameObject.active && body.HitParent(v);
		}
		return base.HitLocal(v);
	}

	public override void CustomUpdate() {
		base.CustomUpdate();
		FitBody();
	}
}

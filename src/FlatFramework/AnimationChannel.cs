using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A channel of the given animations.  Each channel can only apply to one type of component,
/// because we don't have a better way of knowing what type the value should be cast to.
/// </summary>
[ExecuteInEditMode]
public abstract class AnimationChannel : CustomMonoBehaviour
{
	[HideInInspector, SerializeField]
	private List<NamedCurve> animationCurvesStorage = null;
	/// <summary>
	/// This is a lookup built lazily from animationCurvesStorage, and the list is what gets
	/// serialized.
	/// </summary>
	private Dictionary<string, AnimationCurve> animationCurves = null;
	private bool isUpdatingCurves = false;
	// When updating `isUpdatingCurves` is true, we keep a record of where in
	// `animationCurves` changes have been applied and should eventually be
	// notified.
	// When `isUpdatingCurves` is false, this is the empty set and unused:
	private Dictionary<string, AnimationCurve> dirtyCurves = null;

	public CurveChangedCallback CurveChanged;
	public delegate void CurveChangedCallback(AnimationChannel channel, string paramName, AnimationCurve curve);

	protected AnimationChannel() : base()
	{
	}

	protected FlatAnimation FlatAnimation
	{
		get
		{
			// This requires a parent transform whose GameObject holds the FlatAnimation.
			return this.transform.parent.gameObject.GetComponent<FlatAnimation>();
		}
	}

	//These properties are needed to lazy-init fields:
	private List<NamedCurve> AnimationCurvesStorage
	{
		get
		{
			if (this.animationCurvesStorage == null) this.animationCurvesStorage = new List<NamedCurve>();
			return this.animationCurvesStorage;
		}
	}
	public Dictionary<string, AnimationCurve> AnimationCurves
	{
		get
		{
			if (this.animationCurves == null) {
				this.animationCurves = new Dictionary<string, AnimationCurve>();
				// When a name appears twice in the list, the later entry wins.
				foreach (var entry in AnimationCurvesStorage) {
					this.animationCurves[entry.Name] = entry.Curve;
				}
			}
			return this.animationCurves;
		}
	}
	private Dictionary<string, AnimationCurve> DirtyCurves
	{
		get
		{
			if (this.dirtyCurves == null) this.dirtyCurves = new Dictionary<string, AnimationCurve>();
			return this.dirtyCurves;
		}
	}

	[Serializable]
	private class NamedCurve
	{
		[SerializeField, HideInInspector]
		private string name;
		[SerializeField, HideInInspector]
		private AnimationCurve curve;

		public NamedCurve(string name, AnimationCurve curve)
		{
			this.Name = name;
			this.Curve = curve;
		}

		public string Name
		{
			get { return name; }
			private set { name = value; }
		}

		public AnimationCurve Curve
		{
			get { return curve; }
			private set { curve = value; }
		}
	}

	public struct CurveParams
	{
		public string parameterName;
		public Type componentType;

		public CurveParams(string parameterName, Type componentType)
		{
			this.parameterName = parameterName;
			this.componentType = componentType;
		}
	}

	/// <summary>
	/// Is called when a curve is updated, which occurs sparingly at various points in the
	/// animation process.  The curve name is also tracked through this callback.
	/// </summary>
	private void DoCurveChanged(
		AnimationChannel channel,
		string paramName,
		AnimationCurve curve
	)
	{
		if (this.CurveChanged != null) {
			CurveChanged(channel, paramName, curve);
		}
	}

	protected void SetKeyframeValue(string curveName, float time, float value, bool replaceIfExists)
	{
		if (!this.AnimationCurves.ContainsKey(curveName)) {
			this.AddCurve(curveName, new AnimationCurve());
		}
		var curve = this.AnimationCurves[curveName];
		for (int i = 0; i < curve.length; i++) {
			// Only an exactly equal time counts as an existing key.
			if (curve[i].time.Equals(time)) {
				// This keeps the existing key and sends no change notification.
				if (!replaceIfExists) return;

				curve.RemoveKey(i);
				break;
			}
		}
		curve.AddKey(time, value);
		// Between BeginCurvesUpdate and EndCurvesUpdate, notifications are deferred, so repeated
		// edits to one curve notify only once.
		if (this.isUpdatingCurves) {
			this.DirtyCurves[curveName] = curve;
		} else {
			DoCurveChanged(this, curveName, curve);
		}
	}

	// Used when adding multiple curves at once, but also occurs when applying a child animation
	// that has no curve changes itself.
	public void BeginCurvesUpdate()
	{
		this.isUpdatingCurves = true;
	}

	public void EndCurvesUpdate()
	{
		// A call to End without a matching Begin does nothing.
		if (!this.isUpdatingCurves) return;

		// The flag is cleared before notifying, so a handler that edits curves notifies at once
		// instead of changing DirtyCurves while it is being enumerated.
		this.isUpdatingCurves = false;
		foreach (var entry in this.DirtyCurves) {
			this.DoCurveChanged(this, entry.Key, entry.Value);
		}
		this.DirtyCurves.Clear();
	}

	public virtual CurveParams GetCurveParams(string paramName)
	{
		// By default the component type is the channel's own type.
		return new CurveParams(paramName, this.GetType());
	}

	public void AddCurve(string paramName, AnimationCurve curve)
	{
		// A name that already exists gets a second list entry. The dictionary keeps the newest
		// curve, the same one a rebuild picks. No CurveChanged is fired.
		this.AnimationCurvesStorage.Add(new NamedCurve(paramName, curve));
		this.AnimationCurves[paramName] = curve;
	}
}

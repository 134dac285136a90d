/*
 * Holds FlatAnimation objects as child transforms and registers each one's ZOrderer under its own
 * ZOrderer. Each CustomUpdate unregisters and destroys any child animation that is no longer
 * playing.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationsContainer : CustomMonoBehaviour, IZWritable
{
	public AnimationsContainer() : base()
	{
	}

	public ZOrderer ZOrderer { get { return GetComponent<ZOrderer>() ?? gameObject.AddComponent<ZOrderer>(); } }

	public float? GetForcedZ() { return null; }

	public bool SetZ(float value)
	{
		// On an inactive object the z write is skipped and false is returned.
		if (!this.gameObject.active) return false;

		Vector3 p = transform.localPosition;
		p.z = value;
	
		transform.localPosition = p;
		return true;
	}

	public void Add(FlatAnimation animation)
	{
		this.ZOrderer.AddStartingAt(0, animation.ZOrderer);
		FlatFramework.Utils.ControlledSetParentTransform(animation, this);
	}

	public override void CustomUpdate()
	{
		base.CustomUpdate();
		
		// Children are collected first and destroyed after the scan, so the child indices stay
		// stable while the loop reads them.
		var toDestroy = new List<GameObject>();
		for (int i = 0; i < transform.childCount; i++)
		{
			var goChild = transform.GetChild(i).gameObject;
			var child = goChild.GetComponent<FlatAnimation>();
			if (child == null || child.IsPlaying) continue;
			this.ZOrderer.Remove(child.ZOrderer);
			toDestroy.Add(goChild);
		}
		foreach (var go in toDestroy)
		{
			FlatFramework.Utils.ControlledDestroy(go);
		}
	}
}

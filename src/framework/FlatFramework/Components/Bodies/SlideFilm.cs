/*
 * Shows one child body at a time out of a list, picked each CustomUpdate by flooring
 * animatedBodyIndex, and keeps every other child inactive. ReplaceBody and AddBody parent a body
 * under this one, prefix its name with its slot and subscribe to its Destroyed event, so a
 * destroyed child leaves a null slot. Bounds and hit tests pass through to the current body, and
 * slot 0 of the z orderer always carries that body's ZOrderer.
 */
using System;
using System.Collections.Generic;
using FlatFramework;
using UnityEngine;

public class SlideFilm : Body {
	public float animatedBodyIndex;

	public bool looped;
	
	public List<Body> bodies = new List<Body>();
	
	int bodyIndex;
	
	public override int ZOrdererChildrenLowBound {
		get {
			return 1; // there will be z order link for bodies[bodyIndex].ZOrderer at 0 index
		}
	}
	
	/// <summary>
	/// Nulls the slot instead of removing it, so the indices of later bodies stay stable.
	/// </summary>
	void BodyDestroyed (Body sender) {
		for (int i=0; i<bodies.Count; i++) {
			if (bodies[i] == sender) bodies[i] = null;
		}
	}
	
	/// <summary>
	/// Multiplies the existing speed rather than setting it, so calling this twice with 2 leaves
	/// four times the original speed.
	/// </summary>
	public void SetBodiesSpeed (float parentSpeed) {
		foreach (var body in bodies) {
			if (body is FlatAnimation) (body as FlatAnimation).speed = (body as FlatAnimation).speed*parentSpeed;
		}
	}
	
	public Body GetBody () {
		if (bodyIndex < 0 || bodyIndex >= bodies.Count) return null;
		return bodies[bodyIndex];
	}
	
	public int AddBody (Body body) {
		ReplaceBody(bodies.Count, body);
		return bodies.Count-1;
	}
	
	/// <summary>
	/// An index above Count is ignored and an index equal to Count appends. Reparenting runs before
	/// the check that the slot already holds this body. For example, index 3 turns the name "Clip"
	/// into "03 Clip".
	/// </summary>
	public void ReplaceBody (int index, Body body, bool destroyOld) {
		if (index > bodies.Count) return;
		FlatFramework.Utils.ControlledSetParentTransform(body, this);
		if (index < bodies.Count && bodies[index] == body) return;
		GameObject bodyGO = body.gameObject;
		bodyGO.layer = gameObject.layer;
		body.Active = false;
		bodyGO.name = string.Format("{0:00} {1}", index, bodyGO.name);
		if (index != bodies.Count) {
			Body oldBody = bodies[index];
			bodies[index] = body;
			if (oldBody != null) {
				oldBody.Destroyed -= BodyDestroyed;
				ZOrderer.Remove(oldBody.ZOrderer);
				if (oldBody.transform.parent == transform) {
					// The old body is destroyed only when destroyOld is set and it is still
					// parented here.
					if (destroyOld) FlatFramework.Utils.ControlledDestroy(oldBody.gameObject);
				}
			}
		} else {
			bodies.Add(body);
		}
		body.Destroyed += BodyDestroyed;
		AddChild(body);
	}
	
	public void ReplaceBody (int index, Body body) {
		ReplaceBody(index, body, true);
	}
	
	protected override FlatBounds GetLocalBoundsStatic () {
		Body body = GetBody();
		FlatBounds bounds = new FlatBounds();
		if (body != null) bounds = body.ParentBoundsStatic;
		return bounds;
	}
	
	public override bool HitLocal (Vector2 v) {
		Body body = GetBody();
		if (body == null) return false;
		return body.HitParent(v);
	}
	
	public override void Start () {
		base.Start();
		foreach (Body body in bodies) {
			if (body != null) body.Active = false;
		}
		CustomUpdate();
	}
	
	public override void CustomUpdate () {
		// For example, 2.7 selects bodies[2]; a negative or too-large value selects no body.
		bodyIndex = Mathf.FloorToInt(animatedBodyIndex);
		base.CustomUpdate();
		Body body = GetBody();
		foreach (Body b in bodies) {
			if (b == null) continue;
			bool isBody = (b == body);
			// Moves the shown body so its bounds minimum sits at the local origin.
			if (isBody) b.position = -b.LocalBoundsStatic.Min; // if any offset – set it to zero!
			// Bodies already in the right state are skipped, so playback restarts only when the
			// shown body changes.
			if (b.gameObject.active == isBody) continue;
			b.Active = isBody;
			if (isBody) {
				if (b is VideoClip) {
					VideoClip vc = (VideoClip)b;
					vc.clip.loop = looped;
					vc.Play();
				} else if (b is FlatAnimation) {
					(b as FlatAnimation).Rewind(0);
					(b as FlatAnimation).animation.Play();
				}
				b.CustomUpdate();
			}
		}
		if (body != null) {
			// Slot 0 is reserved by ZOrdererChildrenLowBound for the shown body.
			ZOrderer.Set(0, body.ZOrderer);
		} else {
			ZOrderer.Set(0, null);
		}
	}
	
	public override void OnDestroy () {
		base.OnDestroy();
		foreach (Body body in bodies) {
			if (body != null) body.Destroyed -= BodyDestroyed;
		}
	}
}

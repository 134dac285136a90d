/*
 * Named animations are created from the location's url table, parented and z-ordered under this
 * view, and recorded in the location's ActiveAnimations. Anonymous ones are parented the same way
 * but are tracked only here. Setting Location resumes each recorded animation at its saved time,
 * with its entity channels given back their saved first-frame states. CustomUpdate copies each
 * playing named animation's clip time into the model. When an animation stops, it drives the
 * entity channels to their last frame, drops the record and destroys the object.
 */
using System.Collections.Generic;
using UnityEngine;
using HOGFramework.model;
using HOGFramework.model.location;

// Plays a location's animations (Location.Animations: id -> url) inside its LocationVC. The animations
// that play are kept in the model's Location.ActiveAnimations (time and the entities' first-frame states),
// so that one left running is resumed when the location is shown again.
public class ActiveAnimationsVC : CustomMonoBehaviour, IZWritable
{
	private Location location;

	/// <summary>
	/// Maps each id to its live animation. An entry can compare equal to null once its object has
	/// been destroyed, and CustomUpdate prunes such entries.
	/// </summary>
	private readonly Dictionary<string, FlatAnimation> animations = new Dictionary<string, FlatAnimation>();
	/// <summary>
	/// These have no id and no record in the model, so they are never resumed.
	/// </summary>
	private readonly List<FlatAnimation> anonymousAnimations = new List<FlatAnimation>();

	public ActiveAnimationsVC() : base()
	{
	}

	public Location Location
	{
		get { return location; }
		set
		{
			if (HOGFramework.Utils.SetReadOnly(ref location, value))
				ResumeAnimations();
		}
	}

	public ZOrderer ZOrderer { get { return GetComponent<ZOrderer>() ?? gameObject.AddComponent<ZOrderer>(); } }

	public float? GetForcedZ() { return null; }

	public bool SetZ(float value)
	{
		// An inactive object keeps its z and reports false.
		if (!this.gameObject.active) return false;

		Vector3 p = transform.localPosition;
		p.z = value;

		transform.localPosition = p;
		return true;
	}

	public FlatAnimation this[string id]
	{
		get
		{
			FlatAnimation animation;
			if (animations.TryGetValue(id, out animation) && animation != null)
				return animation;
			return null;
		}
	}

	private FlatAnimation CreateAnimation(string id)
	{
		// The new animation goes first in this view's z-order and replaces any entry with the same
		// id, which is why PlayAnimation stops that id before creating it.
		var animation = Body.GetByUrl(Location.Animations[id]).GetComponent<FlatAnimation>();
		animation.gameObject.name = id;
		this.ZOrderer.AddStartingAt(0, animation.ZOrderer);
		FlatFramework.Utils.ControlledSetParentTransform(animation, this);
		animations[id] = animation;
		return animation;
	}

	private static void Play(FlatAnimation animation, float time)
	{
		// A positive time rewinds a resumed animation to where it was; time 0 starts from the
		// beginning.
		animation.animation.Play();
		if (time > 0)
			animation.Rewind(time);
		// takes the playing state at once, so that a state asking IsPlaying in this frame sees it
		animation.CustomUpdate();
	}

	public FlatAnimation PlayAnimation(string id)
	{
		// Stopping first destroys any copy already running under this id and drops its record, so
		// a replay starts fresh with one object and one record.
		StopAnimation(id);

		var animation = CreateAnimation(id);

		// the entity channels take their first frame from the entities as they are now
		var firstFrameStates = new Dictionary<string, AnimatedEntityState>();
		foreach (var channel in animation.Channels)
		{
			var entityChannel = channel as EntityAnimationChannel;
			if (entityChannel == null || entityChannel.Entity == null || !entityChannel.FirstFrameState.HasValue)
				continue;
			firstFrameStates[entityChannel.entityID] = entityChannel.FirstFrameState.Value;
		}
		// The record starts at time 0. It is keyed by entity ID and skips channels with no entity
		// or no first-frame state.
		Location.ActiveAnimations.Add(id, firstFrameStates, 0);

		Play(animation, 0);
		return animation;
	}

	public void PlayAnimation(FlatAnimation animation)
	{
		this.ZOrderer.AddStartingAt(0, animation.ZOrderer);
		FlatFramework.Utils.ControlledSetParentTransform(animation, this);
		anonymousAnimations.Add(animation);
		Play(animation, 0);
	}

	public void StopAnimation(string id)
	{
		FlatAnimation animation;
		if (animations.TryGetValue(id, out animation))
		{
			animations.Remove(id);
			if (animation != null)
			{
				animation.animation.Stop();
				Remove(animation);
			}
		}
		// The model record is removed even when no live object existed for the id.
		Location.ActiveAnimations.Remove(id);
	}

	private void Remove(FlatAnimation animation)
	{
		this.ZOrderer.Remove(animation.ZOrderer);
		FlatFramework.Utils.ControlledDestroy(animation.gameObject);
	}

	// Puts the entities in the animation's last frame before it goes.
	private static void Finish(FlatAnimation animation)
	{
		foreach (var channel in animation.Channels)
			if (channel is EntityAnimationChannel)
				channel.CustomUpdate();
	}

	private void ResumeAnimations()
	{
		// The keys are copied to a list because records are removed inside the loop.
		foreach (var id in new List<string>(Location.ActiveAnimations.animations.Keys))
		{
			ActiveAnimation activeAnimation = Location.ActiveAnimations.animations[id];
			// An id that is no longer in the location's animation table is dropped instead of
			// being created.
			if (!Location.Animations.ContainsKey(id))
			{
				Location.ActiveAnimations.Remove(id);
				continue;
			}

			var animation = CreateAnimation(id);
			foreach (var channel in animation.Channels)
			{
				var entityChannel = channel as EntityAnimationChannel;
				// The entity channels get back the states captured when the animation first
				// started, not the states the entities are in now.
				if (entityChannel != null && activeAnimation.FirstFrameStates.ContainsKey(entityChannel.entityID))
					entityChannel.FirstFrameState = activeAnimation.FirstFrameStates[entityChannel.entityID];
			}
			Play(animation, activeAnimation.Time);
		}
	}

	public override void CustomUpdate()
	{
		base.CustomUpdate();

		// The keys are copied because entries are removed while looping.
		foreach (var id in new List<string>(animations.Keys))
		{
			var animation = animations[id];
			// An object destroyed elsewhere is dropped along with its record, without Finish.
			if (animation == null)
			{
				animations.Remove(id);
				Location.ActiveAnimations.Remove(id);
				continue;
			}
			if (animation.IsPlaying)
			{
				// The saved time is what ResumeAnimations rewinds to. The guard skips ids that
				// have no record.
				if (Location.ActiveAnimations.animations.ContainsKey(id))
					Location.ActiveAnimations.animations[id].Time = animation.animation[animation.animation.clip.name].time;
				continue;
			}
			// A stopped animation applies its last frame to the entities before its record and its
			// object go.
			Finish(animation);
			animations.Remove(id);
			Location.ActiveAnimations.Remove(id);
			Remove(animation);
		}

		// The index only advances when an item is kept, because RemoveAt shifts the next item into
		// position i.
		for (int i = 0; i < anonymousAnimations.Count; )
		{
			var animation = anonymousAnimations[i];
			if (animation != null && animation.IsPlaying)
			{
				i++;
				continue;
			}
			anonymousAnimations.RemoveAt(i);
			if (animation != null)
			{
				Finish(animation);
				Remove(animation);
			}
		}
	}
}

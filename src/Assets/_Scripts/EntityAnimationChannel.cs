/*
 * Binds an animation channel to one entity of the player's topmost location. It turns the entity's
 * location appearance into keyframe curves and writes the animated values back to that appearance
 * on every update. The Entity getter finds the entity lazily by entityID. On the first successful
 * lookup it fills the public fields, either from FirstFrameState or from the live appearance, and
 * then writes time-0 keyframes that never overwrite existing ones. The Set* methods split vectors
 * and colours into one curve per component, such as "position.x" or "color.a". CustomUpdate
 * converts the fields with Body.TSRPToTSR and stores the result in the appearance.
 */
using HOGFramework.model;
using LitJson;
using UnityEngine;

public class EntityAnimationChannel : AnimationChannel
{
	/// <summary>
	/// Key into the topmost location's Entities. It is serialized but hidden in the inspector.
	/// </summary>
	[SerializeField, HideInInspector]
	public string entityID;

	/// <summary>
	/// When this has a value, the Entity getter fills the fields from it instead of the live
	/// appearance. The getter also fills it after reading the appearance, so later lookups start
	/// from the same state.
	/// </summary>
	public HOGFramework.model.location.AnimatedEntityState? FirstFrameState;

	/// <summary>
	/// Stays null until a lookup succeeds, so the Entity getter repeats the lookup on every access
	/// until then.
	/// </summary>
	private HOGFramework.model.Entity entity;

	public bool appearenceEnabled = true;
	public Vector2 position = Vector2.zero;
	public Vector2 size = Vector2.one;
	/// <summary>
	/// Centre pivot by default. It is not read from the appearance or from FirstFrameState; it is
	/// only keyed at time 0 and passed to TSRPToTSR.
	/// </summary>
	public Vector2 pivot = new Vector2(.5f, .5f);
	public float rotation;
	public Color color = Color.white;
	public bool performanceEnabled;

	public HOGFramework.model.Entity Entity
	{
		get
		{
			if (entity == null)
			{
				Location topmostLoc = Player.currentPlayer.TopmostLocation;
				entity = topmostLoc.Entities[entityID];

				// Saved state takes priority over the live appearance and skips the pivot offset
				// below, because the saved position already includes it.
				if (FirstFrameState.HasValue)
				{
					HOGFramework.model.location.AnimatedEntityState state = FirstFrameState.Value;
					appearenceEnabled = state.appearenceEnabled;
					position = state.position;
					size = state.size;
					rotation = state.rotation;
					color = state.color;
					performanceEnabled = state.performanceEnabled;
				}
				else if (entity != null && Entity.LocationAppearence != null)
				{
					appearenceEnabled = entity.LocationAppearence.Enabled;
					position = entity.LocationAppearence.Bounds.Min;
					size = Entity.LocationAppearence.Bounds.Size;
					// Bounds.Min is a corner, so an axis with no curve gets moved by size times
					// pivot. Example: Min.x 100, size.x 40, pivot.x 0.5 gives position.x 120. An
					// axis that already has a curve keeps the raw corner value.
					if (!AnimationCurves.ContainsKey("position.x"))
						position.x += (size.x * pivot.x);
					if (!AnimationCurves.ContainsKey("position.y"))
						position.y += (size.y * pivot.y);
					rotation = Entity.LocationAppearence.Rotation;
					color = Entity.LocationAppearence.Color;
					if (Entity.LocationAppearence.Performance != null)
						performanceEnabled = Entity.LocationAppearence.Performance.Enabled;
					// Recorded so that a later lookup reuses these exact starting values.
					FirstFrameState = new HOGFramework.model.location.AnimatedEntityState
					{
						appearenceEnabled = appearenceEnabled, position = position, size = size,
						rotation = rotation, color = color, performanceEnabled = performanceEnabled,
					};
				}
				else
					return entity;

				// we just set local fields, we don't want to override keyframes if they exist, so use replaceIfExists = false
				SetAppearenceEnabled(0, appearenceEnabled, false);
				SetPosition(0, position, false);
				SetSize(0, size, false);
				SetPivot(0, pivot, false);
				SetRotation(0, rotation, false);
				SetColor(0, color, false);
				SetPerformanceEnabled(0, performanceEnabled, false);
			}
			return entity;
		}
	}

	public void SetPosition(float time, Vector2 value, bool replaceIfExists)
	{
		SetKeyframeValue("position.x", time, value.x, replaceIfExists);
		SetKeyframeValue("position.y", time, value.y, replaceIfExists);
	}

	public void SetSize(float time, Vector2 value, bool replaceIfExists)
	{
		SetKeyframeValue("size.x", time, value.x, replaceIfExists);
		SetKeyframeValue("size.y", time, value.y, replaceIfExists);
	}

	public void SetPivot(float time, Vector2 value, bool replaceIfExists)
	{
		SetKeyframeValue("pivot.x", time, value.x, replaceIfExists);
		SetKeyframeValue("pivot.y", time, value.y, replaceIfExists);
	}

	public void SetRotation(float time, float value, bool replaceIfExists)
	{
		SetKeyframeValue("rotation", time, value, replaceIfExists);
	}

	public void SetColor(float time, Color value, bool replaceIfExists)
	{
		SetKeyframeValue("color.r", time, value.r, replaceIfExists);
		SetKeyframeValue("color.g", time, value.g, replaceIfExists);
		SetKeyframeValue("color.b", time, value.b, replaceIfExists);
		SetKeyframeValue("color.a", time, value.a, replaceIfExists);
	}

	/// <summary>
	/// True is stored as 1.5 and false as 0, while SetPerformanceEnabled below stores 1 for true.
	/// </summary>
	public void SetAppearenceEnabled(float time, bool value, bool replaceIfExists)
	{
		SetKeyframeValue("appearenceEnabled", time, value ? 1.5f : 0, replaceIfExists);
	}

	public void SetPerformanceEnabled(float time, bool value, bool replaceIfExists)
	{
		SetKeyframeValue("performanceEnabled", time, value ? 1 : 0, replaceIfExists);
	}

	public override void CustomUpdate()
	{
		base.CustomUpdate();

		// Reading Entity here can trigger the lazy lookup. Without a location appearance, nothing
		// is written.
		if (Entity.LocationAppearence == null)
		{
			return;
		}

		Vector2 translation;
		Vector2 newPivot;
		float newRotation;
		// Turns the pivot-based position, size and rotation into a translation and rotation. The
		// translation becomes the bounds origin written below, and the size is kept as the bounds
		// size.
		Body.TSRPToTSR(position, Vector2.one, rotation, pivot, size, out translation, out newPivot, out newRotation);

		Entity.LocationAppearence.Enabled = appearenceEnabled;
		Entity.LocationAppearence.Bounds = FlatFramework.FlatBounds.OriginSize(translation, size);
		Entity.LocationAppearence.Rotation = newRotation;
		Entity.LocationAppearence.Color = color;
		if (Entity.LocationAppearence.Performance != null)
		{
			Entity.LocationAppearence.Performance.Enabled = performanceEnabled;
		}
	}
}

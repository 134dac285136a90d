/*
 * Shows one entity by attaching a single appearance component that matches its Disposition:
 * location, inventory or cursor. Assigning Entity subscribes to its three appearance-change
 * events. Any of those events, or a different Disposition, marks the view dirty and calls Tweak.
 * Tweak destroys the current appearance component and adds a new one. BeginUpdate and EndUpdate
 * hold Tweak back so that several changes cause a single rebuild. Z values are written into the
 * transform's local position.
 */
using System;
using FlatFramework;
using HOGFramework.model;
using UnityEngine;

public class EntityVC : CustomMonoBehaviour, IZWritable
{
	private bool dirty;
	private bool compositeUpdate;

	private HOGFramework.model.Entity entity;
	private EntityDisposition disposition;

	private Component appearenceVC;

	public HOGFramework.model.Entity Entity
	{
		get
		{
			return entity;
		}
		set
		{
			if (HOGFramework.Utils.SetReadOnly(ref entity, value))
			{
				entity.LocationAppearenceChanged += AppearenceChangedHandler;
				entity.InventoryAppearenceChanged += AppearenceChangedHandler;
				entity.CursorAppearenceChanged += AppearenceChangedHandler;

				dirty = true;
				Tweak();
			}
		}
	}

	public EntityDisposition Disposition
	{
		get
		{
			return disposition;
		}
		set
		{
			// Only a different value marks the view dirty. Tweak is still called but returns at
			// once when nothing is dirty.
			dirty |= value != disposition;
			disposition = value;

			Tweak();
		}
	}

	public EntityLocationAppearenceVC LocationAppearenceVC
	{
		get
		{
			// These three getters cast the same component. The getter whose type differs from the
			// attached component throws InvalidCastException, and each returns null when no
			// component is attached.
			return (EntityLocationAppearenceVC)appearenceVC;
		}
	}

	public EntityInventoryAppearenceVC InventoryAppearenceVC
	{
		get
		{
			return (EntityInventoryAppearenceVC)appearenceVC;
		}
	}

	public EntityCursorAppearenceVC CursorAppearenceVC
	{
		get
		{
			return (EntityCursorAppearenceVC)appearenceVC;
		}
	}

	public ZOrderer ZOrderer
	{
		get
		{
			// Adds a ZOrderer the first time it is needed.
			return GetComponent<ZOrderer>() ?? gameObject.AddComponent<ZOrderer>();
		}
	}

	public float? GetForcedZ()
	{
		return null;
	}

	public bool SetZ(float value)
	{
		// An inactive GameObject refuses the z value and reports false.
		if (!gameObject.active)
			return false;

		Vector3 pos = transform.localPosition;
		pos.z = value;
		transform.localPosition = pos;
		return true;
	}

	private void AppearenceChangedHandler(HOGFramework.model.Entity sender)
	{
		dirty = true;
		Tweak();
	}

	private void Tweak()
	{
		// During a composite update, dirty stays set so that EndUpdate performs the rebuild.
		if (!dirty || compositeUpdate)
			return;
		if (appearenceVC != null)
		{
			// The old component is removed even when no new one fits. For example, the Inventory
			// disposition with a null InventoryAppearence leaves no appearance component at all.
			FlatFramework.Utils.ControlledDestroy(appearenceVC);
			appearenceVC = null;
		}
		if (entity != null)
		{
			if (Disposition == EntityDisposition.Location && entity.LocationAppearence != null)
			{
				var locationAppearenceVC = gameObject.AddComponent<EntityLocationAppearenceVC>();
				locationAppearenceVC.LocationAppearence = entity.LocationAppearence;
				appearenceVC = locationAppearenceVC;
			}
			else if (Disposition == EntityDisposition.Inventory && entity.InventoryAppearence != null)
			{
				var inventoryAppearenceVC = gameObject.AddComponent<EntityInventoryAppearenceVC>();
				inventoryAppearenceVC.InventoryAppearence = entity.InventoryAppearence;
				appearenceVC = inventoryAppearenceVC;
			}
			else if (Disposition == EntityDisposition.Cursor && entity.CursorAppearence != null)
			{
				var cursorAppearenceVC = gameObject.AddComponent<EntityCursorAppearenceVC>();
				cursorAppearenceVC.CursorAppearence = entity.CursorAppearence;
				appearenceVC = cursorAppearenceVC;
			}
		}
		dirty = false;
	}

	public void BeginUpdate()
	{
		// Nesting is not allowed. A second BeginUpdate, or an EndUpdate without a matching
		// BeginUpdate, throws.
		if (compositeUpdate)
			throw new Exception();
		compositeUpdate = true;
	}

	public void EndUpdate()
	{
		if (!compositeUpdate)
			throw new Exception();
		compositeUpdate = false;
		Tweak();
	}

	public void OnDestroy()
	{
		if (entity != null)
		{
			entity.LocationAppearenceChanged -= AppearenceChangedHandler;
			entity.InventoryAppearenceChanged -= AppearenceChangedHandler;
			entity.CursorAppearenceChanged -= AppearenceChangedHandler;
		}
	}
}

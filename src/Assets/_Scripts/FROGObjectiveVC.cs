/*
 * HUD for an objective whose entities are grouped into fragments. Each fragment is drawn as part
 * of a "FROG" picture loaded from Objective.UIURL. Assigning Objective enables performance on
 * every fragment entity. Assigning ControlsContainer hides three checkmarks and creates the UI
 * prefab under the container, so Objective must be set first. Each CustomUpdate reads pickup
 * counts: unfinished fragments show their parts, with picked parts faded, and finished ones show
 * the whole fragment and a checkmark. Once every entity is picked, it fires a PickUp reaction to
 * inventory for Objective.Entity and finishes the location's current objective.
 */
using System;
using System.Collections.Generic;
using HOGFramework.model;
using HOGFramework.model.entity;
using HOGFramework.model.entity.inputbehaviour;
using HOGFramework.model.location.objective;
using HOGFramework.model.scenario.reaction;
using UnityEngine;

public class FROGObjectiveVC : LocationObjectiveVC
{
	private Widget UIWidget;
	/// <summary>
	/// Static, so it is shared across instances. A new instance removes the UI left by the previous
	/// one, but only when that UI sits under the same container.
	/// </summary>
	static Widget PreviousUI;

	private FROGObjective objective;

	public FROGObjective Objective
	{
		get
		{
			return objective;
		}
		set
		{
			if (HOGFramework.Utils.SetReadOnly(ref objective, value))
			{
				UpdateEntitiesState();
			}
		}
	}

	public override Widget ControlsContainer
	{
		get
		{
			return base.ControlsContainer;
		}
		set
		{
			base.ControlsContainer = value;
			ControlsContainerChangeHandler(this);
		}
	}

	public override bool CountMisses
	{
		get
		{
			return true;
		}
	}

	private void ControlsContainerChangeHandler(LocationObjectiveVC sender)
	{
		CreateWidgets();
	}

	private void CreateWidgets()
	{
		// Only Checkmark01 to Checkmark03 are reset.
		for (int i = 1; i <= 3; i++)
		{
			ControlsContainer.GetWidgetByPath(string.Format("Checkmark{0:00}", i)).Active = false;
		}
		if (PreviousUI != null && PreviousUI.transform.IsChildOf(ControlsContainer.transform))
		{
			FlatFramework.Utils.ControlledDestroy(PreviousUI.gameObject);
		}
		// The prefab comes from a bundle resource at UIURL, and the new instance is remembered in
		// both the instance field and the static one.
		GameObject prefab = Instantiate(FlatFramework.Bundles.LoadResource(Objective.UIURL, typeof(UnityEngine.Object))) as GameObject;
		PreviousUI = UIWidget = prefab.GetComponent<Widget>();
		FlatFramework.Utils.ControlledSetParentTransform(prefab, ControlsContainer);
		UIWidget.position = new UnityEngine.Vector3(0, 0, 0);
		UIWidget.GetWidgetByPath("FROG").position = new UnityEngine.Vector3(0, 0, 0);
	}

	private void UpdateEntitiesState()
	{
		for (int i = 0; i < Objective.Fragments.Count; ++i)
		{
			for (int j = 0; j < Objective.Fragments[i].Entities.Count; ++j)
			{
				var entity = Objective.Fragments[i].Entities[j];
				LocationPerformance performance = entity.LocationAppearence.Performance;

				if (performance == null)
				{
					performance = new LocationPerformance();
					performance.HitTestBehaviour = new AlphaHitTestBehaviour();
					entity.LocationAppearence.Performance = performance;
					// The generic pickable behaviour is added only to a newly created performance.
					// Existing performances keep their own input behaviours.
					performance.InputBehaviours.Add(new PickableInputBehaviour() { PickUpMode = PickUpMode.Generic });
				}
				performance.Enabled = true;
			}
		}
	}

	protected override void KeyDownF5()
	{
		base.KeyDownF5();

		LocationVC locVC = GameController.Instance.GetLocationVC(Player.currentPlayer.TopmostLocation);

		CustomCollections.List<Entity> entitiesList = new CustomCollections.List<Entity>();

		for (int i = 0; i < Objective.Fragments.Count; ++i)
		{
			FROGObjectiveItem fragment = Objective.Fragments[i];

			for (int j = 0; j < fragment.Entities.Count; ++j)
			{
				if (fragment.Entities[j].PickupCount == 0)
				{
					// Unpicked entities are collected first, then clicked one by one below.
					entitiesList.Add(fragment.Entities[j]);
				}
			}
		}

		if (entitiesList.Count == 0) return;

		foreach (Entity entity in entitiesList)
		{
			locVC.ClickEntity(entity);
		}
	}

	public override void CustomUpdate()
	{
		base.CustomUpdate();

		// The scan stops at the first unpicked entity anywhere. A fragment with no entities counts
		// as done.
		bool isAllDone = true;

		for (int i = 0; i < Objective.Fragments.Count; ++i)
		{
			FROGObjectiveItem fragment = Objective.Fragments[i];

			for (int j = 0; j < fragment.Entities.Count; ++j)
			{
				if (fragment.Entities[j].PickupCount == 0)
				{
					isAllDone = false;
					break;
				}
			}

			if (!isAllDone)
				break;
		}

		if (!isAllDone)
		{
			for (int i = 0; i < Objective.Fragments.Count; ++i)
			{
				FROGObjectiveItem fragment = Objective.Fragments[i];
				bool isFragmentDone = true;

				for (int j = 0; j < fragment.Entities.Count; ++j)
				{
					if (fragment.Entities[j].PickupCount == 0)
					{
						isFragmentDone = false;
						break;
					}
				}

				if (!isFragmentDone)
				{
					// The same fragment widgets are toggled once per entity. Picked parts at
					// "FROG/{FragmentID}Parts/{ID}" fade to alpha 0.4, and unpicked entities get
					// their performance enabled again, which relies on UpdateEntitiesState having
					// created it.
					for (int j = 0; j < fragment.Entities.Count; ++j)
					{
						Widget frogFragment = UIWidget.GetWidgetByPath(string.Format("FROG/{0}", fragment.FragmentID));
						frogFragment.Active = false;
						frogFragment = UIWidget.GetWidgetByPath(string.Format("FROG/{0}Parts", fragment.FragmentID));
						frogFragment.Active = true;
						if (fragment.Entities[j].PickupCount > 0)
						{
							frogFragment = UIWidget.GetWidgetByPath(string.Format("FROG/{0}Parts/{1}", fragment.FragmentID, fragment.Entities[j].ID));
							frogFragment.color = new UnityEngine.Color(1, 1, 1, 0.4f);
						}
						else
						{
							LocationPerformance performance = fragment.Entities[j].LocationAppearence.Performance;
							performance.Enabled = true;
						}
					}
				}
				else
				{
					// Fragment i maps to checkmark i+1. Reveal runs only on the frame the
					// checkmark first turns active.
					Widget checkmark = ControlsContainer.GetWidgetByPath(string.Format("Checkmark{0:00}", i + 1));
					if (!checkmark.Active)
					{
						checkmark.Active = true;
						checkmark.Reveal();
					}

					UIWidget.GetWidgetByPath(string.Format("FROG/{0}", fragment.FragmentID)).Active = true;
					UIWidget.GetWidgetByPath(string.Format("FROG/{0}Parts", fragment.FragmentID)).Active = false;
				}
			}
		}
		else
		{
			for (int i = 0; i < Objective.Fragments.Count; ++i)
			{
				FROGObjectiveItem fragment = Objective.Fragments[i];
				UIWidget.GetWidgetByPath(string.Format("FROG/{0}", fragment.FragmentID)).Active = true;
				UIWidget.GetWidgetByPath(string.Format("FROG/{0}Parts", fragment.FragmentID)).Active = false;
			}

			// When everything is done, the whole picture is shown, the objective's own entity is
			// picked up to the inventory, and the location's current objective is finished.
			ScenarioVC.Instance.InvokeReaction(new HOGFramework.model.scenario.reaction.PickUp(Objective.Entity, PickUpMode.ToInventory));
			Player.currentPlayer.TopmostLocation.FinishCurrentObjective();
		}
	}
}

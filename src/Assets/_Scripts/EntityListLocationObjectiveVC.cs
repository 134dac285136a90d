/*
 * Drives the HUD list for a find-items objective: twelve labels "Obj01" to "Obj12" plus the master
 * label "Obj13". Assigning Objective subscribes to its page changes and marks the page dirty. The
 * next CustomUpdate then enables performance on every entity of the current page once. Every
 * frame, CustomUpdate redraws the labels and advances the objective's page when no item on it has
 * entities left to pick up. ControlsContainer must be assigned before CustomUpdate runs, because
 * that is when the labels are looked up.
 */
using System.Collections.Generic;
using HOGFramework.model;
using HOGFramework.model.entity;
using HOGFramework.model.location.objective;
using UnityEngine;

public class EntityListLocationObjectiveVC : LocationObjectiveVC
{
	private EntityListObjective objective;
	/// <summary>
	/// Set by assigning an objective or by a page-change event. Cleared once
	/// UpdateCurrentPageEntitiesState has run.
	/// </summary>
	private bool currentPageDirty;

	private Label masterLabel;
	private List<Label> entityLabels;

	/// <summary>
	/// Colours for three cases: a still-wanted item, a fully picked item, and an item whose
	/// HiddenBy entity is currently enabled.
	/// </summary>
	private Color WantedEntityColor = new Color32(249, 230, 179, 255);
	private Color TakenEntityColor = new Color32(124, 117, 107, 255);
	private Color HiddenEntityColor = new Color32(135, 199, 229, 255);

	public EntityListObjective Objective
	{
		get { return objective; }
		set
		{
			// The subscription and the dirty flag follow only when SetReadOnly returns true.
			if (HOGFramework.Utils.SetReadOnly(ref objective, value))
			{
				Objective.CurrentPageChanged += CurrentPageChangedHandler;
				currentPageDirty = true;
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

	public List<Label> EntityLabels
	{
		get
		{
			return entityLabels ?? (entityLabels = new List<Label>());
		}
	}

	private void CurrentPageChangedHandler(EntityListObjective entityListObjective)
	{
		currentPageDirty = true;
	}

	private void ControlsContainerChangeHandler(LocationObjectiveVC sender)
	{
		for (int i = 0; i < 12; i++)
		{
			// The "{0:00}" format gives i=0 → "Obj01" and i=11 → "Obj12". The "as" cast stores
			// null for a widget that is not a Label.
			var entityLabel = ControlsContainer.GetWidgetByPath("Obj" + string.Format("{0:00}", i + 1)) as Label;
			EntityLabels.Add(entityLabel);
		}

		masterLabel = ControlsContainer.GetWidgetByPath("Obj13") as Label;
	}

	private void UpdateCurrentPageEntitiesState()
	{
		for (int i = 0; i < Objective.CurrentPage.Count; ++i)
		{
			var item = Objective.CurrentPage[i];

			for (int j = 0; j < item.Entities.Count; ++j)
			{
				// Entities with no performance get a new one with alpha hit testing before being
				// enabled.
				LocationPerformance performance = item.Entities[j].LocationAppearence.Performance;

				if (performance == null)
				{
					performance = new HOGFramework.model.entity.LocationPerformance();
					performance.HitTestBehaviour = new AlphaHitTestBehaviour();
					item.Entities[j].LocationAppearence.Performance = performance;
				}
				performance.Enabled = true;
			}
		}
	}

	private void PickupAll()
	{
		LocationVC locVC = GameController.Instance.GetLocationVC(Player.currentPlayer.TopmostLocation);

		for (int i = 0; i < Objective.CurrentPage.Count; ++i)
		{
			var item = Objective.CurrentPage[i];

			for (int j = 0; j < item.Entities.Count; ++j)
			{
				// A PickupCount of 0 marks an entity as not yet picked. Only those are clicked,
				// through the topmost location's view.
				if (item.Entities[j].PickupCount == 0)
				{
					locVC.ClickEntity(item.Entities[j]);
				}
			}
		}
	}

	/// <summary>
	/// The remaining count is the item's entities minus those with PickupCount &gt; 0. Example: 3
	/// entities with 1 picked shows "Caption (2)". With one left it shows just the caption. With
	/// none left it uses the taken colour and shows the "Found" child. areItemsLeft is only ever
	/// set to true here, so the caller starts it at false.
	/// </summary>
	private void SetListItemState(HOGFramework.model.location.objective.EntityListObjectiveItem item, Label label, ref bool areItemsLeft)
	{
		int entityCount = item.Entities.Count;

		for (int j = 0; j < item.Entities.Count; ++j)
		{
			if (item.Entities[j].PickupCount > 0)
			{
				entityCount--;
			}
		}

		string text;

		if (entityCount > 1)
		{
			text = string.Format("{0} ({1})", item.Caption, entityCount);
		}
		else
		{
			text = item.Caption;
		}

		Color color;

		if (entityCount > 0)
		{
			label.GetWidgetByPath("Found").Active = false;

			// The hidden colour applies only while the item has a HiddenBy entity whose location
			// appearance is enabled.
			if (item.HiddenBy != null && item.HiddenBy.LocationAppearence.Enabled)
				color = HiddenEntityColor;
			else
				color = WantedEntityColor;
			areItemsLeft = true;
		}
		else
		{
			color = TakenEntityColor;
			label.GetWidgetByPath("Found").Active = true;
		}

		label.color = color;
		label.Text = text;
		label.Active = true;
	}

	protected override void KeyDownF5()
	{
		base.KeyDownF5();
		PickupAll();
	}

	public override void CustomUpdate()
	{
		base.CustomUpdate();

		if (currentPageDirty)
		{
			UpdateCurrentPageEntitiesState();
			currentPageDirty = false;
		}

		bool areItemsLeft = false;

		// A one-item page uses the master label and hides all twelve list labels. Otherwise page
		// item i goes to list label i, which needs the page to have no more items than there are
		// labels.
		if (Objective.CurrentPage.Count == 1)
		{
			masterLabel.Active = true;

			SetListItemState(Objective.CurrentPage[0], masterLabel, ref areItemsLeft);

			for (int i = 0; i < EntityLabels.Count; i++)
			{
				entityLabels[i].Text = string.Empty;
				entityLabels[i].Active = false;
			}
		}
		else
		{
			masterLabel.Active = false;
			masterLabel.Text = string.Empty;

			for (int i = 0; i < Objective.CurrentPage.Count; ++i)
			{
				SetListItemState(Objective.CurrentPage[i], entityLabels[i], ref areItemsLeft);
			}

			for (int i = Objective.CurrentPage.Count; i < EntityLabels.Count; i++)
			{
				entityLabels[i].Text = string.Empty;
				entityLabels[i].Active = false;
			}
		}

		// With nothing left on the page, including an empty page, the objective moves to its next
		// page.
		if (!areItemsLeft)
		{
			Objective.NextPage();
		}
	}

	/// <summary>
	/// Removes the page-change handler added in the Objective setter.
	/// </summary>
	public void OnDestroy()
	{
		if (Objective != null)
		{
			Objective.CurrentPageChanged -= CurrentPageChangedHandler;
		}
	}
}

/*
 * Finds where a tutorial item points from the type of its action: an entity's center for
 * MouseDown, fixed coordinates for map or journal clicks, and null for anything else.
 */
using HOGFramework.model.scenario.action;
using HOGFramework.model.tutorial;
using UnityEngine;

public class TutorialVC
{
	public static Vector2? GetPosition(TutorialItem item)
	{
		var mouseDown = item.Action as MouseDown;
		var clickOnMap = item.Action as ClickOnMap;
		var clickOnJournal = item.Action as ClickOnJournal;

		if (mouseDown != null)
			return GameController.Instance.GetEntityCenter(mouseDown.Entity);
		if (clickOnMap != null)
			return new Vector2(950, 100);
		if (clickOnJournal != null)
			return new Vector2(70, 100);

		return null;
	}
}

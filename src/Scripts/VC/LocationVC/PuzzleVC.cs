/*
 * Shows and drives the overlay for a puzzle location. On request it loads a widget, registers it
 * with WidgetController and wires its skip, restart, close and info buttons to the location's
 * PuzzleScript. A non-null puzzleUI marks the overlay as up, and EnablePuzzleUI and
 * DisablePuzzleUI each return early when it is already in the state they would create. Each
 * CustomUpdate refreshes the close button and, once the skip animation ends, swaps the animated
 * image for the real skip button.
 */
using System;
using FlatFramework;
using HOGFramework;
using HOGFramework.model.tutorial;
using UnityEngine;
using Utils = FlatFramework.Utils;

public class PuzzleVC : LocationVC
{
    Button skipButton;
    Button replayButton;

    GameObject puzzleUIGameObject;
    Widget puzzleUI;

	/// <summary>
	/// InProgress while the skip animation plays; Enabled after the real skip button has been
	/// shown.
	/// </summary>
	enum SkipState
	{
		Enabled,
		InProgress
	}

    Image skipButtonAni; SkipState skipState;

    /// <summary>
    /// Null when the location script is not a PuzzleScript.
    /// </summary>
    PuzzleScript puzzleScript
    {
        get { return Location.LocationScript as PuzzleScript; }
    }

    public bool PuzzleUIEnabled
    {
        get { return puzzleUI != null; }
    }

    public void EnablePuzzleUI()
    {
        if (puzzleUI != null)
            return;
        // The widget is parented under GameController and pushed onto WidgetController before its
        // buttons are looked up by path.
        puzzleUIGameObject = Instantiate(Bundles.LoadResource("UI/Puzzle.wgt", typeof(UnityEngine.Object))) as GameObject;
		Utils.ControlledSetParentTransform(puzzleUIGameObject, GameController.Instance);
        puzzleUIGameObject.name = "PuzzleArea";
        puzzleUI = puzzleUIGameObject.GetComponent<Widget>();
        puzzleUI.alphaHitTest = true;
        WidgetController.Instance.PushWidget(new WidgetDescriptor(puzzleUI));
        puzzleUI.GetWidgetByPath("BtnBack/BtnSkip").OnMouseDown = skipButtonMouseDown;
        puzzleUI.GetWidgetByPath("BtnBack/BtnRestart").OnMouseDown = replayButtonMouseDown;
        puzzleUI.GetWidgetByPath("BtnBack/BtnClose").OnMouseDown = closeButtonMouseDown;
        puzzleUI.GetWidgetByPath("BtnBack/BtnInfo").OnMouseDown = infoButtonMouseDown;

		// reset skipbutton widget
		puzzleUI.GetWidgetByPath("BtnBack/BtnSkip").Active = false;
		puzzleUI.GetWidgetByPath("BtnBack/BtnSkipAni").Active = true;

		// start skip button animation
		string animPath = HOGFramework.model.Player.currentPlayer.Difficulty == HOGFramework.model.Player.DifficultyMode.Casual ? 
			"UI/HUD/SkipAni.ani" : "UI/HUD/SkipAni_Challenge.ani";
	    // animPath picks SkipAni.ani for Casual and the challenge animation for any other
	    // difficulty.
	    skipButtonAni = puzzleUI.GetWidgetByPath("BtnBack/BtnSkipAni") as Image;
	    skipButtonAni.Body = Body.GetByUrl(animPath).GetComponent<Body>();
		(skipButtonAni.Body as FlatAnimation).animation.Play();
		// skipState is reset each time the overlay is built, so CustomUpdate starts waiting on the
		// new animation.
		skipState = SkipState.InProgress;
    }

    public void DisablePuzzleUI()
    {
        if (puzzleUI == null)
            return;

		// The widget is taken out of WidgetController before its GameObject is destroyed; clearing
		// both references lets EnablePuzzleUI build a fresh overlay.
		WidgetController.Instance.ExtractWidget(puzzleUI);

		Utils.ControlledDestroy(puzzleUIGameObject);
		puzzleUIGameObject = null;

		puzzleUI = null;
    }

    void closeButtonMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
    {
        // CustomUpdate uses the same check to disable the button; here it also guards the click
        // itself.
        if (!HOGFramework.model.Player.currentPlayer.CanExitFromCurrentLocation())
            return;

        puzzleScript.Close();
        DisablePuzzleUI();
    }

    void skipButtonMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
    {
        puzzleScript.Skip();
    }

    void replayButtonMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
    {
        puzzleScript.Reset();
    }

    void infoButtonMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
    {
        puzzleScript.Info();
    }

    public override void CustomUpdate()
    {
        base.CustomUpdate();

        if (puzzleUI == null)
            return;

        // Runs only while the overlay exists, keeping the close button's Enabled in step with
        // CanExitFromCurrentLocation every frame.
        puzzleUI.GetWidgetByPath<Button>("BtnBack/BtnClose").Enabled =
            HOGFramework.model.Player.currentPlayer.CanExitFromCurrentLocation();

		// The condition reads as (cheats on and F4 pressed) or animation no longer playing, so
		// either one ends the wait and shows the real skip button once.
		if(skipState == SkipState.InProgress)
		{
			// exit early in cheat mode
			if (Config.Data.AsBool("Cheats", false) && Input.GetKeyDown(KeyCode.F4) || !(skipButtonAni.Body as FlatAnimation).animation.isPlaying)
			{
				skipButtonAni.Active = false;
				puzzleUI.GetWidgetByPath("BtnBack/BtnSkip").Active = true;
				skipState = SkipState.Enabled;
			}			
		}
    }
}

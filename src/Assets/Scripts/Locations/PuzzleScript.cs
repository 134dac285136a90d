/*
 * Base for puzzle locations that adds reset, skip, info and close hooks to LocationScript and
 * switches the puzzle UI off through the location view when that view is a puzzle view. Info and
 * Close report PuzzleInfo and PuzzleClose actions to the scenario so its reactions can respond.
 */
using System;
using HOGFramework.model;
using HOGFramework.model.entity;
using LitJson;
using HOGFramework.model.scenario.action;

public class PuzzleScript : LocationScript
{
   public PuzzleScript(Location location) : base(location)
   {
   }
   
   public virtual void Reset()
   {
   }
   
   public virtual bool ShowPuzzleUIAutomatically()
   {
      return true;
   }
   
   /// <summary>
   /// The base call rewinds the main channel before the puzzle UI is disabled.
   /// </summary>
   public override void Deactivate()
   {
      base.Deactivate();
      if (LocationVC is PuzzleVC)
         (LocationVC as PuzzleVC).DisablePuzzleUI();
   }
   
   public virtual void Skip()
   {
      if (LocationVC is CloseupPuzzleVC)
         (LocationVC as CloseupPuzzleVC).DisablePuzzleUI();
   }
   
   public virtual void Info()
   {
      ScenarioVC.Instance.Action(new PuzzleInfo(Location));
   }
   
   public virtual void Close()
   {
      if (LocationVC is CloseupPuzzleVC)
         (LocationVC as CloseupPuzzleVC).DisablePuzzleUI();
      ScenarioVC.Instance.Action(new PuzzleClose(Location));
   }
}

/*
 * Overlay that freezes play after rapid misclicks. Miss keeps up to five timestamps in a queue; a
 * further miss within five seconds of the oldest shows a half-transparent black cover, switches to
 * the frozen cursor and starts a five-second countdown. CustomUpdate runs the countdown, hides the
 * cover and clears the cursor when it ends, and deactivates the widget once hidden. Misses are
 * ignored when the objective view does not count them or in casual difficulty, and Hit clears the
 * record.
 */
using UnityEngine;
using System.Collections.Generic;
using HOGFramework;
using HOGFramework.Constants;
using HOGFramework.model;

public class MissPunishment : ColoredRectangle
{
   private const int allowedMissesCount = 5;
   private const float allowedMissesTimeFrame = 5;
   private const float punishmentTime = 5;
   
   private Queue<float> misses;
   private float timeToHide;
   
	
   public MissPunishment()
	{}
   
   public override void Awake()
   {
      base.Awake();
      misses = new Queue<float>();
      Active = false;
   }
   public override void Start()
   {
      base.Start();
      Size = new Vector2(1280, 768);
      position = new Vector3(-127,-24,-300);
      color = new Color(0,0,0,0.5f);
   }
   
   public override void CustomUpdate()
   {
      base.CustomUpdate();
      // The countdown runs only while the state is Normal.
      if (State == WidgetState.Normal)
      {
	timeToHide -= Time.deltaTime;
	if (timeToHide <= 0)
	{
	   AudioManager.Instance.PlaySound(Sound.MissPunishmentUnlock, Sound.Volume.Full, Sound.Pan.Center, this);
	  Hide();
	  GameController.Instance.Cursor = null;
	}
      }
      else if (State == WidgetState.Hidden)
	Active = false;
   }
   
   public void Miss()
   {
      if (GameController.Instance.LocationObjectiveVC == null || !GameController.Instance.LocationObjectiveVC.CountMisses)
	 return;
      
      if (Player.currentPlayer.Difficulty == Player.DifficultyMode.Casual)
	 return;
      
      float time = Time.time;
      // With five stored, e.g. at 1, 2, 3, 4 and 5 s, a miss at 5.5 s is within 5 s of the oldest
      // and triggers the punishment with the queue emptied; at 7 s instead the oldest is dropped
      // and 7 joins, sliding the window of five.
      if (misses.Count == allowedMissesCount)
      {
	 if (time - misses.Peek() < allowedMissesTimeFrame)
	 {
	    misses.Clear();
	    timeToHide = punishmentTime;
	    Reveal();
	    Active = true;
	    AudioManager.Instance.PlaySound(AudioManager.GetClipByUrl(Sound.MissPunishmentLock), Sound.Volume.Full, Sound.Pan.Center, this);
	    GameController.Instance.Cursor = GameController.Instance.CursorContainer[CursorType.Frozen];
	    return;
	 }
	 else
	    misses.Dequeue();
      }
      
      misses.Enqueue(time);
   }
   
   public void Hit()
   {
      misses.Clear();
   }
}

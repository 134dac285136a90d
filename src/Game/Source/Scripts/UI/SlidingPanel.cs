/*
 * Slides an image panel vertically between y=0 (up) and -slidingHeight (down) by building an
 * animation clip at run time. In auto mode, having the mouse over the panel or over a separate
 * slide-up zone child asks for a slide up, and leaving both asks for a slide down. Each request
 * waits SLIDING_DELAY seconds, counted down in CustomUpdate, before SlideUp or SlideDown runs and
 * clears slidingType.
 */
using FlatFramework;
using UnityEngine;
using System;

public class SlidingPanel : Image
{
	/// <summary>
	/// The slideupZone fields take effect only when SetupSlideUpZone is called.
	/// </summary>
	public bool autoSliding;
	public float slideupZoneLeft;
	public float slideupZoneTop;
	public float slideupZoneWidth;
	public float slideupZoneHeight;
	public float slidingHeight;
	/// <summary>
	/// Seconds left before a pending slide starts; it is reset whenever a new direction is
	/// requested.
	/// </summary>
	public float slidingDelay;
	
	public SlidingType slidingType;
	
	public enum SlidingType
	{
		None = 0,
		SlideUp,
		SlideDown,
	}
	
	/// <summary>
	/// Slide speed in units per second; a 250-unit move takes 0.5 seconds.
	/// </summary>
	const float speed = 500.0f;

	const float SLIDING_DELAY = 0.25f;

	[NonSerialized]
	bool insideSlideUpZone;

	[NonSerialized]
	bool insidePanel;
	
	[SerializeField]
	Widget slideUpZone;
	
	/// <summary>
	/// Creates the zone widget on first access, puts it in the z-order at 0 and parents it to this
	/// panel.
	/// </summary>
	Widget SlideUpZone
	{
		get
		{
			if (slideUpZone == null)
			{
				slideUpZone = (new GameObject("Slide Up Zone")).AddComponent<Widget>();
				ZOrderer.AddStartingAt(0, slideUpZone.ZOrderer);
				slideUpZone.ControlledSetParentTransform(this);
			}
			
			return slideUpZone;
		}
	}
	
	public override int ZOrdererChildrenLowBound
	{
		get { return 2; }
	}

	void SlideUpMouseEnterHandler(Widget sender, Vector2 localPosition)
	{
		insideSlideUpZone = true;
		HandleAutoSliding();
	}
	
	void SlideUpMouseLeaveHandler(Widget sender, Vector2 localPosition)
	{
		insideSlideUpZone = false;
		HandleAutoSliding();
	}
	
	/// <summary>
	/// Builds a fresh clip from the current y to the destination and replaces any running one, so
	/// an interrupted slide carries on from where the panel is. Moving from y=-100 to 0 takes
	/// 100/500 = 0.2 seconds.
	/// </summary>
	void SlideTo(float destination)
	{
		if (animation == null)
			gameObject.AddComponent<Animation>();
		
		if (animation.isPlaying)
			animation.Stop();
		
		if (animation.GetClip("Default") != null)
			animation.RemoveClip("Default");
		
		float distance = Mathf.Abs(destination - position.y);
		
	    float length = distance / speed;
		
		AnimationClip clip = new AnimationClip();
		AnimationCurve positionCurve = new AnimationCurve();

		positionCurve.AddKey(0.0f, position.y);
		positionCurve.AddKey(length, destination);
		clip.SetCurve(string.Empty, GetType(), "position.y", positionCurve);
			
		animation.AddClip(clip, "Default");
		animation.clip = animation.GetClip("Default");
		animation.playAutomatically = false;
		animation.Play();
	}

	void HandleAutoSliding()
	{
		if (!autoSliding)
			return;
		
		if (insidePanel || insideSlideUpZone)
		{
			// A repeated request in the same direction does not restart the delay.
			if (slidingType != SlidingType.SlideUp)
			{
				slidingDelay = SLIDING_DELAY;
				slidingType = SlidingType.SlideUp;
			}
		}
		else
		{
			if (slidingType != SlidingType.SlideDown)
			{
				// A slide down is not requested while the mouse's world y is below 10; slidingType
				// keeps its old value, so a later leave can try again.
				if (CameraController.WorldMousePosition.y < 10)
				return;
				
				slidingDelay = SLIDING_DELAY;
				slidingType = SlidingType.SlideDown;
			}
		}
	}
	
	public override void Start ()
	{
		base.Start();

		SlideUpZone.OnMouseEnter += SlideUpMouseEnterHandler;
		SlideUpZone.OnMouseLeave += SlideUpMouseLeaveHandler;
	}
	
	/// <summary>
	/// The zone is touched only if it was created, and the handlers are detached from it.
	/// </summary>
	public override void OnDestroy()
	{
		base.OnDestroy();
		if (slideUpZone != null)
		{
			slideUpZone.OnMouseEnter -= SlideUpMouseEnterHandler;
			slideUpZone.OnMouseLeave -= SlideUpMouseLeaveHandler;
		}
	}
	
	public void SetupSlideUpZone()
	{
		SlideUpZone.Size = new Vector2(slideupZoneWidth, slideupZoneHeight);
		SlideUpZone.position = new Vector3(slideupZoneLeft, slideupZoneTop);
	}
	
	public void SlideUp()
	{
		// Clearing slidingType stops the countdown in CustomUpdate, so calling this directly also
		// cancels any pending automatic slide.
		slidingType = SlidingType.None;
		SlideTo(0);
	}

	public void SlideDown()
	{
		slidingType = SlidingType.None;
		SlideTo(-slidingHeight);
	}

	public override void MouseEnter(Vector2 localPosition)
	{
		base.MouseEnter(localPosition); 

		insidePanel = true;
		HandleAutoSliding();
	}
	
	
	public override void MouseLeave(Vector2 localPosition)
	{
		base.MouseLeave(localPosition); 
		
		insidePanel = false;
		HandleAutoSliding();
	}
	
	public override void CustomUpdate()
	{
		base.CustomUpdate();
		
		// Counts the delay down every frame; once it reaches zero the slide runs and slidingType
		// goes back to None.
		if (slidingType != SlidingType.None)
		{
			slidingDelay -= Time.deltaTime;
			if (slidingDelay <= 0)
			{
				if (slidingType == SlidingType.SlideDown)
				{
					SlideDown();
				}
				else if (slidingType == SlidingType.SlideUp)
				{
					SlideUp();
				}
			}
		}
	}
}

/*
 * A hint marker that plays three animations in order (prologue, loop, epilogue) and then destroys
 * its own GameObject. Start loads all three and parents them, leaving only the prologue active.
 * CustomUpdate switches from prologue to loop when the prologue stops, and destroys the object
 * when the epilogue stops. Stop builds the epilogue keyframes from the current pose of the active
 * animation's channels, so the exit starts from whatever frame is showing.
 */
using UnityEngine;

using FlatFramework;

public class HintTarget : CustomMonoBehaviour, IZWritable {
	
	/// <summary>
	/// Copied into the transform's local position on each CustomUpdate.
	/// </summary>
	public Vector2 position;
	
	private FlatAnimation prologueGfx;
	private FlatAnimation loopGfx;
	private FlatAnimation epilogueGfx;
	
	private FlatAnimation currentGfx;

	public HintTarget()
	{
	}

	public ZOrderer ZOrderer
	{
		// Returns the existing ZOrderer, or adds one on first access.
		get { return GetComponent<ZOrderer>() ?? gameObject.AddComponent<ZOrderer>();  }
	}

	public float? GetForcedZ()
	{
		return null;
	}

	/// <summary>
	/// Returns false and leaves the object where it is while it is inactive.
	/// </summary>
	public bool SetZ(float value)
	{
		if (!gameObject.active)
		{
			return false;
		}
		Vector3 pos = transform.localPosition;
		pos.z = value;
		transform.localPosition = pos;
		return true;
	}

	public void Stop()
	{
		// Repeated calls are ignored once the epilogue is running.
		if (currentGfx == epilogueGfx)
		{
			return;
		}
		
		// These arrays are indexed in step by layer. Channel 01 goes to scale 0.4 and turns 180
		// degrees more; channel 02 goes to 0.44 and turns 60 more. Both fade to transparent white,
		// so channel 01 at rotation 30 ends at 210.
		string[] animationChannel  = new string[]{"01", "02"};
		float[]  rotationDeviation = new float[]{180.0f, 60.0f};
		float[]  scaleAtEnd        = new float[]{0.4f, 0.44f};

		int layer=0;
		foreach(string channel in animationChannel)
		{
			Body   curCycleSlide    = currentGfx.GetChannel<BodyAnimationChannel>(channel).SlideFilm;
			BodyAnimationChannel ch = epilogueGfx.GetChannel<BodyAnimationChannel>(channel);
			
			ch.SetScale(0.0f, curCycleSlide.scale);
			ch.SetScale(epilogueGfx.animation.clip.length, new Vector2(scaleAtEnd[layer], scaleAtEnd[layer]));
			
			ch.SetRotation(0.0f, curCycleSlide.rotationZ);
			ch.SetRotation(epilogueGfx.animation.clip.length, curCycleSlide.rotationZ+rotationDeviation[layer]);
			
			ch.SetColor(0.0f, curCycleSlide.color);
			ch.SetColor(epilogueGfx.animation.clip.length, new Color(1f, 1f, 1f, 0f));
			
			++layer;
		}
		
		currentGfx.Active=false;
		epilogueGfx.Active=true;
		currentGfx=epilogueGfx;
	}

	public void Start()
	{
		prologueGfx=Body.GetByUrl("UI/HintTarget/Prologue.ani").GetComponent<FlatAnimation>();
		Utils.ControlledSetParentTransform(prologueGfx, this);
		
		loopGfx=Body.GetByUrl("UI/HintTarget/Loop.ani").GetComponent<FlatAnimation>();
		Utils.ControlledSetParentTransform(loopGfx, this);
		loopGfx.Active=false;
		
		epilogueGfx=Body.GetByUrl("UI/HintTarget/Epilogue.ani").GetComponent<FlatAnimation>();
		Utils.ControlledSetParentTransform(epilogueGfx, this);
		epilogueGfx.Active=false;

		currentGfx=prologueGfx;
	}

	public override void CustomUpdate()
	{
		base.CustomUpdate();
		transform.localPosition = position;
		
		// The prologue hands over to the loop only after it stops playing.
		if (currentGfx == prologueGfx && !currentGfx.IsPlaying) {
			prologueGfx.Active=false;
			
			loopGfx.Active=true;
			currentGfx=loopGfx;
		}
		else if (currentGfx == epilogueGfx && !currentGfx.IsPlaying) {
			// The marker removes itself after the epilogue finishes.
			Utils.ControlledDestroy(gameObject);
		}
	}
}

/*
 * Exposes the SlideAudio component on the same object to the animation system, reporting its curve
 * parameters as targeting the SlideAudio type.
 */
using System;
using UnityEngine;

[RequireComponent(typeof (SlideAudio))]
public class AudioAnimationChannel : AnimationChannel
{
	private SlideAudio slideAudio = null;

	public SlideAudio SlideAudio
	{
		get
		{
			if (slideAudio == null)
			{
				slideAudio = GetComponent<SlideAudio>();
			}
			return slideAudio;
		}
	}

	public override AnimationChannel.CurveParams GetCurveParams(String paramName)
	{
		return new CurveParams(paramName, typeof (SlideAudio));
	}
}

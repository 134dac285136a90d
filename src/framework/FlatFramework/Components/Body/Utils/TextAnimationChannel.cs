/*
 * An animation channel bound to the SlideText on the same object. SetAnimatedTextIndex writes an
 * integer keyframe into the animatedTextIndex curve, and SlideText floors that value to pick its
 * string.
 */
using FlatFramework;
using UnityEngine;

[RequireComponent(typeof(SlideText))]
public class TextAnimationChannel : AnimationChannel {
	private SlideText slideText;
	
	public SlideText SlideText {
		get {
			if (slideText == null) slideText = GetComponent<SlideText>();
			return slideText;
		}
	}
	
	public override AnimationChannel.CurveParams GetCurveParams (string paramName) {
		return new AnimationChannel.CurveParams(paramName, typeof(SlideText));
	}
	
	public void SetAnimatedTextIndex (float time, int value, bool replaceIfExists) {
		SetKeyframeValue("animatedTextIndex", time, value, replaceIfExists);
	}
}

/*
 * Parent object for HintTarget markers that gives them z ordering in the same way a HintTarget
 * does. StopAll sends each direct child that has a HintTarget into its epilogue.
 */
using UnityEngine;

using FlatFramework;

public class HintTargetContainer : CustomMonoBehaviour, IZWritable {
	
	public ZOrderer ZOrderer
	{
		get { return GetComponent<ZOrderer>() ?? gameObject.AddComponent<ZOrderer>();  }
	}

	public float? GetForcedZ()
	{
		return null;
	}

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


	public void StopAll()
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			HintTarget hintTarget = transform.GetChild(i).GetComponent<HintTarget>();
			if (hintTarget != null)
			{
				hintTarget.Stop();
			}
		}
	}
}

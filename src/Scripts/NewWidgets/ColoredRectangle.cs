/*
 * Draws the widget as a flat quad in its calculated color, sized to Size. Start and every
 * CustomUpdate call Tweak, which rebuilds the mesh and material only when color or size changed
 * since the last rebuild.
 */
using UnityEngine;
using HOGFramework;

/// <summary>
/// Widget for rendering any color.
/// </summary>
public class ColoredRectangle : Widget {
	private Color	   previousColor;
	private Vector2	   previousSize;
	
	/// <summary>
	/// Tweak this instance.
	/// </summary>
	private void Tweak() {
		// previousColor and previousSize, stored at the end, let unchanged frames return here
		// without touching the mesh.
		if ((calculatedColor == previousColor) && (previousSize == Size)) { return; }
		
		if (GetComponent<MeshFilter>() == null) {
			gameObject.AddComponent<MeshFilter>().mesh = new Mesh();
		}
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		Vector3[] vertices = {
			new Vector3(0f, 0f),
			new Vector3(Size.x, 0f),
			new Vector3(0f, Size.y),
			new Vector3(Size.x, Size.y)
		};
		Vector2[] uv = {
			new Vector2(0f, 0f),
			new Vector2(1f, 0f),
			new Vector2(0f, 1f),
			new Vector2(1f, 1f)
		};
		// Vertices are bottom-left, bottom-right, top-left and top-right; triangles (0,2,3) and
		// (0,3,1) cover the quad.
		int[] triangles = {
			0, 2, 3,
			0, 3, 1
		};
		mesh.vertices 	= vertices;
		mesh.uv 		= uv;
		mesh.triangles 	= triangles;

		if (GetComponent<MeshRenderer>() == null) {
			gameObject.AddComponent<MeshRenderer>();
		}
		// A material is created when none exists or its shader differs from Shader.
		if (renderer.sharedMaterial == null || renderer.sharedMaterial.shader != Shader) {
			renderer.sharedMaterial = new Material(Shader);
		}
		renderer.sharedMaterial.color = calculatedColor;

		previousColor = calculatedColor;
		previousSize  = Size;
	}
	
	/// <summary>
	/// Intense blending gets SpriteIntense; every other mode falls back to SpriteDiffuse.
	/// </summary>
	public override Shader GetShader(Body.Blending blending) {
		switch (blending) {
			case Body.Blending.Intense: 
				return Shader.Find("FlatFramework/SpriteIntense"); 
		}
		return Shader.Find("FlatFramework/SpriteDiffuse");
	}
	
	public override void Start() {
		base.Start();
		Tweak();
	}

	public override void CustomUpdate() {
		base.CustomUpdate();
		Tweak();
	}
}

/*
 * Draws a textured quad whose content is either an atlas entry named by a string or a Texture,
 * chosen by assigning Content. Setting Content records the content type and marks it dirty. Start,
 * and each CustomUpdate when the content is dirty or the resolved texture has changed, rebuild the
 * quad mesh, or remove the mesh components when there is no texture. Each update then refreshes
 * the material's texture, its color and a UV matrix that maps the quad's 0..1 UVs onto the atlas
 * sub-rectangle. Bounds come from the content size, and hit tests read pixel alpha or an atlas hit
 * map.
 */
using System;
using FlatFramework;
using UnityEngine;

public class Sprite : Body {
	public enum ContentType { None, Atlas, Texture }
	[SerializeField]ContentType type;
	[SerializeField]string atlas_Url;
	[SerializeField]Texture texture_Texture;
	
	/// <summary>
	/// A pixel counts as hit only when its alpha is above this level.
	/// </summary>
	const float alphaHitLevel = 0.019607844f;
	
	private static readonly Vector2 entireTextureUVOffset = Vector2.zero;
	private static readonly Vector2 entireTextureUVScale = Vector2.one;

	bool contentDirty;
	
	[SerializeField]
	object content;

	Texture previousTexture;
	
	public ContentType Type {
		get {
			return type;
		}
	}
	
	public string Atlas_Url {
		get {
			return atlas_Url;
		}
	}
	
	public Texture Texture_Texture {
		get {
			return texture_Texture;
		}
	}
	
	public object Content {
		get {
			return content;
		}
		set {
			// Assigning the same value again does nothing. An unsupported type throws before any
			// field changes.
			if (value == content) return;
			if (value == null) {
				type = ContentType.None;
			} else if (value is string) {
				type = ContentType.Atlas;
				atlas_Url = (string)value;
			} else if (value is Texture) {
				type = ContentType.Texture;
				texture_Texture = (Texture)value;
			} else {
				throw new Exception("Wrong content type");
			}
			contentDirty = true;
			content = value;
		}
	}
	
	private Texture Texture {
		get {
			if (type == ContentType.None) return null;
			if (Type == ContentType.Atlas) {
				Atlas.TextureRect textureRect = Atlas.GetTexture(Atlas_Url);
				return textureRect != null ? textureRect.texture : null;
			}
			return Texture_Texture;
		}
	}
	
	/// <summary>
	/// Non-atlas content uses the whole texture, with offset 0 and scale 1.
	/// </summary>
	private Vector2 uvOffset {
		get {
			if (Type == ContentType.Atlas) {
				return Atlas.GetTexture(Atlas_Url).uvOffset;
			}
			return entireTextureUVOffset;
		}
	}
	
	private Vector2 uvScale {
		get {
			if (Type == ContentType.Atlas) {
				return Atlas.GetTexture(Atlas_Url).uvScale;
			}
			return entireTextureUVScale;
		}
	}
	
	private Vector2 Size {
		get {
			if (type == ContentType.None) {
				return Vector2.zero;
			}
			if (Type == ContentType.Atlas) {
				Atlas.TextureRect textureRect = Atlas.GetTexture(Atlas_Url);
				if (textureRect == null) {
					return Vector2.zero;
				}
				// The margin is removed on both sides; for example, width 68 with margin 2 gives
				// 64.
				return new Vector2(textureRect.width - 2*textureRect.margin, textureRect.height - 2*textureRect.margin);
			}
			if (Texture_Texture == null) {
				return Vector2.zero;
			}
			return new Vector2(Texture_Texture.width, Texture_Texture.height);
		}
	}
	
	protected override FlatBounds GetLocalBoundsStatic () {
			return FlatBounds.MinMax(Vector2.zero, Size);
	}
	
	/// <summary>
	/// These static buffers are shared by all sprites; UpdateMesh overwrites them before each
	/// assignment.
	/// </summary>
	private static readonly Vector3[] UpdateMesh_vertices = new Vector3[] {
		Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero
	};
	/// <summary>
	/// UV corners follow the vertex order shown in the diagram below.
	/// </summary>
	private static readonly Vector2[] UpdateMesh_uv = new Vector2[] {
		new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1),
	};
	/*
	 * 0  1
	 * 
	 * 2  3
	 */
	private static readonly int[] UpdateMesh_triangles = new int[] {
		0, 2, 3, 0, 3, 1
	};
	
	/// <summary>
	/// Creates a MeshFilter with a new mesh when none exists, then sets the quad to span from the
	/// origin to Size.
	/// </summary>
	private void UpdateMesh () {
		if (GetComponent<MeshFilter>() == null) {
			gameObject.AddComponent<MeshFilter>().mesh = new Mesh();
		}
		Mesh mesh = GetComponent<MeshFilter>().mesh;

		// For example, Size 64x32 gives corners from (-0.5,-0.5) to (63.5,31.5).
		if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor) {
			// half-pixel offset on Windows
			UpdateMesh_vertices[0] = new Vector3(-0.5f, -0.5f);
			UpdateMesh_vertices[1] = new Vector3(Size.x-0.5f, -0.5f);
			UpdateMesh_vertices[2] = new Vector3(-0.5f, Size.y-0.5f);
			UpdateMesh_vertices[3] = new Vector3(Size.x-0.5f, Size.y-0.5f);
		} else {
			UpdateMesh_vertices[0] = new Vector3(0, 0);
			UpdateMesh_vertices[1] = new Vector3(Size.x, 0);
			UpdateMesh_vertices[2] = new Vector3(0, Size.y);
			UpdateMesh_vertices[3] = new Vector3(Size.x, Size.y);
		}
		mesh.vertices = UpdateMesh_vertices;
		mesh.uv = UpdateMesh_uv;
		mesh.triangles = UpdateMesh_triangles;
	}

	/// <summary>
	/// With force set, the mesh is rebuilt even when Content has not changed. Without a texture,
	/// both mesh components are removed instead.
	/// </summary>
	private void Tweak (bool force) {
		if (!contentDirty && !force) {
			return;
		}
		
		if (Texture == null) {
			Utils.ControlledDestroy(GetComponent<MeshFilter>());
			Utils.ControlledDestroy(GetComponent<MeshRenderer>());
		} else {
			UpdateMesh();
		}
		contentDirty = false;
	}
	
	/// <summary>
	/// The renderer is added once with shadows off, and a new material is made only when there is
	/// none or its shader differs.
	/// </summary>
	private void TweakMaterial () {
		if (Texture == null) return;
		if (GetComponent<MeshRenderer>() == null) {
			gameObject.AddComponent<MeshRenderer>();
			renderer.castShadows = false;
			renderer.receiveShadows = false;
		}
		if (renderer.sharedMaterial == null || renderer.sharedMaterial.shader != Shader) {
			renderer.sharedMaterial = new Material(Shader);
		}
		renderer.sharedMaterial.mainTexture = Texture;
		renderer.sharedMaterial.color = calculatedColor;
		// For example, scale (0.5,0.25) and offset (0.5,0) map UV (1,1) to (1,0.25).
		Matrix4x4 uvMatrix = Matrix4x4.identity;
		uvMatrix.m00 = uvScale.x;
		uvMatrix.m11 = uvScale.y;
		uvMatrix.m03 = uvOffset.x;
		uvMatrix.m13 = uvOffset.y;
		renderer.sharedMaterial.SetMatrix("_UVMatrix", uvMatrix);
	}
	
	/// <summary>
	/// An object named "Presentation Sprite" gets the Sprite shader variants. Intense blending
	/// picks the Intense shader, and every other blending mode picks Diffuse.
	/// </summary>
	public override Shader GetShader (Blending blending) {
		if ("Presentation Sprite".Equals(gameObject.name)) {
			switch (blending) {
			case Blending.Intense:
				return Shader.Find("FlatFramework/SpriteIntense");
			default:
				return Shader.Find("FlatFramework/SpriteDiffuse");
			}
		} else {
			switch (blending) {
			case Blending.Intense:
				return Shader.Find("FlatFramework/Intense");
			default:
				return Shader.Find("FlatFramework/Diffuse");
			}
		}
	}
	
	public override void Start () {
		base.Start();
		Tweak(true);
		TweakMaterial();
	}
	
	public override void CustomUpdate () {
		base.CustomUpdate();
		Texture curTexture = Texture;
		// A change in the resolved texture forces a rebuild even when Content was not reassigned.
		Tweak(curTexture != previousTexture);
		TweakMaterial();
		previousTexture = curTexture;
	}
	
	/// <summary>
	/// The point is floored first, so (63.9,0) on a 64-wide sprite tests pixel 63. Points outside
	/// [0,Size) miss, and textures that are not a Texture2D never hit.
	/// </summary>
	public override bool HitLocal (Vector2 v) {
		if (type == ContentType.None) return false;
		int x = Mathf.FloorToInt(v.x);
		int y = Mathf.FloorToInt(v.y);
		if (x < 0 || y < 0 || x >= Size.x || y >= Size.y) return false;
		if (Type == ContentType.Atlas) {
			return HitMapAtlas.Hit(Atlas_Url, x, y);
		} else {
			Texture2D t2D = Texture_Texture as Texture2D;
			if (t2D == null) return false; 
			return (t2D.GetPixel(x, y).a > alphaHitLevel);
		}
	}
}

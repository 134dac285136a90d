/*
 * Renders a MovieTexture on a quad sized in clip pixels, as a FlatFramework Body. Start and each
 * CustomUpdate run Tweak and then TweakMaterial. Tweak rebuilds the mesh only when the clip
 * reference changes, and removes the mesh components when the clip is cleared. TweakMaterial then
 * puts the clip on a material built from the current shader and color. Play, Stop and Pause pass
 * through to the clip and do nothing when it is null.
 */
using UnityEngine;
using FlatFramework;

public class VideoClip : Body
{
    /// <summary>
    /// Clip the mesh was last built for; Tweak compares against it so the mesh is rebuilt only when
    /// the reference changes.
    /// </summary>
    private MovieTexture previousClip;
    public MovieTexture clip;

    /// <summary>
    /// Scratch vertices shared by all instances and overwritten in Tweak before each assignment to
    /// a mesh.
    /// </summary>
    private static readonly Vector3[] Tweak_vertices = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
    private static readonly Vector2[] Tweak_uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
    /// <summary>
    /// Two triangles, 0-2-3 and 0-3-1, covering the quad whose corners are bottom-left,
    /// bottom-right, top-left and top-right in that index order.
    /// </summary>
    private static readonly int[] Tweak_triangles = new int[] { 0, 2, 3, 0, 3, 1 };
    /// <summary>
    /// Spans from the origin to the clip's pixel size, e.g. a 320 by 240 clip gives min (0,0) and
    /// max (320,240); with no clip the default bounds are returned.
    /// </summary>
    protected override FlatBounds GetLocalBoundsStatic()
    {
        FlatBounds bounds = new FlatBounds();
        if (clip != null)
            bounds.SetMinMax(
                new Vector2(0, 0),
                new Vector2(clip.width, clip.height));
        return bounds;
    }

    private void Tweak()
    {
        if (previousClip == clip)
            return;
        if (clip == null)
        {
            Utils.ControlledDestroy(GetComponent<MeshFilter>());
            Utils.ControlledDestroy(GetComponent<MeshRenderer>());
        }
        else
        {
            // Adds a MeshFilter with a fresh mesh the first time a clip is set, or after clearing
            // the clip removed it.
            if (GetComponent<MeshFilter>() == null)
                gameObject.AddComponent<MeshFilter>().mesh = new Mesh();
            Mesh mesh = GetComponent<MeshFilter>().mesh;

            Tweak_vertices[0] = new Vector3(0, 0);
            Tweak_vertices[1] = new Vector3(clip.width, 0);
            Tweak_vertices[2] = new Vector3(0, clip.height);
            Tweak_vertices[3] = new Vector3(clip.width, clip.height);

            mesh.vertices = Tweak_vertices;
            mesh.uv = Tweak_uv;
            mesh.triangles = Tweak_triangles;
        }
        previousClip = clip;
    }

    private void TweakMaterial()
    {
        if (clip == null)
            return;
        if (GetComponent<MeshRenderer>() == null)
            gameObject.AddComponent<MeshRenderer>();
        // A new material is made only when none exists or the shader differs, so a blending change
        // picks up the new shader while the material is otherwise reused.
        if (renderer.sharedMaterial == null || renderer.sharedMaterial.shader != Shader)
        {
            renderer.sharedMaterial = new Material(Shader);
        }
        renderer.sharedMaterial.mainTexture = clip;
        renderer.sharedMaterial.color = this.calculatedColor;
    }

    /// <summary>
    /// Chooses by calculatedBlending; any value other than Intense falls back to the diffuse sprite
    /// shader.
    /// </summary>
    public override Shader GetShader(Blending blending)
    {
        switch (this.calculatedBlending)
        {
            default:
            case Blending.Diffuse:
                return Shader.Find("FlatFramework/SpriteDiffuse");
            case Blending.Intense:
                return Shader.Find("FlatFramework/SpriteIntense");
        }
    }

    public override void Start()
    {
        base.Start();
        // Tweak runs first so the mesh matches the clip before the material is applied.
        Tweak();
        TweakMaterial();
    }

    public override void CustomUpdate()
    {
        base.CustomUpdate();
        Tweak();
        TweakMaterial();
    }

    /// <summary>
    /// Reports a hit for every point, whether or not a clip is set.
    /// </summary>
    public override bool HitLocal(Vector2 v)
    {
        return true;
    }

    public bool IsPlaying()
    {
        return (clip != null) ? clip.isPlaying : false;
    }

    public void Play()
    {
        if (clip != null)
        {
            // Stopping first makes Play restart the clip instead of resuming a paused one.
            clip.Stop();
            clip.Play();
        }
    }

    public void Stop()
    {
        if (clip != null)
        {
            clip.Stop();
        }
    }

    public void Pause()
    {
        if (clip != null)
        {
            clip.Pause();
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (clip == null)
            return;

        Gizmos.color = Color.green;

        Matrix4x4 matrix = transform.localToWorldMatrix;
        // Corners are listed in order around the rectangle, unlike the mesh order, so consecutive
        // pairs form its edges.
        Vector3[] localCornerPositions =
        {
            new Vector3(0, 0),
            new Vector3(clip.width, 0),
            new Vector3(clip.width, clip.height),
            new Vector3(0, clip.height),
        };
        for (int i = 0; i < 4; i++)
            localCornerPositions[i] = matrix.MultiplyPoint(localCornerPositions[i]);

        // The index wraps with % 4 so the last line joins corner 3 back to corner 0.
        for (int i = 0; i < 4; i++)
            Gizmos.DrawLine(localCornerPositions[i], localCornerPositions[(i + 1) % 4]);
    }
}

/*
 * A full-width hint bar that builds its own children in Awake: a bottom line image, a 75%-opaque
 * black backing and a centred label. It fades in and out by playing a runtime AnimationClip on its
 * color alpha. Show and Hide change the Visible flag and ignore calls that would not change it.
 * CustomUpdate copies Text into the label on every frame.
 */
using UnityEngine;
using FlatFramework;
using HOGFramework.Constants;

public class HintLine : Widget {
	
	/// <summary>
	/// Alpha units per second, so a full fade from 0 to 1 takes 0.5 s.
	/// </summary>
	private const float speed = 2.0f;
	
	private Image bottomLine;
	private ColoredRectangle back;
	private Label textLabel;
	
	[SerializeField]
	private string text;

	private bool visible;

	public HintLine()
	{
	}
	
	public string Text
	{
		get { return text; }
		set { text = value; }
	}
	
	public bool Visible
	{
		get { return visible; }
		private set { visible = value; }
	}
	
	public override void Awake()
	{
		base.Awake();

		// The bar starts fully transparent. Show fades it in.
		color = new Color(1f, 1f, 1f, 0.0f);
		Size = new Vector2(1280, 60f);
		// AnimateColor plays its fade on this component's animation, so an Animation component is
		// added when one is missing.
		if (gameObject.GetComponent<Animation>() == null)
		{
			gameObject.AddComponent<Animation>();
		}
		
		bottomLine = new GameObject("BottomLine").AddComponent<Image>();
		Utils.ControlledSetParentTransform(bottomLine, this);
		bottomLine.Body = Body.GetByUrl("UI/BottomLine.png").GetComponent<Body>();
		bottomLine.position = new Vector3(0f, 0f, 1f);
		bottomLine.Size = new Vector2(Size.x, 3f);
		// Z-order slots 0, 1 and 2 hold the line, the backing and the label.
		ZOrderer.Set(0, bottomLine.ZOrderer);
		
		back = new GameObject("Back").AddComponent<ColoredRectangle>();
		Utils.ControlledSetParentTransform(back, this);
		back.color = new Color(0f, 0f, 0f, 0.75f);
		back.position = new Vector3(0f, 0f, 2f);
		// The backing is 60 - 3 = 57 high, leaving room for the 3-high bottom line.
		back.Size = new Vector2(Size.x, Size.y - bottomLine.Size.y);
		ZOrderer.Set(1, back.ZOrderer);
		
		textLabel = new GameObject("Label").AddComponent<Label>();
		Utils.ControlledSetParentTransform(textLabel, this);
		textLabel.Font = FlatFont.GetByUrl("Fonts/BtnsFont00.font");
		textLabel.position=new Vector3(128f,0f,1f);
		textLabel.VerticalAlign=TextOut.VerticalAlignment.Middle;
		textLabel.Align = TextOut.Alignment.Center;
		textLabel.LineSpacing = 0.7f;
		textLabel.Size=new Vector2(1024f,Size.y);
		textLabel.TextScale=new Vector2(0.5f, 0.5f);
		ZOrderer.Set(2, textLabel.ZOrderer);
		
		allowMouse = false;
		
		Visible = false;
	}

	public override void CustomUpdate()
	{
		base.CustomUpdate();
		if (textLabel != null)
		{
			textLabel.Text = text;
		}
	}

	public void AnimateColor(float destination)
	{
		// Stopping the animation and removing the old clip lets a new fade replace one that is
		// still running.
		if (animation.isPlaying)
		{
			animation.Stop();
		}
		if (animation.GetClip("Default") != null)
		{
			animation.RemoveClip("Default");
		}

		// The duration scales with the alpha still to cover. Hiding at alpha 0.4 gives a distance
		// of 0.4 and a fade of 0.2 s, starting from the current alpha.
		float distance = Mathf.Abs(destination - color.a);
		float duration = distance/speed;

		AnimationClip animationClip   = new AnimationClip();
		AnimationCurve alphaParameter = new AnimationCurve();
		alphaParameter.AddKey(0.0f, color.a);
		alphaParameter.AddKey(duration, destination);
		animationClip.SetCurve(string.Empty, this.GetType(), "color.a", alphaParameter);
		animation.AddClip(animationClip, "Default");
		animation.clip = animation.GetClip("Default");
		animation.Play();
	}

	public void Show()
	{
		if (visible)
		{
			return;
		}
		AnimateColor(1f);
		// The alert sound plays only when the bar actually changes from hidden to shown.
		AudioManager.Instance.PlaySound(Sound.BBTAlert, Sound.Volume.Full, Sound.Pan.Center, this);
		Visible = true;
	}
	
	public void Hide()
	{
		if (!visible)
		{
			return;
		}
		AnimateColor(0f);
		Visible = false;
	}

}

/*
 * Show puts a Cutscene on a new object under the given parent, after finishing any running one,
 * and Build lays out the black backdrop, the centred video and the subtitle label, then starts the
 * video and sound. Each CustomUpdate advances a clock, shows the subtitle for that moment and,
 * once nothing plays, waits waitAfterCutscene seconds before Finish. Finish stops playback,
 * removes the widget, destroys the object and clears the static instance.
 */
using System.IO;
using UnityEngine;
using FlatFramework;
using HOGFramework.Constants;
using HOGFramework.model;

// A full-screen cutscene: a video and its sound over a black screen, with .srt subtitles. A click or
// Escape skips it when skipping is allowed. After it ends (and the wait after it) it loads the level
// to load, if any, or shows the interface again if asked. Only one plays at a time.
public class Cutscene : CustomMonoBehaviour
{
	/// <summary>
	/// The running cutscene, or null when none runs, which is what IsFinished reports.
	/// </summary>
	private static Cutscene instance;

	private ColoredRectangle back;
	private Label subtitlesLabel;

	private VideoClip video;
	private AudioClip audioClip;
	private AudioManager.AudioEntry audioEntry;
	private Subtitles.IItem[] subtitles;

	private bool showInterfaceOnFinish;
	private bool showSkip;
	private string levelToLoad;
	private float waitAfterCutscene;

	private float time;
	/// <summary>
	/// Below zero until the first update that finds nothing playing; from then on it holds the
	/// clock at that moment.
	/// </summary>
	private float endTime = -1;

	public static bool IsFinished()
	{
		return instance == null;
	}

	public static Cutscene Show(Transform parentTransform, VideoClip video, AudioClip audioClip, string subtitlesUrl,
		bool showInterfaceOnFinish, bool showSkip, string levelToLoad, float waitAfterCutscene)
	{
		// Passing false keeps the replaced cutscene from loading its level, but it still shows the
		// interface if it was asked to.
		if (instance != null)
			instance.Finish(false);

		GameObject cutsceneObject = new GameObject("Cutscene");
		Utils.ControlledSetParentTransform(cutsceneObject, parentTransform);
		instance = cutsceneObject.AddComponent<Cutscene>();
		instance.video = video;
		instance.audioClip = audioClip;
		instance.showInterfaceOnFinish = showInterfaceOnFinish;
		instance.showSkip = showSkip;
		instance.levelToLoad = levelToLoad;
		instance.waitAfterCutscene = waitAfterCutscene;
		// Never null: with no URL or no resource this is an empty array, so GetSubtitle shows
		// nothing.
		instance.subtitles = LoadSubtitles(subtitlesUrl);
		instance.Build();
		return instance;
	}

	// The subtitles file "X.srt" is the text resource "X.srt.txt".
	private static Subtitles.IItem[] LoadSubtitles(string subtitlesUrl)
	{
		var srt = new SubtitlesSrt();
		if (!string.IsNullOrEmpty(subtitlesUrl))
		{
			var textAsset = Bundles.LoadResource(subtitlesUrl, typeof(TextAsset)) as TextAsset;
			if (textAsset != null)
			{
				using (TextReader reader = new StringReader(textAsset.text))
					srt.Load(reader);
			}
		}
		return srt.ToArray();
	}

	private void Build()
	{
		back = new GameObject("Back").AddComponent<ColoredRectangle>();
		Utils.ControlledSetParentTransform(back, this);
		back.color = Color.black;
		back.position = new Vector3(-128f, -24f, -400f);
		back.Size = new Vector2(1280f, 768f);
		back.OnMouseDown = BackMouseDown;

		if (video != null)
		{
			Utils.ControlledSetParentTransform(video, back);
			Vector2 videoSize = video.LocalBoundsStatic.Size;
			// Centres the video on the backdrop: an 800x600 video on the 1280x768 backdrop sits at
			// (240, 84).
			video.position = new Vector3(0.5f * (back.Size.x - videoSize.x), 0.5f * (back.Size.y - videoSize.y), 0f);
			back.ZOrderer.AddStartingAt(back.ZOrdererChildrenLowBound, video.ZOrderer);
		}

		subtitlesLabel = new GameObject("Subtitles").AddComponent<Label>();
		Utils.ControlledSetParentTransform(subtitlesLabel, back);
		subtitlesLabel.Font = FlatFont.GetByUrl("Fonts/BtnsFont00.font");
		subtitlesLabel.position = new Vector3(128f, 24f, 0f);
		subtitlesLabel.Size = new Vector2(1024f, 80f);
		subtitlesLabel.Align = TextOut.Alignment.Center;
		subtitlesLabel.VerticalAlign = TextOut.VerticalAlignment.Middle;
		subtitlesLabel.TextScale = new Vector2(0.5f, 0.5f);
		subtitlesLabel.allowMouse = false;
		subtitlesLabel.Text = string.Empty;
		back.ZOrderer.AddStartingAt(back.ZOrdererChildrenLowBound, subtitlesLabel.ZOrderer);

		WidgetController.Instance.PushWidget(new WidgetDescriptor(back, true, false));

		if (video != null)
			video.Play();
		if (audioClip != null)
			audioEntry = AudioManager.Instance.PlaySound(audioClip, Sound.Volume.Full, Sound.Pan.Center, this);
	}

	private bool IsPlaying
	{
		get
		{
			// With neither a video nor a sound this is false on the first update, so the cutscene
			// only waits waitAfterCutscene and ends.
			return (video != null && video.IsPlaying()) ||
				(audioEntry != null && audioEntry.AudioSource != null && audioEntry.AudioSource.isPlaying);
		}
	}

	private string GetSubtitle(float at)
	{
		foreach (Subtitles.IItem item in subtitles)
		{
			// Times run from Start up to but not including End, and the first matching item wins:
			// an item from 1.5 to 4.0 shows at 1.5 but not at 4.0.
			if (item.Start <= at && at < item.End)
				return item.Text;
		}
		return string.Empty;
	}

	private void BackMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
	{
		if (showSkip && mouseButton == MouseButton.Left)
			Finish(true);
	}

	private void Stop()
	{
		if (video != null)
			video.Stop();
		if (audioEntry != null && AudioManager.Instance != null)
			AudioManager.Instance.StopSound(audioEntry, true);
		// Cleared so that IsPlaying no longer sees this sound.
		audioEntry = null;
	}

	// Ends the cutscene; a level to load is loaded, else the interface comes back if asked.
	private void Finish(bool loadLevel)
	{
		Stop();
		WidgetController.Instance.ExtractWidget(back);
		Utils.ControlledDestroy(gameObject);
		if (instance == this)
			instance = null;

		if (loadLevel && !string.IsNullOrEmpty(levelToLoad))
		{
			Application.LoadLevel(levelToLoad);
			return;
		}
		if (showInterfaceOnFinish && GameController.Instance != null && GameController.Instance.hud != null)
			GameController.Instance.hud.ControlsContainer.Active = true;
	}

	public override void CustomUpdate()
	{
		base.CustomUpdate();
		// Skips a cutscene that has been replaced or finished but still gets an update before it
		// is destroyed.
		if (instance != this)
			return;

		if (showSkip && Input.GetKeyDown(KeyCode.Escape))
		{
			Finish(true);
			return;
		}

		time += Time.deltaTime;
		subtitlesLabel.Text = GetSubtitle(time);

		if (endTime < 0 && !IsPlaying)
			endTime = time;
		// Playback ending at 12.3 with a wait of 2 finishes on the first update whose clock
		// reaches 14.3; with a wait of 0 it finishes on the update that notices the end.
		if (endTime >= 0 && time - endTime >= waitAfterCutscene)
			Finish(true);
	}
}

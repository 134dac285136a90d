using System;
using UnityEngine;
using HOGFramework;
using HOGFramework.Constants;
using FlatFramework;
using HOGFramework.model;
using Utils = FlatFramework.Utils;


public class Logos : Window
{
    /// <summary>
    /// A window in milliseconds of the Default animation. A skip whose time falls in [Start, End]
    /// jumps to JumpTo.
    /// </summary>
    public class SkipInfo
    {
        public int Start;
        public int End;
        public int JumpTo;
        public string Name;

        public SkipInfo(int start, int end, int jumpTo, string name)
        {
            this.Start = start;
            this.End = end;
            this.JumpTo = jumpTo;
            this.Name = name;
        }
    }

    private Image logosImage;
    private bool loadingMainMenu;
    private AudioManager.AudioEntry musicEntry;
    /// <summary>
    /// A click at 3.2 s is 3200, which falls in the first window and jumps to 5.9 s. The "End"
    /// window also hides the image and stops the music.
    /// </summary>
    private SkipInfo[] skipInfos = new SkipInfo[]
    {
        new SkipInfo(0, 4500, 5900, String.Empty),
        new SkipInfo(5900, 10450, 11900, String.Empty),
        new SkipInfo(11900, 21650, 21650, "End")
    };

    protected override string WindowURL
    {
        get { return "Logos/Logos.wgt"; }
    }

    protected override string WidgetName
    {
        get { return "Logos"; }
    }

    private void LogosMouseDown(Widget sender, UnityEngine.Vector2 localPosition, FlatFramework.MouseButton mouseButton)
    {
        if (!this.loadingMainMenu && this.logosImage.State == Widget.WidgetState.Normal && (this.logosImage.Body as FlatAnimation).IsPlaying)
        {
            var state = (this.logosImage.Body as FlatAnimation).animation["Default"];
            // The time is read once, so a jump landing on the next window's Start does not chain
            // into a second skip.
            var time = Mathf.RoundToInt(state.time * 1000.0f);
            foreach (SkipInfo info in this.skipInfos)
            {
                if (info.Start <= time && time <= info.End)
                {
                    state.time = info.JumpTo / 1000.0f;
                    if (info.Name == "End")
                    {
                        this.logosImage.Hide();
                        AudioManager.Instance.StopMusic();
                    }
                }
            }
        }
    }

    public override void Start()
    {
        Localisation.Language = "EN";
        Bundles.AddBundle("Generic.2");


        base.Start();

        HitMapAtlas.ContainsMap(String.Empty);
        this[WidgetName].OnMouseDown += LogosMouseDown;
		
		this.logosImage = this[WidgetName] as Image;
        // The main menu is triggered from CustomUpdate when this music stops, so musicEntry must
        // be set here.
        this.musicEntry = AudioManager.Instance.PlayMusic(AudioManager.GetClipByUrl("Music/music01_logo.ogg"), Sound.Volume.Full, Sound.Pan.Center, false, 1.5f);
        Screen.fullScreen = Player.currentPlayer.FullScreen;

        this.CursorController.ShowSystemCursor = Player.currentPlayer.SystemCursor;
    }

    /// <summary>
    /// Covers the screen with a loading animation, updated in the same frame that requests the
    /// MainMenu level.
    /// </summary>
    private void ShowMainMenu()
    {
        Image loading = new GameObject("LoadingImage").AddComponent<Image>();
        loading.Body = Body.GetByUrl("Logos/Loading.ani").GetComponent<Body>();
        WidgetController.Instance.ZOrderer.AddStartingAt(0, loading.ZOrderer);
        Utils.ControlledSetParentTransform(this, loading);
        loading.position = new Vector3(-128, -24);
        loading.Size = new Vector2(1280, 768);
        loading.CustomUpdate();
        loading.Body.CustomUpdate();    // update loading ani

        // loadingMainMenu blocks further skips and keeps CustomUpdate from requesting the level
        // again.
        this.loadingMainMenu = true;
        Application.LoadLevel("MainMenu");
    }


    public override void CustomUpdate()
    {
        if(Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Escape))
        {
            this.LogosMouseDown(this[WidgetName], Vector2.zero, FlatFramework.MouseButton.Left);
        }
        // The menu loads once the music's volume reaches zero or its source or clip is gone.
        if (!this.loadingMainMenu && (this.musicEntry.Volume <= 0 || this.musicEntry.AudioSource == null || this.musicEntry.Clip == null))
        {
            this.ShowMainMenu();
        }
        else if (!this.loadingMainMenu && this.logosImage.State == Widget.WidgetState.Normal && !(this.logosImage.Body as FlatAnimation).IsPlaying)
        {
            this.logosImage.Hide();
            AudioManager.Instance.StopMusic();
        }
    }
}

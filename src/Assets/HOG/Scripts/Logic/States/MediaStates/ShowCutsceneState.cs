/*
 * Plays a video cutscene with optional audio and subtitles, then stays active until the cutscene
 * reports it has finished. Setup resolves the assets and hands everything to the game controller.
 * Update polls the global Cutscene status. LoadFromJson and SaveToJson round-trip every field, and
 * missing optional keys fall back to the same defaults the short constructor uses.
 */
using LitJson;
using HOGFramework;
using HOGFramework.model;
using FlatFramework;
using UnityEngine;
using System;

public class ShowCutsceneState : LocationState
{
    public string CutsceneUrl;
    public string AudioUrl;
    public bool ShowInterfaceOnFinish;
    public bool ShowSkip;
    public string SubtitlesUrl;
    public string WaitAfterCutscene;
    public string LevelToLoad;

    public ShowCutsceneState(Location location)
        : base(location)
    {

    }

    /// <summary>
    /// Short form that keeps the defaults: skip shown, no wait after the cutscene and no level to
    /// load.
    /// </summary>
    public ShowCutsceneState(Location location, string cutsceneUrl, string audioUrl, string subtitlesURL,
                             bool showInterfaceOnFinish) : base(location)
    {
        CutsceneUrl = cutsceneUrl;
        AudioUrl = audioUrl;
        ShowInterfaceOnFinish = showInterfaceOnFinish;
        SubtitlesUrl = subtitlesURL;
        ShowSkip = true;
        // Kept as a string because it is stored and parsed as text. Setup reads it as thousandths,
        // so "0" means no wait.
        WaitAfterCutscene = "0";
        LevelToLoad = string.Empty;
    }

    public ShowCutsceneState(Location location, string cutsceneUrl, string audioUrl, string subtitlesURL,
                             bool showInterfaceOnFinish, bool showSkip, string levelToLoad, string waitTimer)
        : base(location)
    {
        CutsceneUrl = cutsceneUrl;
        AudioUrl = audioUrl;
        ShowInterfaceOnFinish = showInterfaceOnFinish;
        SubtitlesUrl = subtitlesURL;
        ShowSkip = showSkip;
        WaitAfterCutscene = waitTimer;
        LevelToLoad = levelToLoad;
    }

    public override void Setup()
    {
        base.Setup();

        AudioClip audioClip = null;
        // With no audio URL the clip stays null and is passed on as null.
        if (!string.IsNullOrEmpty(AudioUrl))
        {
            // The Resources loader takes paths without an extension, so the extension is stripped
            // before loading.
            string resourceUrl = FlatFramework.Utils.UrlConvert(
                AudioUrl, UrlType.ResourcesRelative, UrlType.ResourcesRelativeWithoutExtension);

            audioClip = Bundles.LoadResource(resourceUrl, typeof(AudioClip)) as AudioClip;
        }

        string performanceUrlExtension;

        // Every "?" in CutsceneUrl is replaced with the quality tag. For example, "intro_?"
        // becomes "intro_hi" on high performance and "intro_lo" otherwise.
        if (PerformanceAssessor.Performance == PerformanceLevel.High)
        {
            performanceUrlExtension = "hi";
        }
        else
        {
            performanceUrlExtension = "lo";
        }

        VideoClip cutsceneClip = Body.GetByUrl(CutsceneUrl.Replace("?", performanceUrlExtension)).GetComponent<VideoClip>();

        // The wait string is divided by 1000, so "1500" becomes 1.5 and an empty string becomes 0.
        // A non-numeric string makes Convert.ToInt32 throw.
        GameController.Instance.ShowCutscene(cutsceneClip, audioClip, SubtitlesUrl, ShowInterfaceOnFinish, ShowSkip,
            LevelToLoad, !string.IsNullOrEmpty(WaitAfterCutscene) ? Convert.ToInt32(WaitAfterCutscene) / 1000f : 0);
    }

    public override void Update()
    {
        base.Update();

        if (Cutscene.IsFinished())
            Status = StateStatus.NeedTeardown;
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        CutsceneUrl = data["CutsceneUrl"].ToString();
        AudioUrl = data["AudioUrl"].ToString();
        SubtitlesUrl = data["SubtitlesUrl"].ToString();
        // Older saves without these keys get skip and interface shown, no wait, and no level load.
        ShowInterfaceOnFinish = data.AsBool("ShowInterfaceOnFinish", true);
        ShowSkip = data.AsBool("ShowSkip", true);
        WaitAfterCutscene = data.AsString("WaitAfterCutscene", "0");
        LevelToLoad = data.AsString("LevelToLoad", string.Empty);
    }

    public override JsonData SaveToJson()
    {
        JsonData json = base.SaveToJson();
        json["CutsceneUrl"] = CutsceneUrl;
        json["AudioUrl"] = AudioUrl;
        json["SubtitlesUrl"] = SubtitlesUrl;
        json["ShowInterfaceOnFinish"] = ShowInterfaceOnFinish;
        json["ShowSkip"] = ShowSkip;
        json["WaitAfterCutscene"] = WaitAfterCutscene;
        json["LevelToLoad"] = LevelToLoad;
        return json;
    }
}

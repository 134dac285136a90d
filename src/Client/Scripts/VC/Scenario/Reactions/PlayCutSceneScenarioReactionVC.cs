/*
 * Shows a cutscene with optional audio and subtitles, either queued on the topmost location's main
 * channel with the raw settings or started at once through GameController.ShowCutscene.
 */
using FlatFramework;
using HOGFramework.model.scenario.reaction;
using UnityEngine;

public class PlayCutSceneScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(PlayCutScene reaction)
    {
        if (reaction.Enqueue)
            HOGFramework.model.Player.currentPlayer.TopmostLocation.LocationScript.MainChannel.AddCutscene(reaction.Url, reaction.AudioUrl, reaction.SubtitlesUrl, reaction.ShowInterfaceOnFinish, reaction.ShowSkip, reaction.LevelToLoadOnFinish, reaction.WaitAfterCutscene);
        else
        {
            AudioClip audioClip = null;
            // A null or empty AudioUrl leaves audioClip null when it is passed to ShowCutscene.
            if (!string.IsNullOrEmpty(reaction.AudioUrl))
            {
                // The URL is converted from resource-relative form to the same form without an
                // extension before it is loaded.
                var relativeUrl = Utils.UrlConvert(reaction.AudioUrl, UrlType.ResourcesRelative, UrlType.ResourcesRelativeWithoutExtension);
                audioClip = Bundles.LoadResource(relativeUrl, typeof(AudioClip)) as AudioClip;
            }
            VideoClip videoClip = Body.GetByUrl(reaction.Url).GetComponent<VideoClip>();
	        // WaitAfterCutscene is converted to an integer and divided by 1000, so 2500 becomes
	        // 2.5f.
	        GameController.Instance.ShowCutscene(videoClip, audioClip, reaction.SubtitlesUrl, reaction.ShowInterfaceOnFinish, reaction.ShowSkip, reaction.LevelToLoadOnFinish, System.Convert.ToInt32(reaction.WaitAfterCutscene) / 1000f);
        }
    }
}

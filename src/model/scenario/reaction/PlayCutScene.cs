/*
 * Defines a queueable reaction that plays a cut scene from a URL, with optional audio and
 * subtitles. Further settings cover what follows the scene: whether the interface comes back,
 * whether skipping is offered, a level to load, and a wait. Only "URL" is required. The other keys
 * are read through AsString or AsBool with fallbacks, so that both booleans default to true and
 * the wait to "0". Save writes every key back, and Equals compares every field.
 */
using System;
using CustomCollections;
using HOGFramework.systems;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.scenario.reaction {
    public class PlayCutScene : Queueable {
        
        public string Url;
        public string AudioUrl;
        public string SubtitlesUrl;
        public bool ShowInterfaceOnFinish;
        public bool ShowSkip;
        public string LevelToLoadOnFinish;
        public string WaitAfterCutscene;

        public PlayCutScene() {
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            // The JSON key is the upper-case "URL" while the field is Url; SaveToJson uses the
            // same key, so the two stay in step.
            Url = data["URL"].ToString();
            AudioUrl = data.AsString("AudioURL");
            SubtitlesUrl = data.AsString("SubtitlesURL");
            // True is the fallback for both display flags, so leaving them out shows the interface
            // again and offers a skip.
            ShowInterfaceOnFinish = data.AsBool("ShowInterfaceOnFinish", true);
            ShowSkip = data.AsBool("ShowSkip", true);
            LevelToLoadOnFinish = data.AsString("LevelToLoadOnFinish");
            // The wait is kept as text with "0" as the fallback; it is not parsed into a number
            // here.
            WaitAfterCutscene = data.AsString("WaitAfterCutscene", "0");
        }

        public override JsonData SaveToJson() {
            JsonData data = base.SaveToJson();
            data["URL"] = Url;
            data["AudioURL"] = AudioUrl;
            data["SubtitlesURL"] = SubtitlesUrl;
            data["ShowInterfaceOnFinish"] = ShowInterfaceOnFinish;
            data["ShowSkip"] = ShowSkip;
            data["LevelToLoadOnFinish"] = LevelToLoadOnFinish;
            data["WaitAfterCutscene"] = WaitAfterCutscene;
            return data;
        }

        public override bool Equals(object obj) {
            var other = obj as PlayCutScene;
            if (other == null) return base.Equals(obj);

            return Url == other.Url
                && AudioUrl == other.AudioUrl
                && SubtitlesUrl == other.SubtitlesUrl
                && ShowInterfaceOnFinish == other.ShowInterfaceOnFinish
                && ShowSkip == other.ShowSkip
                && LevelToLoadOnFinish == other.LevelToLoadOnFinish
                && WaitAfterCutscene == other.WaitAfterCutscene;
        }
    }
}

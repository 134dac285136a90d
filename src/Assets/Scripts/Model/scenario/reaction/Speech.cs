/*
 * Defines a reaction that shows a line of speech, with an optional speaking character and a
 * voiceover URL. On load the text passes through Translator.MakeTranslatable. A missing character
 * becomes an empty string, and the voiceover is read through AsString. Save writes all three keys
 * back, with Text as it was stored after that call.
 */
using System;
using CustomCollections;
using HOGFramework.systems;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.scenario.reaction {
    public class Speech : ScenarioReaction {

        public string Character;
        public string Text;
        public string VoiceoverUrl;

        public Speech() {
        }

        public Speech(string name, string text, string character, string voiceoverUrl)
        {
            Text = text;
            Character = character;
            VoiceoverUrl = voiceoverUrl;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver)
        {
            base.LoadFromJson(data, locationResolver);

            // Text is the one required key here; it is read with the indexer and has no existence
            // check.
            Text = Translator.MakeTranslatable(data["Text"].ToString());
            // When "Character" is missing, an empty string is stored rather than null. Save then
            // writes "" back, so after a round trip the key is present.
            Character = (data.Exists("Character") ? data["Character"].ToString() : string.Empty);
            VoiceoverUrl = data.AsString("Voiceover");
        }

        public override JsonData SaveToJson()
        {
            JsonData data = base.SaveToJson();
            data["Text"] = Text;
            data["Character"] = Character;
            data["Voiceover"] = VoiceoverUrl;
            return data;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Speech;
            if (other == null) return base.Equals(obj);

            // All three strings must match for equality, so the same text spoken by another
            // character or with another voiceover is a different Speech.
            return Text == other.Text
                && Character == other.Character
                && VoiceoverUrl == other.VoiceoverUrl;
        }
    }
}

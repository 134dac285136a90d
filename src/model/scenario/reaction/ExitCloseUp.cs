/*
 * Defines a queueable reaction that leaves a close-up and may move on to another location with a
 * black or white fade. The destination is optional. If "GoToLocation" is present it is resolved
 * and the fade colour is read, and if absent Location is null. Save mirrors this by writing both
 * keys only when Location is set. The fade travels as the text "Black" or "White", so only those
 * two colours survive a round trip.
 */
using System;
using CustomCollections;
using HOGFramework.systems;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.scenario.reaction {
    public class ExitCloseUp : Queueable {
        public Location Location;
        public Color FadeColor;

        public ExitCloseUp() {}

        public ExitCloseUp(bool enqueue) {
            Enqueue = enqueue;
        }

        public override void LoadFromJson(JsonData data, 
            IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            // The fade colour is read only when there is a destination, so without one FadeColor
            // keeps whatever value it had before loading.
            if (data.Exists("GoToLocation")) {
                Location = (locationResolver[data["GoToLocation"].ToString()]);
                // Anything other than "Black" gives white; for example, "Red" or "black" in lower
                // case loads as Color.white. A missing key counts as "Black".
                FadeColor = (data.AsString("FadeColor", "Black") == "Black" ? Color.black : Color.white);
            }
            else {
                Location = null;
            }
        }

        public override JsonData SaveToJson() {
            JsonData data = base.SaveToJson();
            // A null Location leaves both keys out, which loads back as a null Location.
            if (Location != null) {
                data["GoToLocation"] = Location.ID;
                // Any colour that is not exactly Color.black, such as grey, is saved as "White"
                // and reloads as Color.white.
                data["FadeColor"] = (FadeColor == Color.black ? "Black" : "White");
            }
            return data;
        }

        public override bool Equals(object obj) {
            var other = obj as ExitCloseUp;
            if (other == null) return base.Equals(obj);

            // The exact-type check stops an ExitCloseUp from matching an instance of a class
            // derived from it, even when the fields agree.
            return other.GetType() == GetType()
                && Location == other.Location
                && FadeColor == other.FadeColor;
        }
    }
}

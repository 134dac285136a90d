/*
 * Adds a fade colour to the location switch, stored in JSON as the name "Black" or "White".
 */
using CustomCollections;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.scenario.reaction {
    /// <summary>
    /// Travels to another location, fading through FadeColor.
    /// </summary>
    public class GoToLocation : SwitchLocation {

        public Color FadeColor;

        public GoToLocation() {
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            // A missing key reads as black, and any name other than "Black" reads as white.
            FadeColor = (data.AsString("FadeColor", "Black") == "Black" ? Color.black : Color.white);
        }

        public override JsonData SaveToJson() {
            var data = base.SaveToJson();
            // Every colour that is not exactly black saves as "White", so only black and white
            // survive a round trip.
            data["FadeColor"] = (FadeColor == Color.black ? "Black" : "White");
            return data;
        }

    }
}

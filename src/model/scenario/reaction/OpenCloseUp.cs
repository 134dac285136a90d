/*
 * Defines a reaction that opens a close-up by reusing SwitchLocation as it is. It adds no fields
 * or behaviour; the constructor passes the target location to the base.
 */
using CustomCollections;
using HOGFramework.systems;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.scenario.reaction {
    public class OpenCloseUp : SwitchLocation {
        public OpenCloseUp() {
        }

        public OpenCloseUp(Location location) : base(location) {
        }
    }
}

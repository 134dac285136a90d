using CustomCollections;
using HOGFramework.model.scenario;
using HOGFramework.model.scenario.action;
using HOGFramework.model.scenario.calculator;
using HOGFramework.model.scenario.condition;
using HOGFramework.model.scenario.reaction;
using LitJson;

namespace HOGFramework.model {
    /// <summary>
    /// The game's rules: which reactions answer which action under which condition.
    /// JSON (resource "Game/Scenario" and the saved "Scenario"): {"Items": [ScenarioItem]}.
    /// </summary>
    public class Scenario {

        private List<ScenarioItem> items = new List<ScenarioItem>();

        public Scenario() {
        }

        public IImmutableList<ScenarioItem> Items {
            get { return items; }
        }

        /// <summary>
        /// The reactions of the items answering the action whose condition holds;
        /// if there are none, the fail reactions of the first answering item that has some.
        /// </summary>
        public ScenarioReaction[] GetReaction(ScenarioAction action) {
            return GetReaction(action, false);
        }

        /// <summary>
        /// The same as GetReaction, over the default items.
        /// </summary>
        public ScenarioReaction[] GetDefaultReaction(ScenarioAction action) {
            return GetReaction(action, true);
        }

        private ScenarioReaction[] GetReaction(ScenarioAction action, bool defaultItems) {
            var reactions = new List<ScenarioReaction>();
            IImmutableList<ScenarioReaction> failReactions = null;
            foreach (var item in items) {
                if (item.Default != defaultItems || !Equals(item.Action, action)) {
                    continue;
                }

                if (item.Condition == null || item.Condition.Check()) {
                    reactions.AddRange(item.Reactions);
                } else if (failReactions == null && item.Condition.FailReactions.Count > 0) {
                    failReactions = item.Condition.FailReactions;
                }
            }

            if (reactions.Count == 0 && failReactions != null) {
                reactions.AddRange(failReactions);
            }
            return reactions.ToArray();
        }

        /// <summary>
        /// Points at the nearest thing the player can do: here, or the first step of the way to it.
        /// Null when there is nothing.
        /// </summary>
        public Hint GetHint() {
            var player = Player.currentPlayer;
            if (player.TopmostLocation == null) {
                return null;
            }

            var pathFinder = new LocationPathFinder(this, player.CurrentLocation, player.CurrentCloseUpLocation);

            ScenarioItem target = null;
            var targetDistance = int.MaxValue;
            foreach (var item in items) {
                if (!IsHintable(item)) {
                    continue;
                }

                var location = (item.Action as MouseDown).Entity.Location;
                if (!pathFinder.LocationReachable(location)) {
                    continue;
                }

                var distance = pathFinder.GetDistanceToLocation(location);
                if (distance < targetDistance) {
                    target = item;
                    targetDistance = distance;
                }
            }

            if (target == null) {
                return null;
            }

            var entity = (target.Action as MouseDown).Entity;
            if (targetDistance > 0) {
                var portal = pathFinder.GetFirstPortalScenarioItem(entity.Location);
                var portalAction = portal.Action as MouseDown;
                if (portalAction == null) {
                    return new Hint("$I should leave this place$");
                }
                return new Hint("$I should go there$", new Hint.EntityPosition(portalAction.Entity));
            }

            if (ScenarioItemAnalyzer.IsSimpleClickPickUpItem(target)) {
                return new Hint("$Pick this up$", new Hint.EntityPosition(entity));
            }

            var cursor = target.Condition as Cursor;
            if (ScenarioItemAnalyzer.IsInteractionItem(target) && cursor.Entity != null && player.Cursor != cursor.Entity) {
                return new Hint("$Use this here$", new Hint.Position[] {
                    new Hint.EntityPosition(cursor.Entity),
                    new Hint.EntityPosition(entity)
                });
            }

            return new Hint("$Take a look here$", new Hint.EntityPosition(entity));
        }

        /// <summary>
        /// A click the player can make now that moves the game on.
        /// </summary>
        private static bool IsHintable(ScenarioItem item) {
            if (item.Default) {
                return false;
            }

            var mouseDown = item.Action as MouseDown;
            if (mouseDown == null || !mouseDown.GetIsFeasible()) {
                return false;
            }

            if (!ScenarioItemAnalyzer.CheckCondition(item.Condition)) {
                return false;
            }

            if (ScenarioItemAnalyzer.IsInteractionArea(item)) {
                return false;
            }

            // Travelling is the way to a goal, not a goal, unless it leads into a hidden-object scene.
            if (ScenarioItemAnalyzer.IsSwitchLocationItem(item) && !ScenarioItemAnalyzer.IsGoToHOGOrFROGItem(item)) {
                return false;
            }

            // Items that only do nothing count when they ask to.
            foreach (var reaction in item.Reactions) {
                var none = reaction as None;
                if (none == null || none.ConsiderByHint) {
                    return true;
                }
            }
            return false;
        }

        public void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            items.Clear();
            if (data.Exists("Items")) {
                for (int i = 0; i < data["Items"].Count; i++) {
                    var item = new ScenarioItem();
                    item.LoadFromJson(data["Items"][i], locationResolver);
                    items.Add(item);
                }
            }
        }

        public JsonData SaveToJson() {
            var data = new JsonData(JsonType.Object);
            data["Items"] = new JsonData(JsonType.Array);
            foreach (var item in items) {
                data["Items"].Add(item.SaveToJson());
            }
            return data;
        }

    }
}

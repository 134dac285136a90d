/*
 * Static predicates that sort ScenarioItems by their reactions and conditions. Most test for
 * exactly one reaction of a given type. Some also require the item's condition to pass now, with a
 * null condition counting as passing. The instance constructor does nothing, and every member is
 * static.
 */
using HOGFramework.model.location.objective;
using HOGFramework.model.scenario.condition;
using HOGFramework.model.scenario.reaction;

#pragma warning disable 108,114

namespace HOGFramework.model.scenario.calculator {
    class ScenarioItemAnalyzer {
        public ScenarioItemAnalyzer() {
        }

        /// <summary>
        /// A null condition counts as met. Otherwise this calls FeasibleCheck, which can be looser
        /// than Check: for Cursor it tests the inventory, not the cursor.
        /// </summary>
        public static bool CheckCondition(ScenarioCondition scenarioCondition) {
            if (scenarioCondition == null) {
                return true;
            }
            return scenarioCondition.FeasibleCheck();
        }

        public static bool IsSimpleClickPickUpItem(ScenarioItem item) {
            PickUp[] pickups = item.GetSpecificReactions<PickUp>();
            // Requires exactly one PickUp reaction; an item with two PickUp reactions is not a
            // simple pick-up.
            return (item.Condition == null || item.Condition.Check()) && pickups.Length == 1;
        }

        public static bool IsSwitchLocationItem(ScenarioItem item) {
            // Exactly one SwitchLocation reaction; the condition is not considered here.
            return item.GetSpecificReactions<SwitchLocation>().Length == 1;
        }

        public static bool IsGoToLocationItem(ScenarioItem item) {
            return item.GetSpecificReactions<GoToLocation>().Length == 1;
        }

        public static bool IsOpenCloseUpItem(ScenarioItem item) {
            return item.GetSpecificReactions<OpenCloseUp>().Length == 1 && (item.Condition == null || item.Condition.Check());
        }


        public static bool IsInteractionArea(ScenarioItem item) {
            // True only when the sole reaction is a Think; any extra reaction makes it false.
            return item.Reactions.Count == 1 && item.Reactions[0] is Think && (item.Condition == null || item.Condition.Check());
        }

        /// <summary>
        /// Item which leads to either HOG space or FROG space.
        /// </summary>
        public static bool IsGoToHOGOrFROGItem(ScenarioItem item) {
            var goToLocationReactions = item.GetSpecificReactions<GoToLocation>();

            if (goToLocationReactions.Length != 1) {
                return false;
            }

            var targetLocation = goToLocationReactions[0].Location;
            // Classifies by the target's current objective, so the answer can change as that
            // location's objective changes.
            return targetLocation.CurrentObjective is EntityListObjective || targetLocation.CurrentObjective is FROGObjective;
        }

        /// <summary>
        /// Searches the condition tree recursively through And, Or and Not, trying each branch only
        /// while no match has been found. A null condition yields false, because null is never of
        /// type T.
        /// </summary>
        private static bool IsConditionContains<T>(ScenarioCondition condition) where T : ScenarioCondition {
            var result = condition is T;
            if (!result && condition is And) {
                foreach (var c in (condition as And).Conditions) {
                    result |= IsConditionContains<T>(c);
                }
            }
            if (!result && condition is Or) {
                foreach (var c in (condition as Or).Conditions) {
                    result |= IsConditionContains<T>(c);
                }
            }
            if (!result && condition is Not) {
                result = IsConditionContains<T>((condition as Not).Condition);
            }
            return result;
        }

        /// <summary>
        /// Item that has cursor as condition part.
        /// </summary>
        public static bool IsCursorConditionItem(ScenarioItem item) {
            return IsConditionContains<Cursor>(item.Condition);
        }

        /// <summary>
        /// Item with Cursor condition that is satisfied now
        /// </summary>
        public static bool IsInteractionItem(ScenarioItem item) {
            // Only a top-level Cursor condition counts; a Cursor nested inside And or Or does not.
            // CheckCondition calls FeasibleCheck, which tests that the entity is in the inventory,
            // or that it is null.
            Cursor c = item.Condition as Cursor;
            return c != null && CheckCondition(c);
        }

    }
}

/*
 * Finds the shortest route over game locations linked by clickable items. The search starts from
 * the open close-up, or from the current location when there is no close-up. The constructor first
 * runs InitPortalsMap, which collects the usable location-switching items into a map from source
 * location to target location. It then runs FindPaths, a breadth-first search over that map, and
 * stores one Node for each reachable location. The query methods only read the stored paths, so
 * results reflect the scenario state at construction time.
 */
using CustomCollections;
using HOGFramework.model.scenario.action;
using HOGFramework.model.scenario.reaction;

namespace HOGFramework.model.scenario.calculator {
    public class LocationPathFinder {
        /// <summary>
        /// One entry of the search tree: the hop count from the origin, the location this one was
        /// reached from, and the item that made that hop. The origin itself gets 0, null, null.
        /// </summary>
        public class Node {
            public readonly int DistanceToOrigin;
            public readonly Location Predecessor;
            public readonly ScenarioItem PredecessorScenarioItem;

            public Node(int distanceToOrigin, Location predecessor, ScenarioItem predecessorScenarioItem) {
                DistanceToOrigin = distanceToOrigin;
                Predecessor = predecessor;
                PredecessorScenarioItem = predecessorScenarioItem;
            }
        }

        private readonly Scenario scenario;
        private readonly Location currentLocation;
        private readonly Location currentCloseUp;
        /// <summary>
        /// Maps each source location to its targets, and each target to the item that leads there.
        /// If several items link the same pair, the one assigned last wins.
        /// </summary>
        private readonly Dictionary<Location, Dictionary<Location, ScenarioItem>> locationPortals = new Dictionary<Location, Dictionary<Location, ScenarioItem>>();
        /// <summary>
        /// Maps every reachable location to its Node. A location missing from this dictionary is
        /// unreachable from the origin.
        /// </summary>
        private readonly Dictionary<Location, Node> paths = new Dictionary<Location, Node>();

        public LocationPathFinder(Scenario scenario, Location currentLocation, Location currentCloseUp) {
            this.scenario = scenario;
            this.currentLocation = currentLocation;
            this.currentCloseUp = currentCloseUp;
            // The portal map must be complete before FindPaths runs, because the search reads
            // nothing else.
            InitPortalsMap();
            FindPaths();
        }

        private Location TopmostLocation {
            get {
                // An open close-up is used as the search origin instead of the location beneath
                // it.
                return currentCloseUp ?? currentLocation;
            }
        }

        private void InitPortalsMap() {
           
            foreach (var item in scenario.Items) {
              
                if (item.GetSpecificReaction<SwitchLocation>() == null) {
                    continue;
                }
               
                // Items whose condition currently fails are not portals; a null condition counts
                // as passing.
                if (item.Condition != null && !item.Condition.Check()) {
                    continue;
                }
               
                if (item.Action == null || !item.Action.GetIsFeasible()) {
                    continue;
                }

                // Only MouseDown actions qualify, because the source location is taken from the
                // clicked entity's Location.
                if (!(item.Action is MouseDown)) {
                    continue;
                }

                var entity = (item.Action as MouseDown).Entity;
                var location = entity.Location;
                if (!locationPortals.ContainsKey(location)) {
                    locationPortals.Add(location, new Dictionary<Location, ScenarioItem>());
                }
               
                var targetLocation = item.GetSpecificReaction<SwitchLocation>().Location;
                // Indexer assignment rather than Add, so a second item for the same source and
                // target replaces the first instead of throwing.
                locationPortals[location][targetLocation] = item;
            }

            // add CurrentCloseUp to current location
            if (currentCloseUp != null) {
                // Adds an edge from the close-up back to the location beneath it, using a
                // ScenarioItem built with an ExitCloseUp reaction and two nulls. A real portal for
                // that edge is kept if one exists. Without this edge, the search could leave the
                // close-up only through its own switching items.
                if (!locationPortals.ContainsKey(currentCloseUp)) {
                    locationPortals.Add(currentCloseUp, new Dictionary<Location, ScenarioItem>());
                }
                if (!locationPortals[currentCloseUp].ContainsKey(currentLocation)) {
                    locationPortals[currentCloseUp][currentLocation] = new ScenarioItem(new HOGFramework.model.scenario.reaction.ExitCloseUp(), null, null);
                }
            }
        }

        private void FindPaths() {
            var queue = new System.Collections.Generic.Queue<Location>();
            // Breadth-first order means the first time a location is reached, it has the fewest
            // hops, so later sightings are skipped. Example: with origin A and portals A->B, B->C
            // and A->C, C gets distance 1 via A, not 2 via B.
            paths.Add(TopmostLocation, new Node(0, null, null));
            queue.Enqueue(TopmostLocation);
            while (queue.Count > 0) {
                var location = queue.Dequeue();
                // A location with no outgoing portals is a dead end; it stays reachable but adds
                // nothing to the queue.
                if (!locationPortals.ContainsKey(location)) {
                    continue;
                }
               
                // Every target reached from this location gets one hop more than the location
                // itself.
                var distance = paths[location].DistanceToOrigin + 1;
                foreach (var targetLocation in locationPortals[location].Keys) {
                    if (paths.ContainsKey(targetLocation)) {
                        continue;
                    }
                   
                    paths.Add(targetLocation, new Node(distance, location, locationPortals[location][targetLocation]));
                    queue.Enqueue(targetLocation);
                }
            }
        }

        public bool LocationReachable(Location location) {
            return paths.ContainsKey(location);
        }

        /// <summary>
        /// Uses the dictionary indexer, so an unreachable location throws KeyNotFoundException;
        /// call LocationReachable first.
        /// </summary>
        public int GetDistanceToLocation(Location location) {
            return paths[location].DistanceToOrigin;
        }

        /// <summary>
        /// return first ScenarioItem that leads to given location
        /// e.g., X means items on the path
        ///     X    X
        /// A -> B -> C -> D
        /// or
        /// A <- B < -C < -D
        /// 
        /// returns corresponding "A -> B" item for both cases when called with D
        /// </summary>
        public ScenarioItem GetFirstPortalScenarioItem(Location location) {
            // The origin needs no portal to reach it.
            if (location == TopmostLocation) {
                return null;
            }

            var node = paths[location];
            // Walks predecessors back until it finds the node whose predecessor is the origin;
            // that node's item is the first hop. Example: for origin A and route A->B->C->D,
            // called with D it steps to C, then to B, stops because B's predecessor is A, and
            // returns the A->B item.
            while (node.Predecessor != TopmostLocation) {
                location = paths[location].Predecessor;
                node = paths[location];
            }

            return node.PredecessorScenarioItem;
        }

    }
}

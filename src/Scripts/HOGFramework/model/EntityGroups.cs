/*
 * Reads two lists of entity groups, "Groups" and "Alternatives", from JSON and indexes each so
 * that any member entity maps to the other members of its group. LoadFromJson must run before the
 * lookups return anything. GetGroup and GetAlternatives then answer from the indexes and return
 * null for entities in no group.
 */
using System;
using CustomCollections;
using LitJson;
using UnityEngine;
using Object = UnityEngine.Object;

using HOGFramework.model;
using HOGFramework.model.entity;

public class EntityGroups
{
    /// <summary>
    /// Groups as loaded, each a list of entities resolved from "location.entity" strings;
    /// entityGroups is rebuilt from them.
    /// </summary>
    private readonly List<List<Entity>> groups = new List<List<Entity>>();
    private readonly Dictionary<Entity, List<Entity>> entityGroups = new Dictionary<Entity, List<Entity>>();
    private readonly List<List<Entity>> alternatives = new List<List<Entity>>();
    private readonly Dictionary<Entity, List<Entity>> entityAlternatives = new Dictionary<Entity, List<Entity>>();

    /// <summary>
    /// Clears target and maps every member of every group to the other members, skipping repeats;
    /// for example, [A, B, C] gives A→[B, C], B→[A, C], C→[A, B]. Dictionary.Add throws if an
    /// entity appears in two groups of the same source or twice in one group.
    /// </summary>
    private void RebuildEntityGroups(List<List<Entity>> source, Dictionary<Entity, List<Entity>> target)
    {
        target.Clear();
        foreach (var group in source)
        {
            for (int i = 0; i < group.Count; i++)
            {
                var otherEntities = new List<Entity>();
                for (int j = 0; j < group.Count; j++)
                {
                    if (i == j) continue;
                    if (!otherEntities.Contains(group[j])) otherEntities.Add(group[j]);
                }
                target.Add(group[i], otherEntities);
            }
        }
    }

    /// <summary>
    /// Refills accumulator from the JSON array of arrays under name; a missing key leaves it empty.
    /// Resolution uses the FromString overload without a current location, so an unknown name
    /// throws. That leaves the groups read so far in accumulator and the indexes not rebuilt.
    /// </summary>
    private void LoadGroups(List<List<Entity>> accumulator, JsonData data, string name, IImmutableDictionary<string, Location> locationResolver)
    {
        accumulator.Clear();

        if (!data.Exists(name)) return;

        for (int i = 0; i < data[name].Count; i++)
        {
            var groupData = data[name][i];
            var entityGroup = new List<Entity>();

            for (int j = 0; j < groupData.Count; j++)
            {
                entityGroup.Add(Entity.FromString(groupData[j].ToString(), locationResolver));
            }

            accumulator.Add(entityGroup);
        }
    }

    public void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver)
    {
        this.LoadGroups(this.groups, data, "Groups", locationResolver);
        this.LoadGroups(this.alternatives, data, "Alternatives", locationResolver);

        this.RebuildEntityGroups(this.groups, this.entityGroups);
        this.RebuildEntityGroups(this.alternatives, this.entityAlternatives);
    }

    /// <summary>
    /// Returns the stored list itself, not a copy, or null when the entity is in no group.
    /// </summary>
    public List<Entity> GetGroup(Entity entity)
    {
        if (this.entityGroups.ContainsKey(entity))
        {
            return this.entityGroups[entity];
        }

        return null;
    }

    public List<Entity> GetAlternatives(Entity entity)
    {
        if (this.entityAlternatives.ContainsKey(entity))
        {
            return this.entityAlternatives[entity];
        }

        return null;
    }

}

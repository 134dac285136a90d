/*
 * Sets a field on a location script from a string, converting the text to the field's type.
 */
using System;
using System.Reflection;
using HOGFramework.model.scenario.reaction;

public class SetFieldValueScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(SetFieldValue reaction)
    {
        var locationScript = reaction.Location.LocationScript;
        // The lookup ignores case and covers public and non-public instance fields; an unknown
        // name makes the reaction do nothing.
        const BindingFlags bindFlags = BindingFlags.FlattenHierarchy | BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        FieldInfo field = locationScript.GetType().GetField(reaction.Name, bindFlags);
        if (field == null)
            return;
        // Booleans are true only for "True" in any case, so "1" gives false; other types use
        // Enum.Parse or invariant-culture Convert.ChangeType, so "1.5" reads as 1.5 in any locale.
        if (field.FieldType == typeof(bool))
            field.SetValue(locationScript, string.Equals(reaction.Value, "True", StringComparison.InvariantCultureIgnoreCase));
        else field.SetValue(locationScript, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, reaction.Value) : Convert.ChangeType(reaction.Value, field.FieldType, System.Globalization.CultureInfo.InvariantCulture));
    }
}

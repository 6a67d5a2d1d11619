/*
 * Splits value objects into groups, where each group is either fixed by name with an optional
 * condition or named per object by a delegate. CreateGroups first creates an empty list for every
 * named group, so that group is reported even when nothing matches. It then tests each object
 * against every setting in turn. A setting that yields a name adds the object to that name's list,
 * and the list is created on demand for dynamically named groups. Settings that produce the same
 * name share one list, and repeated objects are removed when the results are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Linq.Dynamic.Core;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Report.CategoryCounter
{
    using static Results;

    public static class Grouper
    {
        /// <summary>
        /// Base type for the two shown variants only; getGroupNameOrNull throws for any other
        /// subclass.
        /// </summary>
        public abstract class GroupSetting
        {
            protected GroupSetting() { }
        }

        public class NamedGroupSetting : GroupSetting
        {
            public NamedGroupSetting(string aName, DelegateWithExpression aConditionMethodOrNull, GroupPosition aPosition, Color? aColorOrNull)
            {
                // The name is the key of the group dictionary, so an empty or whitespace name is
                // rejected up front.
                if (string.IsNullOrWhiteSpace(aName))
                    throw new ArgumentNullException(nameof(aName));
                Name = aName;
                ConditionMethodOrNull = aConditionMethodOrNull;
                Position = aPosition;
                ColorOrNull = aColorOrNull;
            }

            public string Name { get; }
            /// <summary>
            /// Signature Method: bool Condition(object aParticle, ValueProvider.IValues aValues)
            /// </summary>
            public DelegateWithExpression ConditionMethodOrNull { get; }
            public GroupPosition Position { get; }
            public Color? ColorOrNull { get; }
        }

        public class DynamicGroupSetting : GroupSetting
        {
            public DynamicGroupSetting(DelegateWithExpression aGroupNameMethod, DelegateWithExpression aConditionMethodOrNull = null)
            {
                GroupNameMethod = aGroupNameMethod ?? throw new ArgumentNullException(nameof(aGroupNameMethod));
                ConditionMethodOrNull = aConditionMethodOrNull;
            }

            /// <summary>
            /// Convenience overload for raw delegates that uses "Unknown" as the expression text in
            /// error messages; a null group-name delegate still fails through
            /// DelegateWithExpression's null check.
            /// </summary>
            public DynamicGroupSetting(Delegate aGroupNameMethod, Delegate aConditionMethodOrNull = null)
            {
                GroupNameMethod = new DelegateWithExpression(aGroupNameMethod, "Unknown");
                if (aConditionMethodOrNull != null)
                    ConditionMethodOrNull = new DelegateWithExpression(aConditionMethodOrNull, "Unknown");
            }

            /// <summary>
            /// Signature Method: bool Condition(object aParticle, ValueProvider.IValues aValues)
            /// </summary>
            public DelegateWithExpression ConditionMethodOrNull { get; }
            public DelegateWithExpression GroupNameMethod { get; }
        }

        public static List<GroupResult> CreateGroups(List<ValueObjectWithValues> aValueObjectsWithValues, List<GroupSetting> aGroupSettings)
        {
            Dictionary<string, List<object>> groupDictionary = new Dictionary<string, List<object>>();

            foreach (NamedGroupSetting namedGroupSetting in aGroupSettings.OfType<NamedGroupSetting>())
                groupDictionary[namedGroupSetting.Name] = new List<object>();

            foreach (ValueObjectWithValues element in aValueObjectsWithValues)
            {
                foreach (GroupSetting groupSetting in aGroupSettings)
                {
                    string groupNameOrNull = getGroupNameOrNull(element, groupSetting);
                    addToGroupDictionaryIfNotNull(groupDictionary, element, groupNameOrNull);
                }
            }

            // Distinct drops repeats of the same object within one group, which occur when a named
            // group and a dynamic group both resolve to "A" for one object and would otherwise
            // list it twice.
            return groupDictionary.Select(x => new GroupResult(x.Key, x.Value.Distinct().ToList())).ToList();
        }

        private static void addToGroupDictionaryIfNotNull(Dictionary<string, List<object>> aGroupDictionary, ValueObjectWithValues aValueObjectWithValues, string aGroupNameOrNull)
        {
            // Null means the setting's condition was not met, so the object is skipped for this
            // setting only and may still join groups from other settings.
            if (aGroupNameOrNull != null)
            {
                if (!aGroupDictionary.TryGetValue(aGroupNameOrNull, out List<object> objects))
                {
                    objects = new List<object>();
                    aGroupDictionary[aGroupNameOrNull] = objects;
                }

                objects.Add(aValueObjectWithValues.ValueObject);
            }
        }

        private static string getGroupNameOrNull(ValueObjectWithValues aValueObjectWithValues, GroupSetting aGroupSetting)
        {
            string groupNameOrNull;

            if (aGroupSetting is DynamicGroupSetting dynamicGroup)
                groupNameOrNull = getDynamicGroupNameIfMatch(dynamicGroup, aValueObjectWithValues.Values);
            else if (aGroupSetting is NamedGroupSetting namedGroup)
                groupNameOrNull = getNamedGroupNameIfMatch(namedGroup, aValueObjectWithValues.Values);
            else
                throw new Exception("Not Implemented");

            return groupNameOrNull;
        }

        private static string getNamedGroupNameIfMatch(NamedGroupSetting aNamedGroup, object[] aParams)
        {
            // The object's Values array is passed as the condition's argument list, and a null
            // condition makes every object match.
            bool conditionIsMet = InvokeHelper.InvokeBoolOrTrue(aParams, aNamedGroup.ConditionMethodOrNull);

            if (!conditionIsMet)
                return null;

            return aNamedGroup.Name;
        }

        private static string getDynamicGroupNameIfMatch(DynamicGroupSetting aDynamicGroup, object[] aParams)
        {
            bool conditionIsMet = InvokeHelper.InvokeBoolOrTrue(aParams, aDynamicGroup.ConditionMethodOrNull);

            if (!conditionIsMet)
                return null;

            // Evaluated only after the condition passes, so the name delegate never sees objects
            // the condition rejected.
            string groupName = InvokeHelper.InvokeString(aParams, aDynamicGroup.GroupNameMethod);

            // Null, empty or whitespace names all collapse into one "Unknown" group instead of the
            // object being dropped.
            if (string.IsNullOrWhiteSpace(groupName))
                groupName = "Unknown";

            return groupName;
        }

        /// <summary>
        /// One output group: its name and its member objects, with duplicates already removed by
        /// CreateGroups.
        /// </summary>
        public class GroupResult
        {
            public GroupResult(string aGroupName, List<object> aGroupValueObjects)
            {
                GroupName = aGroupName;
                GroupValueObjects = aGroupValueObjects;
            }

            public string GroupName { get; }
            public List<object> GroupValueObjects { get; }
        }
    }
}

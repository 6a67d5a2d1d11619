/*
 * Holds one selectable camera configuration: a task, a display name, an ordered list of mode/value
 * pairs and a default flag. Equality and hashing use only the task and the pairs in order, so two
 * entries that differ only in display name or default flag compare equal. ModeAndValue is the pair
 * type, and two pairs are equal when both their strings match ordinally.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.CCDService.Contracts.Configuration {
    public class CCDModeEntry {

        public CCDModeEntry(CCDTask aTask, string aDisplayName, List<ModeAndValue> aModeAndValues, bool aIsDefault) {
            Task = aTask;
            DisplayName = aDisplayName;
            ModeAndValues = aModeAndValues;
            IsDefault = aIsDefault;
        }

        public CCDTask Task { get; }
        public string DisplayName { get; }
        public List<ModeAndValue> ModeAndValues { get; }
        public bool IsDefault { get; }
        /// <summary>
        /// Joins the pairs one per line, e.g. [Gain/2, Speed/1] gives "Gain = 2\nSpeed = 1"; an
        /// empty list yields an empty string.
        /// </summary>
        public string ModeAndValuesAsString => string.Join("\n", ModeAndValues.Select(x => x.Mode + " = " + x.Value));

        public override string ToString() {
            return DisplayName + ", IsDefault = " + IsDefault;
        }

        public override bool Equals(object obj) {
            var entryToTestAgainst = obj as CCDModeEntry;
            if (entryToTestAgainst == null) {
                return false;
            }
            return this.Task == entryToTestAgainst.Task && allModesAreEqual(this.ModeAndValues, entryToTestAgainst.ModeAndValues);
        }

        public override int GetHashCode() {
            var hash = 305175781;
            // Folds in the task and then each pair in list order, matching Equals: equal entries
            // hash alike, while the same pairs in another order usually hash differently.
            hash = (hash * 42643801) + this.Task.GetHashCode();
            foreach (var mode in this.ModeAndValues) {
                hash = (hash * 42643801) + mode.GetHashCode();
            }
            return hash;
        }

        private static bool allModesAreEqual(List<ModeAndValue> modesA, List<ModeAndValue> modesB) {
            if (modesA.Count != modesB.Count) {
                return false;
            }
            // Pairs are compared position by position, so the same pairs in a different order
            // count as unequal.
            return modesA.Select((mode, index) => mode.Equals(modesB.ElementAt(index))).All(equals => equals);
        }
    }

    public class ModeAndValue {

        public ModeAndValue(string aMode, string aValue) {
            Mode = aMode;
            Value = aValue;
        }

        public string Mode { get; }
        public string Value { get; }

        public override bool Equals(object obj) {
            var anotherModeAndValue = obj as ModeAndValue;
            if (anotherModeAndValue == null) {
                return false;
            }
            return anotherModeAndValue.Mode == this.Mode && anotherModeAndValue.Value == this.Value;
        }

        public override int GetHashCode() {
            var hashCode = 67545708;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Mode);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Value);
            return hashCode;
        }

        public override string ToString() {
            return Mode + " = " + Value;
        }
    }
}

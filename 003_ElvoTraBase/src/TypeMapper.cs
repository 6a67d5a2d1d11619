/*
 * Holds a fixed set of pairs that translate values in both directions between two types. The
 * constructor rejects a set in which either side repeats a value. For each side whose type is an
 * enum, it also demands that every member of that enum appears. The pairs are then stored, and
 * each Map overload scans them for the first match on the opposite side.
 */
using System;
using System.Linq;

namespace ElvoTra.Base
{
    public class TypeMapper<T1, T2>
    {
        private readonly Mapping[] mappings;

        public record Mapping(T1 V1, T2 V2){ }

        public TypeMapper(params Mapping[] aMappings)
        {
            // Duplicates are checked before enum coverage, so a set with both problems reports the
            // duplicate.
            throwIfMultipleEqualValues(aMappings);
            throwIfNotAllEnumValuesHandled(aMappings);

            // The array passed in is kept as given, not copied.
            mappings = aMappings;
        }

        static void throwIfNotAllEnumValuesHandled(Mapping[] aMappings)
        {
            var types1 = aMappings.Select(x => x.V1).ToArray();
            var types2 = aMappings.Select(x => x.V2).ToArray();

            throwIfEnumValueMissing(types1);
            throwIfEnumValueMissing(types2);
        }

        static void throwIfEnumValueMissing<EnumT>(EnumT[] aValues)
        {
            var enumType = typeof(EnumT);

            if (enumType.IsEnum == false)
                return; // we cannot check non enum types

            var allValuesOfEnumType = ((EnumT[])Enum.GetValues(enumType)).ToList();

            // Example: for an enum with members A, B and C and mappings using only A and C, this
            // list holds B. Only the first missing member is named in the exception.
            var valuesOfEnumTypeThatAreNotInTheMappings = allValuesOfEnumType.Where(x => !aValues.Any(m => m!.Equals(x))).ToList();

            if (valuesOfEnumTypeThatAreNotInTheMappings.Any())
            {
                throw new ArgumentException($"Enum \"{enumType.FullName}\" Value \"{valuesOfEnumTypeThatAreNotInTheMappings.First().ToString()}\"");
            }
        }

        static void throwIfMultipleEqualValues(Mapping[] aMappings)
        {
            // Each side is checked on its own, so pairs (A, 1) and (B, 1) fail on the second side
            // even though their first values differ.
            var mapping1WithMultipleValues = aMappings.GroupBy(x => x.V1).Where(x => x.Count() > 1).ToArray();
            var mapping2WithMultipleValues = aMappings.GroupBy(x => x.V2).Where(x => x.Count() > 1).ToArray();

            if (mapping1WithMultipleValues.Any()) throw new ArgumentException($"Multiple Values of \"{mapping1WithMultipleValues.First().Key.ToString()}\"");
            if (mapping2WithMultipleValues.Any()) throw new ArgumentException($"Multiple Values of \"{mapping2WithMultipleValues.First().Key.ToString()}\"");
        }

        public T1 Map(T2 aT2)
        {
            // Linear search over all pairs. When FirstOrNull yields null, the lookup throws
            // ArgumentException instead of returning a default.
            var mapping = mappings.FirstOrNull(x => x.V2.Equals(aT2));
            if (mapping == null) { throw new ArgumentException($"Mapping for {aT2.ToString()} not found"); }
            return mapping.V1;
        }
        public T2 Map(T1 aT1)
        {
            var mapping = mappings.FirstOrNull(x => x.V1.Equals(aT1));
            if (mapping == null) { throw new ArgumentException($"Mapping for {aT1.ToString()} not found"); }
            return mapping.V2;
        }
    }
}

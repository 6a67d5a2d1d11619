/*
 * Answers lookups over a fixed list of mode entries, filtering by task and then by display name or
 * by the default flag, and returns the chosen entry's mode/value text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.CCDService.Contracts.Configuration {
    public class CCDModeEntryProvider {
        readonly List<CCDModeEntry> entries;

        public CCDModeEntryProvider(List<CCDModeEntry> aEntries) {
            entries = aEntries ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// Returns a new list on each call, so callers can change it without touching the
        /// provider's own list; the entries themselves are shared.
        /// </summary>
        public List<CCDModeEntry> Entries => entries.ToList();

        public List<CCDModeEntry> GetEntriesByTask(CCDTask aTask) {
            return entries.Where(x => x.Task == aTask).ToList();
        }

        /// <summary>
        /// A null or empty name selects the task's single default entry; otherwise exactly one
        /// entry must match the name case-sensitively. A task with no entries, or zero or several
        /// matches, throws.
        /// </summary>
        public string GetModeValuesByTaskAndConfiguration(CCDTask aTask, string aDisplayName) {
            var candidates = entries.Where(x => x.Task == aTask);
            var countOfCandidates = candidates.Count();
            if (countOfCandidates == 0) {
                throw new Exception($"No mode for {aTask}");
            }
            if (string.IsNullOrEmpty(aDisplayName)) {
                // take default
                var defaultCandidates = candidates.Where(x => x.IsDefault);
                if (defaultCandidates.Count() != 1) {
                    throw new Exception($"No (unique) default for {aTask}");
                }
                return defaultCandidates.Single().ModeAndValuesAsString;
            } else {
                var matchingCandidates = candidates.Where(x => x.DisplayName.Equals(aDisplayName));
                if (matchingCandidates.Count() != 1) {
                    throw new Exception($"No (unique) mode for {aTask} with {aDisplayName}");
                }
                return matchingCandidates.Single().ModeAndValuesAsString;
            }
        }
    }
}

/*
 * Exports the System and Application Windows event logs into a ZIP archive as one text entry per
 * log, keeping only entries written in the last 90 days. Each log is first written to a temporary
 * file through a StreamWriter, then copied into the archive under a fixed path, and the temporary
 * file is deleted afterwards. A single progress-step tracker is shared by both logs and is
 * retargeted twice per log: once for reading all entries and once for writing the kept ones.
 * Exceptions are added to the caller's error list instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace MiviDex {
    public class WindowsEventHelper {
        public static void AddWindowsEventLogToZIPFile(ElvoTra.Base.ICombinedProgress aProgress, List<string> aErrorList, ZipArchive aZIP) {
            try {
                // Both logs share one try block, so a failure while exporting System also skips
                // Application.
                var reportSteps = new ElvoTra.Base.ProgressReportSteps(aProgress.Percentage);
                saveWindowsEvents("System", "Log Files\\Windows Events\\System.witeclog", aZIP, reportSteps);
                saveWindowsEvents("Application", "Log Files\\Windows Events\\Application.witeclog", aZIP, reportSteps);
            } catch (Exception e) {
                aErrorList.Add("Windows Event Log: " + e);
            }
        }

        private static void saveWindowsEvents(string aEventLogName, string aZIPContentFileName, ZipArchive aZIP, ElvoTra.Base.ProgressReportSteps aReportSteps) {
            var tempFileName = ElvoTra.Base.FileHelper.GetElvoTraTempFileName(".tmp");
            using (var fs = File.Create(tempFileName)) {
                var sw = new StreamWriter(fs);
                writeWindowsEventsToStream(aEventLogName, sw, aReportSteps);
                // The StreamWriter is never disposed, so this flush is what moves its buffered
                // text into the file before the using block closes the stream.
                sw.Flush();
            }
            aZIP.CreateEntryFromFile(tempFileName, aZIPContentFileName);
            File.Delete(tempFileName);
        }

        private static void writeWindowsEventsToStream(string aEventLogName, StreamWriter sw, ElvoTra.Base.ProgressReportSteps aReportSteps) {
            sw.WriteLine("#WindowsEventLog");
            var eventLog = new EventLog(aEventLogName);
            aReportSteps.MaxSteps = eventLog.Entries.Count;
            aReportSteps.Text = "Getting " + aEventLogName + " Events (" + eventLog.Entries.Count + ")";
            List<EventLogEntry> eventLogEntries = new();
            // Every entry is copied first so that progress covers the full read. The 90-day cutoff
            // that follows compares TimeWritten against local time.
            foreach (EventLogEntry log in eventLog.Entries) {
                aReportSteps.AddToCurrentStep(1);
                eventLogEntries.Add(log);
            }
            var moreThan90DaysAgo = DateTime.Now - TimeSpan.FromDays(90);
            eventLogEntries = eventLogEntries.Where(x => x.TimeWritten > moreThan90DaysAgo).ToList();
            aReportSteps.MaxSteps = eventLogEntries.Count;
            aReportSteps.Text = "Saving " + aEventLogName + " Events (" + eventLogEntries.Count + ")";
            foreach (EventLogEntry log in eventLogEntries) {
                aReportSteps.AddToCurrentStep(1);
                // Each event becomes one line of the form time | type | source | message. Line
                // breaks in the message are replaced by "  --  ", and a null message leaves the
                // last field empty.
                var str = string.Join(" | ",
                                        log.TimeWritten.ToString(ElvoTra.Base.StringHelper.ElvoTraDateTimeFormatForEventLogEntry, CultureInfo.InvariantCulture),
                                        log.EntryType.ToString(),
                                        log.Source,
                                        log.Message?.Replace("\r\n", "\n")
                                        .Replace("\n", "  --  "));      // can be several lines of info
                sw.WriteLine(str);
            }
        }
    }
} // namespace

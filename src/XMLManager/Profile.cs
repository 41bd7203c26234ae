/*
 * Holds a scan profile and a pair of checksums, and joins a profile's schedule entries into one
 * semicolon-separated string.
 */
using System.Linq;

namespace XMLManager
{
    public class Profile
    {
        public string Name { get; set; }

        public string DistributedClassifier { get; set; }

        public string[] Schedule { get; set; }

        public byte ClassifyNow { get; set; }

        public byte StopScan { get; set; }

        public long Checksum { get; set; }

        public int OnTheFlyClassification { get; set; }

        public int FileServerDBInfoChecksum { get; set; }

        public string FileServerConnectionString { get; set; }
    }

    public class ProfileChecksum
    {
        public long ClassifyChecksum { get; set; }

        public long StopScanChecksum { get; set; }
    }

    public static class ProfileScheduleFormat
    {
        public static string FormatScheduleStringBeforeDBInsertion(string[] schedule)
        {
            // Null or blank entries are dropped and the rest trimmed, so { " Mon 02:00", "", "Thu
            // 02:00" } gives "Mon 02:00;Thu 02:00"; a null array throws.
            return string.Join(";", schedule.Where(entry => !string.IsNullOrWhiteSpace(entry)).Select(entry => entry.Trim()));
        }
    }
}

using System;

namespace TORLAFEN.API
{
    public class LoggingConfiguration
    {
        public LoggingConfiguration()
        {
            // Data feed numbering for log output starts at 1 unless a caller changes it.
            DataFeedLogIndexNumber = 1;
            // By default the data feed status is logged once every 60 seconds.
            DataFeedLoggingInterval = TimeSpan.FromSeconds(60);
        }

        public LogLevel Level { get; set; }
        // Interval to log data feeds status
        public TimeSpan DataFeedLoggingInterval { get; set; }
        // starting number of data feed for logging
        public int DataFeedLogIndexNumber { get; set; }
    }
}

namespace TORLAFEN.API
{
    /// <summary>
    /// Holds the property names used to tag log entries with their source level and client, taken
    /// from the type names so they follow any rename of those types.
    /// </summary>
    public class LoggingProperties
    {
        // Source logging level property name        
        public static readonly string LogSourceLevelPropertyName = typeof(LogLevel).Name;
        // Source logging client property name
        public static readonly string LogSourceClientPropertyName = typeof(TORLAFENClient).Name;
    }
}

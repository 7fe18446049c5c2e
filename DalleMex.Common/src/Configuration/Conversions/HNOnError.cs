/*
 * Defines string constants for a task's OnError setting: inherit, stop, continue.
 */
namespace DalleMex.Common.Configuration.Conversions
{
    public class HNOnError
    {
        public const string Inherit = "inherit";
        public const string Stop = "stop";
        public const string Continue = "continue";
    }
}

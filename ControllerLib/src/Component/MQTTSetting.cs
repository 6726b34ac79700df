/*
 * Holds MQTT connection settings as static properties, so one process-wide set of values is shared
 * by every reader and writer.
 */
namespace ControllerLib.Business.Component
{
    public class MQTTSetting
    {
        public static string IP { get; set; }
        public static int port { get; set; }
        public static string pwd { get; set; }
        public static string uid { get; set; }
        public static string SubTopic { get; set; }
        public static string format { get; set; }
        public static string PubTopic { get; set; }
    }
}

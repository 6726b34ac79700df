/*
 * Holds another process-wide set of MQTT settings as static properties, with an extra
 * SmallSubTopic; any code can overwrite these values at any time.
 */
namespace ControllerLib.Business.Component
{
    public class SmallMQTTSetting
    {
        public static string IP { get; set; }
        public static int port { get; set; }
        public static string pwd { get; set; }
        public static string uid { get; set; }
        public static string format { get; set; }
        public static string SubTopic { get; set; }
        public static string PubTopic { get; set; }
        public static string SmallSubTopic { get; set; }
    }
}

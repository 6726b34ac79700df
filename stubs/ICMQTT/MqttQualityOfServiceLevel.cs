// Stand-in for MQTTnet's MQTTnet.Protocol.MqttQualityOfServiceLevel (MQTTnet is served only for net8+).
namespace MQTTnet.Protocol
{
    public enum MqttQualityOfServiceLevel
    {
        AtMostOnce = 0,
        AtLeastOnce = 1,
        ExactlyOnce = 2
    }
}

/*
 * Reports whether a host answers one ping within a second; any exception, such as an unresolvable
 * address, counts as unreachable.
 */
using System.Net.NetworkInformation;

namespace ControllerLib.Business.Function
{
    /// <summary>
    /// 公共方法
    /// </summary>
    public static class CommonFunction
    {
        /// <summary>
        /// 网络是否连通（Ping 一次）
        /// </summary>
        public static bool GetIPLinkState(string ip)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    // The timeout argument is in milliseconds.
                    return ping.Send(ip, 1000).Status == IPStatus.Success;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}

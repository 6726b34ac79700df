using System.Configuration;

namespace Common
{
    /// <summary>
    /// 程序公用设置
    /// </summary>
    public static class Mtd
    {
        /// <summary>
        /// 产线号（appSettings "LineNo"）；"A" 线的报表不显示产线列
        /// </summary>
        public static string LineNo
        {
            get { return ConfigurationManager.AppSettings["LineNo"]; }
        }
    }
}

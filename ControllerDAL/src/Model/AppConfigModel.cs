/*
 * Data holder for one AppConfig row. Its property names match the columns selected by
 * D_AppConfig.GetAppConfig, so ConvertHelper can fill it by name.
 */
namespace ControllerModel
{
    /// <summary>
    /// 系统参数
    /// </summary>
    public class AppConfigModel
    {
        public int id { get; set; }
        public string GroupCode { get; set; }
        public string ConfigItem { get; set; }
        public string ConfigTitle { get; set; }
        public string ConfigValue { get; set; }
        public string SerialNumber { get; set; }
        public string LanguageWordCode { get; set; }
    }
}

namespace ControllerLib.Business.Convert.Base
{
    /// <summary>
    /// 常量
    /// </summary>
    public static class Base
    {
        /// <summary>
        /// 输出 1（MeasurementStart 的启动值）
        /// </summary>
        public const int OUTPUTONE = 1;
    }
}

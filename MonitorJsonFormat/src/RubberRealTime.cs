namespace MonitorJsonFormat
{
    /// <summary>
    /// Plain snapshot without change notification. RubberBarcode and BarcodeErrorMessage start
    /// null, the bools start false and ScaleValue starts at 0.
    /// </summary>
    public class RubberRealTime
    {

        /// <summary>
        /// 当前胶料的实际值
        /// </summary>
        public decimal ScaleValue { get; set; }

        /// <summary>
        /// 橡胶条码
        /// </summary>
        public string RubberBarcode { get; set; }

        /// <summary>
        /// 条码错误提示消息
        /// </summary>
        public string BarcodeErrorMessage { get; set; }

        /// <summary>
        /// 炼胶机秤满
        /// </summary>
        public bool ScaleSensor { get; set; }

        /// <summary>
        /// 炼胶机传送带方向伺服电机
        /// </summary>
        public bool ConveyorSensor { get; set; }

        /// <summary>
        /// 炼胶机秤皮带电机 运行
        /// </summary>
        public bool ScaleRun { get; set; }

        /// <summary>
        /// 炼胶机传送带方向伺服电机入料
        /// </summary>
        public bool ConveyorRun { get; set; }

        /// <summary>
        /// 炼胶机锥斗出胶
        /// </summary>
        public bool Discharge { get; set; }


    }
}

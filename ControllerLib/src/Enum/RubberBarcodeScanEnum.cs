using System;

namespace ControllerLib.Business.Enum
{
    /// <summary>
    /// 二维码扫描器的扫描状态
    /// </summary>
    public enum RubberBarcodeScanEnum
    {
        /// <summary>
        /// 未开启扫描
        /// </summary>
        NotScanning = 0,

        /// <summary>
        /// 扫描完成
        /// </summary>
        ScanComplete = 1,

        /// <summary>
        /// 等待扫描
        /// </summary>
        WaitScanning = 2
    }
}

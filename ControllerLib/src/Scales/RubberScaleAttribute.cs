/*
 * Extends the shared scale state with rubber-scale signals. The mode flags, sensor inputs and run
 * states each raise PropertyChanged through the base class, but only when their value actually
 * changes. The barcode-scan settings, the rubber check table and the remote-call flag are plain
 * auto-properties, so listeners get no notification when they are assigned.
 */
using System.Collections.Generic;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// 胶秤参数
    /// </summary>
    public class RubberScaleAttribute : ScaleAttribute
    {
        #region Private 

        /// <summary>
        /// Backing fields for the notifying properties below; all start false, so a new instance
        /// reports no mode, no sensor signal and nothing running until they are set.
        /// </summary>
        private bool _Auto = false;
        private bool _Manual = false;
        private bool _ScaleSensor = false;
        private bool _ConveyorSensor = false;
        private bool _ScaleRun = false;
        private bool _ConveyorRun = false;


        #endregion

        #region Public


        // 胶料扫码停送料
        public bool ScanRubberBarcode { get; set; } = false;
        /// <summary>
        /// Defaults to 1; the class applies no range check, so zero or negative counts are stored
        /// as given.
        /// </summary>
        public int RubberSNum { get;set; } = 1;
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string ScanGeneralBarcode { get; set; } = "";


        #endregion

        #region 属性

        /// <summary>
        /// 自动
        /// </summary>
        public bool Auto
        {
            get
            {
                return _Auto;
            }
            set
            {
                // Comparing before assigning means writing the same value twice raises no second
                // event; every flag in this class follows this pattern.
                if (_Auto != value)
                {
                    _Auto = value;
                    // The name string must match the property name exactly, because binding
                    // listeners identify the changed property by it.
                    OnPropertyChanged("Auto");
                }
            }
        }

        /// <summary>
        /// 手动
        /// </summary>
        public bool Manual
        {
            get
            {
                return _Manual;
            }
            set
            {
                if (_Manual != value)
                {
                    _Manual = value;
                    OnPropertyChanged("Manual");
                }
            }
        }


        /// <summary>
        /// 秤斗出料口传感器
        /// </summary>
        public bool ScaleSensor
        {
            get
            {
                return _ScaleSensor;
            }
            set
            {
                if (_ScaleSensor != value)
                {
                    _ScaleSensor = value;
                    OnPropertyChanged("ScaleSensor");
                }
            }
        }


        /// <summary>
        /// 输送带传感器
        /// </summary>
        public bool ConveyorSensor
        {
            get
            {
                return _ConveyorSensor;
            }
            set
            {
                if (_ConveyorSensor != value)
                {
                    _ConveyorSensor = value;
                    OnPropertyChanged("ConveyorSensor");
                }
            }
        }

        /// <summary>
        /// 秤斗运行
        /// </summary>
        public bool ScaleRun
        {
            get
            {
                return _ScaleRun;
            }
            set
            {
                if (_ScaleRun != value)
                {
                    _ScaleRun = value;
                    OnPropertyChanged("ScaleRun");
                }
            }
        }

        /// <summary>
        /// 输送带运行
        /// </summary>
        public bool ConveyorRun
        {
            get
            {
                return _ConveyorRun;
            }
            set
            {
                if (_ConveyorRun != value)
                {
                    _ConveyorRun = value;
                    OnPropertyChanged("ConveyorRun");
                }
            }
        }


        /// <summary>
        /// 胶料信息匹配
        /// </summary>
        public Dictionary<string, string[]> RubberChecks { get; set; }


        /// <summary>
        /// Like RubberChecks above, this raises no notification; RubberChecks also has no
        /// initializer, so it stays null until assigned.
        /// </summary>
        public bool RemoteCall { get; set; }


        #endregion
    }
}

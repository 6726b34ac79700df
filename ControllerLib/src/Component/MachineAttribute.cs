/*
 * Holds the process-wide settings and runtime flags for the machine as static members with
 * starting defaults, plus two shared lock objects. Because nothing is per-instance, every reader
 * and writer sees the same values. MachineID defaults to 1 and is the line number that the
 * small-scale handshakes stamp.
 */
using ControllerLib.Business.Component.AttributeNotify;
using ControllerModel;
using System.Collections.Generic;
using App = CommonControl;

namespace  ControllerLib.Business.Component
{
    /// <summary>
    /// Instances can be created, but every member is static, so each instance reads and writes the
    /// same values.
    /// </summary>
    public class MachineAttribute
    {
        /// <summary>
        /// These are plain lock targets. No member of this class locks on them.
        /// </summary>
        public static object ListLock = new object();
        public static object SystemStartLock = new object();
        public MachineAttribute()
        {

        }

        #region 设定的属性值
        /// <summary>
        /// 当前用户名
        /// </summary>
        public static string UserName { get; set; }
        /// <summary>
        /// 设定过程秤的属性 正向或反向
        /// </summary>
        public static List<AttributeNotify.ScaleSettingType> HostScaleType { get; set; }
        /// <summary>
        /// 吊包扫描枪类型
        /// </summary>
        public static string BarcodeCheckingType{ get; set; }
        /// <summary>
        /// 远程通讯连接IP
        /// </summary>
        public static string RemoteIP { get; set; }
        /// <summary>
        /// 扫描枪类型
        /// </summary>
        public static string ScaleType { get; set; }

        public static bool SendMQTT { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null until assigned.
        /// </summary>
        public static List<ControllerModel.AppConfigModel> AppConfigList { get; set; }
        /// <summary>
        /// 使用小料秤
        /// </summary>
        public static  bool SmallScale { get; set; }
        /// <summary>
        /// 小料秤编号
        /// </summary>
        public static int SmallScaleNo { get; set; }

        /// <summary>
        /// 使用中料秤
        /// </summary>
        public static bool SubScale { get; set; }

        /// <summary>
        /// 是否是生产轮胎橡胶, 中料使用搅拌机
        /// </summary>
        public static bool SubScaleUseMixer { get; set; }
        #endregion
        #region Database属性值
        /// <summary>
        /// 是否连续投料
        /// </summary>
        public static bool IsContinuousBatch { get; set; }
        /// <summary>
        /// 线别数组
        /// </summary>
        public static string[] Lines { get; set; } = { "A" };
        /// <summary>
        /// 搅拌机编号
        /// </summary>
        public static int MachineID { get; set; } = 1;
        /// <summary>
        ///0 =CORBA 1= OPC UA
        /// </summary>
        public static int CommType { get; set; }
        /// <summary>
        /// 系统运行状态
        /// </summary>
        public static App.SRunEnum SystemButtonRun = App.SRunEnum.未知;

        /// <summary>
        /// 是否使用粉料秤
        /// </summary>
        public static bool ExistRubberScale { get; set; } = false;
        /// <summary>
        /// Defaults to true, while the other feature switches around it default to false.
        /// </summary>
        public static bool ExistRubberConveyor { get; set; } = true;
        public static bool UseAutomaticControl { get; set; } = false;//使用自动模式
        /// <summary>
        /// Like isHighMixerSpeed, SystemButtonRun and MixerButtonRun, these are plain static
        /// fields, not properties.
        /// </summary>
        public static  bool UseHighMixerControl = false;
        public static bool UseLowMixerControl = false;
        public static int LowMixerBatch = 0;
        /// <summary>
        /// 混炼机转速状态
        /// </summary>
        public static bool isHighMixerSpeed =false;//部分机台需在高速可发送
        /// <summary>
        /// 防呆防错模式
        /// </summary>
        public static bool FoolProofing { get; set; } = false;
        /// <summary>
        /// 判断手机扫描的数据
        /// </summary>
        public static bool MaterialNeedExpDate { get; set; } = false;
        /// <summary>
        /// 料筒干涉值
        /// </summary>
        public static int BucketLowGaugeValue { get; set; } = 50;
        /// <summary>
        /// 缺板点击事件
        /// </summary>
        public static bool BucketLock { get; set; } = false ;
        /// <summary>
        /// Starts as 未知, the same as SystemButtonRun.
        /// </summary>
        public static App.SRunEnum MixerButtonRun = App.SRunEnum.未知;
        /// <summary>
        /// MapForm 端口号
        /// </summary>
        public static int RemotePort { get; set; } = 9000;
        #endregion

        #region Curve Properties
        /// <summary>
        /// Default curve layout: X is 480 long with a step of 1, giving 480 steps. Y range 1 tops
        /// out at 110 with a step of 5, giving 22 steps. Y range 2 tops out at 150 with a step of
        /// 5, giving 30 steps.
        /// </summary>
        public static int XLength { get; set; } = 480;
        public static int YMax1 { get; set; } = 110;
        public static int YMax2 { get; set; } = 150;
        public static int XInterval { get; set; } = 1;
        public static int YInterval1 { get; set; } = 5;
        public static int YInterval2 { get; set; } = 5;
        public static int SaveCurveInterval { get; set; } = 10;
        #endregion
    }
}

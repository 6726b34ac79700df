namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// 混炼机
    /// 暂只作 CustomMachine.MixerMachine 的属性类型；驱动由 issue 10 补全。
    /// </summary>
    public class MixerEx
    {
    }
}

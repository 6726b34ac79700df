namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// 胶片秤
    /// 暂只作 CustomMachine.RubberScale 的属性类型；驱动由 issue 10 补全。
    /// </summary>
    public class RubberScale
    {
    }
}

namespace ComponentParts
{
    /// <summary>
    /// MEF 契约：主菜单程序按导出元数据 "name"（菜单代码）找到并打开的窗体
    /// </summary>
    public interface IFormManageCompose
    {
    }

    /// <summary>
    /// 主程序导出给窗体的回调（Import "BackEvent"）
    /// </summary>
    public static class IComposeEvent
    {
        public delegate void ActionParamsEventArgs(params object[] args);
    }
}

namespace ControllerDAL
{
    /// <summary>
    /// 系统参数
    /// </summary>
    public class D_AppConfig : D_Base
    {
        public D_AppConfig() { }

        public D_AppConfig(string connectionString) : base(connectionString) { }
    }
}

namespace ControllerDAL
{
    /// <summary>
    /// 公共查询
    /// </summary>
    public class D_Common : D_Base
    {
        public D_Common() { }

        public D_Common(string connectionString) : base(connectionString) { }
    }
}

namespace ControllerDAL
{
    /// <summary>
    /// 称量记录
    /// </summary>
    public class WeighingRecord : D_Base
    {
        public WeighingRecord() { }

        public WeighingRecord(string connectionString) : base(connectionString) { }
    }
}

/*
 * Data holder for one alarm entry. SysAlarmLog.AddAlarmLog inserts it as one row.
 */
namespace ControllerModel
{
    /// <summary>
    /// 报警记录
    /// </summary>
    public class SysAlarmModel
    {
        public string AlarmGroup { get; set; }
        public string AlarmCode { get; set; }
        public int MachineID { get; set; }
        public string WorkOrderNo { get; set; }
        public int Batch { get; set; }
    }
}

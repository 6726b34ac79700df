/*
 * Inserts alarm records into sys_alarm_log using the parameter binding in D_Base.
 */
using ControllerModel;

namespace ControllerDAL
{
    /// <summary>
    /// 报警记录
    /// </summary>
    public class SysAlarmLog : D_Base
    {
        public SysAlarmLog() { }

        public SysAlarmLog(string connectionString) : base(connectionString) { }

        public int AddAlarmLog(SysAlarmModel model)
        {
            // The values bind in order to @p0 through @p4. A null AlarmGroup, AlarmCode or
            // WorkOrderNo is stored as NULL. The result is the number of rows inserted.
            return Execute("INSERT INTO sys_alarm_log (alarmgroup, alarmcode, machineid, workorderno, batch) VALUES (@p0, @p1, @p2, @p3, @p4)",
                model.AlarmGroup, model.AlarmCode, model.MachineID, model.WorkOrderNo, model.Batch);
        }
    }
}

/*
 * Appends timestamped lines to per-day log files under the program's base directory. Callers use
 * the single shared instance from GetIns. WriteReadmeLog and WriteErrorLog format the lines, and
 * both pass them to Write. Write builds today's folder and appends under a static lock, so writes
 * from different threads to the same file do not interleave.
 */
using System;
using System.Collections;
using System.IO;

namespace Common
{
    /// <summary>
    /// 日志：按日期写在程序目录下的 Log\yyyy-MM-dd 文件夹中，每个 LogType 一个文件
    /// </summary>
    public class Log
    {
        /// <summary>
        /// 各模块使用的日志类型
        /// </summary>
        public enum LogType
        {
            Communication, Control, CustomMachine, DATABASE, DataBase, Database, Debug, ERROR, Error, Error_Out,
            Exception, Extruder, FAT, FLT, Formula, FormulaIssued, FormulaIssuedSwitch, INFO, Machine, NAMEBLL,
            OpcData, OpcOper, Operation, PCS运行日志, PROCESS, Process, ProductionProcess, Readme, Result,
            STATIONLOG, SYSERROR, SYS_FATAL, Stablizer, System, SystemState, error, 小料MWS运行日志, 数据库运行日志, 系統錯誤
        }

        /// <summary>
        /// The only instance, created once when the type is first used and handed out by GetIns.
        /// </summary>
        private static readonly Log ins = new Log();
        /// <summary>
        /// Static, so all writers share one lock, whichever instance they go through.
        /// </summary>
        private static readonly object locker = new object();

        public static Log GetIns()
        {
            return ins;
        }

        /// <summary>
        /// 写运行日志，每个元素一行；name 区分同一类型下的文件
        /// </summary>
        public void WriteReadmeLog(ArrayList arrLog, LogType logType, string name)
        {
            // Each element gets the current time to the millisecond. An empty list appends no
            // lines.
            string[] lines = new string[arrLog.Count];
            for (int i = 0; i < arrLog.Count; i++)
            {
                lines[i] = DateTime.Now.ToString("HH:mm:ss.fff") + " " + arrLog[i];
            }
            // The file name joins type and name. For example, PROCESS with "ControllerHost" goes
            // to PROCESS_ControllerHost.log.
            Write(logType + "_" + name, lines);
        }

        /// <summary>
        /// 写异常日志
        /// </summary>
        public void WriteErrorLog(Exception ex, LogType logType = LogType.Error)
        {
            // Concatenating ex calls its ToString, which includes the exception type, message and
            // stack trace.
            Write(logType.ToString(), new string[] { DateTime.Now.ToString("HH:mm:ss.fff") + " " + ex });
        }

        private void Write(string fileName, string[] lines)
        {
            try
            {
                // The date folder is computed on every write, so logging rolls into a new folder
                // after midnight without a restart.
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyy-MM-dd"));
                lock (locker)
                {
                    Directory.CreateDirectory(folder);
                    // AppendAllLines creates the file if it is absent, and otherwise adds to its
                    // end.
                    File.AppendAllLines(Path.Combine(folder, fileName + ".log"), lines);
                }
            }
            catch
            {
                // 日志写入失败不影响业务
            }
        }
    }
}

/*
 * Keeps the set of currently active machine alarms and turns it into bindable UI state.
 * AlarmChange adds an AlarmModel when an OPC UA item's value turns true and removes it when the
 * value turns false, with each alarm keyed by its Type plus ClientHandle. The constructor hooks
 * the internal PList's insert and delete events to AlarmModels_OnChange. That handler joins all
 * descriptions into ErrorMessage and calls RefreshAlarmList, which rebuilds AlarmLists on the WPF
 * dispatcher. ChangeLanguage re-resolves descriptions from the per-alarm language table, and the
 * constructor reads the marquee start position and speed from the system config.
 */
using Common;
using MonitorJsonFormat;
using MQTTClass;
using ControllerLib.Business.Convert;
using ControllerLib.Business.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace ControllerLib.Business.Component
{
    /// <summary>
    /// 機台警告訊息
    /// </summary>
    public class AlarmNotify : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region 參數
        #region 警告特殊訊息多國語系
        /// <summary>
        /// 警告特殊訊息
        /// 格式；
        /// 例：
        /// 警告訊息代號：{
        ///     語系：語言
        /// }
        /// </summary>
        private Dictionary<int, Dictionary<string, string>> AlarmLanguage { get; } = null;
        #endregion
        /// <summary>
        /// 警告內容收集
        /// </summary>
        private PList<AlarmModel> AlarmModels { get; set; } = null;
        /// <summary>
        /// 過往警告紀錄集合
        /// </summary>
        public AsyncObservableCollection<AlarmModel> AlarmLists { get; set; }
        #region 警告訊息
        private string _ErrorMessage = "";
        /// <summary>
        /// 警告訊息
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _ErrorMessage;
            }
            // The setter raises PropertyChanged on every assignment, even when the value is
            // unchanged, and FromStation and WidthSpeed behave the same way, so assigning the same
            // value again still refreshes bindings.
            set
            {
                if (_ErrorMessage != value)
                {
                    _ErrorMessage = value;
                }
                OnPropertyChanged("ErrorMessage");
            }
        }
        #endregion
        #region 跑馬燈初始位置
        private double _FromStation = 1920;
        /// <summary>
        /// 跑馬燈初始位置
        /// </summary>
        public double FromStation
        {
            get
            {
                return _FromStation;
            }
            set
            {
                if (_FromStation != value)
                {
                    _FromStation = value;
                }
                OnPropertyChanged("FromStation");
            }
        }
        #endregion
        #region 跑馬燈移動速度
        /// <summary>
        /// 跑馬燈結束座標也就是寬度
        /// </summary>
        private int _WidthSpeed = 96;
        /// <summary>
        /// 跑馬燈結束座標也就是寬度
        /// </summary>
        public int WidthSpeed
        {
            get
            {
                return _WidthSpeed;
            }
            set
            {
                if (_WidthSpeed != value)
                {
                    _WidthSpeed = value;

                }
                OnPropertyChanged("WidthSpeed");
            }
        }
        #endregion
        #endregion

        #region Function
        /// <summary>
        /// 建置定義
        /// </summary>
        /// <param name="AlarmLanguage">警告特殊訊息</param>
        public AlarmNotify(Dictionary<int, Dictionary<string, string>> AlarmLanguage, Dictionary<string, string> systemConfig)
        {
            try
            {
                // The caller's dictionary reference is kept, not copied, so later changes the
                // caller makes to it are seen by AlarmChange and ChangeLanguage; a null table
                // makes their lookups throw, and their catch blocks log the exception.
                this.AlarmLanguage = AlarmLanguage;
                AlarmLists = new AsyncObservableCollection<AlarmModel>();
                AlarmModels = new PList<AlarmModel>();
                // Insert and delete share one handler, which rebuilds the message and the list
                // from the whole collection instead of applying the single change.
                AlarmModels.OnInsert += AlarmModels_OnChange;
                AlarmModels.OnDelete += AlarmModels_OnChange;
                #region 跑馬燈資料設定
                // A null or empty config, one missing either key, or a value that is not a number
                // keeps 1920 and 96.
                if (systemConfig != null && systemConfig.Count > 0)
                {
                    if (systemConfig.ContainsKey("AlarmInitialPosition") && systemConfig.ContainsKey("AlarmMovingSpeed"))
                    {
                        var AlarmInitialPosition = 1920d;
                        // A null config value throws on ToString, and the outer catch logs it; the
                        // collections already exist by then, and any marquee value not yet
                        // assigned keeps its default.
                        if (double.TryParse(systemConfig["AlarmInitialPosition"].ToString(), out AlarmInitialPosition))
                            FromStation = AlarmInitialPosition;
                        var AlarmMovingSpeed = 96;
                        if (int.TryParse(systemConfig["AlarmMovingSpeed"].ToString(), out AlarmMovingSpeed))
                            WidthSpeed = AlarmMovingSpeed;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.系統錯誤);
            }
        }

        /// <summary>
        /// 警告資料變化
        /// </summary>
        /// <param name="Type">警告類型</param>
        /// <param name="AlarmItem">警告內容</param>
        public void AlarmChange(int Type, Opc.Ua.Reference.Client.Device.Item AlarmItem)
        {
            try
            {
                // An alarm is identified by the pair of Type and ClientHandle, so the same handle
                // under two different types counts as two alarms.
                var model = AlarmModels.Where(c => c.Type == Type && c.ClientHandle == AlarmItem.ClientHandle).FirstOrDefault();
                // Value must box a bool; any other type throws InvalidCastException, which is
                // logged, and the change is ignored. A true value is added only once and only with
                // a non-blank description, so a repeated true for a held alarm changes nothing.
                if ((bool)AlarmItem.Value && model == null && !string.IsNullOrWhiteSpace(AlarmItem.Description))
                {
                    // Description prefers AlarmLanguage[Type][LanguageCode]: for Type 3 with code
                    // en, the table text is used if both keys exist, otherwise the item's own
                    // Description is used.
                    AlarmModels.Add(new AlarmModel()
                    {
                        AlarmTime = DateTime.Now,
                        ClientHandle = AlarmItem.ClientHandle,
                        AlarmType = AlarmItem.Type,
                        Type = Type,
                        Description = AlarmLanguage.ContainsKey(Type) && AlarmLanguage[Type] != null ? (AlarmLanguage[Type].ContainsKey(AlarmItem.LanguageCode) ? AlarmLanguage[Type][AlarmItem.LanguageCode].ToString() : AlarmItem.Description) : AlarmItem.Description,
                        LanguageCode = AlarmItem.LanguageCode
                    });
                }
                else if (!(bool)AlarmItem.Value && model != null)
                {
                    // A false value removes the held alarm; a false value with nothing held, or a
                    // true value without a description, changes nothing.
                    AlarmModels.Remove(model);
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.系統錯誤);
            }
        }
        /// <summary>
        /// 語言介面改變
        /// </summary>
        public void ChangeLanguage()
        {
            try
            {
                // Each held alarm is re-resolved with the language code stored when it was raised;
                // an alarm without a table entry keeps its current text.
                if (AlarmModels != null)
                {
                    foreach (var item in AlarmModels)
                    {
                        item.Description = AlarmLanguage.ContainsKey(item.Type) && AlarmLanguage[item.Type] != null ? (AlarmLanguage[item.Type].ContainsKey(item.LanguageCode) ? AlarmLanguage[item.Type][item.LanguageCode].ToString() : item.Description) : item.Description;
                    }
                    // The handler ignores its arguments, so calling it with nulls forces the
                    // joined message and the display list to be rebuilt after the text changes.
                    AlarmModels_OnChange(null, null);
                }

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.系統錯誤);
            }
        }
        /// <summary>
        /// 警告資料集合改變
        /// </summary>
        /// <param name="sender">所屬類</param>
        /// <param name="e">移除暫存的實體</param>
        private void AlarmModels_OnChange(object sender, NListEventArgs<AlarmModel> e)
        {
            try
            {
                // Descriptions are joined in collection order with a bare comma: alarms Low air
                // and Door open give Low air,Door open, and with no alarms the message becomes
                // empty.
                ErrorMessage = string.Join(",", AlarmModels.Select(a => a.Description));
                OnPropertyChanged("ErrorMessage");
                RefreshAlarmList();
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.系統錯誤);
            }
        }
        /// <summary>
        /// 刷新警示清單
        /// </summary>
        private void RefreshAlarmList()
        {
            try
            {
                // The lock covers only the queuing of the work; the clear-and-copy itself runs
                // later on the dispatcher thread, after the lock is released.
                lock (MachineAttribute.ListLock)
                {
                    // Application.Current is null outside a running WPF application, and the
                    // resulting exception is logged by the outer catch.
                    Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        try
                        {
                            // The list is rebuilt from scratch with copies, so later edits to
                            // entries in AlarmModels, such as new text from ChangeLanguage, appear
                            // in AlarmLists only after the next refresh.
                            AlarmLists.Clear();
                            foreach (var item in AlarmModels)
                            {
                                AlarmLists.Add(new AlarmModel()
                                {
                                    AlarmTime = item.AlarmTime,
                                    Type = item.Type,
                                    ClientHandle = item.ClientHandle,
                                    AlarmType = item.AlarmType,
                                    LanguageCode = item.LanguageCode,
                                    Description = item.Description
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.GetIns().WriteErrorLog(ex, Log.LogType.系統錯誤);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.系統錯誤);
            }
        }
        /// <summary>
        /// 資源釋放
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
    }
}

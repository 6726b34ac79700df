/*
 * Holds one alarm record for display: its type, code, time, language code, type text and
 * description. Only LanguageCode and Description raise PropertyChanged, on every assignment, so a
 * bound view refreshes just those two and the other properties change silently.
 */
using System;
using System.ComponentModel;

namespace MonitorJsonFormat
{
    public class AlarmModel : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and the call is skipped, so properties can be
            // set before any view binds.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public void Dispose()
        {

        }
        /// <summary>
        /// 报警类型
        /// </summary>
        public Int32 Type { get; set; }
        /// <summary>
        /// 报警代码
        /// </summary>
        public Int32 ClientHandle { get; set; }
        /// <summary>
        /// 报警时间
        /// </summary>
        public DateTime AlarmTime { get; set; }
        /// <summary>
        /// 语言代码
        /// </summary>
        private string _LanguageCode = "";
        public string LanguageCode
        {
            get
            {
                return _LanguageCode;
            }
            set
            {
                _LanguageCode = value;
                // Raises even when the new value equals the old one, and null is accepted,
                // replacing the initial empty string.
                OnPropertyChanged("LanguageCode");
            }
        }
        /// <summary>
        /// 报警类型（中文 or 英文）
        /// </summary>
        public string AlarmType { get; set; }
        /// <summary>
        /// 报警描述
        /// </summary>
        private string _Description = "";
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
                OnPropertyChanged("Description");
            }
        }
    }
}

/*
 * Holds the state of 20 tanks for a bindable view and funnels their bucket-lock releases into one
 * event. The TanksNotify constructor creates a TankNotify for each array slot, numbering the tanks
 * within two channel types, and subscribes to each tank's bucketCoverClosed event. A tank raises
 * that event when its BucketLock goes from true to false, and TanksNotify re-raises it as
 * BucketCoverClosed with the channel type, the bucket number and a null object. TankNotify's other
 * notifying properties raise PropertyChanged on every assignment.
 */
using ControllerLib.Business.Convert;
using System;
using System.ComponentModel;
using System.Windows;

namespace ControllerLib.Business.Component
{
    public class TanksNotify : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public delegate void BucketCoverClosedEventArgs(int ChannelType, int BucketNO, object obj);
        public event BucketCoverClosedEventArgs BucketCoverClosed;

        /// <summary>
        /// This is a public array field; the constructor subscribes only the tanks it creates, so a
        /// tank placed in a slot later is not relayed.
        /// </summary>
        public TankNotify[] TankNotify;

        public TanksNotify()
        {
            TankNotify = new TankNotify[20];
            for (int i = 0; i < TankNotify.Length; i++)
            {
                // Slots 0 to 11 become channel type 1, buckets 1 to 12; slots 12 to 19 become
                // channel type 3, buckets 1 to 8, since 12 - 11 = 1 and 19 - 11 = 8. Bucket
                // numbers repeat across channel types, so a tank is identified by the pair.
                if (i < 12)
                {
                    TankNotify[i] = new TankNotify(1, i + 1);
                }
                else
                {
                    TankNotify[i] = new TankNotify(3, i - 11);
                }

                TankNotify[i].bucketCoverClosed += bucketCoverClosed;
            }
        }

        /// <summary>
        /// 觸發關閉桶蓋子的事件
        /// </summary>
        /// <param name="ChannelType"></param>
        /// <param name="BucketNo"></param>
        private void bucketCoverClosed(int ChannelType, int BucketNo)
        {
            try
            {
                // The third argument is always null here; an exception thrown by a subscriber goes
                // back to whoever set BucketLock, because the catch rethrows it.
                if (BucketCoverClosed != null)
                    BucketCoverClosed(ChannelType, BucketNo, null);
            }
            catch
            {
                throw;
            }
        }

        private bool _FoolProofingOpen = false;
        public bool FoolProofingOpen
        {
            get { return _FoolProofingOpen; }
            set
            {
                // FoolProofingOpen notifies on every assignment, even when the value is unchanged.
                if (_FoolProofingOpen != value)
                {
                    _FoolProofingOpen = value;
                }
                OnPropertyChanged("FoolProofingOpen");
            }
        }

    }

    public class TankNotify : INotifyPropertyChanged, IDisposable
    {

        /// <summary>
        /// ChannelType and BucketNo are plain auto-properties: they raise no PropertyChanged, and
        /// they are the values the lock event reports.
        /// </summary>
        public TankNotify(int ChannelType, int BucketNo)
        {
            this.ChannelType = ChannelType;
            this.BucketNo = BucketNo;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public int ChannelType { get; set; }
        public int BucketNo { get; set; }

        private string _MaterialNo = "";
        public string MaterialNo
        {
            get
            {
                return _MaterialNo;
            }
            set
            {
                if (_MaterialNo != value)
                {
                    _MaterialNo = value;
                }
                OnPropertyChanged("MaterialNo");
            }
        }

        private bool _BucketLock = false;
        public bool BucketLock
        {
            get { return _BucketLock; }
            set
            {
                if (_BucketLock != value)
                {
                    _BucketLock = value;
                    // Only a real change from true to false raises bucketCoverClosed, and it runs
                    // before PropertyChanged, so handlers already see BucketLock as false; setting
                    // false while already false raises only PropertyChanged.
                    if (!value)
                    {
                        if (bucketCoverClosed != null)
                        {
                            bucketCoverClosed(ChannelType, BucketNo);
                        }
                    }
                }
                OnPropertyChanged("BucketLock");
            }
        }

        private string _BucketStock = "";
        public string BucketStock
        {
            get
            {
                return _BucketStock;
            }
            set
            {
                if (_BucketStock != value)
                {
                    _BucketStock = value;
                }
                OnPropertyChanged("BucketStock");
            }
        }

        private bool _LowLevel = false;
        public bool LowLevel
        {
            get { return _LowLevel; }
            set
            {
                if (_LowLevel != value)
                {
                    _LowLevel = value;
                }
                OnPropertyChanged("LowLevel");
            }
        }

        private string _ChannelNo = "";
        public string ChannelNo
        {
            get
            {
                return _ChannelNo;
            }
            set
            {
                if (_ChannelNo != value)
                {
                    _ChannelNo = value;
                }
                OnPropertyChanged("ChannelNo");
            }
        }

        /// <summary>
        /// TanksNotify subscribes here for each tank it creates and relays the call to its own
        /// BucketCoverClosed event.
        /// </summary>
        public event BucketCoverClosed bucketCoverClosed;
        public delegate void BucketCoverClosed(int ChannelType, int BucketNo);

        public void Dispose()
        {
            // Dispose resets BucketNo to 0 without any notification and leaves ChannelType and
            // BucketLock as they are; the other four resets go through their setters, so each
            // raises PropertyChanged.
            BucketNo = 0;
            MaterialNo = "";
            LowLevel = false;
            BucketStock = "";
            ChannelNo = "";
        }
    }
}

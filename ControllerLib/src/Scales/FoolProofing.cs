/*
 * Checks material added to buckets against stock: a subscription delivers the bucket number and
 * then the scanned barcode, and each non-empty barcode is compared with the MaterialNo registered
 * for that bucket in the shared stock collection. The outcome is logged and written back to the
 * check group as a pair of opposite booleans. InitLoadBarcodeScan must run before any scan is
 * handled, because it creates both the subscription and the group the callback writes to.
 */
using Common;
using ControllerLib.Business.Convert;
using ControllerLib.Business.Model;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// 扫码枪防错：加料时扫描的条码须与料桶库存登记的物料相符。
    /// 主线PLC（Num 100）组 "BarcodeScan"：ClientHandle 1 桶号，2 条码（物料号，或以 '|' 分隔时的第一段）；
    /// 结果写入组 "BarcodeCheck"：ClientHandle 1 相符，2 不符。
    /// </summary>
    public class FoolProofing
    {
        private ArrayList arrLog;
        private Server OpcServer;
        private IOpcuaSession OpcuaSession;
        private ControllerDAL.BucketStock dboBucketStock;
        private ScaleEx[] HostScales;
        private AsyncObservableCollection<BucketStockModel> BucketStockModels;
        private IOpcuaSubscription OpcuaBarcodeScanSubscription;
        private IOpcuaGroup OpcuaGroupBarcodeCheck;
        /// <summary>
        /// Last bucket number received; kept between callbacks so a barcode arriving in a later
        /// batch is matched against it.
        /// </summary>
        private string BucketNo = "";

        public FoolProofing(Dictionary<string, string> systemConfig, Server OpcServer, IOpcuaSession OpcuaSession,
                            ControllerDAL.BucketStock dboBucketStock, ScaleEx[] HostScales, AsyncObservableCollection<BucketStockModel> BucketStockModels)
        {
            this.OpcServer = OpcServer;
            this.OpcuaSession = OpcuaSession;
            this.dboBucketStock = dboBucketStock;
            this.HostScales = HostScales;
            this.BucketStockModels = BucketStockModels;
        }

        /// <summary>
        /// 建立扫码订阅与结果组
        /// </summary>
        public void InitLoadBarcodeScan()
        {
            try
            {
                // The check group is created before the subscription, so it exists when the first
                // scan arrives.
                OpcuaGroupBarcodeCheck = OpcuaSession.CreateGroup(OpcServer.Groups.Where(n => n.Name == "BarcodeCheck").FirstOrDefault());
                List<Item> items = OpcServer.Groups.Where(n => n.Name == "BarcodeScan").FirstOrDefault().Items;
                // CommType 0 selects ZJSubscription, any other value OpcuaSubscription; both call
                // DataChangeBarcodeScan on data changes.
                if (OpcServer.CommType == 0)
                    OpcuaBarcodeScanSubscription = new ZJSubscription(OpcuaSession, items, "BarcodeScan", DataChangeBarcodeScan);
                else
                    OpcuaBarcodeScanSubscription = new OpcuaSubscription(OpcuaSession, items, "BarcodeScan", DataChangeBarcodeScan);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }

        private void DataChangeBarcodeScan(Item[] values, object requestHandle)
        {
            try
            {
                // Items are handled in array order, so when bucket and barcode arrive in one batch
                // the bucket item must come first to be used for that barcode.
                foreach (Item item in values.Where(v => v.ResultID && v.Value != null))
                {
                    if (item.ClientHandle == 1)
                    {
                        BucketNo = item.Value.ToString();
                    }
                    else if (item.ClientHandle == 2 && item.Value.ToString() != "")
                    {
                        // Only the text before the first '|' is compared, e.g. a barcode "M1|X" is
                        // checked as "M1"; a barcode without '|' is used whole.
                        string MaterialNo = item.Value.ToString().Split('|')[0];
                        // ToList searches a snapshot of the collection; an unknown bucket gives
                        // null and therefore a mismatch.
                        BucketStockModel stock = BucketStockModels.ToList().Where(b => b.BucketNo == BucketNo).FirstOrDefault();
                        bool ok = stock != null && stock.MaterialNo == MaterialNo;
                        arrLog = new ArrayList();
                        arrLog.Add(string.Format("扫码防错：桶号{0}，条码{1}，库存物料{2}，{3}", BucketNo, item.Value, stock?.MaterialNo, ok ? "相符" : "不符"));
                        Common.Log.GetIns().WriteReadmeLog(arrLog, Log.LogType.Operation, "FoolProofing");
                        foreach (Item check in OpcuaGroupBarcodeCheck.Items)
                            check.Value = check.ClientHandle == 1 ? ok : !ok;
                        OpcuaGroupBarcodeCheck.AsyncWrite(OpcuaGroupBarcodeCheck.Items.ToArray(), 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Log.LogType.error);
            }
        }
    }
}

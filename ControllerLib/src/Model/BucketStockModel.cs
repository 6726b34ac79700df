/*
 * One bucket's stock row for display; FoolProofing finds rows by BucketNo and compares MaterialNo
 * with the scanned barcode.
 */
namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 料桶库存（界面显示）
    /// </summary>
    public class BucketStockModel
    {
        public string AreaNo { get; set; }
        public string BucketNo { get; set; }
        public string MaterialNo { get; set; }
        public string MaterialName { get; set; }
        /// <summary>
        /// 库存量
        /// </summary>
        public string MaterialStock { get; set; }
    }
}

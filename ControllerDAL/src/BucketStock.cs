/*
 * Reads the bucket stock table for display or for weighing bookkeeping. It uses the connection
 * handling in D_Base.
 */
using System.Data;

namespace ControllerDAL
{
    /// <summary>
    /// 料桶库存
    /// </summary>
    public class BucketStock : D_Base
    {
        /// <summary>
        /// The parameterless form uses the configured connection string from D_Base.
        /// </summary>
        public BucketStock() { }

        public BucketStock(string connectionString) : base(connectionString) { }

        /// <summary>
        /// 各料桶库存：AreaNo, BucketNo, MaterialNo, PartName(物料名), Qty2(库存量)
        /// </summary>
        public DataTable GetBucketStock()
        {
            // Rows are ordered by area, then by bucket number within each area.
            return Query(@"SELECT ""AreaNo"", ""BucketNo"", ""MaterialNo"", ""PartName"", ""Qty2"" FROM ""BucketStock"" ORDER BY ""AreaNo"", ""BucketNo""");
        }
    }
}

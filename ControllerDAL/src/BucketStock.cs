namespace ControllerDAL
{
    /// <summary>
    /// 料桶库存
    /// </summary>
    public class BucketStock : D_Base
    {
        public BucketStock() { }

        public BucketStock(string connectionString) : base(connectionString) { }
    }
}

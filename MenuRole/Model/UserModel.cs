/*
 * Data holder for one user; the user form sets IsValid to 1 or 0, and Password to the result of
 * CryptionCommon.MD5 or to null.
 */
namespace MenuRole.Model
{
    /// <summary>
    /// 用户
    /// </summary>
    public class UserModel
    {
        public string UserName { get; set; }
        public string UserNickName { get; set; }
        public string Password { get; set; }
        public string Notes { get; set; }
        public int IsValid { get; set; }
        public string CardNo { get; set; }
        public string FaceNo { get; set; }
    }
}

/*
 * Plain data holder for one role (user group) record, with string fields and an integer validity
 * flag.
 */
namespace MenuRole.Model
{
    /// <summary>
    /// 角色（用户组）
    /// </summary>
    public class UserGroupModel
    {
        public string GroupNo { get; set; }
        public string GroupName { get; set; }
        public string GroupNameText { get; set; }
        public string Notes { get; set; }
        public int IsValid { get; set; }
    }
}

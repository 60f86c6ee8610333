namespace Norvomex.Model
{
    /// <summary>
    /// 热点创建的状态
    /// </summary>
    public enum SoftAPStatusType
    {
        /// <summary>
        /// 空闲状态
        /// </summary>
        Idle = 0,
        /// <summary>
        /// 创建中
        /// </summary>
        Creating = 1,
        /// <summary>
        /// 已创建
        /// </summary>
        Created = 2,
        /// <summary>
        /// 失败
        /// </summary>
        Failed = 3,
    }
}

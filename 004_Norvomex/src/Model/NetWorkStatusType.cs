namespace Norvomex.Model
{
    /// <summary>
    /// 网络连接状态
    /// </summary>
    public enum NetWorkStatusType
    {
        /// <summary>
        /// 空闲状态
        /// </summary>
        Idle = 0,
        /// <summary>
        /// 连接中
        /// </summary>
        Connecting = 1,
        /// <summary>
        /// 已连接
        /// </summary>
        Connected = 2,
        /// <summary>
        /// 失败
        /// </summary>
        Failed = 3,
    }
}

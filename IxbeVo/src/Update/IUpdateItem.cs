namespace IxbeVo.Update
{
    /// <summary>
    /// 更新项接口
    /// </summary>
    public interface IUpdateItem
    {
        /// <summary>
        /// 更新项信息
        /// </summary>
        UpdateItemInfo UpdateItemInfo { get; }

        /// <summary>
        /// 下载
        /// </summary>
        void Download();

        /// <summary>
        /// 取消正在下载的项
        /// </summary>
        void Cancel();

        /// <summary>
        /// 安装
        /// </summary>
        void Install();

        /// <summary>
        /// 回滚
        /// </summary>
        void Rollback();
    }
}

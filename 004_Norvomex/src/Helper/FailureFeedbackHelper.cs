/*
 * Shows the feedback window at most once per saved configuration. It opens only when IsConnected
 * is true and FeedbackSubmiteCount is 0; the count is then incremented and saved.
 */
using Norvomex.Foundation.Core;
using Norvomex.View;

namespace Norvomex.Helper
{
    /// <summary>
    /// 失败反馈助手
    /// </summary>
    public class FailureFeedbackHelper
    {
        /// <summary>
        /// 获取或设置是否连通网络
        /// </summary>
        public static bool IsConnected { get; set; }

        /// <summary>
        /// 显示
        /// </summary>
        public static void Show()
        {
            if (!IsConnected ||
                ConfigurationManager.CurrentConfiguration.FeedbackSubmiteCount != 0)
            {
                return;
            }

            var feedbackWindow = new FeedbackWindow();
            feedbackWindow.Show();
            // The nonzero count is what makes later calls return early.
            ConfigurationManager.CurrentConfiguration.FeedbackSubmiteCount++;
            ConfigurationManager.Save();
        }
    }
}

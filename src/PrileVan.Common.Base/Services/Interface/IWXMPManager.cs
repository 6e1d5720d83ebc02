namespace PrileVan.Common.Base.Services.Interface
{
    /// <summary>
    /// 微信公众号
    /// </summary>
    public interface IWXMPManager
    {
        /// <summary>
        /// 推送业务变更模板消息（可跳转小程序页面）
        /// </summary>
        void PushBizChangeTemplateMsg(string first, string openId, string title, string content, string remark,
            string miniProgramAppId, string pagePath, bool isAsync, int expireSeconds);
    }
}

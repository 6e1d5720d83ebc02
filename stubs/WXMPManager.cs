// 替身（stand-in）：微信公众号模板消息推送。此处无法访问微信服务器，
// 每次推送只把 openId、标题、内容与小程序页面写入日志，不发送任何消息。
using Microsoft.Extensions.Logging;
using PrileVan.Common.Base.Services.Interface;

namespace PrileVan.Common.Web.Stubs
{
    public class WXMPManager : IWXMPManager
    {
        private readonly ILogger<WXMPManager> _logger;

        public WXMPManager(ILogger<WXMPManager> logger)
        {
            _logger = logger;
        }

        public void PushBizChangeTemplateMsg(string first, string openId, string title, string content, string remark,
            string miniProgramAppId, string pagePath, bool isAsync, int expireSeconds)
        {
            _logger.LogInformation("模板消息推送 openId:{openId} 标题:{title} 内容:{content} 页面:{pagePath}", openId, title, content, pagePath);
        }
    }
}

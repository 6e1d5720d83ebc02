/*
 * Drives the example app end to end over HTTP, with identity supplied by the X-User headers. Each
 * test seeds its own store, users, roles and menu grant in MariaDB. Results are read from the JSON
 * responses, directly from the erp_auth_biz_log and erp_operate_log tables, and from the push
 * lines captured by the factory's log collector. Every row a test creates hangs off its own store
 * id, so tests need no cleanup and never see each other's data.
 */
using Dapper;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PrileVan.Common.Web.Tests
{
    /// <summary>
    /// 经示例应用（真实的 MariaDB 与 Redis）走授权与操作日志；每个测试有自己的门店、用户、角色与菜单权限
    /// </summary>
    public class AuthTests : IClassFixture<ExampleFactory>
    {
        /// <summary>
        /// Starts at a clock-based multiple of 100, so later runs against the same database get
        /// fresh id blocks.
        /// </summary>
        private static long _nextStore = System.DateTime.UtcNow.Ticks / 1000 * 100;
        private readonly ExampleFactory _factory;
        private readonly HttpClient _client;
        private readonly MySqlConnection _db;
        /// <summary>
        /// Each test instance takes the next block of 100; with a seed of 500, the first gets store
        /// 600 and users 601 to 605. Interlocked keeps two instances from taking the same block.
        /// </summary>
        private readonly long _store = Interlocked.Add(ref _nextStore, 100);

        /// <summary>
        /// Asker (s+1) has no approval right. Approver (s+2) has the right through two roles.
        /// OtherStoreApprover (s+5) has the right but belongs to store s+1.
        /// </summary>
        private long Asker => _store + 1;
        private long Approver => _store + 2;
        private long OtherStoreApprover => _store + 5;

        public AuthTests(ExampleFactory factory)
        {
            _factory = factory;
            _client = factory.CreateClient();
            // Seeds through its own connection; menu s with module 3 is granted to roles s and
            // s+1.
            _db = new MySqlConnection(factory.Services.GetRequiredService<IConfiguration>().GetConnectionString("Default"));
            // 店员 s+1 无权限；s+2（两个角色）、s+3、s+4（无 openId）可授权；s+5 是他店的可授权用户
            _db.Execute(@"INSERT INTO tb_sto_store VALUES (@s,'测试店'),(@s+1,'他店');
INSERT INTO tb_sys_user VALUES (@s+1,@s,CONCAT('o',@s+1)),(@s+2,@s,CONCAT('o',@s+2)),(@s+3,@s,CONCAT('o',@s+3)),(@s+4,@s,NULL),(@s+5,@s+1,CONCAT('o',@s+5));
INSERT INTO tb_sys_model_menu VALUES (@s,3,'SaleOrderGoodsReturn');
INSERT INTO tb_sys_role_menu_rel VALUES (@s,@s),(@s+1,@s);
INSERT INTO tb_sys_user_role VALUES (@s+2,@s),(@s+2,@s+1),(@s+3,@s),(@s+4,@s),(@s+5,@s);", new { s = _store });
        }

        /// <summary>
        /// Returns the parsed JSON body whatever the HTTP status; keys are camelCase, the ASP.NET
        /// Core default.
        /// </summary>
        private async Task<JsonElement> Call(HttpMethod method, string url, long userId, string body = null, string authCode = null, string ip = null)
        {
            var request = new HttpRequestMessage(method, url);
            request.Headers.Add("X-User-Id", userId.ToString());
            request.Headers.Add("X-User-Name", "u" + userId);
            request.Headers.Add("BL-SID", _store.ToString());
            if (authCode != null) request.Headers.Add("BL-AUTH-CODE", authCode);
            if (ip != null) request.Headers.Add("X-Forwarded-For", ip);
            if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            var response = await _client.SendAsync(request);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        /// <summary>
        /// Returns Data, the new authorization code; no bizNo is sent.
        /// </summary>
        private async Task<string> Ask(long userId) =>
            (await Call(HttpMethod.Post, $"/auth/request?storeId={_store}&module=3&bizType=1&content=退货", userId)).GetProperty("data").GetString();

        /// <summary>
        /// Always audits the store's newest request, so it must follow an Ask in the same test.
        /// </summary>
        private Task<JsonElement> Audit(long userId, int status) =>
            Call(HttpMethod.Post, $"/auth/request/{AuthLogId()}/audit?status={status}&reason=不同意", userId);

        private Task<JsonElement> Check(string code, long userId, string ip = null) => Call(HttpMethod.Get, $"/auth/check?code={code}", userId, ip: ip);

        private Task<JsonElement> SaleReturn(string code, string body) => Call(HttpMethod.Post, "/auth/sale-return", Asker, body, code);

        /// <summary>
        /// MAX(id) within this test's store is the latest request the test made.
        /// </summary>
        private long AuthLogId() => _db.ExecuteScalar<long>("SELECT MAX(id) FROM erp_auth_biz_log WHERE store_id=@s", new { s = _store });

        private static string Message(JsonElement result) => result.GetProperty("message").GetString();

        private static bool Success(JsonElement result) => result.GetProperty("success").GetBoolean();

        [Fact]
        public async Task CreateAuthRequest_PendingRequestIsPushedOnceToEachApproverWithOpenId()
        {
            await Ask(Asker);
            Assert.Equal(1, _db.ExecuteScalar<int>("SELECT auth_status FROM erp_auth_biz_log WHERE id=@id", new { id = AuthLogId() }));
            // The push log line ends with the page path, so this suffix ties a push to this
            // request's id.
            var pushes = _factory.Logs.Where(x => x.StartsWith("模板消息推送") && x.EndsWith($"?id={AuthLogId()}")).ToList();
            // Exactly two pushes are expected. s+2 gets one despite having two roles, and s+3 gets
            // one. s+4 has no openId, s+5 is in another store, and the asker has no right.
            Assert.Equal(2, pushes.Count);
            // The trailing space stops one id from matching as the prefix of a longer one.
            Assert.Contains(pushes, x => x.Contains($"openId:o{Approver} "));
            Assert.Contains(pushes, x => x.Contains($"openId:o{_store + 3} "));
        }

        [Fact]
        public async Task CreateAuthRequest_AskerWithRightIsApprovedAtOnce()
        {
            string code = await Ask(Approver);
            // An asker who can approve is approved at once: Check returns the asker's own id and
            // no push is sent.
            Assert.Equal(Approver, (await Check(code, Approver)).GetProperty("data").GetInt64());
            Assert.DoesNotContain(_factory.Logs, x => x.EndsWith($"?id={AuthLogId()}"));
        }

        [Fact]
        public async Task AuditAuthRequest_ApproverOfTheStoreApproves()
        {
            await Ask(Asker);
            Assert.True(Success(await Audit(Approver, 2)));
            Assert.Equal(Approver, _db.ExecuteScalar<long>("SELECT auth_user_id FROM erp_auth_biz_log WHERE id=@id AND auth_status=2", new { id = AuthLogId() }));
            var stored = await Call(HttpMethod.Get, $"/auth/request/{AuthLogId()}", Asker);
            Assert.Equal(2, stored.GetProperty("data").GetProperty("auth_status").GetInt32());
        }

        [Fact]
        public async Task AuditAuthRequest_OnlyPendingRequestBySameStoreApproverWithRight()
        {
            string code = await Ask(Asker);
            // The rejected audits leave the request pending, so Approver can still refuse it; once
            // refused, any further audit is turned away.
            Assert.Equal("非当前门店账号不可授权", Message(await Audit(OtherStoreApprover, 2)));
            Assert.Equal("当前账号无授权权限", Message(await Audit(Asker, 2)));
            Assert.True(Success(await Audit(Approver, 3)));
            var refused = await Check(code, Asker);
            // A refused request answers with code 1, while a pending one answers -1.
            Assert.Equal(1, refused.GetProperty("code").GetInt32());
            Assert.Equal("授权请求已处理", Message(await Audit(_store + 3, 2)));
        }

        [Fact]
        public async Task GetAuthRequest_LoadsRequestById()
        {
            string code = await Ask(Asker);
            var data = (await Call(HttpMethod.Get, $"/auth/request/{AuthLogId()}", Approver)).GetProperty("data");
            Assert.Equal(code, data.GetProperty("key").GetString());
            Assert.Equal("测试店", data.GetProperty("store_name").GetString());
            // An unknown id gives a failure message rather than null data.
            Assert.Equal("授权请求已过期或不存在", Message(await Call(HttpMethod.Get, "/auth/request/-1", Approver)));
        }

        [Fact]
        public async Task CheckAuthRequest_ApprovedCodeGivesApproverId()
        {
            string code = await Ask(Asker);
            await Audit(Approver, 2);
            Assert.Equal(Approver, (await Check(code, Asker)).GetProperty("data").GetInt64());
        }

        [Fact]
        public async Task CheckAuthRequest_PendingOtherUserAndChangedIp()
        {
            string code = await Ask(Asker);
            Assert.Equal(-1, (await Check(code, Asker)).GetProperty("code").GetInt32());
            Assert.Equal("非当前用户的授权请求", Message(await Check(code, Approver)));
            // Only the X-Forwarded-For header differs here, so the IP recorded at creation, taken
            // from the connection, no longer matches.
            Assert.Equal("发起授权请求IP发生变化", Message(await Check(code, Asker, "127.0.0.2")));
        }

        [Fact]
        public async Task SaleReturn_PassesWithApprovedCodeAndRecordsOrderNo()
        {
            string code = await Ask(Asker);
            await Audit(Approver, 2);
            // A total of 500 is over the threshold, so the approved code is required; the order
            // number is then stored on the auth log.
            Assert.True(Success(await SaleReturn(code, $"{{\"order_no\":\"SO{_store}\",\"total_money\":500}}")));
            Assert.Equal($"SO{_store}", _db.ExecuteScalar<string>("SELECT biz_no FROM erp_auth_biz_log WHERE id=@id", new { id = AuthLogId() }));
        }

        [Fact]
        public async Task SaleReturn_IsLoggedWithRequestAndResponse()
        {
            // 金额不超过300：ContinueFunc 为 false，无需授权代码
            string body = $"{{\"order_no\":\"SO{_store}\",\"total_money\":300}}";
            // With no code and no auth header, the action still succeeds.
            Assert.True(Success(await SaleReturn(null, body)));
            // The row can be found by store_id alone because this test makes no other logged call
            // for its store.
            var log = _db.QuerySingle("SELECT emp_id, request_content, response_content, complete_time FROM erp_operate_log WHERE store_id=@s", new { s = _store });
            Assert.Equal(Asker, (long)log.emp_id);
            // The stored request matches the posted body exactly.
            Assert.Equal(body, (string)log.request_content);
            // The response is stored with PascalCase keys, unlike the camelCase HTTP response.
            Assert.Contains("\"Success\":true", (string)log.response_content);
            Assert.NotNull(log.complete_time);
        }

        [Fact]
        public async Task AuthCheck_CodeIsNeededOnceAndBodyMustParse()
        {
            string body = "{\"order_no\":\"SO1\",\"total_money\":500}";
            // Above 300 without a code, the request is refused.
            Assert.Equal("授权信息不存在", Message(await SaleReturn(null, body)));
            string code = await Ask(Asker);
            await Audit(Approver, 2);
            Assert.True(Success(await SaleReturn(code, body)));
            // A code works only once; the second use is refused.
            Assert.Equal("授权请求已被使用", Message(await SaleReturn(code, body)));
            // The malformed body still gets the expression error even though the code is already
            // spent.
            Assert.StartsWith("执行ContinueFunc表达式出错", Message(await SaleReturn(code, "{\"order_no\":")));
        }
    }
}

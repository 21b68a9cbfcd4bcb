/*
 * Drives the mall endpoints over HTTP against one host shared by every class in HostCollection, so
 * each test works under its own user id and filters the shared repositories by it. Calls go
 * through PostAsync, which returns the parsed JSON body, or FailAsync, which returns the HTTP
 * status and error code. Tests then read the stored entities back through
 * Service<IRepository<...>> to check what each endpoint wrote. Order matters: a user needs sign
 * init or NewUserAsync before intent auth or main detail, and a face check only passes once its H5
 * URL has been fetched. The one global setting a test changes is put back in a finally block.
 */
using System.Net;
using Garvedex.AiShop.EContract.FangXinQian.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Garvedex.AiShop.EContract.FangXinQian.Tests;

/// <summary>The mall endpoints (api/mall/fxq) as a signed-in user calls them.</summary>
[Collection(nameof(HostCollection))]
public class MallTests
{
    /// <summary>
    /// xUnit gives every class in HostCollection the same instance, so state written through it is
    /// visible to all of them.
    /// </summary>
    private readonly HostFixture _host;

    /// <summary>
    /// xUnit injects the shared collection instance through this constructor.
    /// </summary>
    public MallTests(HostFixture host) => _host = host;

    [Fact]
    public async Task SignInit_CreatesTheRecordsOnce_AndNeedsASignedInUser()
    {
        // A bare Guid with no records behind it, so the first init call is the one that creates
        // them.
        var user = Guid.NewGuid();
        // Calling init twice for the same user checks that it is idempotent. Both calls must
        // return the same signMainId, and only one sign record may be stored.
        var first = await _host.PostAsync("api/mall/fxq/sign/init", null, user);
        var second = await _host.PostAsync("api/mall/fxq/sign/init", null, user);

        Assert.Equal((Guid)first!["signMainId"], (Guid)second!["signMainId"]);
        // These are the defaults for a fresh user: real-name status 0, real name forced, and
        // contract signing not forced.
        Assert.Equal(0, (int)first["authRealnameStatus"]);
        Assert.True((bool)first["forceRealName"]);
        Assert.False((bool)first["forceSignContract"]);
        // The repository is read directly to prove that the second init added no record.
        var records = await _host.Service<IRepository<FxqUserSignRecord, Guid>>().GetListAsync(r => r.UserId == user);
        Assert.Single(records);
        // Without a user id the endpoint must answer 401 Unauthorized.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _host.SendAsync("api/mall/fxq/sign/init")).StatusCode);
    }

    [Fact]
    public async Task PersonalAuth_StoresTheRecord_AndMarksRealNameOnlyOnSuccess()
    {
        // With realName: false the user starts without a passed real-name check.
        var user = await _host.NewUserAsync(realName: false);

        // This authType 1 call is expected to fail. Status 2 comes back, a record is still stored
        // with a FailReason, and the main record's real-name status stays 0.
        var failed = await _host.PostAsync("api/mall/fxq/auth/personal",
            new { authType = 1, name = "张三", idCardNo = "110105194912310021" }, user);
        Assert.Equal(2, (int)failed!["status"]);
        Assert.Equal(0, (int)(await _host.PostAsync("api/mall/fxq/sign/main/detail", null, user))!["authRealnameStatus"]);

        // authType 5 takes an ID number in a different format from types 1, 3 and 4, and it must
        // succeed.
        var passport = await _host.PostAsync("api/mall/fxq/auth/personal",
            new { authType = 5, name = "张三", idCardNo = "H12345678" }, user);
        Assert.True((bool)passport!["success"]);

        // Type 3 adds a bank card and type 4 adds a bank card and a mobile. Both must pass with
        // the host's known values.
        foreach (var check in new object[]
                 {
                     new { authType = 3, name = "张三", idCardNo = HostFixture.IdNo, bankCardNo = HostFixture.BankCardNo },
                     new { authType = 4, name = "张三", idCardNo = HostFixture.IdNo, bankCardNo = HostFixture.BankCardNo, mobile = HostFixture.Mobile },
                 })
        {
            Assert.True((bool)(await _host.PostAsync("api/mall/fxq/auth/personal", check, user))!["success"]);
        }

        var records = await _host.Service<IRepository<FxqUserAuthRecord, Guid>>().GetListAsync(r => r.UserId == user);
        // Each call stores one record, failed ones included, so the types are 1, 3, 4 and 5.
        // Order() removes any dependence on storage order.
        Assert.Equal(new[] { 1, 3, 4, 5 }, records.Select(r => r.AuthType).Order());
        Assert.NotNull(records.Single(r => r.AuthType == 1).FailReason);
        // After the later successes the real-name status moves from 0 to 1, so the earlier failure
        // does not hold it back.
        Assert.Equal(1, (int)(await _host.PostAsync("api/mall/fxq/sign/main/detail", null, user))!["authRealnameStatus"]);
    }

    [Fact]
    public async Task CompanyAuth_SendsEachTypeToItsCheck_AndStoresTheRecords()
    {
        // A bare Guid again, because company auth needs no sign init. The last assertion checks
        // that it creates no sign main record either.
        var user = Guid.NewGuid();
        // authType 2 sends the enterprise name and credit code together with the legal person's
        // name and ID number.
        var company4 = await _host.PostAsync("api/mall/fxq/auth/company", new
        {
            authType = 2, enterpriseName = "某公司", creditCode = HostFixture.CreditCode,
            legalPersonName = "李四", legalPersonIdCard = HostFixture.IdNo
        }, user);
        // authType 3 sends bank account details instead of legal person details.
        var bankPayment = await _host.PostAsync("api/mall/fxq/auth/company", new
        {
            authType = 3, enterpriseName = "某公司", creditCode = HostFixture.CreditCode,
            bankAccountName = "某公司", bankName = "某银行", bankAccountNo = "1234567890"
        }, user);
        // BankAccount is sent as a three-element check: no legal person ID and no bank account needed.
        var asCompany3 = await _host.PostAsync("api/mall/fxq/auth/company", new
        {
            authType = 4, enterpriseName = "某公司", creditCode = HostFixture.CreditCode, legalPersonName = "李四"
        }, user);

        Assert.True((bool)company4!["success"]);
        Assert.True((bool)bankPayment!["success"]);
        Assert.True((bool)asCompany3!["success"]);
        var records = await _host.Service<IRepository<FxqEnterpriseAuthRecord, Guid>>().GetListAsync(r => r.UserId == user);
        // Each call stores its own enterprise record, so three calls give three records.
        Assert.Equal(3, records.Count);
        Assert.Empty(await _host.Service<IRepository<FxqUserSignMain, Guid>>().GetListAsync(m => m.UserId == user));
    }

    [Fact]
    public async Task IntentAuth_SmsAndFace_UpdateWillAndMainRecords()
    {
        var user = await _host.NewUserAsync(realName: false);
        // A body with only a mobile takes the SMS path. It succeeds at once, returns no faceH5Url
        // and sets authIntentStatus to 3.
        var sms = await _host.PostAsync("api/mall/fxq/auth/intent", new { mobile = HostFixture.Mobile }, user);
        Assert.True((bool)sms!["success"]);
        Assert.Null(sms["faceH5Url"]);
        Assert.Equal(3, (int)(await _host.PostAsync("api/mall/fxq/sign/main/detail", null, user))!["authIntentStatus"]);

        // A body with a name and ID number takes the face path and returns an orderId and a
        // faceH5Url.
        var face = await _host.PostAsync("api/mall/fxq/auth/intent",
            new { name = "张三", idNo = HostFixture.IdNo, returnUrl = "http://127.0.0.1/done" }, user);
        var orderId = (string)face!["orderId"];
        // Before the H5 page is fetched, the result query reports no success.
        var notYet = await _host.PostAsync("api/mall/fxq/auth/intent/result", new { orderId }, user);
        Assert.False((bool)notYet!["success"]);

        // Fetching the H5 URL is what lets the next result query for this orderId succeed.
        await _host.DownloadAsync((string)face["faceH5Url"]);
        var passed = await _host.PostAsync("api/mall/fxq/auth/intent/result", new { orderId }, user);

        Assert.True((bool)passed!["success"]);
        var wills = await _host.Service<IRepository<FxqUserWillRecord, Guid>>().GetListAsync(r => r.UserId == user);
        // Both attempts are kept as will records: SMS as type 1 with status 3, and face as type 2
        // with status 1. The main record's intent status then moves from 3 to 1.
        Assert.Equal(new[] { (1, 3), (2, 1) }, wills.Select(w => (w.AuthType, w.AuthStatus)).Order());
        Assert.Equal(1, (int)(await _host.PostAsync("api/mall/fxq/sign/main/detail", null, user))!["authIntentStatus"]);
        // An order id the service never issued fails with code EContract:003.
        Assert.Equal("EContract:003", (await _host.FailAsync("api/mall/fxq/auth/intent/result", new { orderId = "unknown" }, user)).Code);
    }

    [Fact]
    public async Task IntentAuth_BeforeSignInit_IsRefused()
    {
        // A fresh Guid has no sign main record, so intent auth is refused with 403 and
        // EContract:002.
        var result = await _host.FailAsync("api/mall/fxq/auth/intent", new { mobile = HostFixture.Mobile }, Guid.NewGuid());
        Assert.Equal((HttpStatusCode.Forbidden, "EContract:002"), result);
    }

    [Fact]
    public async Task ContractPreview_DrawsTheDecorationOnTheTemplate()
    {
        var templateId = await _host.PdfTemplateAsync();

        // The response is the rendered PDF as a base64 string, which is decoded and searched for
        // the decoration text.
        var pdf = await _host.PostAsync("api/mall/fxq/contract/preview",
            new { templateId, decorationJson = HostFixture.Decoration("Preview Buyer") });

        Assert.Contains("Preview Buyer", HostFixture.PdfText(Convert.FromBase64String((string)pdf)));
    }

    [Fact]
    public async Task ContractSign_SignsRecordsAndSynthesizesTheSignedPdf()
    {
        // realName: true gives a user who has passed real name, which contract signing requires
        // (see EContract:004 below).
        var user = await _host.NewUserAsync(realName: true);
        // A seal is saved for the user through the admin endpoint before signing.
        await _host.PostAsync("api/fxq/seal/save", new { userId = user, name = "张三" });
        // Here the decoration is saved with the template, so the signed PDF must carry it even
        // though the sign request does not send it.
        var templateId = await _host.PdfTemplateAsync(HostFixture.Decoration("Signed Buyer"));

        var signed = await _host.PostAsync("api/mall/fxq/contract/sign", new { templateId, contractName = "购销合同" }, user);

        Assert.True((bool)signed!["success"]);
        // A PDF file starts with the ASCII bytes %PDF, so this checks that the downloaded file is
        // a PDF.
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString((await _host.DownloadAsync((string)signed["fileUrl"]))[..4]));
        var records = _host.Service<IRepository<FxqUserSignRecord, Guid>>();
        // flowNo is the sign record's id written as a Guid string.
        var record = await records.GetAsync(Guid.Parse((string)signed["flowNo"]));
        Assert.Equal(1, record.ContractSignStatus);
        Assert.Contains("\"Success\":true", record.ContractSignResult);
        // The file URL is the template id followed by signed_ and the record id in N format, which
        // is 32 hex digits with no hyphens.
        Assert.Equal($"{templateId}/signed_{record.Id:N}.pdf", record.ContractSignFileUrl);
        // ContractSignContent holds the signed PDF as base64, and it must include the saved
        // decoration text.
        Assert.Contains("Signed Buyer", HostFixture.PdfText(Convert.FromBase64String(record.ContractSignContent)));
        Assert.Equal(1, (int)(await _host.PostAsync("api/mall/fxq/sign/main/detail", null, user))!["contractSignStatus"]);
    }

    [Fact]
    public async Task ContractSign_IsRefusedWithoutRealName_OrWithoutIntentWhenForced()
    {
        var templateId = await _host.PdfTemplateAsync();
        var notChecked = await _host.NewUserAsync(realName: false);
        // A user without real name is refused with EContract:004.
        Assert.Equal("EContract:004",
            (await _host.FailAsync("api/mall/fxq/contract/sign", new { templateId, contractName = "A" }, notChecked)).Code);

        var checkedUser = await _host.NewUserAsync(realName: true);
        // ForceSignContract is a global setting saved through the admin config endpoint. Once it
        // is true, init reports it and a user who has only passed real name gets EContract:005.
        await _host.PostAsync("api/fxq/config/save", new Dictionary<string, string> { ["EContract.SignFlow.ForceSignContract"] = "true" });
        // The finally resets the setting to false, because the host is shared and the other
        // signing tests expect signing not to be forced.
        try
        {
            Assert.True((bool)(await _host.PostAsync("api/mall/fxq/sign/init", null, checkedUser))!["forceSignContract"]);
            Assert.Equal("EContract:005",
                (await _host.FailAsync("api/mall/fxq/contract/sign", new { templateId, contractName = "A" }, checkedUser)).Code);
        }
        finally
        {
            await _host.PostAsync("api/fxq/config/save", new Dictionary<string, string> { ["EContract.SignFlow.ForceSignContract"] = "false" });
        }
    }

    [Fact]
    public async Task ContractListAndDetail_ShowOnlyTheUsersOwnRecords()
    {
        var user = await _host.NewUserAsync(realName: true);
        var templateId = await _host.PdfTemplateAsync();
        var signed = await _host.PostAsync("api/mall/fxq/contract/sign", new { templateId, contractName = "租赁合同" }, user);
        var id = Guid.Parse((string)signed!["flowNo"]);
        // A second contract for the same user, so the list holds two items.
        await _host.PostAsync("api/mall/fxq/contract/sign", new { templateId, contractName = "补充协议" }, user);

        var list = await _host.PostAsync("api/mall/fxq/contract/list", new { pageIndex = 1, pageSize = 10 }, user);
        var detail = await _host.PostAsync("api/mall/fxq/contract/detail", new { id }, user);

        Assert.Equal(2, (int)list!["totalCount"]);
        // The names are ordered before comparing, so the list's own sort order does not matter.
        Assert.Equal(new[] { "租赁合同", "补充协议" }, list["items"]!.AsArray().Select(i => (string)i!["contractSignName"]).Order());
        Assert.Equal("租赁合同", (string)detail!["contractSignName"]);
        // Another user asking for this id gets 404 and not the record.
        Assert.Equal(HttpStatusCode.NotFound, (await _host.FailAsync("api/mall/fxq/contract/detail", new { id }, Guid.NewGuid())).Status);
    }

    [Fact]
    public async Task MyStatus_ShowsTheMainAndAuthRecords()
    {
        var user = await _host.NewUserAsync(realName: true);
        // Single() throws unless a realName: true user has exactly one auth record.
        var authRecord = (await _host.Service<IRepository<FxqUserAuthRecord, Guid>>().GetListAsync(r => r.UserId == user)).Single();

        var main = await _host.PostAsync("api/mall/fxq/sign/main/detail", null, user);
        var detail = await _host.PostAsync("api/mall/fxq/auth/record/detail", new { id = authRecord.Id }, user);

        Assert.Equal(1, (int)main!["authRealnameStatus"]);
        // The auth record detail returns the ID number under commonIdCardNo.
        Assert.Equal(HostFixture.IdNo, (string)detail!["commonIdCardNo"]);
        Assert.Equal(HttpStatusCode.NotFound,
            (await _host.FailAsync("api/mall/fxq/auth/record/detail", new { id = authRecord.Id }, Guid.NewGuid())).Status);
        // A fresh Guid has no main record, so main detail answers 403.
        Assert.Equal(HttpStatusCode.Forbidden, (await _host.FailAsync("api/mall/fxq/sign/main/detail", null, Guid.NewGuid())).Status);
    }

    [Fact]
    public async Task FlowConfigDetail_GivesDefaultsAndSavedValues()
    {
        // Only TemplateId is saved through the admin endpoint. The mall endpoint must return it
        // together with defaults for the keys this test does not save: PersonalAuthType 2 and
        // RetryCooldownMin 60.
        await _host.PostAsync("api/fxq/flow/save", new Dictionary<string, string> { ["TemplateId"] = "tpl-1" });

        // Called with no body and no user id.
        var config = await _host.PostAsync("api/mall/fxq/flow/config/detail");

        Assert.Equal("tpl-1", (string)config!["TemplateId"]);
        Assert.Equal("2", (string)config["PersonalAuthType"]);
        Assert.Equal("60", (string)config["RetryCooldownMin"]);
    }
}

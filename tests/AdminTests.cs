using System.Net;
using Garvedex.AiShop.EContract.FangXinQian.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.SettingManagement;
using Xunit;

namespace Garvedex.AiShop.EContract.FangXinQian.Tests;

/// <summary>The admin endpoints (api/fxq) as a signed-in operator calls them.</summary>
[Collection(nameof(HostCollection))]
public class AdminTests
{
    /// <summary>
    /// Shared by every test in the collection, so the data one test writes stays visible to the
    /// others.
    /// </summary>
    private readonly HostFixture _host;

    public AdminTests(HostFixture host) => _host = host;

    [Fact]
    public async Task ConfigSave_SavesAllowedPrefixesAndSkipsOthers()
    {
        // The asserts below expect a key beginning with econtract.fangxinqian and one beginning
        // with EContract to be stored, and Other.Setting to be dropped without failing the call.
        await _host.PostAsync("api/fxq/config/save", new Dictionary<string, string>
        {
            ["econtract.fangxinqian.Mode"] = "test",
            ["EContract.DefaultProviderCode"] = "1",
            ["Other.Setting"] = "x",
        });

        // Reads the stored values straight from the host's setting manager instead of through an
        // endpoint.
        var settings = _host.Service<ISettingManager>();
        Assert.Equal("test", await settings.GetOrNullGlobalAsync("econtract.fangxinqian.Mode"));
        Assert.Equal("1", await settings.GetOrNullGlobalAsync("EContract.DefaultProviderCode"));
        Assert.Null(await settings.GetOrNullGlobalAsync("Other.Setting"));
        // SendAsync without a user adds no X-User-Id header, so the same endpoint must answer 401
        // to an anonymous caller.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _host.SendAsync("api/fxq/config/save")).StatusCode);
    }

    [Fact]
    public async Task EnterpriseRecords_SaveListDetailDelete()
    {
        var saved = await _host.PostAsync("api/fxq/enterprise/save", new
        {
            enterpriseName = "某公司", creditCode = HostFixture.CreditCode, legalPersonName = "李四",
            legalPersonIdCard = HostFixture.IdNo, contactMobile = HostFixture.Mobile
        });
        // An invalid credit code still gets a successful reply, because PostAsync asserts success.
        // The record is kept with authStatus 2 and a failReason.
        var failed = await _host.PostAsync("api/fxq/enterprise/save", new { enterpriseName = "某公司", creditCode = "bad" });
        var id = (Guid)saved!["id"];

        // With pageSize 1, items holds one record while totalCount counts every stored record. It
        // is at least 2 because other tests may add more.
        var list = await _host.PostAsync("api/fxq/enterprise/list", new { pageIndex = 1, pageSize = 1 });
        var detail = await _host.PostAsync("api/fxq/enterprise/detail", new { id });
        await _host.PostAsync("api/fxq/enterprise/delete", new { id });

        Assert.Equal(1, (int)saved["authStatus"]);
        Assert.Equal(2, (int)failed!["authStatus"]);
        Assert.NotNull((string)failed["failReason"]);
        Assert.True((int)list!["totalCount"] >= 2);
        Assert.Single(list["items"]!.AsArray());
        // The detail reply uses entName for the name that save took as enterpriseName.
        Assert.Equal("某公司", (string)detail!["entName"]);
        // Asks for the record that was just deleted, as another random user, so detail must answer
        // 404.
        Assert.Equal(HttpStatusCode.NotFound, (await _host.FailAsync("api/fxq/enterprise/detail", new { id }, Guid.NewGuid())).Status);
    }

    [Fact]
    public async Task Seals_SavePersonalAndEnterprise_ListWithFiltersAndPaging()
    {
        // One userId in every body, so the list filters below see only this test's seals.
        var user = Guid.NewGuid();
        // No sealType is given here, unlike the enterprise save that passes sealType 2.
        var personal = await _host.PostAsync("api/fxq/seal/save", new { userId = user, name = "张三", idNo = HostFixture.IdNo });
        var enterprise = await _host.PostAsync("api/fxq/seal/save", new { userId = user, sealType = 2, entName = "某公司", companyTitle = "合同专用章" });
        // An empty name still gets HTTP success, but the reply carries success false and, by the
        // count of 2 below, nothing is stored.
        var refused = await _host.PostAsync("api/fxq/seal/save", new { userId = user, name = "" });

        var enterpriseOnly = await _host.PostAsync("api/fxq/seal/list", new { userId = user, sealType = 2 });
        // Page 2 of size 1 holds the personal seal, which was saved first, so the asserts expect
        // the enterprise seal, saved later, on page 1.
        var secondPage = await _host.PostAsync("api/fxq/seal/list", new { userId = user, pageIndex = 2, pageSize = 1 });

        Assert.True((bool)personal!["success"]);
        Assert.False((bool)refused!["success"]);
        Assert.Equal(1, (int)enterpriseOnly!["totalCount"]);
        // The list reports each seal's id under tradeNo.
        Assert.Equal((string)enterprise!["sealId"], (string)enterpriseOnly["items"]![0]!["tradeNo"]);
        Assert.Equal(2, (int)secondPage!["totalCount"]);
        Assert.Equal((string)personal["sealId"], (string)secondPage["items"]![0]!["tradeNo"]);
        // Checks in the repository that every stored seal has image bytes, since the list reply is
        // not inspected for them.
        var stored = await _host.Service<IRepository<FxqSealRecord, Guid>>().GetListAsync(s => s.UserId == user);
        Assert.All(stored, s => Assert.NotEmpty(s.SealImageBytes));
    }

    [Fact]
    public async Task Templates_UploadSavePreviewListDetailDelete()
    {
        var pdf = HostFixture.BlankPdf();
        // bizLine is set only on this upload, so the list filter below can narrow to this
        // template.
        var uploaded = await _host.PostAsync("api/fxq/template/upload",
            new { fileName = "a.pdf", metaType = 1, fileBytes = pdf, bizLine = "biz-templates" });
        // The Word upload is only two bytes, yet its served file must start with %PDF, so what is
        // served for a non-PDF upload is a PDF and not the raw bytes.
        var word = await _host.PostAsync("api/fxq/template/upload", new { fileName = "a.docx", metaType = 2, fileBytes = new byte[] { 1, 2 } });
        var image = await _host.PostAsync("api/fxq/template/upload",
            new { fileName = "a.png", metaType = 3, fileBytes = Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAADklEQVR4nGP4DwYMEAoAU7oL9ZisIGcAAAAASUVORK5CYII=") });
        var templateId = (Guid)uploaded!["templateId"];
        // A PDF upload is served back byte for byte at its fileUrl.
        Assert.Equal(pdf, await _host.DownloadAsync((string)uploaded["fileUrl"]));
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString((await _host.DownloadAsync((string)word!["fileUrl"]))[..4]));
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString((await _host.DownloadAsync((string)image!["fileUrl"]))[..4]));

        await _host.PostAsync("api/fxq/template/save",
            new { templateId, templateName = "采购合同", decoPreviewConfig = HostFixture.Decoration("Saved"), auditStatus = 1 });
        // This second save sends only signConfig. Detail still shows the name and decoration, so
        // fields a save is not given stay unchanged.
        await _host.PostAsync("api/fxq/template/save", new { templateId, signConfig = "{}" });
        // Previews with a different decoration text than the saved one. The base64 PDF reply must
        // contain that text, and detail still returns "Saved", so preview does not store it.
        var preview = await _host.PostAsync("api/fxq/template/preview", new { templateId, decorationJson = HostFixture.Decoration("Template Preview") });
        var list = await _host.PostAsync("api/fxq/template/list", new { bizLine = "biz-templates", auditStatus = 1 });
        var detail = await _host.PostAsync("api/fxq/template/detail", new { templateId });

        Assert.Contains("Template Preview", HostFixture.PdfText(Convert.FromBase64String((string)preview)));
        Assert.Equal(1, (int)list!["totalCount"]);
        Assert.Equal("采购合同", (string)detail!["templateName"]);
        Assert.Equal(HostFixture.Decoration("Saved"), (string)detail["decoPreviewConfig"]);
        // Two saves of one template leave exactly one decoration row.
        Assert.Single(await _host.Service<IRepository<FxqTemplateDecoration, Guid>>().GetListAsync(d => d.TemplateId == templateId));

        // Delete replies with a bare JSON true.
        Assert.True((bool)(await _host.PostAsync("api/fxq/template/delete", new { templateId }))!);
        Assert.Equal(HttpStatusCode.NotFound, (await _host.FailAsync("api/fxq/template/detail", new { templateId }, Guid.NewGuid())).Status);
        // Deleting the template also removes its decoration rows.
        Assert.Empty(await _host.Service<IRepository<FxqTemplateDecoration, Guid>>().GetListAsync(d => d.TemplateId == templateId));
    }

    [Fact]
    public async Task FlowSettings_SaveUnderThePrefixAndList()
    {
        // The key is sent without a prefix, yet it is stored as EContract.SignFlow.MaxRetryTimes,
        // as the last assert checks.
        await _host.PostAsync("api/fxq/flow/save", new Dictionary<string, string> { ["MaxRetryTimes"] = "5" });

        // The list also returns PersonalAuthType as "1", although no test here saves it.
        var list = await _host.PostAsync("api/fxq/flow/list");

        Assert.Equal("5", (string)list!["MaxRetryTimes"]);
        Assert.Equal("1", (string)list["PersonalAuthType"]);
        Assert.Equal("5", await _host.Service<ISettingManager>().GetOrNullGlobalAsync("EContract.SignFlow.MaxRetryTimes"));
    }

    [Fact]
    public async Task SignRecords_ListExemptDelete()
    {
        // With realName true, the user gets sign init plus personal auth, leaving exactly one sign
        // main record.
        var user = await _host.NewUserAsync(realName: true);
        var mains = _host.Service<IRepository<FxqUserSignMain, Guid>>();
        var signMainId = (await mains.GetListAsync(m => m.UserId == user)).Single().Id;

        // A large page, so this test's record is on the first page despite records from other
        // tests.
        var checkedOnes = await _host.PostAsync("api/fxq/record/list", new { authRealnameStatus = 1, pageSize = 1000 });
        Assert.Contains(checkedOnes!["items"]!.AsArray(), i => (Guid)i!["id"] == signMainId);
        Assert.All(checkedOnes["items"]!.AsArray(), i => Assert.Equal(1, (int)i!["authRealnameStatus"]));

        // Exempts only intent and contract signing. Real-name stays 1, the statuses become 6 and
        // 5, and the operator is "tester", the X-User-Name that SendAsync adds.
        await _host.PostAsync("api/fxq/record/exempt",
            new { signMainId, exemptAuthIntent = true, exemptContractSign = true, reason = "线下已签" });
        var exempted = await mains.GetAsync(signMainId);
        Assert.Equal((1, 6, 5, true, "tester"), (exempted.AuthRealnameStatus, exempted.AuthIntentStatus,
            exempted.ContractSignStatus, exempted.OpIsExempted, exempted.OpExemptOperator));

        // Exempting real-name also sets the user's single auth record to 6.
        await _host.PostAsync("api/fxq/record/exempt", new { signMainId, exemptAuthRealname = true });
        var authRecord = (await _host.Service<IRepository<FxqUserAuthRecord, Guid>>().GetListAsync(r => r.UserId == user)).Single();
        Assert.Equal(6, authRecord.AuthStatus);

        // Delete removes the main record and its sign records, and a second delete answers 404.
        await _host.PostAsync("api/fxq/record/delete", new { signMainId });
        Assert.Empty(await mains.GetListAsync(m => m.UserId == user));
        Assert.Empty(await _host.Service<IRepository<FxqUserSignRecord, Guid>>().GetListAsync(r => r.SignMainId == signMainId));
        Assert.Equal(HttpStatusCode.NotFound, (await _host.FailAsync("api/fxq/record/delete", new { signMainId }, Guid.NewGuid())).Status);
    }
}

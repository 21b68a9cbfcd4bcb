/*
 * Resolves the EContract module's public services from the shared host's container and calls them
 * directly, as other modules would, instead of going through HTTP. The tests cover the provider
 * factory and its facade, the sign flow provider's lifecycle, auth status following a face check,
 * evidence saving, seal generation, PDF building and the raw API client. When a test needs data it
 * borrows it from the HTTP endpoints or repositories. Examples are a template's stored FileUrl and
 * an orderId from the face intent endpoint.
 */
using System.Security.Cryptography;
using System.Text;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Models;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;
using Garvedex.AiShop.EContract.Abstractions.Enums;
using Garvedex.AiShop.EContract.Abstractions.Factory;
using Garvedex.AiShop.EContract.FangXinQian.Domain.Entities;
using Garvedex.AiShop.EContract.FangXinQian.Exceptions;
using Garvedex.AiShop.EContract.FangXinQian.Models.Request.Auth;
using Garvedex.AiShop.EContract.FangXinQian.Models.Response;
using Garvedex.AiShop.EContract.FangXinQian.Providers;
using Garvedex.AiShop.EContract.FangXinQian.Services;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Garvedex.AiShop.EContract.FangXinQian.Tests;

/// <summary>The public calls that the platform's other modules make, through the host's container.</summary>
[Collection(nameof(HostCollection))]
public class PublicCallTests
{
    /// <summary>
    /// The same host instance that every class in HostCollection shares.
    /// </summary>
    private readonly HostFixture _host;

    public PublicCallTests(HostFixture host) => _host = host;

    [Fact]
    public async Task ProviderFactory_CreatesTheFacade_AndRefusesOtherCodes()
    {
        var factory = _host.Service<IEContractProviderFactory>();

        // The facade reports its name, code, API-sign support and two sign modes, and each of its
        // parts is the module's concrete type.
        var provider = await factory.CreateAsync(ProviderCode.FangXinQian);

        Assert.Equal(("放心签", ProviderCode.FangXinQian, true), (provider.ProviderName, provider.ProviderCode, provider.SupportsApiSign));
        Assert.Equal(new[] { SignMode.HuaShengSign, SignMode.LiheSign }, provider.SupportedSignModes);
        Assert.IsType<FangXinQianAuthProvider>(provider.AuthProvider);
        Assert.IsType<FangXinQianSignFlowProvider>(provider.SignFlowProvider);
        Assert.IsType<FangXinQianCallbackHandler>(provider.CallbackHandler);
        // A code with no provider, here 99 cast to the enum, makes CreateAsync throw
        // NotSupportedException.
        await Assert.ThrowsAsync<NotSupportedException>(() => factory.CreateAsync((ProviderCode)99));
    }

    [Fact]
    public async Task SignFlowProvider_InitiatesExecutesQueriesDownloadsRevokesCompletes()
    {
        var flows = _host.Service<ISignFlowProvider>();
        // The sign flow calls need a file URL that can be downloaded, so the stored template's
        // FileUrl is used.
        var fileUrl = await TemplateFileUrlAsync();
        // A flow number made up by the test. Execute, query, download, revoke and complete all run
        // against it in that order.
        var flowNo = Guid.NewGuid().ToString("N");

        var initiated = await flows.InitiateSignFlowAsync(new SignFlowInput
        {
            OutTradeNo = Guid.NewGuid().ToString("N"), FileUrl = fileUrl, SubjectName = "张三", PlatformSealId = "seal-1",
            SignPositions = [new SignPosition { Page = 1, X = 10.5, Y = 20, Width = 80, Height = 40 }]
        });
        // Executing the flow signs the file under flowNo. The later status query must report
        // Completed with the same FileUrl and a sign time.
        var signed = await flows.ExecuteSignAsync(new SignExecuteInput { FlowNo = flowNo, FileUrl = fileUrl });
        var status = await flows.QuerySignFlowStatusAsync(flowNo);
        // An unknown flow does not throw. The query returns status Created with the message 查询失败.
        var unknown = await flows.QuerySignFlowStatusAsync("no-such-flow");
        var file = await flows.DownloadSignedContractAsync(flowNo);
        await flows.RevokeSignFlowAsync(flowNo);
        await flows.CompleteSignFlowAsync(flowNo);

        Assert.True(initiated.Success);
        Assert.Equal((ContractSignStatus.Completed, signed.FileUrl), (status.Status, status.FileUrl));
        Assert.NotNull(status.SignTime);
        Assert.Equal((ContractSignStatus.Created, "查询失败"), (unknown.Status, unknown.Message));
        // Downloading the signed contract must return the same bytes as the template file.
        Assert.Equal(await _host.DownloadAsync(fileUrl), file.FileBytes);
        // A second revoke, after the flow was revoked and completed, throws
        // FangXinQianApiException. So does executing against a file URL that cannot be downloaded.
        await Assert.ThrowsAsync<FangXinQianApiException>(() => flows.RevokeSignFlowAsync(flowNo));
        await Assert.ThrowsAsync<FangXinQianApiException>(() =>
            flows.ExecuteSignAsync(new SignExecuteInput { FlowNo = flowNo, FileUrl = "http://127.0.0.1/none.pdf" }));
    }

    [Fact]
    public async Task AuthProvider_QueryAuthStatus_FollowsTheFaceCheck()
    {
        var user = await _host.NewUserAsync(realName: false);
        // The face intent endpoint supplies the orderId that the auth provider then follows.
        var face = await _host.PostAsync("api/mall/fxq/auth/intent", new { name = "张三", idNo = HostFixture.IdNo }, user);
        var orderId = (string)face!["orderId"];
        var auth = _host.Service<IAuthProvider>();

        var before = await auth.QueryAuthStatusAsync(orderId);
        await _host.DownloadAsync((string)face["faceH5Url"]);
        var after = await auth.QueryAuthStatusAsync(orderId);

        // Before the H5 fetch the status is Processing with Success false. After it, the status is
        // Success and OutTradeNo carries the same orderId.
        Assert.Equal((false, AuthStatus.Processing), (before.Success, before.Status));
        Assert.Equal((true, AuthStatus.Success, orderId), (after.Success, after.Status, after.OutTradeNo));
        // Unlike the sign flow status query, an unknown order here throws.
        await Assert.ThrowsAsync<FangXinQianApiException>(() => auth.QueryAuthStatusAsync("no-such-order"));
    }

    [Fact]
    public async Task EvidenceProvider_SavesLettersAndQueries()
    {
        var evidence = _host.Service<IEvidenceProvider>();
        var contract = HostFixture.BlankPdf();

        // The content is the PDF bytes in base64. CertHash must be the lowercase hex SHA-256 of
        // those decoded bytes.
        var saved = await evidence.SaveEvidenceAsync(new EvidenceSaveInput
        {
            OutTradeNo = Guid.NewGuid().ToString("N"), CertType = 2, CertContentType = 1, Content = Convert.ToBase64String(contract)
        });
        var letter = await evidence.GetEvidenceLetterAsync(saved.CertId);
        var queried = await evidence.QueryEvidenceAsync(saved.CertId);
        var missing = await evidence.GetEvidenceLetterAsync("no-such-cert");

        Assert.True(saved.Success);
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(contract)), saved.CertHash);
        // The letter and the query each give a downloadable document whose text contains the cert
        // id or the hash.
        Assert.Contains(saved.CertId, Encoding.UTF8.GetString(await _host.DownloadAsync(letter.CertUrl)));
        Assert.Contains(saved.CertHash, Encoding.UTF8.GetString(await _host.DownloadAsync(queried.CertUrl)));
        Assert.False(missing.Success);
        // An input with no OutTradeNo and no Content reports failure instead of throwing.
        Assert.False((await evidence.SaveEvidenceAsync(new EvidenceSaveInput { CertType = 2, CertContentType = 1 })).Success);
    }

    [Fact]
    public async Task Orchestrator_GenerateSealAfterAuth_MakesPersonalOrEnterpriseSeals()
    {
        var orchestrator = _host.Service<FangXinQianSignOrchestrator>();
        var user = Guid.NewGuid();

        // Without a sealType the seal is stored as type 1 under the person's name. sealType 2
        // stores an enterprise seal under the company name.
        var personal = await orchestrator.GenerateSealAfterAuthAsync(user, null, "张三", HostFixture.IdNo);
        var enterprise = await orchestrator.GenerateSealAfterAuthAsync(user, null, "某公司", sealType: 2);

        Assert.True(personal.Success && enterprise.Success);
        var seals = await _host.Service<IRepository<FxqSealRecord, Guid>>().GetListAsync(s => s.UserId == user);
        Assert.Equal(new[] { (1, "张三"), (2, "某公司") }, seals.Select(s => (s.SealType, s.SealName)).Order());
    }

    [Fact]
    public async Task PdfBuilder_BuildContractPdf_FillsPlaceholdersAndDrawsTheSeal()
    {
        var builder = _host.Service<FangXinQianPdfBuilder>();
        // The generated seal supplies a SealUrl that the builder fetches and draws.
        var seal = await _host.Service<FangXinQianSignOrchestrator>().GenerateSealAfterAuthAsync(Guid.NewGuid(), null, "张三");
        var decoration = HostFixture.Decoration("Saved Value");
        var fields = new Dictionary<string, string> { ["name"] = "Filled Name" };

        // The output must contain the field value and not the decoration's own text, and it must
        // carry exactly one image, the seal.
        var withSeal = await builder.BuildContractPdfAsync(new MemoryStream(HostFixture.BlankPdf()), decoration, fields, seal.SealUrl);
        // A seal URL that cannot be fetched leaves the page without an image instead of failing
        // the build.
        var placeholder = await builder.BuildContractPdfAsync(new MemoryStream(HostFixture.BlankPdf()), decoration, fields,
            _host.StandInUrl + "/files/missing");

        Assert.Contains("Filled Name", HostFixture.PdfText(withSeal));
        Assert.DoesNotContain("Saved Value", HostFixture.PdfText(withSeal));
        Assert.Single(ImagesOf(withSeal));
        Assert.Empty(ImagesOf(placeholder));
    }

    [Fact]
    public async Task ApiClientFactory_CreatesAWorkingClient_ThatRaisesTheVendorError()
    {
        var client = _host.Service<IFangXinQianApiClientFactory>().Create();

        // Posting a two-element identity check returns status 1 and echoes OutTradeNo.
        var checkedId = await client.AuthPostAsync<FangXinQianAuthResponseData>("/identity/v1/2",
            new AuthIdentity2Req { Name = "张三", IdNo = HostFixture.IdNo, OutTradeNo = "T-24" });
        // A vendor error surfaces as FangXinQianApiException, carrying the vendor's ErrorCode and
        // a non-empty RequestId.
        var error = await Assert.ThrowsAsync<FangXinQianApiException>(() =>
            client.AuthPostAsync<AuthWillingFaceH5ResultRes>("/face/v1/h5/result", new AuthWillingFaceH5ResultReq { OrderId = "none" }));

        Assert.Equal((1, "T-24"), (checkedId.Status, checkedId.OutTradeNo));
        Assert.Equal("40404", error.ErrorCode);
        Assert.NotEmpty(error.RequestId);
    }

    /// <summary>
    /// Stores a new template and returns its FileUrl, for calls that take a file URL rather than a
    /// template id.
    /// </summary>
    private async Task<string> TemplateFileUrlAsync()
    {
        var templateId = await _host.PdfTemplateAsync();
        return (await _host.Service<IRepository<FxqTemplate, Guid>>().GetAsync(templateId)).FileUrl;
    }

    /// <summary>
    /// Collects every image on every page with PdfPig, so a test can tell whether a seal image was
    /// drawn.
    /// </summary>
    private static List<object> ImagesOf(byte[] pdf)
    {
        using var document = UglyToad.PdfPig.PdfDocument.Open(pdf);
        return document.GetPages().SelectMany(p => p.GetImages()).Cast<object>().ToList();
    }
}

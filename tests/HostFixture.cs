using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using FangXinQianApiStandIn;
using Garvedex.AiShop.EContract.Abstractions.Events;
using Garvedex.AiShop.EContract.FangXinQian.Example;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using PdfSharp.Pdf;
using Volo.Abp.EventBus.Local;
using Xunit;

namespace Garvedex.AiShop.EContract.FangXinQian.Tests;

/// <summary>
/// Test classes marked with this collection share one HostFixture instance, and xUnit runs them one
/// after another.
/// </summary>
[CollectionDefinition(nameof(HostCollection))]
public class HostCollection : ICollectionFixture<HostFixture>
{
}

/// <summary>
/// Starts the e-signature API stand-in and the example host on free loopback ports, as a user runs
/// them, with a fresh SQLite database and a handler that records the published local events.
/// </summary>
public class HostFixture : IAsyncLifetime
{
    public const string IdNo = "11010519491231002X";
    public const string Mobile = "13800138000";
    public const string BankCardNo = "6222020200001234562";
    public const string CreditCode = "91350100M000100Y43";
    /// <summary>
    /// Also used by CallbackTests to sign callbacks, so it must match what both apps are given.
    /// </summary>
    public const string AppSecret = "test-app-secret";

    /// <summary>
    /// A unique file per fixture, deleted in DisposeAsync.
    /// </summary>
    private readonly string _dbFile = Path.Combine(Path.GetTempPath(), $"fxq-tests-{Guid.NewGuid():N}.db");
    private WebApplication _standIn;
    private readonly HttpClient _http = new();

    public WebApplication Host { get; private set; }
    public string StandInUrl { get; private set; }
    public string HostUrl { get; private set; }
    public RecordingEventHandler Events { get; } = new();

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("Abp__Telemetry__IsEnabled", "false");
        string[] common = ["--urls=http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning", "--AppKey=test-app-key", $"--AppSecret={AppSecret}"];
        _standIn = StandInServer.Build(common);
        await _standIn.StartAsync();
        // Read only after StartAsync, once the bound port is known.
        StandInUrl = _standIn.Urls.First();

        Host = ExampleHost.Build([.. common,
            $"--ConnectionStrings:Default=Data Source={_dbFile}",
            $"--EContract:FangXinQian:AuthUrl={StandInUrl}/auth",
            $"--EContract:FangXinQian:ContractUrl={StandInUrl}/contract",
            "--EContract:FangXinQian:AppKey=test-app-key",
            $"--EContract:FangXinQian:AppSecret={AppSecret}",
            "--Abp:Telemetry:IsEnabled=false"],
            services =>
            {
                // One RecordingEventHandler instance for all three event types, so every published
                // event lands in a single Received list.
                services.AddSingleton<ILocalEventHandler<AuthRealNameCompletedEvent>>(Events);
                services.AddSingleton<ILocalEventHandler<ContractSignedEvent>>(Events);
                services.AddSingleton<ILocalEventHandler<SignFlowExemptedEvent>>(Events);
            });
        await Host.StartAsync();
        HostUrl = Host.Urls.First();
    }

    public async Task DisposeAsync()
    {
        // Stops in the reverse order of start, then removes the database file.
        await Host.StopAsync();
        await _standIn.StopAsync();
        File.Delete(_dbFile);
    }

    /// <summary>A service as the host's container creates it, in a scope of its own.</summary>
    public T Service<T>() => Host.Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>POSTs JSON to the host, signed in as the user when one is given.</summary>
    public Task<HttpResponseMessage> SendAsync(string path, object body = null, Guid? user = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, HostUrl + "/" + path)
        {
            Content = JsonContent.Create(body ?? new { })
        };
        if (user.HasValue)
        {
            // Sign-in is by headers; "tester" is the operator name the exemption test expects.
            request.Headers.Add("X-User-Id", user.Value.ToString());
            request.Headers.Add("X-User-Name", "tester");
        }
        return _http.SendAsync(request);
    }

    /// <summary>POSTs as the user and returns the JSON reply of a successful call.</summary>
    public async Task<JsonNode> PostAsync(string path, object body = null, Guid? user = null)
    {
        // Uses a random user when none is given, so PostAsync always signs in.
        var response = await SendAsync(path, body, user ?? Guid.NewGuid());
        var text = await response.Content.ReadAsStringAsync();
        // The failure message carries path, status and body.
        Assert.True(response.IsSuccessStatusCode, $"{path}: {(int)response.StatusCode} {text}");
        // An empty reply body yields null.
        return text.Length == 0 ? null : JsonNode.Parse(text);
    }

    /// <summary>POSTs as the user, expects an error reply and returns its status and error code.</summary>
    public async Task<(HttpStatusCode Status, string Code)> FailAsync(string path, object body, Guid user)
    {
        var response = await SendAsync(path, body, user);
        Assert.False(response.IsSuccessStatusCode);
        var text = await response.Content.ReadAsStringAsync();
        // Reads error.code when there is a body, and null otherwise.
        return (response.StatusCode, text.Length == 0 ? null : (string)JsonNode.Parse(text)!["error"]?["code"]);
    }

    public Task<byte[]> DownloadAsync(string url) => _http.GetByteArrayAsync(url);

    /// <summary>A new user with a sign main record, real-name checked when asked.</summary>
    public async Task<Guid> NewUserAsync(bool realName)
    {
        var user = Guid.NewGuid();
        // Init is sent with an empty JSON object as its body.
        await PostAsync("api/mall/fxq/sign/init", null, user);
        if (realName)
        {
            await PostAsync("api/mall/fxq/auth/personal",
                new { authType = 2, name = "张三", idCardNo = IdNo, mobile = Mobile }, user);
        }
        return user;
    }

    /// <summary>Uploads a blank one-page PDF template and saves the decoration on it; returns its id.</summary>
    public async Task<Guid> PdfTemplateAsync(string decorationJson = null)
    {
        var uploaded = await PostAsync("api/fxq/template/upload",
            new { fileName = "contract.pdf", metaType = 1, fileBytes = BlankPdf() });
        var templateId = (Guid)uploaded!["templateId"];
        // The decoration is saved only when one is passed.
        if (decorationJson != null)
        {
            await PostAsync("api/fxq/template/save", new { templateId, decoPreviewConfig = decorationJson });
        }
        return templateId;
    }

    /// <summary>
    /// The $$ raw string keeps single braces literal, so only the text value is inserted into the
    /// JSON.
    /// </summary>
    public static string Decoration(string text) =>
        $$"""{"texts":[{"page":1,"x":50,"y":60,"fontSize":14,"placeholder":"name","value":"{{text}}"}],"seals":[{"page":1,"x":300,"y":500,"width":80,"height":80}]}""";

    public static byte[] BlankPdf()
    {
        // A PDF with one blank page, written with PdfSharp.
        using var document = new PdfDocument();
        document.AddPage();
        using var output = new MemoryStream();
        document.Save(output);
        return output.ToArray();
    }

    public static string PdfText(byte[] pdf)
    {
        // PdfPig text of every page, joined without separators.
        using var document = UglyToad.PdfPig.PdfDocument.Open(pdf);
        return string.Concat(document.GetPages().Select(p => p.Text));
    }
}

public class RecordingEventHandler : ILocalEventHandler<AuthRealNameCompletedEvent>,
    ILocalEventHandler<ContractSignedEvent>, ILocalEventHandler<SignFlowExemptedEvent>
{
    /// <summary>The auth callback's request id whose event this handler fails on.</summary>
    public const string FailingRequestId = "handler-fails";

    /// <summary>
    /// Guarded by locking the list itself, as CallbackTests does when reading it.
    /// </summary>
    public List<object> Received { get; } = new();

    public Task HandleEventAsync(AuthRealNameCompletedEvent eventData) => Record(eventData);

    public Task HandleEventAsync(ContractSignedEvent eventData) => Record(eventData);

    public Task HandleEventAsync(SignFlowExemptedEvent eventData) => Record(eventData);

    private Task Record(object eventData)
    {
        // Throws only for the auth event whose OutTradeNo is FailingRequestId, so that event is
        // never recorded.
        if (eventData is AuthRealNameCompletedEvent { OutTradeNo: FailingRequestId })
            throw new InvalidOperationException("The event handler failed.");
        lock (Received) Received.Add(eventData);
        return Task.CompletedTask;
    }
}

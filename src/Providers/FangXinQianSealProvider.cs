/*
 * Creates personal and enterprise seals through the remote contract API and lists stored seal
 * records. Each create call sends a request keyed by a trade number and reads the returned string
 * as the seal image URL. It then tries to download that image and inserts an FxqSealRecord holding
 * the URL, the bytes and the same trade number, which it also returns as SealId. Listing reads
 * only the local repository and does not call the remote API.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Models;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;
using Garvedex.AiShop.EContract.FangXinQian.Constants;
using Garvedex.AiShop.EContract.FangXinQian.Domain.Entities;
using Garvedex.AiShop.EContract.FangXinQian.Models.Request.Contract;
using Volo.Abp.Domain.Repositories;
using Garvedex.AiShop.EContract.FangXinQian.Services;
using Garvedex.AiShop.Tech.Interfaces.Http;

namespace Garvedex.AiShop.EContract.FangXinQian.Providers;

public class FangXinQianSealProvider : ISealProvider
{
    /// <summary>
    /// Posts the seal creation requests; the string in each response is read as the seal image URL.
    /// </summary>
    private readonly FangXinQianApiClient _apiClient;
    /// <summary>
    /// Fetches the seal image bytes from the URL that the API returns.
    /// </summary>
    private readonly IFlurlHttpService _httpService;
    /// <summary>
    /// Holds the seal records that both create methods insert and that GetListAsync filters and
    /// pages through.
    /// </summary>
    private readonly IRepository<FxqSealRecord, Guid> _sealRepo;
    private readonly ILogger<FangXinQianSealProvider> _logger;

    public FangXinQianSealProvider(
        FangXinQianApiClient apiClient,
        IFlurlHttpService httpService,
        IRepository<FxqSealRecord, Guid> sealRepo,
        ILogger<FangXinQianSealProvider> logger)
    {
        _apiClient = apiClient;
        _httpService = httpService;
        _sealRepo = sealRepo;
        _logger = logger;
    }

    public async Task<SealResult> CreatePersonalSealAsync(SealCreateInput input, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("FXQ personal seal create: name={Name}, type={Type}", input.Name, input.Type);

        // A trade number from the caller is kept; otherwise a new Guid in "N" format (32 hex
        // digits, no hyphens) is used. The same value goes into the request, the stored record and
        // the returned SealId, which ties the three together.
        var tradeNo = input.OutTradeNo ?? Guid.NewGuid().ToString("N");

        // A null IdNo is sent as an empty string; the other fields are passed through unchanged.
        var request = new AuxiliarySealPersonalReq
        {
            Name = input.Name,
            IdNo = input.IdNo ?? string.Empty,
            Type = input.Type,
            Color = input.Color,
            Font = input.Font,
            OutTradeNo = tradeNo
        };

        string sealUrl;
        try
        {
            var response = await _apiClient.ContractPostAsync<string>(FangXinQianEndpointConsts.Contract.SealPersonal, request, cancellationToken);
            // A null response becomes an empty URL. The download is then skipped, but a record is
            // still stored and a successful result is still returned.
            sealUrl = response ?? string.Empty;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "FXQ personal seal create failed: name={Name}", input.Name);
            // When the API call fails, nothing is persisted, and the exception message is returned
            // in the result instead of being thrown.
            return new SealResult { Success = false, SealName = input.Name, Message = ex.Message };
        }

        // 下载印章图片并持久化到数据库
        byte[]? sealBytes = null;
        if (!string.IsNullOrEmpty(sealUrl))
        {
            try
            {
                // A failed download is only logged. The record is still saved with SealImageBytes
                // left null, so stored seals may lack image bytes.
                sealBytes = await _httpService.GetBytesAsync(sealUrl, 15000, cancellationToken);
            }
            catch (Exception dlEx)
            {
                _logger.LogWarning(dlEx, "Failed to download seal image: url={Url}", sealUrl);
            }
        }

        var seal = new FxqSealRecord
        {
            TenantId = input.TenantId,
            UserId = input.UserId,
            SealType = 1, // 个人签章
            SealName = input.Name,
            TradeNo = tradeNo,
            SealUrl = sealUrl,
            SealImageBytes = sealBytes,
            Status = 1, // 有效
            ExpireTime = DateTime.UtcNow.AddYears(3) // FXQ 印章默认 3 年有效期
        };
        // Passing true for autoSave saves the record at once rather than at the end of the unit of
        // work.
        await _sealRepo.InsertAsync(seal, true);

        return new SealResult
        {
            Success = true,
            SealId = tradeNo,
            SealName = input.Name,
            SealUrl = sealUrl,
            Message = "个人签章生成成功"
        };
    }

    /// <summary>
    /// Takes the same steps as CreatePersonalSealAsync, but posts to the company seal endpoint and
    /// stores SealType 2.
    /// </summary>
    public async Task<SealResult> CreateEnterpriseSealAsync(SealCreateInput input, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("FXQ enterprise seal create: entName={EntName}, type={Type}", input.EntName, input.Type);

        var tradeNo = input.OutTradeNo ?? Guid.NewGuid().ToString("N");

        // EntName falls back to input.Name when null, and the same fallback names the stored
        // record and the result.
        var request = new AuxiliarySealCompanyReq
        {
            EntName = input.EntName ?? input.Name,
            CompanyTitle = input.CompanyTitle,
            CompanySeqNo = input.CompanySeqNo,
            CompanyIsRound = 1,
            Type = input.Type,
            Color = input.Color,
            OutTradeNo = tradeNo
        };

        string sealUrl;
        try
        {
            var response = await _apiClient.ContractPostAsync<string>(FangXinQianEndpointConsts.Contract.SealCompany, request, cancellationToken);
            sealUrl = response ?? string.Empty;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "FXQ enterprise seal create failed: entName={EntName}", request.EntName);
            // The failure result uses the resolved entity name, as the success path does.
            return new SealResult { Success = false, SealName = request.EntName ?? input.Name, Message = ex.Message };
        }

        // 下载印章图片并持久化到数据库
        byte[]? sealBytes = null;
        if (!string.IsNullOrEmpty(sealUrl))
        {
            try
            {
                // As with personal seals, a failed download leaves the bytes null and does not
                // stop the insert.
                sealBytes = await _httpService.GetBytesAsync(sealUrl, 15000, cancellationToken);
            }
            catch (Exception dlEx)
            {
                _logger.LogWarning(dlEx, "Failed to download seal image: url={Url}", sealUrl);
            }
        }

        var seal = new FxqSealRecord
        {
            TenantId = input.TenantId,
            UserId = input.UserId,
            SealType = 2, // 企业签章
            SealName = input.EntName ?? input.Name,
            TradeNo = tradeNo,
            SealUrl = sealUrl,
            SealImageBytes = sealBytes,
            Status = 1,
            ExpireTime = DateTime.UtcNow.AddYears(3) // FXQ 印章默认 3 年有效期
        };
        // The record is saved at once, as in CreatePersonalSealAsync.
        await _sealRepo.InsertAsync(seal, true);

        return new SealResult
        {
            Success = true,
            SealId = tradeNo,
            SealName = input.EntName ?? input.Name,
            SealUrl = sealUrl,
            Message = "企业签章生成成功"
        };
    }

    /// <summary>
    /// Each filter applies only when its input value is set, so an input with none of them set
    /// lists every stored record.
    /// </summary>
    public async Task<SealListResult> GetListAsync(SealQueryInput input, CancellationToken cancellationToken = default)
    {
        var queryable = await _sealRepo.GetQueryableAsync();

        if (input.UserId.HasValue)
            queryable = queryable.Where(s => s.UserId == input.UserId.Value);
        if (input.TenantId.HasValue)
            queryable = queryable.Where(s => s.TenantId == input.TenantId.Value);
        if (input.SealType.HasValue)
            queryable = queryable.Where(s => s.SealType == input.SealType.Value);

        // Counting after filtering but before Skip/Take gives the total across all pages, not the
        // size of one page.
        var totalCount = queryable.Count();
        // Newest records come first, and PageIndex counts from 1: for PageIndex 3 and PageSize 10,
        // the query skips 20 rows and takes 10. SealImageBytes is not in the projection, so image
        // bytes are not loaded.
        var items = queryable
            .OrderByDescending(s => s.CreationTime)
            .Skip((input.PageIndex - 1) * input.PageSize)
            .Take(input.PageSize)
            .Select(s => new SealDetailResult
            {
                Id = s.Id,
                UserId = s.UserId,
                SealType = s.SealType,
                SealName = s.SealName,
                TradeNo = s.TradeNo,
                SealUrl = s.SealUrl,
                Status = s.Status,
                ExpireTime = s.ExpireTime,
                GmtCreate = s.CreationTime
            })
            .ToList();

        return new SealListResult { Items = items, TotalCount = totalCount };
    }
}

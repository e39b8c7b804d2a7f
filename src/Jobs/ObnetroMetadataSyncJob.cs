/*
 * Pages through assets from the client's scroll API, 100 per page with the configured expand
 * value, and passes each asset to the repository's UpdateMappedIdentityIfExists. It keeps a
 * running count of updated assets and errors, and returns a summary string to the scheduler. The
 * first page comes from GetInitialScrollAssets, and each later page comes from
 * GetAssetsByScrolling using the previous response's ScrollId. The run ends early if the scroll
 * timeout cannot be parsed, if processing a page takes longer than that timeout, or if a page call
 * throws. Stop sets a flag that is checked before each new page.
 */
using EPiServer.Scheduler;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Extensions.Options;
using EPiServer.PlugIn;
using Obnetro.Optimizely.DamConnector.Content;
using Obnetro.Optimizely.DamConnector.Settings;
using Obnetro.Optimizely.ApiClient;
using Obnetro.Optimizely.ApiClient.Models;

namespace Obnetro.Optimizely.DamConnector.Jobs
{
    [ScheduledPlugIn(
        DisplayName = "[Obnetro] Metadata Sync Job",
        GUID = "b09d422c-0e7e-4a18-9d86-ef6ba39ffc51",
        Description = "Job that refreshes Obnetro Assets metadata persisted in the Optimizely database",
        SortIndex = 1)]
    public class ObnetroMetadataSyncJob : ScheduledJobBase
    {
        /// <summary>
        /// Set by Stop and read only in the loop condition, so a page already being processed is
        /// finished before the job exits.
        /// </summary>
        private bool _hasStopped = false;
        private readonly IObnetroClient _client;
        private readonly IObnetroRepository _repository;
        private readonly ObnetroOptions _options;
        private readonly ILogger<ObnetroMetadataSyncJob> _logger;

        public ObnetroMetadataSyncJob(
            IObnetroClient client,
            IObnetroRepository repository,
            IOptions<ObnetroOptions> options,
            ILogger<ObnetroMetadataSyncJob> logger)
        {
            _client = client;
            _repository = repository;
            _options = options.Value;
            _logger = logger;

            // Lets the scheduler offer stopping this job, which routes to the Stop override below.
            IsStoppable = true;
        }

        public override string Execute()
        {
            var result = new StringBuilder();
            int totalCount = 0, totalErrorsCount = 0;
            string expand = _options.Api.Expand;
            ObnetroAssetsResponse response;
            try
            {
                // The async call is blocked on synchronously. If this first call fails, nothing
                // has been updated, so the job returns without any totals.
                response = _client.GetInitialScrollAssets(expand, 100).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "'List By Search Query' call failed");
                return $"'List By Search Query' call failed with error {ex.Message}";
            }

            // A null Items makes `Items?.Count > 0` false, so a missing list ends the run the same
            // way as an empty page.
            while (response != null && response.Items?.Count > 0 && !_hasStopped)
            {
                // ScrollTimeout arrives as a string and is compared with elapsed milliseconds
                // below. A non-numeric value stops the job with the totals gathered so far.
                if (!int.TryParse(response.ScrollTimeout, out var timeout))
                {
                    _logger.LogError("Scroll Timeout parsing failed: {timeout}", response.ScrollTimeout);
                    return ScrollTimeoutParsingError(result, totalCount, totalErrorsCount);
                }

                var start = DateTime.Now;
                // Only the time spent updating this page is measured; the API call time is not
                // counted. For example, with "60000" and a page taking 61000 ms, the job stops
                // after that page has already been saved.
                totalCount += UpdateAssets(response.Items, result, out int errors);
                var end = DateTime.Now;
                totalErrorsCount += errors;

                var overlapMs = (end - start).TotalMilliseconds;
                if (overlapMs > timeout)
                {
                    _logger.LogError("Scroll context expired. {ms} ms passed", overlapMs);
                    return ScrollContextExpired(result, totalCount, totalErrorsCount);
                }

                try
                {
                    // Uses the ScrollId from the page just processed, so pages must be fetched
                    // strictly in order.
                    response = _client.GetAssetsByScrolling(response.ScrollId, expand, 100).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "'List By Scrolling Search' call failed");
                    return ListByScrollingError(result, ex, totalCount, totalErrorsCount);
                }
            }

            // A stop request and a normal end both reach this point; only the flag tells the two
            // apart in the message.
            result.Append(_hasStopped ? "Job has been stopped. " : "Job completed successfully. ");
            result.Append($"Total assets updated: {totalCount}. Total errors: {totalErrorsCount}.");
            return result.ToString();
        }

        private string ScrollTimeoutParsingError(StringBuilder result, int assetsCount, int errorsCount)
        {
            result.Append("Scroll Timeout could not be parsed from Obnetro API response. ");
            result.Append($"Total assets updated: {assetsCount}.");
            result.Append($"Total errors: {errorsCount}");
            return result.ToString();
        }

        /// <summary>
        /// Each asset has its own try/catch, so one failure is counted and logged without
        /// abandoning the rest of the page. Only assets for which the repository returns true count
        /// as updated. Error text goes into the shared result, so it appears before the final
        /// totals.
        /// </summary>
        private int UpdateAssets(List<ObnetroAsset> assets, StringBuilder result, out int errors)
        {
            int totalCount = 0;
            errors = 0;
            foreach (var asset in assets)
            {
                try
                {
                    if (_repository.UpdateMappedIdentityIfExists(asset))
                    {
                        totalCount++;
                    }
                }
                catch (Exception ex)
                {
                    errors++;
                    _logger.LogError(ex, "Error updating asset {filename}", asset.Filename);
                    result.Append($"An error occurred when updating asset '{asset.Filename}': {ex.Message}.");
                }
            }

            return totalCount;
        }

        private string ScrollContextExpired(StringBuilder result, int assetsCount, int errorsCount)
        {
            result.Append($"Scroll context expired. Total assets updated: {assetsCount}. ");
            result.Append($"Total errors: {errorsCount}");
            return result.ToString();
        }

        private string ListByScrollingError(StringBuilder result, Exception ex, int assetsCount, int errorsCount)
        {
            result.Append($"'List By Scrolling Search' call failed with error: {ex.Message}. ");
            result.Append($"Total assets updated: {assetsCount}. ");
            result.Append($"Total errors: {errorsCount}");
            return result.ToString();
        }

        public override void Stop()
        {
            // Only raises the flag; the loop notices it at its next check.
            _hasStopped = true;
        }
    }
}

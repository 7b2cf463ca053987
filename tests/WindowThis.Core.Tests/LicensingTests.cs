/*
 * Drives the license provider through a stub HTTP handler that answers every request from a
 * test-supplied function, so each outcome of activation, validation and deactivation can be forced
 * without a network. The handler records each request's path and form body, letting tests assert
 * exactly which endpoints were called and with which fields. The file also covers the table that
 * maps product and variant ids to an edition and license kind, and the check that decides whether
 * a stored activation is complete.
 */
using System.Net;
using System.Text;
using WindowThis.Core;

namespace WindowThis.Core.Tests;

public class LicensingTests
{
    private static readonly Uri BaseAddress = new("https://licensing.test/");

    /// <summary>
    /// Positive product and variant ids and a paid edition let this record pass
    /// IsStructurallyValid; the incomplete-activation test spoils one field of it at a time.
    /// </summary>
    private static readonly StoredActivation Stored = new(
        "KEY-1", "instance-1", "DESK-1", new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero),
        101, 202, Edition.Pro, LicenseKind.Individual);

    /// <summary>Answers every request from a function and records what was sent.</summary>
    private sealed class StubHandler(Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> respond)
        : HttpMessageHandler
    {
        /// <summary>
        /// Kept in send order; the first activation test relies on that order to show deactivate
        /// follows activate.
        /// </summary>
        public List<(string Path, string Form)> Requests { get; } = [];

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The body is read before the responder runs, so a request is recorded even when the
            // responder throws or hangs.
            Requests.Add((request.RequestUri!.AbsolutePath, await request.Content!.ReadAsStringAsync(cancellationToken)));
            return await respond(request, cancellationToken);
        }
    }

    /// <summary>
    /// The client timeout defaults to five seconds; the transport test passes 100 ms so a hung
    /// response ends quickly.
    /// </summary>
    private static (LemonSqueezyLicenseProvider Provider, StubHandler Handler) Create(
        Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> respond,
        TimeSpan? timeout = null)
    {
        var handler = new StubHandler(respond);
        var client = new HttpClient(handler) { Timeout = timeout ?? TimeSpan.FromSeconds(5) };
        return (new LemonSqueezyLicenseProvider(client, BaseAddress), handler);
    }

    /// <summary>
    /// Every request gets the same status and JSON body, whichever endpoint it hits.
    /// </summary>
    private static (LemonSqueezyLicenseProvider Provider, StubHandler Handler) Answering(HttpStatusCode status, string json) =>
        Create((_, _) => Task.FromResult(new HttpResponseMessage(status)
        {
            Content = new StringContent(json, Encoding.UTF8, "application/json"),
        }));

    [Fact]
    public async Task ActivationAcceptedByProviderButNotInTheTableIsRejectedAndFreed()
    {
        // The answer carries product 9001 and variant 9002, which the provider does not resolve,
        // so activation is reported Rejected and the new instance inst-9 is deactivated again.
        var (provider, handler) = Answering(HttpStatusCode.OK, """
            { "activated": true, "error": null, "license_key": { "status": "active" },
              "instance": { "id": "inst-9", "name": "DESK-1" }, "meta": { "product_id": 9001, "variant_id": 9002 } }
            """);

        var result = await provider.ActivateAsync("KEY-1", "DESK 1");

        var failure = Assert.IsType<ActivationResult.Failure>(result);
        Assert.Equal(ActivationFailureKind.Rejected, failure.Kind);
        // The space in the instance name is form-encoded as '+', and the freeing call sends the
        // instance id from the activate response.
        Assert.Equal(
            [("/v1/licenses/activate", "license_key=KEY-1&instance_name=DESK+1"),
             ("/v1/licenses/deactivate", "license_key=KEY-1&instance_id=inst-9")],
            handler.Requests);
    }

    [Fact]
    public async Task ValidationRefreshesTheValidationTime()
    {
        var (provider, handler) = Answering(HttpStatusCode.OK, """{ "valid": true, "error": null }""");

        var result = await provider.ValidateAsync(Stored);

        var valid = Assert.IsType<ValidationResult.Valid>(result);
        // The validation time must fall within the last minute, and no other field of the record
        // may change.
        Assert.True(valid.Activation.LastValidatedUtc > DateTimeOffset.UtcNow.AddMinutes(-1));
        Assert.Equal(Stored with { LastValidatedUtc = valid.Activation.LastValidatedUtc }, valid.Activation);
        Assert.Equal(("/v1/licenses/validate", "license_key=KEY-1&instance_id=instance-1"), Assert.Single(handler.Requests));
    }

    [Fact]
    public async Task ValidationRefusedByProviderIsInvalid()
    {
        // A 404 carrying valid:false is a refusal, so the provider's error text comes back
        // unchanged.
        var (provider, _) = Answering(HttpStatusCode.NotFound, """{ "valid": false, "error": "license_key not found." }""");

        Assert.Equal(new ValidationResult.Invalid("license_key not found."), await provider.ValidateAsync(Stored));
    }

    [Theory]
    [InlineData(HttpStatusCode.OK, """{ "deactivated": true, "error": null }""", null)]
    [InlineData(HttpStatusCode.BadRequest, """{ "deactivated": false, "error": "instance not found." }""", "instance not found.")]
    public async Task DeactivationSucceedsOrShowsTheProvidersMessage(HttpStatusCode status, string json, string? message)
    {
        var (provider, handler) = Answering(status, json);

        var result = await provider.DeactivateAsync(Stored);

        // A null message marks the success row; otherwise the provider's error string must become
        // the failure message.
        Assert.Equal(message is null ? new DeactivationResult.Success() : new DeactivationResult.Failure(message), result);
        Assert.Equal("/v1/licenses/deactivate", Assert.Single(handler.Requests).Path);
    }

    /// <summary>
    /// Refusals are classed by error text: an unknown key is InvalidKey, the activation-limit text
    /// maps to the LicensingMessages wording, and another refusal, even one sent with status 200,
    /// is Rejected with the provider's text.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.BadRequest, "license_key not found.", ActivationFailureKind.InvalidKey, null)]
    [InlineData(HttpStatusCode.BadRequest, "This license key has reached the activation limit.",
        ActivationFailureKind.LimitReached, LicensingMessages.ActivationLimitReached)]
    [InlineData(HttpStatusCode.OK, "This license key has expired.", ActivationFailureKind.Rejected,
        "This license key has expired.")]
    public async Task ActivationRefusalsMapToTheirKind(
        HttpStatusCode status, string error, ActivationFailureKind kind, string? message)
    {
        var (provider, _) = Answering(status, $$"""{ "activated": false, "error": "{{error}}" }""");

        var failure = Assert.IsType<ActivationResult.Failure>(await provider.ActivateAsync("KEY-1", "DESK-1"));

        Assert.Equal(kind, failure.Kind);
        if (message is not null)
            Assert.Equal(message, failure.Message);
    }

    public enum TransportFault { ConnectionFailed, TimedOut, NotJson }

    [Theory]
    [InlineData(TransportFault.ConnectionFailed)]
    [InlineData(TransportFault.TimedOut)]
    [InlineData(TransportFault.NotJson)]
    public async Task TransportFailuresAreNetworkErrorsAndNeverRevoke(TransportFault fault)
    {
        // One stub covers three faults: a thrown HttpRequestException, a wait ended only by the
        // 100 ms client timeout, and a 200 whose body is HTML rather than JSON.
        var (provider, _) = Create(async (_, token) =>
        {
            switch (fault)
            {
                case TransportFault.ConnectionFailed:
                    throw new HttpRequestException("No such host is known.");
                case TransportFault.TimedOut:
                    await Task.Delay(Timeout.Infinite, token);
                    break;
            }
            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent("<html>Bad gateway</html>"),
            };
        }, TimeSpan.FromMilliseconds(100));

        // None of these faults may read as a refusal: activation and validation report
        // NetworkError, and deactivation fails.
        var activation = Assert.IsType<ActivationResult.Failure>(await provider.ActivateAsync("KEY-1", "DESK-1"));
        Assert.Equal(ActivationFailureKind.NetworkError, activation.Kind);
        Assert.IsType<ValidationResult.NetworkError>(await provider.ValidateAsync(Stored));
        Assert.IsType<DeactivationResult.Failure>(await provider.DeactivateAsync(Stored));
    }

    [Theory]
    [InlineData(HttpStatusCode.ServiceUnavailable)]
    [InlineData(HttpStatusCode.TooManyRequests)]
    public async Task ServerFaultWithJsonRefusalIsNetworkErrorForValidation(HttpStatusCode status)
    {
        // Under 503 or 429 the status outweighs a body saying valid:false, so validation reports
        // NetworkError instead of Invalid.
        var (provider, _) = Answering(status, """{ "valid": false, "error": "Service unavailable." }""");

        Assert.IsType<ValidationResult.NetworkError>(await provider.ValidateAsync(Stored));
    }

    [Theory]
    [InlineData(101, 202, true)]
    [InlineData(101, 203, false)]
    [InlineData(102, 202, false)]
    [InlineData(0, 0, false)]
    public void LicensingConfigResolvesOnlyListedPositivePairs(long productId, long variantId, bool resolves)
    {
        // Only positive id pairs listed in the table resolve: 101/202 matches its row, a mismatch
        // in either id fails, and the listed 0/0 row still does not resolve.
        var config = new LicensingConfig(
        [
            (101, 202, Edition.Business, LicenseKind.Site),
            (0, 0, Edition.Pro, LicenseKind.Individual),
        ]);

        Assert.Equal(resolves, config.TryResolve(productId, variantId, out var edition, out var kind));
        if (resolves)
            Assert.Equal((Edition.Business, LicenseKind.Site), (edition, kind));
    }

    [Theory]
    [InlineData("key")]
    [InlineData("instanceId")]
    [InlineData("instanceName")]
    [InlineData("productId")]
    [InlineData("variantId")]
    [InlineData("free")]
    [InlineData("trial")]
    [InlineData("lastValidated")]
    public void IncompleteActivationIsNotStructurallyValid(string broken)
    {
        // Each case spoils one field: a blank key, empty instance id, null instance name, zero or
        // negative ids, a Free or Trial edition, or an unset validation time.
        var activation = broken switch
        {
            "key" => Stored with { LicenseKey = " " },
            "instanceId" => Stored with { InstanceId = "" },
            "instanceName" => Stored with { InstanceName = null! },
            "productId" => Stored with { ProductId = 0 },
            "variantId" => Stored with { VariantId = -1 },
            "free" => Stored with { Edition = Edition.Free },
            "trial" => Stored with { Edition = Edition.Trial },
            _ => Stored with { LastValidatedUtc = default },
        };

        Assert.True(ActivationRecords.IsStructurallyValid(Stored));
        Assert.False(ActivationRecords.IsStructurallyValid(activation));
    }
}

using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;

namespace WindowThis.Core;

/// <summary>
/// <see cref="ILicenseProvider"/> over Lemon Squeezy's license API: form-encoded POSTs to
/// v1/licenses/activate, validate and deactivate, answered with JSON. A key counts only when the
/// provider accepts it and its product and variant resolve in <see cref="LicensingConfig.Default"/>.
/// </summary>
public sealed class LemonSqueezyLicenseProvider : ILicenseProvider
{
    public static readonly Uri DefaultBaseAddress = new("https://api.lemonsqueezy.com/");

    private static readonly HttpClient SharedClient = new() { Timeout = TimeSpan.FromSeconds(20) };

    private readonly HttpClient _httpClient;
    private readonly Uri _baseAddress;

    public LemonSqueezyLicenseProvider(HttpClient? httpClient = null, Uri? baseAddress = null)
    {
        _httpClient = httpClient ?? SharedClient;
        _baseAddress = baseAddress ?? DefaultBaseAddress;
    }

    public async Task<ActivationResult> ActivateAsync(
        string licenseKey,
        string instanceName,
        CancellationToken cancellationToken = default)
    {
        var answer = await PostAsync(
            "v1/licenses/activate",
            new() { ["license_key"] = licenseKey, ["instance_name"] = instanceName },
            cancellationToken).ConfigureAwait(false);

        if (answer is null)
            return new ActivationResult.Failure(ActivationFailureKind.NetworkError, LicensingMessages.NetworkError);

        if (!answer.Succeeded("activated"))
            return RefusedActivation(answer);

        var root = answer.Root;
        if (!root.TryGetProperty("instance", out var instance)
            || !root.TryGetProperty("meta", out var meta)
            || ReadString(instance, "id") is not { } instanceId
            || ReadLong(meta, "product_id") is not { } productId
            || ReadLong(meta, "variant_id") is not { } variantId)
        {
            return new ActivationResult.Failure(ActivationFailureKind.NetworkError, LicensingMessages.NetworkError);
        }

        if (!LicensingConfig.Default.TryResolve(productId, variantId, out var edition, out var kind))
        {
            // Frees the instance just created, so a key that does not count takes up no slot.
            await PostAsync(
                "v1/licenses/deactivate",
                new() { ["license_key"] = licenseKey, ["instance_id"] = instanceId },
                cancellationToken).ConfigureAwait(false);
            return new ActivationResult.Failure(ActivationFailureKind.Rejected, LicensingMessages.WrongProduct);
        }

        return new ActivationResult.Success(new StoredActivation(
            licenseKey,
            instanceId,
            ReadString(instance, "name") ?? instanceName,
            DateTimeOffset.UtcNow,
            productId,
            variantId,
            edition,
            kind));
    }

    public async Task<ValidationResult> ValidateAsync(
        StoredActivation stored,
        CancellationToken cancellationToken = default)
    {
        var answer = await PostAsync(
            "v1/licenses/validate",
            new() { ["license_key"] = stored.LicenseKey, ["instance_id"] = stored.InstanceId },
            cancellationToken).ConfigureAwait(false);

        if (answer is null)
            return new ValidationResult.NetworkError(LicensingMessages.NetworkError);

        return answer.Succeeded("valid")
            ? new ValidationResult.Valid(stored with { LastValidatedUtc = DateTimeOffset.UtcNow })
            : new ValidationResult.Invalid(answer.Error ?? "This license is no longer valid.");
    }

    public async Task<DeactivationResult> DeactivateAsync(
        StoredActivation stored,
        CancellationToken cancellationToken = default)
    {
        var answer = await PostAsync(
            "v1/licenses/deactivate",
            new() { ["license_key"] = stored.LicenseKey, ["instance_id"] = stored.InstanceId },
            cancellationToken).ConfigureAwait(false);

        if (answer is null)
            return new DeactivationResult.Failure(LicensingMessages.NetworkError);

        return answer.Succeeded("deactivated")
            ? new DeactivationResult.Success()
            : new DeactivationResult.Failure(answer.Error ?? "The license server did not deactivate this computer.");
    }

    /// <summary>
    /// A 404 or a "not found" error means no such key; the activation limit has its own guidance;
    /// any other refusal shows the provider's message.
    /// </summary>
    private static ActivationResult.Failure RefusedActivation(Answer answer)
    {
        var error = answer.Error;
        if (answer.Status == HttpStatusCode.NotFound
            || error?.Contains("not found", StringComparison.OrdinalIgnoreCase) == true)
        {
            return new(ActivationFailureKind.InvalidKey, LicensingMessages.InvalidKey);
        }

        if (error?.Contains("activation limit", StringComparison.OrdinalIgnoreCase) == true)
            return new(ActivationFailureKind.LimitReached, LicensingMessages.ActivationLimitReached);

        return new(ActivationFailureKind.Rejected, error ?? "The license server refused this license key.");
    }

    /// <summary>
    /// Returns the provider's answer, or null when there is none to go by: the request failed or
    /// timed out, the server answered with a server error or rate limit, or the body is not JSON.
    /// A cancellation the caller asked for is passed on.
    /// </summary>
    private async Task<Answer?> PostAsync(
        string path,
        Dictionary<string, string> form,
        CancellationToken cancellationToken)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, new Uri(_baseAddress, path))
            {
                Content = new FormUrlEncodedContent(form),
            };
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if ((int)response.StatusCode >= 500 || response.StatusCode == HttpStatusCode.TooManyRequests)
                return null;

            var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            using var document = JsonDocument.Parse(body);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
                return null;

            return new Answer(response.StatusCode, document.RootElement.Clone());
        }
        catch (HttpRequestException)
        {
            return null;
        }
        catch (JsonException)
        {
            return null;
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // HttpClient reports its own timeout as a cancellation the caller did not ask for.
            return null;
        }
    }

    private static string? ReadString(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object
        && element.TryGetProperty(name, out var value)
        && value.ValueKind == JsonValueKind.String
        && !string.IsNullOrWhiteSpace(value.GetString())
            ? value.GetString()
            : null;

    private static long? ReadLong(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object
        && element.TryGetProperty(name, out var value)
        && value.ValueKind == JsonValueKind.Number
        && value.TryGetInt64(out var number)
            ? number
            : null;

    /// <summary>A JSON answer from the provider with its HTTP status.</summary>
    private sealed record Answer(HttpStatusCode Status, JsonElement Root)
    {
        public string? Error => ReadString(Root, "error");

        /// <summary>True for a success status whose flag (activated, valid, deactivated) is true.</summary>
        public bool Succeeded(string flag) =>
            (int)Status is >= 200 and < 300
            && Root.TryGetProperty(flag, out var value)
            && value.ValueKind == JsonValueKind.True;
    }
}

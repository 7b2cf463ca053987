namespace WindowThis.Core;

/// <summary>
/// The store's product and variant ids and the edition and license kind each pair sells.
/// A license counts only when the provider accepts its key AND its ids resolve here.
/// </summary>
public sealed class LicensingConfig
{
    // The store's real ids are not known in this source. This table is the one place to set them:
    // replace each 0 with the id the store shows for that product or variant. An id left at 0
    // never resolves, so until they are set no activation is accepted.
    public const long ProProductId = 0;
    public const long ProIndividualVariantId = 0;
    public const long ProVolumeVariantId = 0;
    public const long ProSiteVariantId = 0;
    public const long BusinessProductId = 0;
    public const long BusinessIndividualVariantId = 0;
    public const long BusinessVolumeVariantId = 0;
    public const long BusinessSiteVariantId = 0;

    private readonly IReadOnlyList<(long ProductId, long VariantId, Edition Edition, LicenseKind Kind)> _entries;

    public LicensingConfig(
        IEnumerable<(long ProductId, long VariantId, Edition Edition, LicenseKind Kind)> entries)
    {
        _entries = entries.ToList();
    }

    /// <summary>The store's table, built from the constants above.</summary>
    public static LicensingConfig Default { get; } = new(
    [
        (ProProductId, ProIndividualVariantId, Edition.Pro, LicenseKind.Individual),
        (ProProductId, ProVolumeVariantId, Edition.Pro, LicenseKind.Volume),
        (ProProductId, ProSiteVariantId, Edition.Pro, LicenseKind.Site),
        (BusinessProductId, BusinessIndividualVariantId, Edition.Business, LicenseKind.Individual),
        (BusinessProductId, BusinessVolumeVariantId, Edition.Business, LicenseKind.Volume),
        (BusinessProductId, BusinessSiteVariantId, Edition.Business, LicenseKind.Site),
    ]);

    /// <summary>
    /// Finds the edition and license kind of a product and variant pair. Ids that are not positive
    /// never resolve, so an unset entry matches nothing.
    /// </summary>
    public bool TryResolve(long productId, long variantId, out Edition edition, out LicenseKind kind)
    {
        if (productId > 0 && variantId > 0)
        {
            foreach (var entry in _entries)
            {
                if (entry.ProductId == productId && entry.VariantId == variantId)
                {
                    edition = entry.Edition;
                    kind = entry.Kind;
                    return true;
                }
            }
        }

        edition = Edition.Free;
        kind = default;
        return false;
    }
}

/*
 * Holds one static provider registry per process, keyed by sync partner type and by sync source
 * type. Registering a type that is already present replaces its earlier provider. A null provider
 * throws before the dictionary is changed.
 */
using Vellalor.SecureCitationExport.Data.Database;
using Vellalor.SecureCitationExport.Data.Database.SceManagement;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Vellalor.SecureCitationExport.Core;

public static class SceProviderCache
{
    private static readonly Dictionary<SyncPartnerType, ISyncPartnerProvider> _syncPartnerProviders = [];
    private static readonly Dictionary<SyncSourceType, ISyncSourceProvider> _syncSourceProviders = [];

    /// <summary>
    /// This is a read-only view of the live dictionary, so later registrations show through it.
    /// </summary>
    public static IReadOnlyDictionary<SyncPartnerType, ISyncPartnerProvider> SyncPartnerProviders => _syncPartnerProviders;

    public static IReadOnlyDictionary<SyncSourceType, ISyncSourceProvider> SyncSourceProviders => _syncSourceProviders;

    public static void RegisterSourceProvider(SyncSourceType syncSourceType, ISyncSourceProvider syncSourceProvider) =>
        _syncSourceProviders[syncSourceType] = syncSourceProvider ?? throw new ArgumentNullException(nameof(syncSourceProvider), "Sync source provider cannot be null");

    public static void RegisterPartnerProvider(SyncPartnerType syncPartnerType, ISyncPartnerProvider syncPartnerProvider) =>
        _syncPartnerProviders[syncPartnerType] = syncPartnerProvider ?? throw new ArgumentNullException(nameof(syncPartnerProvider), "Sync partner provider cannot be null");
}

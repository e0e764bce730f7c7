namespace TORLAFEN.API
{
    /// <summary>Risk limit providers known to the client (RiskLimitEntity.ProviderID). The API's own
    /// provider is 1, the one Core uses for accounts that name none.</summary>
    enum DataProvider
    {
        API = 1,
    }
}

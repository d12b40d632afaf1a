namespace EVVOTIA.V5.Shared.Model
{
    /// <summary>
    /// Finds a country by its EVVOTIA code; null when the code is unknown.
    /// </summary>
    public interface ICountryManager
    {
        Country GetCountry(string evvotiaCountryCode);
    }
}

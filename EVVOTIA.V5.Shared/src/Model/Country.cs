namespace EVVOTIA.V5.Shared.Model
{
    /// <summary>
    /// A country as the countries configuration section describes it.
    /// </summary>
    public class Country
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string EvvotiaCode { get; set; }

        public string IsoCode { get; set; }

        public bool MultiCountry { get; set; }
    }
}

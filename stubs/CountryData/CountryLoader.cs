// Stand-in for the CountryData.Standard package (not served here): a small real list of countries
// and their states, with only the members IAddressService and AddressService use.
namespace CountryData
{
    public interface ICountryInfo
    {
        string Name { get; }

        string Iso { get; }
    }

    public interface IState
    {
        string Name { get; }
    }

    public interface ICountry
    {
        IReadOnlyList<IState> States { get; }
    }

    public record State(string Name) : IState;

    public record Country(string Name, string Iso, IReadOnlyList<IState> States) : ICountryInfo, ICountry;

    public static class CountryLoader
    {
        /// <summary>
        /// Only five countries are listed here, while the package holds every ISO 3166 country, so
        /// CountryInfo is short and LoadLocationData throws for any other code.
        /// </summary>
        private static readonly Country[] Countries =
        {
            new("Australia", "AU", States(
                "Australian Capital Territory", "New South Wales", "Northern Territory", "Queensland",
                "South Australia", "Tasmania", "Victoria", "Western Australia")),
            new("New Zealand", "NZ", States(
                "Auckland", "Bay of Plenty", "Canterbury", "Gisborne", "Hawke's Bay",
                "Manawatu-Wanganui", "Marlborough", "Nelson", "Northland", "Otago",
                "Southland", "Taranaki", "Tasman", "Waikato", "Wellington", "West Coast")),
            new("Singapore", "SG", States()),
            new("United Kingdom", "GB", States("England", "Northern Ireland", "Scotland", "Wales")),
            new("United States", "US", States(
                "Alabama", "Alaska", "Arizona", "Arkansas", "California", "Colorado", "Connecticut",
                "Delaware", "District of Columbia", "Florida", "Georgia", "Hawaii", "Idaho", "Illinois",
                "Indiana", "Iowa", "Kansas", "Kentucky", "Louisiana", "Maine", "Maryland",
                "Massachusetts", "Michigan", "Minnesota", "Mississippi", "Missouri", "Montana",
                "Nebraska", "Nevada", "New Hampshire", "New Jersey", "New Mexico", "New York",
                "North Carolina", "North Dakota", "Ohio", "Oklahoma", "Oregon", "Pennsylvania",
                "Rhode Island", "South Carolina", "South Dakota", "Tennessee", "Texas", "Utah",
                "Vermont", "Virginia", "Washington", "West Virginia", "Wisconsin", "Wyoming")),
        };

        /// <summary>
        /// Every known country (name and ISO 3166-1 alpha-2 code).
        /// </summary>
        public static IReadOnlyList<ICountryInfo> CountryInfo { get; } = Countries;

        /// <summary>
        /// The country with its states for an ISO code; an unknown code throws.
        /// </summary>
        public static ICountry LoadLocationData(string iso) =>
            Countries.FirstOrDefault(c => string.Equals(c.Iso, iso, StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException($"No location data for country code '{iso}'", nameof(iso));

        private static IReadOnlyList<IState> States(params string[] names) =>
            names.Select(n => (IState)new State(n)).ToArray();
    }
}

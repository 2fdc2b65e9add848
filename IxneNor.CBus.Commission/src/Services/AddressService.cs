/*
 * Looks up countries and their states from the CountryData library's loaded country list, matching
 * on the exact country name. A country lookup returns null when no name matches. A state lookup
 * returns an empty sequence on blank input, an unknown name or a failed load. Otherwise it loads
 * location data by the country's ISO code. The country list is returned ordered by name.
 */
using System.Collections.Generic;
using System.Linq;
using CountryData;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.Services
{
    /// <summary>
    /// Implements <see cref="IAddressService" />.
    /// </summary>
    public class AddressService : BaseDataService, IAddressService
    {
        /// <inheritdoc />
        public ICountryInfo GetCountryFromString(string country)
        {
            Log.Trace("Entered GetCountryFromString()");
            {
                Log.Debug($"{nameof(country)} = {country}");
                IReadOnlyList<ICountryInfo> countryinfo = CountryLoader.CountryInfo;
                // The string == comparison is exact and case-sensitive, so "france" would not
                // match an entry named "France".
                ICountryInfo result = countryinfo.FirstOrDefault(x => x.Name == country);
                Log.Trace("Exited GetCountryFromString()");
                return result;
            }
        }

        /// <inheritdoc />
        public IEnumerable<IState> GetStatesOfCountry(string country)
        {
            Log.Trace("Entered GetStatesOfCountry()");
            {
                Log.Debug($"{nameof(country)} = {country}");

                if( string.IsNullOrWhiteSpace(country) )
                {
                    return Enumerable.Empty<IState>();
                }

                IReadOnlyList<ICountryInfo> countryinfo = CountryLoader.CountryInfo;

                ICountryInfo info = countryinfo.FirstOrDefault(x => x.Name == country);

                if( info == null )
                {
                    return Enumerable.Empty<IState>();
                }

                ICountry location;
                try
                {
                    // Any exception from loading is caught and leaves location null, so the caller
                    // receives an empty sequence.
                    location = CountryLoader.LoadLocationData(info.Iso);
                }
                catch( System.Exception )
                {
                    location = null;
                }
                Log.Trace("Exited GetStatesOfCountry()");
                return location?.States ?? Enumerable.Empty<IState>();
            }
        }

        /// <inheritdoc />
        public IEnumerable<ICountryInfo> GetCountryList()
        {
            Log.Trace("Entered GetCountryList()");
            {
                // OrderBy is deferred, so the sort runs each time the caller enumerates the
                // result.
                var result = CountryLoader.CountryInfo.OrderBy(info => info.Name);
                Log.Trace("Exited GetCountryList()");
                return result;
            }
        }
    }
}

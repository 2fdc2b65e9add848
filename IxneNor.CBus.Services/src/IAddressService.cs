/*
 * Contract for country data lookups using CountryData types: resolve a country from a string, list
 * all countries, and list a country's states.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using CountryData;

namespace IxneNor.CBus.Services
{
    /// <summary>
    /// CountryData.Standard 3rd party package interface
    /// </summary>
    public interface IAddressService
    {
        public ICountryInfo GetCountryFromString(string country);
        public IEnumerable<IState> GetStatesOfCountry(string country);
        public IEnumerable<ICountryInfo> GetCountryList();
    }
}

/*
 * JSON settings object for System.Text.Json that holds the local network number under
 * "localnetwork".
 */
using System.Text.Json.Serialization;

namespace IxneNor.CBus.Models
{


    public class CBusSettingsTag
    {

        [JsonPropertyName("localnetwork")]
        public int Localnetwork
        {
            get;
            set;
        }
    }
}

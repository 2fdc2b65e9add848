/*
 * JSON model of an object entry: address, group address, timing values, flags, an optional tag map
 * and optional error parameters. Properties with internal getters are filled when JSON is read but
 * skipped when System.Text.Json writes. GetInternalProperty hands some of them out by name.
 * Equality covers only the addresses, three timing values and the error parameters.
 */
using System.Text.Json.Serialization;

namespace IxneNor.CBus.Models
{
    public class CacObjTag : IEquatable<CacObjTag>
    {
        /// <summary>
        /// With a non-public getter, System.Text.Json reads this value but leaves it out of written
        /// JSON. The same holds for every property here that is declared with an internal getter.
        /// </summary>
        [JsonPropertyName("suffix")]
        public string Suffix { internal get; set; }

        [JsonPropertyName("datatype")]
        public long Datatype { internal get; set; }

        [JsonPropertyName("groupaddress")]
        public string Groupaddress { get; set; }

        /// <summary>
        /// WhenWritingDefault omits this field when it is 0. The same applies to the other long
        /// values marked this way and to AddTagmap when it is false.
        /// </summary>
        [JsonPropertyName("timeoutperiod")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public long Timeoutperiod { get; set; }

        [JsonPropertyName("pollinterval")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public long Pollinterval { get; set; }

        [JsonPropertyName("durationtesttimeout")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public long Durationtesttimeout { get; set; }

        [JsonPropertyName("highpriolog")]
        public bool Highpriolog { internal get; set; }

        [JsonPropertyName("datahex")]
        public string Datahex { internal get; set; }

        [JsonPropertyName("lightsourcelife")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public long Lightsourcelife { get; set; }

        [JsonPropertyName("log")]
        public bool Log { internal get; set; }

        /// <summary>
        /// Left out of written JSON when null, as errorparams is.
        /// </summary>
        [JsonPropertyName("cbustagmap")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public CBusTagmapTag Cbustagmap { get; set; }

        [JsonPropertyName("comment")]
        public string Comment { internal get; set; }

        [JsonPropertyName("tags")]
        public string[] Tags { internal get; set; }

        [JsonPropertyName("export")]
        public bool Export { internal get; set; }

        [JsonPropertyName("addtagmap")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool AddTagmap { get; set; }

        [JsonPropertyName("address")]
        public string Address { get; set; }

        /// <summary>
        /// Read and written through ErrorparamsConverter, which writes only cbe_devicetype.
        /// </summary>
        [JsonPropertyName("errorparams")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonConverter(typeof(ErrorparamsConverter))]
        public Errorparams Errorparams { get; set; }

        #region Equality
        public bool Equals(CacObjTag other)
        {
            if (other == null) return false;
            // Two null Errorparams match. A null on only one side, or differing values, makes the
            // tags unequal.
            if ((Errorparams != null ? Errorparams.Equals(other.Errorparams) : other.Errorparams == null) == false) return false;

            // Address and Groupaddress match when they are equal or when both are null or empty.
            // Pollinterval, the flags, comment, tags and the tag map are not compared.
            return ((string.Equals(Address, other.Address) || string.IsNullOrEmpty(Address) && string.IsNullOrEmpty(other.Address)) &&
                (string.Equals(Groupaddress, other.Groupaddress) || string.IsNullOrEmpty(Groupaddress) && string.IsNullOrEmpty(other.Groupaddress)) &&
                Timeoutperiod == other.Timeoutperiod &&
                Lightsourcelife == other.Lightsourcelife &&
                Durationtesttimeout == other.Durationtesttimeout);
        }

        public override bool Equals(object obj) => Equals(obj as CacObjTag);

        public override int GetHashCode() => (string.IsNullOrEmpty(Address) ? 0 : Address.GetHashCode()) ^ (string.IsNullOrEmpty(Groupaddress) ? 0 : Groupaddress.GetHashCode()) ^ Timeoutperiod.GetHashCode() ^ Lightsourcelife.GetHashCode() ^ Durationtesttimeout.GetHashCode() ^ Errorparams?.GetHashCode() ?? 0;

        #endregion

        #region UpdateInternal

        public CacObjTag CloneForUpdateTag()
        {
            // Copies only the group address and the four timing values. Address, Errorparams, the
            // tag map and every internal-getter property keep their defaults in the copy.
            return new CacObjTag()
            {
                Durationtesttimeout = Durationtesttimeout,
                Groupaddress = Groupaddress,
                Timeoutperiod = Timeoutperiod,
                Lightsourcelife = Lightsourcelife,
                Pollinterval = Pollinterval,
            };
        }

        public object GetInternalProperty(string propertyname)
        {
            // Resolves one of five internal-getter properties by name so code outside the assembly
            // can read it. Any other name, such as "Suffix", has no arm and throws
            // SwitchExpressionException.
            return propertyname switch
            {
                nameof(Comment) => Comment,
                nameof(Tags) => Tags,
                nameof(Export) => Export,
                nameof(Log) => Log,
                nameof(Highpriolog) => Highpriolog,
            };
        }
        #endregion
    }
}

/*
 * JSON tag map that locates an object by network, application, group, subgroup and node strings,
 * plus an array of level tags. Equality treats null and empty strings alike and compares the
 * levels as sets. Two extra level arrays, one for conflicts and one for levels to create, are held
 * beside the mapped data through set and get methods and take no part in JSON or equality.
 */
using System.Linq;
using System.Text.Json.Serialization;

namespace IxneNor.CBus.Models
{
    public class CBusTagmapTag : IEquatable<CBusTagmapTag>
    {
        /// <summary>
        /// These are plain fields reached only through methods, so System.Text.Json does not
        /// serialize them.
        /// </summary>
        private LevelTag[] conflictedlevels;

        private LevelTag[] newlevelstocreate;

        [JsonPropertyName("group")]
        public string Group
        {
            get;
            set;
        }

        [JsonPropertyName("network")]
        public string Network
        {
            get;
            set;
        }

        [JsonPropertyName("subgroup")]
        public string Subgroup
        {
            get;
            set;
        }

        [JsonPropertyName("application")]
        public string Application
        {
            get;
            set;
        }

        [JsonPropertyName("node")]
        public string Node
        {
            get;
            set;
        }

        [JsonPropertyName("levels")]
        public LevelTag[] Levels
        {
            get;
            set;
        }

        public bool Equals(CBusTagmapTag other)
        {
            if (other == null) return false;

            // Each string pair matches when the strings are equal or when both are null or empty,
            // so a missing "node" equals "node": "".
            return (string.Equals(Network, other.Network) || string.IsNullOrEmpty(Network) && string.IsNullOrEmpty(other.Network)) &&
                (string.Equals(Application, other.Application) || string.IsNullOrEmpty(Application) && string.IsNullOrEmpty(other.Application)) &&
                (string.Equals(Group, other.Group) || string.IsNullOrEmpty(Group) && string.IsNullOrEmpty(other.Group)) &&
                (string.Equals(Subgroup, other.Subgroup) || string.IsNullOrEmpty(Subgroup) && string.IsNullOrEmpty(other.Subgroup)) &&
                (string.Equals(Node, other.Node) || string.IsNullOrEmpty(Node) && string.IsNullOrEmpty(other.Node)) &&
                AreLevelsEqual(other.Levels);
        }

        private bool AreLevelsEqual(LevelTag[] levels)
        {
            // A null level array and an empty one count as the same.
            if ((levels == null || levels.Length == 0) && (Levels == null || Levels.Length == 0)) return true;

            if (levels == null || Levels == null) return false;
            if (levels.Length != Levels.Length) return false;

            // Except compares distinct values using LevelTag equality, so order is ignored. [A, B]
            // equals [B, A], and because the lengths match, [A, A, B] also equals [A, B, B].
            if (Levels.Except(levels).Any() || levels.Except(Levels).Any())
            {
                return false;
            }

            return true;
        }

        public override bool Equals(object obj) => Equals(obj as CBusTagmapTag);

        /// <summary>
        /// Levels are left out of the hash. Null and empty strings both add 0, which matches how
        /// Equals treats them.
        /// </summary>
        public override int GetHashCode() => (string.IsNullOrEmpty(Network) ? 0 : Network.GetHashCode()) ^ (string.IsNullOrEmpty(Application) ? 0 : Application.GetHashCode()) ^ (string.IsNullOrEmpty(Group) ? 0 : Group.GetHashCode()) ^ (string.IsNullOrEmpty(Subgroup) ? 0 : Subgroup.GetHashCode()) ^ (string.IsNullOrEmpty(Node) ? 0 : Node.GetHashCode());

        public void SetConflictLevels(LevelTag[] levels)
        {
            conflictedlevels = levels;
        }

        public LevelTag[] GetConflictLevels()
        {
            return conflictedlevels;
        }

        public void SetNewLevelsToCreate(LevelTag[] levels)
        {
            newlevelstocreate = levels;
        }

        public LevelTag[] GetNewLevelsToCreate()
        {
            return newlevelstocreate;
        }
    }
}

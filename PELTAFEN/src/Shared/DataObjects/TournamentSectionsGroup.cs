using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PELTAFEN.Shared.DataObjects
{
    #region childcontract class

    /// <summary>
    /// Grouping element 
    /// </summary>
    public class TournamentSectionsGroup
    {
        /// <summary>
        /// The unique identifier of the group.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        /// <summary>
        /// Full Length name of the group.
        /// </summary>
        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }
        /// <summary>
        /// A sort order for the element in the group from the client.
        /// </summary>
        [JsonProperty(PropertyName = "i")]
        public short SortIndex { get; set; }
        /// <summary>
        /// The actual pool/brackets that belong in this group.
        /// </summary>
        [JsonProperty(PropertyName = "s")]
        public List<TournamentSection> Sections { get; set; }
    }

    #endregion
}

using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PELTAFEN.Shared.DataObjects
{
    #region contract classes

    /// <summary>
    /// Grouping element of team placements in a tournament.
    /// </summary>
    public class PlacementGroup
    {
        /// <summary>
        /// The unique identifier for the Match Up.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        /// <summary>
        /// The name of the Match Up for this specific team.
        /// </summary>
        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }
        /// <summary>
        /// The team placements that are contained in this group.  
        /// </summary>
        /// 
        [JsonProperty(PropertyName = "ps")]
        public List<Placement> Placements { get; set; }
    }

    /// <summary>
    /// A placement equates to a match up. A match up can be two teams or one team.
    /// </summary>
    public class Placement
    {
        /// <summary>
        /// The unique id for the placement.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// A type of placement alert that can have a menu of sub events against it from client.
        /// This class does not have to explicity know about the sub event.
        /// </summary>
        [JsonProperty(PropertyName = "t")]
        public string Type { get; set; }

        /// <summary>
        /// The status of the Matchup.
        /// 1 Active
        /// 2 Complete - Pending
        /// 3 Complete - Approved
        /// 4 Inactive.
        /// </summary>
        [JsonProperty(PropertyName = "sts")]
        public int StatusId { get; set; }

        /// <summary>
        /// The name of the Matchup for this specific team.
        /// </summary>
        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }
        
        /// <summary>
        /// The unique identifer of the matchup, may not always be from BDL.
        /// May have changed to contain Matchup_Id from the database since this is unique and comes from the event source.
        /// </summary>
        [JsonProperty(PropertyName = "sid")]
        public string SectionId { get; set; }                
    }
    /// <summary>
    /// A placement equates to a match up. A match up can be two teams or one team.
    /// </summary>
    public class PlacementFull : Placement
    {
        /// <summary>
        /// The name of the ForfeitOverrideType.Description value automatically set from the calculations.
        /// </summary>
        [JsonProperty(PropertyName = "or")]
        public string OverrideReason { get; set; }

        /// <summary>
        /// The actual team placements that are contained in this match up.  Backyard will never have more tahn 2 teams.
        /// </summary>
        [JsonProperty(PropertyName = "tms")]
        public List<PlacementTeam> Teams { get; set; }
    }

    /// <summary>
    /// A team value that could or not be advancing or meaning a winner or loser in a specific grouping is a placement group.
    /// </summary>
    public class PlacementTeam
    {
        /// <summary>
        /// The unique identifier for the Team.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// The name of the team for this specific Match Up.
        /// </summary>
        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }

        /// <summary>
        /// The team placement value that applies for this specific game.  This value may only be numeric, N for new,
        /// or T for third place consolation.
        /// </summary>
        [JsonProperty(PropertyName = "p")]
        public int Placement { get; set; }

        /// <summary>
        /// The record of the team at the time of this specific Match Up.
        /// </summary>
        [JsonProperty(PropertyName = "r")]
        public string Record { get; set; }

        /// <summary>
        /// Added on March 011, 2017 to pass the specific rule being used to breaker ties.
        /// </summary>
        [JsonProperty(PropertyName = "tb")]
        public string TieBreakerValues { get; set; }

        /// <summary>
        /// Indicator if the placement for this team was found.
        /// </summary>
        [JsonProperty(PropertyName = "pf")]
        public bool PlacementFound { get; set; }

        /// <summary>
        /// Used to display error message in the console where we are duplicating teams.  This value should not be persisted by the application.
        /// </summary>
        [JsonProperty(PropertyName = "dp")]
        public bool IsDuplicatePlacement { get; set; }
    }

    #endregion
}

using System;
using System.Linq;
using Newtonsoft.Json;

namespace PELTAFEN.Shared.DataObjects
{
    #region child contract classes

    /// <summary>
    /// Pool/Bracket Section Team related to a Tournament Section.
    /// </summary>
    public class TournamentSectionTeam
    {
        /// <summary>
        /// The unique id of the section team.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// The unique id of the tournament section this team is attached to.
        /// </summary>
        [JsonProperty(PropertyName = "sid")]
        public Guid SectionId { get; set; }

        /// <summary>
        /// The original seeding index that maps the type of record this is to another list.
        /// </summary>
        [JsonProperty(PropertyName = "sl")]
        public int SeedLocation { get; set; }

        /// <summary>
        /// The games played by this team.
        /// </summary>
        [JsonProperty(PropertyName = "gp")]
        public int GamesPlayed { get; set; }

        /// <summary>
        /// The games won by this team.
        /// </summary>
        [JsonProperty(PropertyName = "w")]
        public int Wins { get; set; }

        /// <summary>
        /// The games lost by this team.
        /// </summary>
        [JsonProperty(PropertyName = "l")]
        public int Losses { get; set; }

        /// <summary>
        /// The games where a tie ocurred for this team.
        /// </summary>
        [JsonProperty(PropertyName = "t")]
        public int Ties { get; set; }

        /// <summary>
        /// The win percentage for this valid games (not pending).
        /// </summary>
        [JsonProperty(PropertyName = "wp")]
        public double WinPercentage { get; set; }

        /// <summary>
        /// The actual teamId for localization purposes.
        /// This team is the team_name at the date the tournament was published!!!
        /// This means that the current team_name value could be different now.
        /// </summary>
        [JsonProperty(PropertyName = "tid")]
        public string TeamId { get; set; }

        /// <summary>
        /// A flag used to let the device know if a placement was found
        /// for this team in the tournament_team_placement document.
        /// </summary>
        [JsonProperty(PropertyName = "pf")]
        public bool PlacementFound { get; set; }

        /// <summary>
        /// The sort rule chosen to perform the tiebreaker calculations.
        /// </summary>
        [JsonProperty(PropertyName = "sr")]
        public string SelectedRule { get; set; }

        /// <summary>
        /// Points against calcluation using first half formulas
        /// </summary>
        [JsonProperty(PropertyName = "fhpa")]
        public int FirstHalfPointsAgainst { get; set; }

        /// <summary>
        /// Points against group calcluation using first half formulas
        /// </summary>
        [JsonProperty(PropertyName = "fhpag")]
        public string FirstHalfPointsAgainstGroup { get; set; }

        /// <summary>
        /// Points for calcluation using first half formulas
        /// </summary>
        [JsonProperty(PropertyName = "fhpf")]
        public int FirstHalfPointsFor { get; set; }

        /// <summary>
        /// Points for group calcluation using first half formulas
        /// </summary>
        [JsonProperty(PropertyName = "fhpfg")]
        public string FirstHalfPointsForGroup { get; set; }

        /// <summary>
        /// Points against calcluation using second half formulas
        /// </summary>
        [JsonProperty(PropertyName = "shpa")]
        public int SecondHalfPointsAgainst { get; set; }

        /// <summary>
        /// Points against group calcluation using secondf half formulas
        /// </summary>
        [JsonProperty(PropertyName = "shpag")]
        public string SecondHalfPointsAgainstGroup { get; set; }

        /// <summary>
        /// Points for calcluation using second half formulas
        /// </summary>
        [JsonProperty(PropertyName = "shpf")]
        public int SecondHalfPointsFor { get; set; }

        /// <summary>
        /// Points for group calcluation using second half formulas
        /// </summary>
        [JsonProperty(PropertyName = "shpfg")]
        public string SecondHalfPointsForGroup { get; set; }

        /// <summary>
        /// Points against calcluation using final totals formulas
        /// </summary>
        [JsonProperty(PropertyName = "fpa")]
        public int FinalPointsAgainst { get; set; }

        /// <summary>
        /// Points against group calcluation using secondf half formulas
        /// </summary>
        [JsonProperty(PropertyName = "fpag")]
        public string FinalPointsAgainstGroup { get; set; }

        /// <summary>
        /// Points for calcluation using final totals formulas
        /// </summary>
        [JsonProperty(PropertyName = "fpf")]
        public int FinalPointsFor { get; set; }

        /// <summary>
        /// Points for group calcluation using second half formulas
        /// </summary>
        [JsonProperty(PropertyName = "fpfg")]
        public string FinalPointsForGroup { get; set; }

        
        /// <summary>
        /// Total points differential calculated from the FinalPointsAgainst - FinalPointsFor
        /// </summary>
        [JsonProperty(PropertyName = "pd")]
        public int PointDifferential { get; set; }

        /// <summary>
        /// A grouping value based upon the differential value
        /// </summary>
        [JsonProperty(PropertyName = "pdg")]
        public string PointDifferentialGroup { get; set; }


        /// <summary>
        /// 3 run differential from individual game values
        /// </summary>
        [JsonProperty(PropertyName = "pd3")]
        public int PointDifferential3 { get; set; }

        /// <summary>
        /// 3 run differential from individual game values
        /// </summary>
        [JsonProperty(PropertyName = "pd3g")]
        public string PointDifferential3Group { get; set; }

        /// <summary>
        /// 3 total runs against from individual game values
        /// </summary>
        [JsonProperty(PropertyName = "ra3")]
        public int RunsAgainst3 { get; set; }

        /// <summary>
        /// 3 total runs against group from individual game values
        /// </summary>
        [JsonProperty(PropertyName = "ra3g")]
        public string RunsAgainst3Group { get; set; }

        /// <summary>
        /// 3 total runs for from individual game values
        /// </summary>
        [JsonProperty(PropertyName = "rf3")]
        public int RunsFor3 { get; set; }

        /// <summary>
        /// 3 total runs for group from individual game values
        /// </summary>
        [JsonProperty(PropertyName = "rf3g")]
        public string RunsFor3Group { get; set; }

        /// <summary>
        /// Forfeit games won suggestion
        /// </summary>
        [JsonProperty(PropertyName = "fg")]
        public int ForfeitGroup { get; set; }

        /// <summary>
        /// Head-Head suggested value to use in the tiebreaker comparisons.
        /// </summary>
        [JsonProperty(PropertyName = "hh")]
        public string HeadHead { get; set; }
    }

    /// <summary>
    /// Pool Section team element (pool team for the pool section).
    /// </summary>
    public class PoolSectionTeam : TournamentSectionTeam
    {
        /// <summary>
        /// The current pool standings placement if games are complete or we have ties.
        /// </summary>
        [JsonProperty(PropertyName = "pp")]
        public int? PoolPlacement { get; set; }
    }

    /// <summary>
    /// Pool section extends TournamentSection for Pool Specific properties.
    /// </summary>
    public class PoolSection : TournamentSection
    {
        /// <summary>
        /// The group this section belongs to.
        /// </summary>
        [JsonProperty(PropertyName = "gsi")]
        public short GroupSectionId { get; set; }
        
        /// <summary>
        /// The type of tournament section this is either a pool, bracket or a custom section type from the custom_section_type table.
        /// If we add new Bracket section types we will need to add those specializations here as well.
        /// beginner_backyard_bracket, bracket_consolation_only, bracket_consolation, bracket_backyard, bracket_classic, bracket_compass, bracket_compass_16, bracket_compass_25, bracket_crossover, 
        /// bracket_qualification, custom_pool, intermediate_backyard_bracket, pool_division_seeding, pool_example_division_seeding, pool_four_team, 
        /// pool_pool_pool_bracket, pool_three_team, pool_two_pool_bracket, reg_4_2_bracket, reg_4_2_bracket_modified.
        /// </summary>
        [JsonProperty(PropertyName = "t")]
        public string Type { get; set; }

        /// <summary>
        /// The tournament poolsection status type (custom_section_status).
        /// </summary>
        [JsonProperty(PropertyName = "sts")]
        public string StatusId { get; set; }
    }

    /// <summary>
    /// Bracket section team element (bracket team for the section).
    /// The placement calculations will populate team names
    /// in winner and loser locations where games are completed with a winner or loser.
    /// </summary>
    public class BracketSectionTeam : TournamentSectionTeam
    {
        /// <summary>
        /// The actual description of this numeric place within the full tournament.
        /// This could be 7th place or 20th place.
        /// The value is taken from the tournament_team_placement table.
        /// When the placement has been finalized all matchup actual placement values are further lowered to a final placement.
        /// This value is null until the tournament is complete.
        /// This value will be set in the export that runs after the final game is completed based upon final games or totals.
        /// </summary>
        [JsonProperty(PropertyName = "ap")]
        public int? ActualPlacement { get; set; }

        /// <summary>
        /// The calculated placement using the current game standings.
        /// This value could be null.
        /// </summary>
        [JsonProperty(PropertyName = "cp")]
        public int? CalculatedPlacement { get; set; }
    }

    /// <summary>
    /// Bracket section extends TournamentSection for Pool and Bracket Combination Specific properties.
    /// </summary>
    public class BracketSection : TournamentSection
    {
        /// <summary>
        /// The group this section belongs to.
        /// </summary>
        [JsonProperty(PropertyName = "gsi")]
        public short GroupSectionId { get; set; }

        /// <summary>
        /// Pass through to trigger seeding during matchup creation (based on the tournament_section 'sa' value).
        /// </summary>
        [JsonProperty(PropertyName = "sv")]
        public bool IsSeedsVisible { get; set; }

        /// <summary>
        /// The original BDL provided Bracket ID for future use.
        /// </summary>
        [JsonProperty(PropertyName = "b")]
        public string BracketId { get; set; }

        /// <summary>
        /// The tournament poolsection status type (custom_section_status).
        /// </summary>
        [JsonProperty(PropertyName = "sts")]
        public string StatusId { get; set; }
    }

    #endregion 
}

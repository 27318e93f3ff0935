using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace PELTAFEN.Shared.DataObjects
{
    //Scorekeeping Matchup Admin Fields
    #region contract child classes

    /// <summary>
    /// Scoring MatchupAdmin object.
    /// </summary>
    public class MatchupAdmin
    {
        /// <summary>
        /// The tournament management profile evaluated list of periods that are required.
        /// This list is based on various rules per sport type however certain score entry elements could 
        /// become required based on tournament management without the sport type being completely attached.
        /// </summary>
        [JsonProperty(PropertyName = "rqs")]
        public List<string> RequiredPeriods { get; set; }

        /// <summary>
        /// The sports location naming convention from the tournament management profile
        /// Currently Field or Diamond or Arena.
        /// </summary>
        [JsonProperty(PropertyName = "ll")]
        public string LocationLabel { get; set; }

        /// <summary>
        /// The sports period naming convention from the tournament management profile
        /// Currently Inning or Quarter.
        /// </summary>
        [JsonProperty(PropertyName = "qpl")]
        public string QuarterPeriodLabel { get; set; }

        /// <summary>
        /// The sports periods, innings, quarters available to be scored in the tournament management profile.
        /// This list is not limited to just the periods required.
        /// </summary>
        [JsonProperty(PropertyName = "qps")]
        public List<KeyValuePair<string, string>> QuarterPeriods { get; set; }

        /// <summary>
        /// The field or diamond location labels available to be selected in the tournament management profile.
        /// </summary>
        [JsonProperty(PropertyName = "locs")]
        public List<TournamentVenueLocations> VenueLocations { get; set; }

        /// <summary>
        /// The tournament management rule dropdown value of allow ties or force a winner (tournament_sport.ti).
        /// </summary>
        [JsonProperty(PropertyName = "t")]
        public bool IsTiesEnabled { get; set; }

    }
    /// <summary>
    /// A game element in a tournament.
    /// </summary>
    public class Matchup
    {
        /// <summary>
        /// The unique id for the matchup (section matchup element).
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// The unique id of the section matchup, sometimes this equals the matchupId from BDL.
        /// This is our seeded matchup id number and is always for the combination pool/bracket.
        /// </summary>
        [JsonProperty(PropertyName = "smid")]
        public short SectionMatchupId { get; set; }

        /// <summary>
        /// The actual provided (in some cases) BDL calculated matchup id.
        /// </summary>
        [JsonProperty(PropertyName = "mid")]
        public string MatchupId { get; set; }

        /// <summary>
        /// The Team_Name column from Section_Team Table the current
        /// team at this matchup for Team A.
        /// </summary>
        [JsonProperty(PropertyName = "atn")]
        public string ATeamName { get; set; }

        /// <summary>
        /// The source label value from the TournamentSectionTeam row for this team.
        /// </summary>
        [JsonProperty(PropertyName = "albl")]
        public string ALabel { get; set; }

        /// <summary>
        /// The Section_Team_Id from Section_Team right now.
        /// But this will change when Team_id comes online in 2014/2015 season.
        /// </summary>
        [JsonProperty(PropertyName = "ati")]
        public Guid? ATeamId { get; set; }

        /// <summary>
        /// The Section_Team_Id from Section_Team, used for searching locally.
        /// </summary>
        [JsonProperty(PropertyName = "asti")]
        public Guid? ASectionTeamId { get; set; }

        /// <summary>
        /// The Placement value of the A Team, this will be used if this team is assinged to a location and it needs to calculate next round placements.
        /// </summary>
        [JsonProperty(PropertyName = "ap")]
        public int? APlacement { get; set; }

        /// <summary>
        /// The Team_Name column from Section_Team Table the current
        /// team at this matchup for Team B.
        /// </summary>
        [JsonProperty(PropertyName = "btn")]
        public string BTeamName { get; set; }

        /// <summary>
        /// The Section_Team_Id from Section_Team right now.
        /// But this will change when Team_id comes online in 2014/2015 season.
        /// </summary>
        [JsonProperty(PropertyName = "bti")]
        public Guid? BTeamId { get; set; }

        /// <summary>
        /// The Section_Team_Id from Section_Team, used for searching locally.
        /// </summary>
        [JsonProperty(PropertyName = "bsti")]
        public Guid? BSectionTeamId { get; set; }

        /// <summary>
        /// The source label value from the TournamentSectionTeam row for this team.
        /// </summary>
        [JsonProperty(PropertyName = "blbl")]
        public string BLabel { get; set; }

        /// <summary>
        /// The Placement value of the B Team, this will be used if this team is assinged to a location and it needs to calculate next round placements.
        /// </summary>
        [JsonProperty(PropertyName = "bp")]
        public int? BPlacement { get; set; }

        /// <summary>
        /// The winning Section_Team_Id element from the Section_Team.
        /// </summary>
        [JsonProperty(PropertyName = "wti")]
        public Guid? WinningTeamId { get; set; }

        /// <summary>
        /// The chosen value of the ForfeitOverrideType description,
        /// if PossibleTeamId is not forfeit winner was not forfeit.
        /// </summary>
        [JsonProperty(PropertyName = "orr")]
        public string OverrideReason { get; set; }

        /// <summary>
        /// A calculated matchup label containing the pool name and section label.
        /// </summary>
        [JsonProperty(PropertyName = "mlbl")]
        public string MatchupLabel { get; set; }

        /// <summary>
        /// The games actual start date and time in UTC.
        /// Only populated if we have a valid date otherwise DateTime.MinValue 
        /// should be used.
        /// </summary>
        [JsonProperty(PropertyName = "sd")]
        public DateTime StartDateTimeUTC { get; set; }

        /// <summary>
        /// The games actual end date and time in UTC.
        /// Only populated if we have a valid date otherwise DateTime.MinValue 
        /// should be used.
        /// </summary>
        [JsonProperty(PropertyName = "ed")]
        public DateTime EndDateTimeUTC { get; set; }

        /// <summary>
        /// The start date unix encoded value with the milli component.  This will be parsed by several devices identically.
        /// </summary>
        [JsonProperty(PropertyName = "sdu")]
        public Int64 StartDateUnixUTC { get; set; }

        /// <summary>
        /// The end date unix encoded value with the milli component.  This will be parsed by several devices identically.
        /// </summary>
        [JsonProperty(PropertyName = "edu")]
        public Int64 EndDateUnixUTC { get; set; }

        /// <summary>
        /// Not populated if we have a valid date otherwise DateTime.MinValue 
        /// should be used.
        /// </summary>
        [JsonIgnore]
        public DateTime StartDateTime
        {
            // Built only from StartDateUnixUTC, which is what serializes under "sdu". This
            // property is skipped by JSON and never reads or writes StartDateTimeUTC, so the two
            // can disagree. A stored 0 returns the 1970 epoch in local time, not
            // DateTime.MinValue.
            get
            {
                // Kind Utc makes ToLocalTime below convert from UTC; a date of kind Local would be
                // returned unchanged.
                DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // The stored value counts milliseconds from 1970-01-01 UTC: 1500 gives
                // 00:00:01.500 UTC, and a negative value gives a time before 1970.
                dt = dt.AddMilliseconds(StartDateUnixUTC);

                // Converted with the running machine's time zone, so the same stored number shows
                // a different clock time on devices in different zones.
                return dt.ToLocalTime();
            }
            // Stores the instant as Unix milliseconds in UTC so every device parses the same
            // number regardless of its own zone.
            set
            {
                DateTime dt = value;

                // Only DateTimeKind.Utc skips conversion. ToUniversalTime treats both Local and
                // Unspecified as local time and shifts them by the machine's offset, so a value
                // meant as UTC must carry DateTimeKind.Utc or it moves by that offset.
                if (dt.Kind != DateTimeKind.Utc)
                {
                    dt = dt.ToUniversalTime();
                }

                // TotalMilliseconds is a double and Convert.ToInt64 rounds it to the nearest whole
                // millisecond, ties to even. Sub-millisecond ticks are lost, so a get after a set
                // can differ by under 1 ms. Example: 00:00:01.5004 UTC stores 1500.
                StartDateUnixUTC = Convert.ToInt64(dt.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
            }
        }

        /// <summary>
        /// Nto populated if we have a valid date otherwise DateTime.MinValue 
        /// should be used.
        /// </summary>
        [JsonIgnore]
        public DateTime EndDateTime
        {
            // Same conversion as StartDateTime, over EndDateUnixUTC; EndDateTimeUTC is neither
            // read nor updated here, and a stored 0 returns the epoch, not DateTime.MinValue.
            get
            {
                DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                dt = dt.AddMilliseconds(EndDateUnixUTC);

                // Local time of the device running the code; the stored millisecond value is
                // unaffected by this conversion.
                return dt.ToLocalTime();
            }
            set
            {
                DateTime dt = value;

                // As in StartDateTime, only DateTimeKind.Utc avoids the local-offset shift;
                // Unspecified values are treated as local.
                if (dt.Kind != DateTimeKind.Utc)
                {
                    dt = dt.ToUniversalTime();
                }

                // Rounded to whole milliseconds from the same UTC epoch the getter uses; the epoch
                // and unit must match on both sides or values will not round-trip.
                EndDateUnixUTC = Convert.ToInt64(dt.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
            }
        }

        /// <summary>
        /// Notes associated with the matchup.
        /// </summary>
        [JsonProperty(PropertyName = "n")]
        public string Notes { get; set; }

        /// <summary>
        /// The matchup (game which team match should play at) field or diamond on the mobile device.
        /// </summary>
        [JsonProperty(PropertyName = "tmlid")]
        public Guid? TeamMatchupLocationId { get; set; }

        /// <summary>
        /// The matchup (game which team match should play at) field or diamond name on the mobile device.
        /// </summary>
        [JsonProperty(PropertyName = "tmln")]
        public string TeamMatchupLocationName { get; set; }

        /// <summary>
        /// The matchup (game which team match should play at) field or diamond short name on the mobile device.
        /// </summary>
        [JsonProperty(PropertyName = "tmlsn")]
        public string TeamMatchupLocationShortName { get; set; }

        /// <summary>
        /// The matchup (game which team match should play at) field or diamond venue name on the mobile device.
        /// </summary>
        [JsonProperty(PropertyName = "tmvsn")]
        public string TeamMatchupLocationVenueShortName { get; set; }

        /// <summary>
        /// The section Id uniquely identifying the pool or bracket within a tournament.
        /// </summary>
        [JsonProperty(PropertyName = "sid")]
        public Guid? SectionId { get; set; }

        /// <summary>
        /// The id of the last period that was scored with a value.
        /// </summary>
        [JsonProperty(PropertyName = "lqpid")]
        public string LastQuarterPeriodId { get; set; }

        /// <summary>
        /// The last period inning/quarter scored with a value.
        /// </summary>
        [JsonProperty(PropertyName = "lqp")]
        public string LastQuarterPeriodName { get; set; }

        /// <summary>
        /// The last period inning scored with a value.
        /// </summary>
        [JsonProperty(PropertyName = "litb")]
        public string LastInningTopBottom { get; set; }

        /// <summary>
        /// The last overall points home team scored.
        /// </summary>
        [JsonProperty(PropertyName = "latp")]
        public short? LastATeamPoints { get; set; }

        /// <summary>
        /// The last overall points away team scored.
        /// </summary>
        [JsonProperty(PropertyName = "lbtp")]
        public short? LastBTeamPoints { get; set; }

        /// <summary>
        /// A message displayed during the processing if an administrator is making reseeds.
        /// </summary>
        [JsonProperty(PropertyName = "smsg")]
        public string SystemMessage { get; set; }

        /// <summary>
        /// The record as of the last completed game for Home.
        /// </summary>
        [JsonProperty(PropertyName = "ar")]
        public string ATeamRecord { get; set; }

        /// <summary>
        /// The record as of the last completed game for Away.
        /// </summary>
        [JsonProperty(PropertyName = "br")]
        public string BTeamRecord { get; set; }

        /// <summary>
        /// The unique id of the tournament this matchup was defined.
        /// </summary>
        [JsonProperty(PropertyName = "tid")]
        public string TournamentId { get; set; }

        /// <summary>
        /// The unique UI id to upgrade sport assets with on Windows Phone.
        /// </summary>
        [JsonProperty(PropertyName = "si")]
        public int SportId { get; set; }
    }
    #endregion
}

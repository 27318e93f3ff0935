/*
 * Binds each cached document type to two mappings at once. Newtonsoft.Json's JsonProperty
 * attributes tie short wire keys such as "n" or "md" to readable property names, and sqlite-net's
 * PrimaryKey and Ignore attributes shape the local tables. Properties without JsonProperty are
 * bound by Json.NET under their own names and still become columns. Every list property is marked
 * Ignore, so SQLite neither stores nor fills it, and a child row keeps its parent's key in a
 * column such as TournamentGroupId, TournamentSectionId or TournamentVenueId.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;

// The tournament documents as the DocumentDB queries of Manager.cs return them, cached locally.
namespace PELTAFEN.Shared.DataObjects.DocDb
{
    public class Tournament
    {
        /// <summary>
        /// Tournament, Placement and Matchup key on a string, the other classes on a Guid.
        /// Manager.Db looks a tournament up by comparing this text with Guid.ToString(), which is
        /// the lowercase hyphenated form, so an id stored in another spelling is not found.
        /// </summary>
        [JsonProperty(PropertyName = "id"), PrimaryKey]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }
        /// <summary>
        /// Non-nullable value fields keep their default when a key is missing: no "sd" leaves
        /// DateTime.MinValue, and no "si" leaves SportId at 0.
        /// </summary>
        [JsonProperty(PropertyName = "sd")]
        public DateTime StartDate { get; set; }
        [JsonProperty(PropertyName = "ed")]
        public DateTime EndDate { get; set; }
        [JsonProperty(PropertyName = "sn")]
        public string SportName { get; set; }
        [JsonProperty(PropertyName = "si")]
        public int SportId { get; set; }
        [JsonProperty(PropertyName = "d")]
        public string ShortDescription { get; set; }
        [JsonProperty(PropertyName = "an")]
        public string AdminPerson { get; set; }
        [JsonProperty(PropertyName = "ap")]
        public string AdminPhone { get; set; }
        [JsonProperty(PropertyName = "ae")]
        public string AdminEmail { get; set; }
        /// <summary>
        /// Nullable, so a missing "pvi" or a JSON null stays null rather than Guid.Empty.
        /// </summary>
        [JsonProperty(PropertyName = "pvi")]
        public Guid? PrimaryVenueId { get; set; }
        [JsonProperty(PropertyName = "md")]
        public DateTime ModifiedDate { get; set; }
        [JsonProperty(PropertyName = "et")]
        public string EventType { get; set; }
        [JsonProperty(PropertyName = "di")]
        public string Distance { get; set; }
        /// <summary>
        /// No wire key, so Json.NET sets it only from a key named HasDocuments, matched without
        /// regard to case, and otherwise it stays false.
        /// </summary>
        public bool HasDocuments { get; set; }
        /// <summary>
        /// Every top-level class here has ReceivedDate without a wire key, and nothing in this file
        /// sets it, so it is DateTime.MinValue until assigned.
        /// </summary>
        public DateTime ReceivedDate { get; set; }
    }

    public class TournamentGroup
    {
        [JsonProperty(PropertyName = "id"), PrimaryKey]
        public Guid Id { get; set; }
        [JsonProperty(PropertyName = "tid")]
        public string TournamentId { get; set; }
        [JsonProperty(PropertyName = "tc")]
        public int? TeamCount { get; set; }
        /// <summary>
        /// A short, so an "i" value outside -32768 to 32767 makes deserialization throw instead of
        /// being clamped.
        /// </summary>
        [JsonProperty(PropertyName = "i")]
        public short SortIndex { get; set; }
        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "pd")]
        public DateTime? PublishDateUTC { get; set; }
        /// <summary>
        /// "sts" is an int? here, a string in TournamentSection and a non-nullable int in
        /// Placement, so statuses don't copy between these classes without conversion.
        /// </summary>
        [JsonProperty(PropertyName = "sts")]
        public int? StatusId { get; set; }
        [JsonProperty(PropertyName = "md")]
        public DateTime ModifiedDate { get; set; }
        /// <summary>
        /// Filled from the nested "t" array; because of Ignore, a group read back from SQLite has
        /// GroupTeams and GroupSections null.
        /// </summary>
        [JsonProperty(PropertyName = "t"), Ignore]
        public List<TournamentGroupTeam> GroupTeams { get; set; }
        [JsonProperty(PropertyName = "s"), Ignore]
        public List<TournamentSection> GroupSections { get; set; }
        /// <summary>
        /// This field and the rest down to VenueId have no wire key; Json.NET binds them by their
        /// own names, and they stay null when the JSON lacks them.
        /// </summary>
        public int? AdvancingPlayers { get; set; }
        public string AdvancingQualification { get; set; }
        public int? EliminatedPlayers { get; set; }
        public string EliminatingQualification { get; set; }
        public int? GroupNumber { get; set; }
        public int? MaxPlayers { get; set; }
        public int? MinPlayers { get; set; }
        public int? QualifyingHeats { get; set; }
        public int? Round { get; set; }
        public Guid? SectionId { get; set; }
        public string SortDirection { get; set; }
        public int? SortOrder { get; set; }
        public Guid? VenueId { get; set; }
        public DateTime ReceivedDate { get; set; }
    }

    public class TournamentGroupTeam
    {
        [JsonProperty(PropertyName = "id"), PrimaryKey]
        public Guid Id { get; set; }
        /// <summary>
        /// No wire key, so a team deserialized from a group's "t" array holds Guid.Empty here until
        /// assigned; TournamentSection.TournamentGroupId behaves the same way.
        /// </summary>
        public Guid TournamentGroupId { get; set; }
        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "sn")]
        public string ShortName { get; set; }
        /// <summary>
        /// "i" is an int Number here, while TournamentGroup and TournamentSection read the same key
        /// as a short SortIndex.
        /// </summary>
        [JsonProperty(PropertyName = "i")]
        public int Number { get; set; }
        [JsonProperty(PropertyName = "md")]
        public DateTime ModifiedDate { get; set; }
        public Guid? GroupId { get; set; }
        public Guid? SectionId { get; set; }
        public Guid? TeamId { get; set; }
        public string TournamentId { get; set; }
        public DateTime? LastMatchupRequest { get; set; }
        public DateTime ReceivedDate { get; set; }
    }

    public class TournamentSection
    {
        [JsonProperty(PropertyName = "id"), PrimaryKey]
        public Guid Id { get; set; }
        public Guid TournamentGroupId { get; set; }
        [JsonProperty(PropertyName = "tid")]
        public string TournamentId { get; set; }
        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "sn")]
        public string ShortName { get; set; }
        public int? Number { get; set; }
        public Guid? ParentSectionId { get; set; }
        [JsonProperty(PropertyName = "pd")]
        public DateTime? PublishDateUTC { get; set; }
        public string PublishReferenceLongDate { get; set; }
        public string PublishReferenceShortDate { get; set; }
        public string Scope { get; set; }
        public string SectionGroupType { get; set; }
        [JsonProperty(PropertyName = "sts")]
        public string StatusId { get; set; }
        /// <summary>
        /// "t" is a plain string here but the team list in TournamentGroup, because each class
        /// binds its keys on its own. Likewise "ap" is AdminPhone, APlacement or AddressPostalCode
        /// depending on the class.
        /// </summary>
        [JsonProperty(PropertyName = "t")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "i")]
        public short SortIndex { get; set; }
        [JsonProperty(PropertyName = "pb")]
        public string SectionType { get; set; }
        /// <summary>
        /// Ignored by SQLite too, so a section loaded from its table has Placements null.
        /// </summary>
        [JsonProperty(PropertyName = "p"), Ignore]
        public List<Placement> Placements { get; set; }
        [JsonProperty(PropertyName = "md")]
        public DateTime ModifiedDate { get; set; }
        public int? Level { get; set; }
        public int? MaxTeams { get; set; }
        public int? MinTeams { get; set; }
        public int? SortOrder { get; set; }
        public string SportEvent { get; set; }
        public int? StartRank { get; set; }
        public DateTime? LastMatchupRequest { get; set; }
        public DateTime ReceivedDate { get; set; }
    }

    public class Placement
    {
        [JsonProperty(PropertyName = "id"), PrimaryKey]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "t")]
        public string Type { get; set; }
        /// <summary>
        /// A missing "sts" gives 0, and a JSON null makes Json.NET throw, since null can't become
        /// an int.
        /// </summary>
        [JsonProperty(PropertyName = "sts")]
        public int StatusId { get; set; }
        /// <summary>
        /// Two section references of different types sit side by side: this Guid without a wire key
        /// and the string SectionId from "sid". Nothing here keeps them in step.
        /// </summary>
        public Guid TournamentSectionId { get; set; }
        [JsonProperty(PropertyName = "sid")]
        public string SectionId { get; set; }
        public int? MatchupNumber { get; set; }
        public string OutcomeKind { get; set; }
        public int? Points { get; set; }
        public int? Rank { get; set; }
        public bool RatingChanged { get; set; }
        public int? RatingChangedAmount { get; set; }
        public int? RatingTypeId { get; set; }
        public string Scores { get; set; }
        public int? SeedingRank { get; set; }
        public Guid? TeamId { get; set; }
        public string TournamentId { get; set; }
        public DateTime ReceivedDate { get; set; }
    }

    public class Matchup
    {
        [JsonProperty(PropertyName = "id"), PrimaryKey]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "smid")]
        public short SectionMatchupId { get; set; }
        [JsonProperty(PropertyName = "mid")]
        public string MatchupId { get; set; }
        [JsonProperty(PropertyName = "mlbl")]
        public string MatchupLabel { get; set; }
        [JsonProperty(PropertyName = "atn")]
        public string ATeamName { get; set; }
        [JsonProperty(PropertyName = "albl")]
        public string ALabel { get; set; }
        [JsonProperty(PropertyName = "ati")]
        public Guid? ATeamId { get; set; }
        [JsonProperty(PropertyName = "asti")]
        public Guid? ASectionTeamId { get; set; }
        [JsonProperty(PropertyName = "ap")]
        public int? APlacement { get; set; }
        [JsonProperty(PropertyName = "ar")]
        public string ATeamRecord { get; set; }
        [JsonProperty(PropertyName = "btn")]
        public string BTeamName { get; set; }
        [JsonProperty(PropertyName = "blbl")]
        public string BLabel { get; set; }
        [JsonProperty(PropertyName = "bti")]
        public Guid? BTeamId { get; set; }
        [JsonProperty(PropertyName = "bsti")]
        public Guid? BSectionTeamId { get; set; }
        [JsonProperty(PropertyName = "bp")]
        public int? BPlacement { get; set; }
        [JsonProperty(PropertyName = "br")]
        public string BTeamRecord { get; set; }
        [JsonProperty(PropertyName = "wti")]
        public Guid? WinningTeamId { get; set; }
        [JsonProperty(PropertyName = "orr")]
        public string OverrideReason { get; set; }
        /// <summary>
        /// The start is held twice, as a DateTime from "sd" and as a long from "sdu". Each is bound
        /// from its own key with no conversion here, so they agree only if the source sends
        /// matching values; the end works the same way.
        /// </summary>
        [JsonProperty(PropertyName = "sd")]
        public DateTime StartDateTimeUTC { get; set; }
        [JsonProperty(PropertyName = "ed")]
        public DateTime EndDateTimeUTC { get; set; }
        [JsonProperty(PropertyName = "sdu")]
        public long StartDateUnixUTC { get; set; }
        [JsonProperty(PropertyName = "edu")]
        public long EndDateUnixUTC { get; set; }
        [JsonProperty(PropertyName = "n")]
        public string Notes { get; set; }
        [JsonProperty(PropertyName = "tmlid")]
        public Guid? TeamMatchupLocationId { get; set; }
        [JsonProperty(PropertyName = "tmln")]
        public string TeamMatchupLocationName { get; set; }
        [JsonProperty(PropertyName = "tmlsn")]
        public string TeamMatchupLocationShortName { get; set; }
        [JsonProperty(PropertyName = "tmvsn")]
        public string TeamMatchupLocationVenueShortName { get; set; }
        [JsonProperty(PropertyName = "sid")]
        public Guid? SectionId { get; set; }
        [JsonProperty(PropertyName = "gid")]
        public Guid? GroupId { get; set; }
        [JsonProperty(PropertyName = "lqpid")]
        public string LastQuarterPeriodId { get; set; }
        [JsonProperty(PropertyName = "lqp")]
        public string LastQuarterPeriodName { get; set; }
        [JsonProperty(PropertyName = "litb")]
        public string LastInningTopBottom { get; set; }
        /// <summary>
        /// Nullable shorts, so a score absent from the document stays null, apart from a real score
        /// of 0.
        /// </summary>
        [JsonProperty(PropertyName = "latp")]
        public short? LastATeamPoints { get; set; }
        [JsonProperty(PropertyName = "lbtp")]
        public short? LastBTeamPoints { get; set; }
        [JsonProperty(PropertyName = "smsg")]
        public string SystemMessage { get; set; }
        [JsonProperty(PropertyName = "tid")]
        public string TournamentId { get; set; }
        [JsonProperty(PropertyName = "md")]
        public DateTime ModifiedDate { get; set; }
        /// <summary>
        /// No wire keys, since "sd" and "ed" feed StartDateTimeUTC and EndDateTimeUTC. These stay
        /// null unless the JSON has keys named StartDate or EndDate or the code sets them.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? GameIndex { get; set; }
        public bool HasBeenScored { get; set; }
        public bool IsEnded { get; set; }
        public int? MatchupNumber { get; set; }
        public Guid? VenueId { get; set; }
        public DateTime ReceivedDate { get; set; }
    }

    public class TournamentVenue
    {
        [JsonProperty(PropertyName = "id"), PrimaryKey]
        public Guid Id { get; set; }
        /// <summary>
        /// Groups and sections read "tid", but the venue's TournamentId has no wire key and stays
        /// null after deserialization until assigned.
        /// </summary>
        public string TournamentId { get; set; }
        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "sn")]
        public string ShortName { get; set; }
        [JsonProperty(PropertyName = "al")]
        public string AddressLocality { get; set; }
        [JsonProperty(PropertyName = "ar")]
        public string AddressRegion { get; set; }
        [JsonProperty(PropertyName = "sa")]
        public string StreetAddress { get; set; }
        [JsonProperty(PropertyName = "ap")]
        public string AddressPostalCode { get; set; }
        [JsonProperty(PropertyName = "ac")]
        public string AddressCountryISO2 { get; set; }
        [JsonProperty(PropertyName = "lat")]
        public string AddressLatitude { get; set; }
        [JsonProperty(PropertyName = "lng")]
        public string AddressLongitude { get; set; }
        [JsonProperty(PropertyName = "vt")]
        public string VenueType { get; set; }
        [JsonProperty(PropertyName = "vn")]
        public string VenueNotes { get; set; }
        [JsonProperty(PropertyName = "hc")]
        public bool? HasConcessions { get; set; }
        [JsonProperty(PropertyName = "md")]
        public DateTime ModifiedDate { get; set; }
        public string Address1 { get; set; }
        /// <summary>
        /// Entrances and Obstacles lack JsonProperty, so Json.NET fills them from keys with their
        /// own names, while Ignore keeps them out of the venue table.
        /// </summary>
        [Ignore]
        public List<Entrance> Entrances { get; set; }
        [Ignore]
        public List<Obstacle> Obstacles { get; set; }
        public DateTime ReceivedDate { get; set; }

        /// <summary>
        /// Holds only a key and the owning venue's Guid; Obstacle has the same shape.
        /// </summary>
        public class Entrance
        {
            [PrimaryKey]
            public Guid Id { get; set; }
            public Guid TournamentVenueId { get; set; }
        }

        public class Obstacle
        {
            [PrimaryKey]
            public Guid Id { get; set; }
            public Guid TournamentVenueId { get; set; }
        }
    }

    public class TournamentDocument
    {
        [JsonProperty(PropertyName = "id"), PrimaryKey]
        public Guid Id { get; set; }
        public string TournamentId { get; set; }
        [JsonProperty(PropertyName = "sf")]
        public string SubFolder { get; set; }
        [JsonProperty(PropertyName = "fn")]
        public string FileName { get; set; }
        [JsonProperty(PropertyName = "fe")]
        public string FileExt { get; set; }
        [JsonProperty(PropertyName = "fs")]
        public int FileSize { get; set; }
        [JsonProperty(PropertyName = "so")]
        public int SortOrder { get; set; }
        [JsonProperty(PropertyName = "md")]
        public DateTime ModifiedDate { get; set; }
        public DateTime ReceivedDate { get; set; }

        [JsonIgnore]
        public string FullFileName
        {
            // FileExt is appended with no separator, so it must bring its own dot: "rules" and
            // ".pdf" give "rules.pdf". A null part formats as empty text.
            get { return string.Format("{0}{1}", this.FileName, this.FileExt); }
        }
    }
}

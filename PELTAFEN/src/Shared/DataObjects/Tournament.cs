/*
 * Defines the tournament, venue, group and section records exchanged as JSON and, for some of
 * them, stored in SQLite tables. Short JSON keys map onto readable property names, and the "Full"
 * subclasses add detail fields to a lighter base record. Tournament keeps its dates as raw strings
 * and parses them on read. TournamentVenueLocations stores its location list in SQLite as a JSON
 * string.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;

namespace PELTAFEN.Shared.DataObjects
{
    [Table("TRN")]
    public class Tournament
    {
        /// <summary>
        /// The Guid key is stored in the "_id" column and serialized under the "id" key.
        /// </summary>
        [JsonProperty(PropertyName = "id"), PrimaryKey, Unique, Column("_id")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }

        /// <summary>
        /// The raw date text is private, but its JsonProperty attribute still makes Newtonsoft read
        /// and write it under the "sd" key.
        /// </summary>
        [JsonProperty(PropertyName = "sd")]
        private string startDate { get; set; }

        [JsonProperty(PropertyName = "et")]
        public string EventType { get; set; }

        /// <summary>
        /// Parses the raw text in the current culture on every read. If the text is null or
        /// unparseable, TryParse leaves d at default(DateTime), which is DateTime.MinValue. This
        /// property is read-only, so dates can only be set through the raw field.
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                DateTime d = new DateTime();
                DateTime.TryParse(startDate, out d);
                return d;
            }
        }

        [JsonProperty(PropertyName = "ed")]
        private string endDate { get; set; }

        public DateTime EndDate
        {
            get
            {
                DateTime d = new DateTime();
                DateTime.TryParse(endDate, out d);
                return d;
            }
        }

        [JsonProperty(PropertyName = "sn")]
        public string SportName { get; set; }

        [JsonProperty(PropertyName = "si")]
        public int SportId { get; set; }

        [JsonProperty(PropertyName = "di")]
        public string Distance { get; set; }

        /// <summary>
        /// Marked Ignore for SQLite, so the venue is not stored in the TRN row and only travels in
        /// JSON.
        /// </summary>
        [JsonProperty(PropertyName = "pv")]
        [Ignore]
        public TournamentVenue PrimaryVenue { get; set; }

        /// <summary>
        /// The backing strings are always null when this runs, so both get the text of
        /// DateTime.MinValue in the current culture. A deserializer that calls this constructor
        /// then overwrites them with any "sd"/"ed" values it receives.
        /// </summary>
        public Tournament()
        {
            if (String.IsNullOrEmpty(startDate))
                startDate = new DateTime().ToString();
            if (String.IsNullOrEmpty(endDate))
                endDate = new DateTime().ToString();
        }

        /// <summary>
        /// Builds the base record from a full one by copying the raw date strings rather than the
        /// parsed values. The description, admin contact and alert fields are dropped. This
        /// constructor skips the MinValue default, so null dates stay null, but the getters still
        /// return MinValue for them. A null argument throws NullReferenceException.
        /// </summary>
        public Tournament(TournamentFull full)
        {
            this.Id = full.Id;
            this.startDate = full.startDate;
            this.endDate = full.endDate;
            this.Name = full.Name;
            this.EventType = full.EventType;
            this.SportId = full.SportId;
            this.SportName = full.SportName;
            this.Distance = full.Distance;
            this.PrimaryVenue = full.PrimaryVenue;
        }
    }

    /// <summary>
    /// Carries no Table attribute, so its extra admin and alert fields exist only in JSON.
    /// </summary>
    public class TournamentFull : Tournament
    {
        [JsonProperty(PropertyName = "d")]
        public string ShortDescription { get; set; }

        [JsonProperty(PropertyName = "an")]
        public string AdminPerson { get; set; }

        [JsonProperty(PropertyName = "ap")]
        public string AdminPhone { get; set; }

        [JsonProperty(PropertyName = "ae")]
        public string AdminEmail { get; set; }

        [JsonProperty(PropertyName = "aa")]
        public List<TournamentAlert> AdminAlerts { get; set; }

        [JsonProperty(PropertyName = "saa")]
        public bool IsAdminAlert { get; set; }

        [JsonProperty(PropertyName = "ssa")]
        public bool IsAlertScoring { get; set; }

        [JsonProperty(PropertyName = "sss")]
        public bool IsAlertSilent { get; set; }
    }

    [Table("VNUL")]
    public class TournamentVenueLocations
    {
        [JsonProperty(PropertyName = "id"), PrimaryKey, Unique, Column("_id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "sn")]
        public string ShortName { get; set; }

        [JsonProperty(PropertyName = "al")]
        public string AddressLocality { get; set; }

        [JsonProperty(PropertyName = "ar")]
        public string AddressRegion { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so Newtonsoft uses the property name as the key.
        /// </summary>
        public Guid TournamentId { get; set; }

        public DateTime ReceivedDate { get; set; }

        /// <summary>
        /// This JSON text form of Locations is the form SQLite can hold, while Locations itself is
        /// ignored by SQLite. If Locations is null, the getter yields "null", and setting "null"
        /// back gives a null list.
        /// </summary>
        [JsonIgnore]
        public string LocationsString
        {
            get { return Newtonsoft.Json.JsonConvert.SerializeObject(this.Locations); }
            set { this.Locations = Newtonsoft.Json.JsonConvert.DeserializeObject<List<KeyValuePair<Guid, string>>>(value); }
        }

        [SQLite.Ignore]
        [JsonProperty(PropertyName = "l")]
        public List<KeyValuePair<Guid, string>> Locations { get; set; }

        /// <summary>
        /// Aliases Id. It is JsonIgnore so the value is not written to JSON a second time.
        /// </summary>
        [JsonIgnore]
        public string VenueId { get { return Id; } set { Id = value; } }
        /// <summary>
        /// These have no JsonProperty attributes, so they serialize under their own names.
        /// </summary>
        public int GameIndex { get; set; }
        public string Abbreviation { get; set; }
        public string Color { get; set; }
        public string Type { get; set; }

    }

    /// <summary>
    /// Uses the same short keys as TournamentVenueLocations, but its key here is a Guid, not a
    /// string.
    /// </summary>
    [Table("VNU")]
    public class TournamentVenue
    {
        [JsonProperty(PropertyName = "id"), PrimaryKey, Unique, Column("_id")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "sn")]
        public string ShortName { get; set; }

        [JsonProperty(PropertyName = "al")]
        public string AddressLocality { get; set; }

        [JsonProperty(PropertyName = "ar")]
        public string AddressRegion { get; set; }

    }

    public class TournamentVenueFull : TournamentVenue
    {
        [JsonProperty(PropertyName = "sa")]
        public string StreetAddress { get; set; }

        [JsonProperty(PropertyName = "ap")]
        public string AddressPostalCode { get; set; }

        [JsonProperty(PropertyName = "ac")]
        public string AddressCountryISO2 { get; set; }

        /// <summary>
        /// Coordinates are kept as strings, so nothing checks that they are numeric.
        /// </summary>
        [JsonProperty(PropertyName = "lat")]
        public string AddressLatitude { get; set; }

        [JsonProperty(PropertyName = "lng")]
        public string AddressLongitude { get; set; }

        [JsonProperty(PropertyName = "vt")]
        public string VenueType { get; set; }

        [JsonProperty(PropertyName = "vn")]
        public string VenueNotes { get; set; }

        /// <summary>
        /// Nullable, so an absent "hc" key stays null rather than becoming false.
        /// </summary>
        [JsonProperty(PropertyName = "hc")]
        public bool? HasConcessions { get; set; }


    }

    public class TournamentGroup
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "i")]
        public short SortIndex { get; set; }

        /// <summary>
        /// Null when the "pd" key is absent.
        /// </summary>
        [JsonProperty(PropertyName = "pd")]
        public DateTime? PublishDateUTC { get; set; }

        [JsonProperty(PropertyName = "sts")]
        public int? StatusId { get; set; }

        [JsonProperty(PropertyName = "t")]
        public List<TournamentGroupTeam> GroupTeams { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so it travels under its own name.
        /// </summary>
        public Guid TournamentId { get; set; }

    }

    public class TournamentGroupTeam
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "sn")]
        public string ShortName { get; set; }

        /// <summary>
        /// This is serialized under the short key "i", the same key that groups and sections use
        /// for SortIndex.
        /// </summary>
        [JsonProperty(PropertyName = "i")]
        public int Number { get; set; }


    }

    public class TournamentSection
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "i")]
        public short SortIndex { get; set; }

        /// <summary>
        /// The section type is read from and written to the "pb" key.
        /// </summary>
        [JsonProperty(PropertyName = "pb")]
        public string SectionType { get; set; }

        [JsonProperty(PropertyName = "p")]
        public List<Placement> Placements { get; set; }
    }
}

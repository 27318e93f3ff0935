using SQLite;
using System;
using System.Linq;
using Newtonsoft.Json;

namespace PELTAFEN.Shared.DataObjects
{
    /// <summary>
    /// The element persisted in the database for each Mobile Device which downloads a tournament.
    /// Displayed in the settings pane of the businesscard to indicate we have downloaded this one.
    /// Also holds a reference if we haven't allowed notification.
    /// </summary>
    [Table("MDT")]
    public class MobileDeviceTournament
    {
        /// <summary>
        /// New records start opted in to silent notifications only; the admin and favorite flags
        /// stay false. Newtonsoft calls this constructor before filling members, so JSON without
        /// "ss" keeps the value true.
        /// </summary>
        public MobileDeviceTournament()
            : base()
        {
            AllowSilentPN = true;
        }

        /// <summary>
        /// The unique id of the tournament.
        /// </summary>
        /// 
        [JsonProperty(PropertyName = "tid")]
        [PrimaryKey, Unique, Column("_id")]
        public Guid TournamentId { get; set; }

        /// <summary>
        /// Indicates if they are receiving administrative PN for this tournament.
        /// </summary>
        [JsonProperty(PropertyName = "aa")]
        public bool AllowAdminPN { get; set; }

        /// <summary>
        /// Indicates if they are receiving favorite PN for this tournament.
        /// </summary>
        [JsonProperty(PropertyName = "as")]
        public bool AllowFavPN { get; set; }

        /// <summary>
        /// Indicates if they are receiving silent PN for this tournament.
        /// </summary>
        [JsonProperty(PropertyName = "ss")]
        public bool AllowSilentPN { get; set; }

        [JsonProperty(PropertyName = "md")]
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// Alias of TournamentId, so setting it changes the primary key. JsonIgnore keeps the key
        /// from appearing twice in JSON, as "tid" and as "Id".
        /// </summary>
        [JsonIgnore]
        public Guid Id { get { return TournamentId; } set { TournamentId = value; } }
        /// <summary>
        /// The members from here on have no JsonProperty, so JSON carries them under their member
        /// names.
        /// </summary>
        public string DeviceId { get; set; }
        public string Name { get; set; }
        public string ProtectionStatus { get; set; }
        public string ShortDescription { get; set; }
        /// <summary>
        /// Held as a DateTime, unlike Tournament, whose dates are strings parsed on read.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime ReceivedDate { get; set; }
    }

    /// <summary>
    /// An alert which can be persisted and stuck to the top of the tournament for registration, or other informational messaging.
    /// </summary>
    public class TournamentAlert
    {
        /// <summary>
        /// The unique id of the message which will be contained in the tournament_message.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        /// <summary>
        /// The actual message body of the alert.  This could contain html.
        /// </summary>
        [JsonProperty(PropertyName = "m")]
        public string AlertMessage { get; set; }
        /// <summary>
        /// The tournament this message is associated with.
        /// </summary>
        [JsonProperty(PropertyName = "tid")]
        public Guid TournamentId { get; set; }
        /// <summary>
        /// The time this message was created.
        /// </summary>
        [JsonProperty(PropertyName = "cd")]
        public DateTime CreateDateUTC { get; set; }
        /// <summary>
        /// The message will expire after this date/time in UTC.
        /// </summary>
        [JsonProperty(PropertyName = "ed")]
        public DateTime ExpireDateUTC { get; set; }
        /// <summary>
        /// The level of importance that this alert has to the tournament.  Currently displaying 1 = warning and 0 = information.
        /// </summary>
        [JsonProperty(PropertyName = "im")]
        public Int32 AlertImportance { get; set; }
    }

    /// <summary>
    /// The element persisted in the database for each Mobile Device which downloads a tournament document.
    /// Indicates what has been downloaded already.
    /// </summary>
    [Table("MTD")]
    public class MobileTournamentDocument
    {
        
        /// <summary>
        /// The unique id of the document row.
        /// </summary>
        /// 
        [PrimaryKey, Unique, Column("_id")]
        public Guid DocumentId { get; set; }

        /// <summary>
        /// The unique id of the tournament row.
        /// </summary>
        /// 
        public Guid TournamentId { get; set; }

        /// <summary>
        /// The filename of the download.
        /// </summary>
        /// 
        public string FileName { get; set; }

        /// <summary>
        /// The file extension of the document.
        /// </summary>
        /// 
        public string FileExt { get; set; }

        /// <summary>
        /// The download date.
        /// </summary>
        /// 
        public DateTime DownloadDate { get; set; }

        /// <summary>
        /// Counterparts of TournamentDocument's SubFolder, FileSize and SortOrder. No member of
        /// this class has a JsonProperty, so its JSON uses member names.
        /// </summary>
        public string SubFolder { get; set; }
        public int FileSize { get; set; }
        public int SortOrder { get; set; }
        public DateTime ModifiedDate { get; set; }
        public DateTime ReceivedDate { get; set; }

    }

    /// <summary>
    /// Document in a Tournament.
    /// </summary>
    public class TournamentDocument
    {
        /// <summary>
        /// The unique id of the tournament document.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        /// <summary>
        /// Sub folder of the Current Files repository.
        /// </summary>
        [JsonProperty(PropertyName = "sf")]
        public string SubFolder { get; set; }
        /// <summary>
        /// The document file name.
        /// </summary>
        [JsonProperty(PropertyName = "fn")]
        public string FileName { get; set; }
        /// <summary>
        /// The document file extension.
        /// </summary>
        [JsonProperty(PropertyName = "fe")]
        public string FileExt { get; set; }
        /// <summary>
        /// The document file size.
        /// </summary>
        [JsonProperty(PropertyName = "fs")]
        public int FileSize { get; set; }

        /// <summary>
        /// The two parts are joined with no separator, so FileExt must carry its dot: "rules" and
        /// ".pdf" give "rules.pdf". A null part formats as empty. This property has no JsonIgnore,
        /// so Newtonsoft also writes it, under its member name.
        /// </summary>
        public string FullFileName
        {
            get
            {
                return string.Format("{0}{1}", this.FileName, this.FileExt);
            }
        }

        /// <summary>
        /// FileSize is taken as bytes. Up to 600 KB the label is in KB; above that it is in MB. It
        /// shows one or two decimals in the current culture's format. 512000 gives "500.0 KB".
        /// 614400, exactly 600 KB, gives "600.0 KB". 614401 gives "0.59 MB", and 1048576 gives "1.0
        /// MB".
        /// </summary>
        public string FileSizeLabel
        {
            get
            {
                // The d suffix forces floating division. With integer 1024, 1500 bytes would
                // truncate to 1 KB instead of giving "1.46 KB".
                double kb = FileSize / 1024d;
                if (kb > 600)
                {
                    double mb = kb / 1024;
                    return string.Format("{0:0.0#} MB", mb);
                }
                return string.Format("{0:0.0#} KB", kb);
            }
        }

        /// <summary>
        /// The sort order displayed in the document view, do not sort by name, as they often include a letter arbitrary prefix.
        /// </summary>
        [JsonProperty(PropertyName = "so")]
        public int SortOrder { get; set; }
    }
    #region Score keeper

    /// <summary>
    /// A score keeper access extension class extending the ScoreKeeperAccess.
    /// The properties are sent in a request to retrieve date in the javascript that may not be
    /// needed in the real implementation.
    /// </summary>
    [Table("SAK")]
    public class ScoringAccess
    {
        #region Contact properties

        /// <summary>
        /// The unique id of the score keeper access record.
        /// </summary>
        [PrimaryKey, Unique, Column("_id")]
        [JsonProperty(PropertyName = "id")]
        public Guid ScoringAccessId { get; set; }

        /// <summary>
        /// The score keeper code to login via device.
        /// </summary>
        [JsonProperty(PropertyName = "c")]
        public string Code { get; set; }

        /// <summary>
        /// The score keeper pin password to login via device.
        /// </summary>
        [JsonProperty(PropertyName = "p")]
        public string KeyPin { get; set; }

        /// <summary>
        /// The flag detemining if this score keeper can alter scoring.
        /// </summary>
        [JsonProperty(PropertyName = "bs")]
        public bool IsScores { get; set; }

        /// <summary>
        /// The flag detemining if this score keeper can alter locations.
        /// </summary>
        [JsonProperty(PropertyName = "bl")]
        public bool IsLocations { get; set; }

        /// <summary>
        /// The flag detemining if this score keeper can alter placement overrides.
        /// </summary>
        [JsonProperty(PropertyName = "bp")]
        public bool IsPlacementOverride { get; set; }

        /// <summary>
        /// The tournament which the score keeper will be allowed to score/locate.
        /// This is actually stores instead of the code which is not unique, but the
        /// combination of code, kepin and tournament id might be considered the key.
        /// This also makes the javascript deletes easier.  The score keeper access
        /// will be deleted from the central database and the rows in the team matchup
        /// and matchup tables and placement and section tables will be reprocessed and
        /// inserted.
        /// </summary>
        [JsonProperty(PropertyName = "tid")]
        public Guid TournamentId { get; set; }

        /// <summary>
        /// The create date of the score keeper access.
        /// </summary>
        [JsonProperty(PropertyName = "cd")]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// The expire date of the score keeper access.  Utilitizing this like a PIN 
        /// that could have been auto generated and not in the database.
        /// This should be evaluated.
        /// </summary>
        [JsonProperty(PropertyName = "ed")]
        public DateTime ExpireDate { get; set; }

        /// <summary>
        /// The comma separated list for this scorekeeper.
        /// </summary>
        [JsonProperty(PropertyName = "g")]
        public string GroupIds { get; set; }

        /// <summary>
        /// The comma separated list of section ids for this scorekeeper.
        /// </summary>
        [JsonProperty(PropertyName = "s")]
        public string SectionIds { get; set; }

        #endregion
    }    
    
    /// <summary>
    /// A score keeper access extension class extending the ScoreKeeperAccess.
    /// The properties are sent in a request to retrieve date in the javascript that may not be
    /// needed in the real implementation.
    /// </summary>
    [Table("SKA")]
    public class ScoreKeeperAccess
    {
        #region Contact properties

        /// <summary>
        /// The unique id of the score keeper access record.
        /// </summary>
        /// 
        [PrimaryKey, Unique, Column("_id")]
        [JsonProperty(PropertyName = "id")]
        public Guid ScoringAccessId { get; set; }

        /// <summary>
        /// The score keeper code to login via device.
        /// </summary>
        [JsonProperty(PropertyName = "c")]
        public string Code { get; set; }

        /// <summary>
        /// The score keeper pin password to login via device.
        /// </summary>
        [JsonProperty(PropertyName = "p")]
        public string KeyPin { get; set; }

        /// <summary>
        /// The flag detemining if this score keeper can alter scoring.
        /// </summary>
        [JsonProperty(PropertyName = "bs")]
        public bool IsScores { get; set; }

        /// <summary>
        /// The flag detemining if this score keeper can alter locations.
        /// </summary>
        [JsonProperty(PropertyName = "bl")]
        public bool IsLocations { get; set; }

        /// <summary>
        /// The flag detemining if this score keeper can alter placement overrides.
        /// </summary>
        [JsonProperty(PropertyName = "bp")]
        public bool IsPlacementOverride { get; set; }

        /// <summary>
        /// The tournament which the score keeper will be allowed to score/locate.
        /// This is actually stores instead of the code which is not unique, but the
        /// combination of code, kepin and tournament id might be considered the key.
        /// This also makes the javascript deletes easier.  The score keeper access
        /// will be deleted from the central database and the rows in the team matchup
        /// and matchup tables and placement and section tables will be reprocessed and
        /// inserted.
        /// </summary>
        [JsonProperty(PropertyName = "tid")]
        public Guid TournamentId { get; set; }

        /// <summary>
        /// The create date of the score keeper access.
        /// </summary>
        [JsonProperty(PropertyName = "cd")]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// The expire date of the score keeper access.  Utilitizing this like a PIN 
        /// that could have been auto generated and not in the database.
        /// This should be evaluated.
        /// </summary>
        [JsonProperty(PropertyName = "ed")]
        public DateTime ExpireDate { get; set; }

        /// <summary>
        /// The comma separated list for this scorekeeper.
        /// </summary>
        [JsonProperty(PropertyName = "g")]
        public string GroupIds { get; set; }

        /// <summary>
        /// The comma separated list of section ids for this scorekeeper.
        /// </summary>
        [JsonProperty(PropertyName = "s")]
        public string SectionIds { get; set; }

        /// <summary>
        /// The POCO object to store tournament name.
        /// </summary>
        [JsonProperty(PropertyName = "t")]
        [Ignore]
        public Tournament Tournament { get; set; }

        /// <summary>
        /// Id is a value of its own, separate from ScoringAccessId, which holds the key column and
        /// the "id" JSON key. These device members have no JsonProperty, so JSON writes them under
        /// their member names. On read, Newtonsoft tries an exact name match before a
        /// case-insensitive one, so "id" goes to ScoringAccessId, not Id.
        /// </summary>
        public Guid Id { get; set; }
        public string DeviceId { get; set; }
        public string AccessCode { get; set; }
        public int AccessCount { get; set; }
        /// <summary>
        /// Nullable, so a record with no access time stays distinct from DateTime.MinValue.
        /// </summary>
        public DateTime? LastAccess { get; set; }
        
        #endregion
    }
    #endregion
}

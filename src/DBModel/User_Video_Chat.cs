/*
 * Entity Framework mapping of the User_Video_Chat table, one row per video chat session. The
 * archiving service picks rows where isDownloaded and isExpired are both false, then marks each
 * one downloaded or expired.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace DBModel
{
    [Table("User_Video_Chat")]
    public class User_Video_Chat
    {

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal ID { get; set; }

        public decimal UserID { get; set; }

        public decimal BOUserID { get; set; }

        /// <summary>
        /// Matched against each OpenTok archive's SessionId to find the recording.
        /// </summary>
        public string SessionID { get; set; }

        public string Token { get; set; }

        public string Status { get; set; }

        public string DateTreated { get; set; }

        /// <summary>
        /// Parsed by the archiving service with the exact format yyMMddHHmmss.
        /// </summary>
        public string DateCreated { get; set; }

        public bool isNotificationPopUp { get; set; }

        public string VideoChatFlag { get; set; }
        public bool isDownloaded { get; set; }
        public bool isArchiving { get; set; }

        /// <summary>
        /// Nullable: a null fails the service's isExpired == false filter, so that row is never
        /// picked.
        /// </summary>
        public bool? isExpired { get; set; }
    }
}

/*
 * Entity Framework mapping of the lowercase user_master table, one row per user with name,
 * contact, device, counter, QR and preference columns. Flags use three storage types: byte,
 * nullable bool and plain string. The archiving service reads this table only to build a display
 * name, looking up the row whose UserID equals a video chat's UserID.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace DBModel
{
    [Table("user_master")]
    public class User_Master
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal ID { get; set; }

        /// <summary>
        /// Compared with the decimal User_Video_Chat.UserID; the int is widened for that
        /// comparison.
        /// </summary>
        public int UserID { get; set; }

        public int ParentID { get; set; }

        public string MBuserID { get; set; }

        public string RimNo { get; set; }

        public string IBusername { get; set; }

        public string MBusername { get; set; }

        /// <summary>
        /// A byte flag, so it holds 0 to 255 and can never be null.
        /// </summary>
        public byte isMBuser { get; set; }

        public string Fname { get; set; }

        public string Mname { get; set; }

        public string Lname { get; set; }

        public string Title { get; set; }

        public string MobileNo { get; set; }

        public string Email { get; set; }

        public string DeviceID { get; set; }

        public string Token { get; set; }

        public string Model { get; set; }

        public string LocalModel { get; set; }

        public string SysName { get; set; }

        public string SysVersion { get; set; }

        public string Status { get; set; }

        public string PIN { get; set; }

        /// <summary>
        /// The Wrong counters are bytes, limited to 0 to 255.
        /// </summary>
        public byte WrongPin { get; set; }

        public string ActivationCode { get; set; }

        public string DateAC { get; set; }

        public byte WrongAC { get; set; }

        public string UnlockCode { get; set; }

        public string DateUC { get; set; }

        public byte WrongUC { get; set; }

        public byte WrongHeader { get; set; }

        public string Serial { get; set; }

        public string QRstamp { get; set; }

        public string QRkey { get; set; }

        public string QRdata { get; set; }

        /// <summary>
        /// MaxQRusage and QRusage are shorts, limited to -32768 to 32767.
        /// </summary>
        public short MaxQRusage { get; set; }

        public short QRusage { get; set; }

        public short MaxSubAcc { get; set; }

        public string DateEnrollment { get; set; }

        public string DateLastLogin { get; set; }

        public byte isLatinText { get; set; }

        /// <summary>
        /// Nullable, so a row can leave this unset, unlike the byte flags.
        /// </summary>
        public bool? IsExpress { get; set; }

        public string Branch { get; set; }

        public string BusinessOwner { get; set; }

        public bool? MerchantOffer { get; set; }

        public bool? AllowFingerPrint { get; set; }

        public byte PatternSettings { get; set; }

        /// <summary>
        /// Raw picture bytes, loaded with every other scalar column whenever a whole row is read,
        /// including the archiving service's name lookup.
        /// </summary>
        public byte[] Picture { get; set; }

        public string VideoChatFlag { get; set; }
         
    }
}

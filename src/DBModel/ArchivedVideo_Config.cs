/*
 * Entity Framework mapping of the ArchivedVideo_Config table; the archiving service reads only its
 * first row for the download folder, the URL prefix and the tick delay.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace DBModel
{
    [Table("ArchivedVideo_Config")]
    public class ArchivedVideo_Config
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal ID { get; set; }

        public string Datecreated { get; set; }
        public string ArchivedVideoPath { get; set; }
        public string ArchivedVideoFile { get; set; }
        public int srv_minutesToNotifyMaintenance { get; set; }
        /// <summary>
        /// Milliseconds between service ticks; a value of 0 makes the service treat the
        /// configuration as missing.
        /// </summary>
        public int srv_MsTimeDelay { get; set; }
        public bool srv_autoSwitch { get; set; }
    }
}

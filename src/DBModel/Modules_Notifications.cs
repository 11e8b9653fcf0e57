/*
 * Entity Framework mapping of the Modules_Notifications table: each row holds a module name,
 * subject, body, priority and text date, plus pop-up and read flags.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace DBModel
{
    [Table("Modules_Notifications")]
    public class Modules_Notifications
    {
        /// <summary>
        /// An int key, unlike the decimal keys of the other table classes.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }

        public string module_name { get; set; }

        public string subject { get; set; }

        public string body { get; set; }

        public int priority { get; set; }

        public string date { get; set; }

        public bool isNotificationPopUp { get; set; }

        public bool isRead { get; set; }
    }
}

/*
 * Entity Framework mapping of the User_ArchivedVideo table; the archiving service adds a row per
 * downloaded archive, with every archive field copied as a string.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace DBModel
{
    [Table("User_ArchivedVideo")]
    public class User_ArchivedVideo
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal Id { get; set; }

        public string ArchiveId { get; set; }


        /// <summary>
        /// Filled with the user's first name, last name and chat flag, joined by spaces.
        /// </summary>
        public string Name { get; set; }

        public string SessionId { get; set; }

        public string Status { get; set; }

        public string CreatedAt { get; set; }
        public string Duration { get; set; }
        public string PartnerId { get; set; }
        public string Reason { get; set; }
        public string Size { get; set; }
        /// <summary>
        /// The ArchivedVideoPath prefix followed directly by the saved file's name.
        /// </summary>
        public string Url { get; set; }
        
    }
}

/*
 * Entity Framework mapping of the ArchivedVideo_SrvDetails table: each row holds a name, a status,
 * two dates stored as strings and an int for srv_TreatedBy.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace DBModel
{
    [Table("ArchivedVideo_SrvDetails")]

    public class ArchivedVideo_SrvDetails
    {

        /// <summary>
        /// Identity column filled by the database, so new rows leave it unset.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal id { get; set; }

        public string srv_name { get; set; }

        public string srv_status { get; set; }

        public string srv_dateCreated { get; set; }

        public string srv_dateProcessed { get; set; }

        public int srv_TreatedBy { get; set; }

    }
}

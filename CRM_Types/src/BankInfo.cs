/*
 * Persists a bank in the public Banks table, with address fields inherited; the filial and
 * division fields and the description properties exist in memory only.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CRM_Types
{
    [Table("Banks", Schema = "public")]
    public class BankInfo : T_Address
    {
        [Key]
        [Column("Id")]
        public int Id { get; set; }
        public string Name { get; set; }
        public string BankID { get; set; } //краткий идентификатор  
        [NotMapped] public string FilialName { get; set; }
        [NotMapped] public string BankFilialID { get; set; } //краткий идентификатор   
        [NotMapped] public string DivisionName { get; set; }
        [NotMapped] public string BankDivisionID { get; set; } //краткий идентификатор
        public int IntermediaryBankId { get; set; }

        /// <summary>
        /// Joins code and name, so BankID "X1" and Name "Alpha" give "X1 - Alpha"; a null part
        /// concatenates as empty, giving " - Alpha".
        /// </summary>
        [NotMapped] public string BankDescription { get { return BankID + " - " + Name; } }
        [NotMapped] public string BankFilialDescription { get { return BankFilialID + " - " + FilialName; } }
        [NotMapped] public string BankDivisionDescription { get { return BankDivisionID + " - " + DivisionName; } }
    }
}

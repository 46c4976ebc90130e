/*
 * One trading account under a prop firm login: ParentPropFirmId is the foreign key and
 * ParentPropFirm is its navigation property.
 */
namespace SierraStep.Models
{
    public class PropAccount
    {
        public int Id { get; set; }
        public int TradingAccountID { get; set; }
        public string TradingAccountName { get; set; }
        public int ParentPropFirmId { get; set; }
        public PropFirm ParentPropFirm { get; set; }
    }
}

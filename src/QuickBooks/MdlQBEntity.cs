/*
 * A plain data holder for one QuickBooks list record, with no logic of its own. QBCustomers fills
 * it from a party in ToQBCustomer before a send and from CustomerRet nodes in SearchCustomer.
 * Length limits are applied only when a request is built, so values held here may be longer than
 * QuickBooks accepts.
 */
namespace QBNeedles.QuickBooks
{
    /// <summary>
    /// A QuickBooks record (customer, vendor, check, deposit, account) as read or to be sent.
    /// </summary>
    public class MdlQBEntity
    {
        public string EntityType { get; set; }
        public string ListID { get; set; }
        /// <summary>
        /// QBCustomers.QBAddUpdateCustomer does not read this value; it fetches the current
        /// EditSequence itself before a modify.
        /// </summary>
        public string EditSequence { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        /// <summary>
        /// When set, QBAddUpdateCustomer sends the record as a job under this parent and leaves out
        /// every company, person, address and contact field.
        /// </summary>
        public string ParentFullName { get; set; }
        public bool IsActive { get; set; }
        public bool IsPerson { get; set; }
        public string CompanyName { get; set; }
        public string Prefix { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// For customers this holds the party name, and the street lines go into Addr2 and Addr3.
        /// </summary>
        public string Addr1 { get; set; }
        public string Addr2 { get; set; }
        public string Addr3 { get; set; }
        public string Addr4 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string Phone { get; set; }
        public string AltPhone { get; set; }
        public string Fax { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string NameOnCheck { get; set; }
        public string FIN { get; set; }
    }
}

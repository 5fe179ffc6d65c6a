/*
 * Holds the parts of a premise's address as strings; Ovojnica's XmlSerializer writes each one that
 * is set as an element and skips null ones.
 */
namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// The address of a premise.
    /// </summary>
    public class Address
    {
        public string Street { get; set; }
        public string HouseNumber { get; set; }
        public string HouseNumberAdditional { get; set; }
        public string Community { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
    }
}

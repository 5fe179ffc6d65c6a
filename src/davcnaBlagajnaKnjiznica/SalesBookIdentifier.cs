namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// The number of a sales-book invoice: invoice, set and serial number.
    /// </summary>
    public class SalesBookIdentifier
    {
        public int InvoiceNumber { get; set; }
        public string SetNumber { get; set; }
        public string SerialNumber { get; set; }
    }
}

namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// The number of an invoice: premise, device and sequence number.
    /// </summary>
    public class InvoiceIdentifier
    {
        public string BusinessPremiseID { get; set; }
        public string ElectronicDeviceID { get; set; }
        public int InvoiceNumber { get; set; }
    }
}

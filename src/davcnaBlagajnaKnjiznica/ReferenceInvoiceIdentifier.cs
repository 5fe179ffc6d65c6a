namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// The number of the earlier invoice.
    /// </summary>
    public class ReferenceInvoiceIdentifier
    {
        public string BusinessPremiseID { get; set; }
        public string ElectronicDeviceID { get; set; }
        public int InvoiceNumber { get; set; }
    }
}

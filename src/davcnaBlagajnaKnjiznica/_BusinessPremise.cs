namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// A business premise with its identifier, validity and software supplier.
    /// </summary>
    public class _BusinessPremise
    {
        public string TaxNumber { get; set; }
        public string BusinessPremiseID { get; set; }
        public BPIdentifier BPIdentifier { get; set; }
        public string ValidityDate { get; set; }
        public string ClosingTag { get; set; }
        public SoftwareSupplier SoftwareSupplier { get; set; }
        public string SpecialNotes { get; set; }
    }
}

namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// An invoice from the sales book (VKR), issued by hand.
    /// </summary>
    public class _SalesBookInvoice
    {
        public string TaxNumber { get; set; }
        public string IssueDate { get; set; }
        public SalesBookIdentifier SalesBookIdentifier { get; set; }
        public string BusinessPremiseID { get; set; }
        public string CustomerVATNumber { get; set; }
        public decimal InvoiceAmount { get; set; }
        public decimal PaymentAmount { get; set; }
        public TaxesPerSeller TaxesPerSeller { get; set; }
    }
}

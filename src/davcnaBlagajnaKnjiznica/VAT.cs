namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// One VAT rate with its taxable amount and tax.
    /// </summary>
    public class VAT
    {
        public decimal TaxRate { get; set; }
        public decimal TaxableAmount { get; set; }
        public decimal TaxAmount { get; set; }
    }
}

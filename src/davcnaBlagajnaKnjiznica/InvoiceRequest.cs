namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// FURS's invoice request: a header with an invoice or a sales-book invoice.
    /// </summary>
    public class InvoiceRequest
    {
        public _Header Header { get; set; }
        public _Invoice Invoice { get; set; }
        public _SalesBookInvoice SalesBookInvoice { get; set; }
    }
}

/*
 * Holds the invoice data that Ovojnica serializes into InvoiceRequest. IzvediPodpis later reads
 * TaxNumber, IssueDateTime, InvoiceIdentifier and InvoiceAmount from that XML to compute the ZOI,
 * and writes the result into ProtectedID.
 */
using System;

namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// An invoice issued through an electronic device.
    /// </summary>
    public class _Invoice
    {
        public string TaxNumber { get; set; }
        public DateTime IssueDateTime { get; set; }
        public string NumberingStructure { get; set; }
        public InvoiceIdentifier InvoiceIdentifier { get; set; }
        public string CustomerVATNumber { get; set; }
        public decimal InvoiceAmount { get; set; }
        public decimal PaymentAmount { get; set; }
        public TaxesPerSeller TaxesPerSeller { get; set; }
        public string OperatorTaxNumber { get; set; }
        /// <summary>
        /// Must be non-null so the element is written for IzvediPodpis to overwrite.
        /// </summary>
        public string ProtectedID { get; set; }
        public bool? SubsequentSubmit { get; set; }
        public ReferenceInvoice ReferenceInvoice { get; set; }
    }
}

using System;

namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// The earlier invoice that this one changes.
    /// </summary>
    public class ReferenceInvoice
    {
        public ReferenceInvoiceIdentifier ReferenceInvoiceIdentifier { get; set; }
        public DateTime ReferenceInvoiceIssueDateTime { get; set; }
    }
}

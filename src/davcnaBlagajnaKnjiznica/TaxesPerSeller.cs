using System.Collections.Generic;
using System.Xml.Serialization;

namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// The VAT rates and the other tax amounts of one seller.
    /// </summary>
    public class TaxesPerSeller
    {
        public int? SellerTaxNumber { get; set; }
        [XmlElement("VAT")]
        public List<VAT> Vats { get; set; }
        public decimal? OtherTaxesAmount { get; set; }
        public decimal? ExemptVATTaxableAmount { get; set; }
        public decimal? ReverseVATTaxableAmount { get; set; }
        public decimal? NontaxableAmount { get; set; }
        public decimal? SpecialTaxRulesAmount { get; set; }
    }
}

namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// The maker of the till software.
    /// </summary>
    public class SoftwareSupplier
    {
        public string TaxNumber { get; set; }
    }
}

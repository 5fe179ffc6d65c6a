namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// A premise in a building: its cadastral data and address.
    /// </summary>
    public class RealEstateBP
    {
        public PropertyID PropertyID { get; set; }
        public Address Address { get; set; }
    }
}

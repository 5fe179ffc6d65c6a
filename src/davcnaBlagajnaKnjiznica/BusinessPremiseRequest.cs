namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// FURS's request that registers a business premise.
    /// </summary>
    public class BusinessPremiseRequest
    {
        public _Header Header { get; set; }
        public _BusinessPremise BusinessPremise { get; set; }
    }
}

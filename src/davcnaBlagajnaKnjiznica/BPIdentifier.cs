namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// A real-estate premise or the type of a movable one; only one is set.
    /// </summary>
    public class BPIdentifier
    {
        public RealEstateBP RealEstateBP { get; set; }
        public string PremiseType { get; set; }
    }
}

namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// The cadastral data of a building.
    /// </summary>
    public class PropertyID
    {
        public string CadastralNumber { get; set; }
        public string BuildingNumber { get; set; }
        public string BuildingSectionNumber { get; set; }
    }
}

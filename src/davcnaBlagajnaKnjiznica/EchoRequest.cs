using System.Xml.Serialization;

namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// FURS's echo request, whose own text comes back in the reply.
    /// </summary>
    public class EchoRequest
    {
        [XmlText]
        public string Besedilo { get; set; } = "davcnaBlagajna echo";
    }
}

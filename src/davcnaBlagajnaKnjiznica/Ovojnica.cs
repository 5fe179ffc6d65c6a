using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// Builds the unsigned SOAP 1.1 envelope of a request. The signed requests get Id="data", the
    /// element that XMLData signs.
    /// </summary>
    public static class Ovojnica
    {
        /// <summary>
        /// The namespace of FURS's schema.
        /// </summary>
        internal const string FursImenskiProstor = "http://www.fu.gov.si/";

        public static string UstvariOvojnicoRacun(InvoiceRequest zahtevek)
        {
            return UstvariOvojnico(zahtevek, true);
        }

        public static string UstvariOvojnicoProstor(BusinessPremiseRequest zahtevek)
        {
            return UstvariOvojnico(zahtevek, true);
        }

        public static string UstvariOvojnicoEcho(EchoRequest zahtevek)
        {
            return UstvariOvojnico(zahtevek, false);
        }

        /// <summary>
        /// Serializes the request into the envelope's Body and leaves out the empty nullable
        /// members, which XmlSerializer writes as xsi:nil.
        /// </summary>
        private static string UstvariOvojnico(object zahtevek, bool podpisan)
        {
            XmlDocument ovojnica = new XmlDocument();
            ovojnica.LoadXml("<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:fu=\"" + FursImenskiProstor + "\"><soapenv:Header/><soapenv:Body/></soapenv:Envelope>");
            XmlNode telo = ovojnica.DocumentElement.LastChild;

            XmlSerializerNamespaces predpone = new XmlSerializerNamespaces();
            predpone.Add("fu", FursImenskiProstor);
            XmlDocument vsebina = new XmlDocument();
            using (XmlWriter pisec = vsebina.CreateNavigator().AppendChild())
            {
                new XmlSerializer(zahtevek.GetType(), FursImenskiProstor).Serialize(pisec, zahtevek, predpone);
            }

            telo.AppendChild(ovojnica.ImportNode(vsebina.DocumentElement, true));

            foreach (XmlNode prazen in ovojnica.SelectNodes("//*[@*[local-name()='nil']='true']").Cast<XmlNode>().ToList())
            {
                prazen.ParentNode.RemoveChild(prazen);
            }

            if (podpisan)
            {
                ((XmlElement)telo.FirstChild).SetAttribute("Id", "data");
            }

            return ovojnica.OuterXml;
        }
    }
}

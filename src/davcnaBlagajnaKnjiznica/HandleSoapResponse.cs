using System.Xml;

namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// Reads the service's reply into the reply fields of DavcnaBlagajnaNastavitve.
    /// </summary>
    public static class HandleSoapResponse
    {
        /// <summary>
        /// An fu:Error gives the error code and message. Otherwise the node id is the EOR
        /// (UniqueInvoiceID) or the echoed text, and stays null when the reply has neither.
        /// </summary>
        public static void ObdelajOdgovor(XmlDocument odgovor)
        {
            XmlNamespaceManager prostori = new XmlNamespaceManager(odgovor.NameTable);
            prostori.AddNamespace("fu", Ovojnica.FursImenskiProstor);

            XmlNode napaka = odgovor.SelectSingleNode("//fu:Error", prostori);
            if (napaka != null)
            {
                DavcnaBlagajnaNastavitve.OdgFursResponeNapaka = napaka.SelectSingleNode("fu:ErrorCode", prostori)?.InnerText ?? "";
                DavcnaBlagajnaNastavitve.OdgFursResponseOpisNapake = napaka.SelectSingleNode("fu:ErrorMessage", prostori)?.InnerText;
                return;
            }

            DavcnaBlagajnaNastavitve.OdgFursNodeId = (odgovor.SelectSingleNode("//fu:UniqueInvoiceID", prostori) ?? odgovor.SelectSingleNode("//fu:EchoResponse", prostori))?.InnerText;
        }
    }
}

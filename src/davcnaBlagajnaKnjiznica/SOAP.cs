/*
 * Sends one signed request envelope over HTTPS and loads the reply. Execute reads the address,
 * client certificate, timeout and SOAPAction from DavcnaBlagajnaNastavitve, so
 * PripravaSpremenljivk must have run and Mojcertifikat must be loaded first. The reply is saved
 * when its flag is on and returned for the caller to read.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Xml;

namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// Posts a signed envelope to the fiscal service.
    /// </summary>
    public class SOAP
    {
        private const string TestniNaslov = "https://blagajne-test.fu.gov.si:9002/v1/cash_registers";
        private const string ProdukcijskiNaslov = "https://blagajne.fu.gov.si:9003/v1/cash_registers";

        private readonly XmlDocument _zahtevek;

        public SOAP(XmlDocument zahtevek)
        {
            _zahtevek = zahtevek;
        }

        /// <summary>
        /// Sends the envelope with Mojcertifikat as the TLS client certificate and returns the
        /// reply envelope. A failed connection or a timeout throws.
        /// </summary>
        public XmlDocument Execute()
        {
            // NaslovStoritve, when set, wins over both FURS addresses; otherwise DebugFursa picks
            // the test or the production one.
            string naslov = DavcnaBlagajnaNastavitve.NaslovStoritve ?? (DavcnaBlagajnaNastavitve.DebugFursa ? TestniNaslov : ProdukcijskiNaslov);
            using HttpClientHandler nastavitve = new HttpClientHandler();
            // The certificate authenticates the TLS connection, so the service can reject the
            // request before reading it when Mojcertifikat is not one it accepts.
            nastavitve.ClientCertificates.Add(DavcnaBlagajnaNastavitve.Mojcertifikat);
            using HttpClient odjemalec = new HttpClient(nastavitve) { Timeout = TimeSpan.FromMilliseconds(DavcnaBlagajnaNastavitve.TimeoutStoritve) };
            using HttpRequestMessage zahteva = new HttpRequestMessage(HttpMethod.Post, naslov)
            {
                Content = new StringContent(_zahtevek.OuterXml, Encoding.UTF8, "text/xml")
            };
            // The SOAPAction value was set by PripravaSpremenljivk for the message type being
            // sent.
            zahteva.Headers.Add("SOAPAction", DavcnaBlagajnaNastavitve.SoapAkcija);

            using HttpResponseMessage odgovor = odjemalec.Send(zahteva);
            // PreserveWhitespace keeps whitespace text nodes as received, so the saved copy keeps
            // the layout the service sent.
            XmlDocument dokument = new XmlDocument { PreserveWhitespace = true };
            dokument.Load(odgovor.Content.ReadAsStream());
            // The reply is saved before anything parses it, so it is on disk even when it holds an
            // fu:Error.
            DavcnaBlagajnaNastavitve.ZapisiDatoteko(DavcnaBlagajnaNastavitve.ZapisOdgovora, "odgovor", dokument);
            return dokument;
        }
    }
}

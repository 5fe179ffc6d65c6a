// Stand-in for FURS's fiscal verification service (the SOAP service of the tax authority), which
// can't be reached from here. It listens on this machine and answers echo, invoice and
// business-premise requests: it checks the XML signature against the one certificate it is
// given, as FURS knows the certificates it issued, and the request's MessageID and TaxNumber,
// then replies with a fresh EOR or with an fu:Error that says what failed.
// Start: dotnet run --project stubs/FursStoritev -- http://127.0.0.1:8080/ certifikat.p12 geslo
using System;
using System.Globalization;
using System.Net;
using System.Numerics;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace FursStoritev
{
    internal class Program
    {
        private const string FursImenskiProstor = "http://www.fu.gov.si/";

        /// <summary>
        /// The certificate whose signatures are accepted.
        /// </summary>
        private static X509Certificate2 _certifikat;

        /// <summary>
        /// Arguments: the address to listen on, the certificate (.cer, .p12 or .pfx) and, for
        /// .p12 and .pfx, its password.
        /// </summary>
        private static void Main(string[] args)
        {
            _certifikat = X509Certificate2.GetCertContentType(args[1]) == X509ContentType.Pkcs12
                ? X509CertificateLoader.LoadPkcs12FromFile(args[1], args.Length > 2 ? args[2] : "")
                : X509CertificateLoader.LoadCertificateFromFile(args[1]);

            HttpListener poslusalec = new HttpListener();
            poslusalec.Prefixes.Add(new Uri(args[0]).GetLeftPart(UriPartial.Authority) + "/");
            poslusalec.Start();
            Console.WriteLine("FursStoritev posluša na " + args[0]);

            while (true)
            {
                HttpListenerContext povezava = poslusalec.GetContext();
                string odgovor;
                try
                {
                    XmlDocument zahteva = new XmlDocument { PreserveWhitespace = true };
                    zahteva.Load(povezava.Request.InputStream);
                    odgovor = Odgovori(zahteva);
                }
                catch (Exception e)
                {
                    odgovor = Odgovor("InvoiceResponse", Napaka("S001", "Zahtevka ni mogoče prebrati: " + e.Message));
                }

                Console.WriteLine(odgovor);
                byte[] vsebina = Encoding.UTF8.GetBytes(odgovor);
                povezava.Response.ContentType = "text/xml; charset=utf-8";
                povezava.Response.OutputStream.Write(vsebina);
                povezava.Response.Close();
            }
        }

        /// <summary>
        /// Answers the request in the envelope's Body.
        /// </summary>
        private static string Odgovori(XmlDocument zahteva)
        {
            XmlNamespaceManager prostori = new XmlNamespaceManager(zahteva.NameTable);
            prostori.AddNamespace("fu", FursImenskiProstor);
            prostori.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
            XmlElement vsebina = (XmlElement)zahteva.SelectSingleNode("/*[local-name()='Envelope']/*[local-name()='Body']/fu:*", prostori);

            if (vsebina?.LocalName == "EchoRequest")
            {
                return Ovojnica("<fu:EchoResponse>" + SecurityElement.Escape(vsebina.InnerText) + "</fu:EchoResponse>");
            }

            if (vsebina?.LocalName != "InvoiceRequest" && vsebina?.LocalName != "BusinessPremiseRequest")
            {
                return Odgovor("InvoiceResponse", Napaka("S001", "Neznana zahteva: " + (vsebina?.LocalName ?? "prazno telo")));
            }

            string vrstaOdgovora = vsebina.LocalName == "InvoiceRequest" ? "InvoiceResponse" : "BusinessPremiseResponse";
            if (vsebina.SelectSingleNode("fu:Header/fu:MessageID", prostori) == null)
            {
                return Odgovor(vrstaOdgovora, Napaka("S002", "Manjka Header/MessageID."));
            }

            if (vsebina.SelectSingleNode("fu:*/fu:TaxNumber", prostori) == null)
            {
                return Odgovor(vrstaOdgovora, Napaka("S002", "Manjka TaxNumber."));
            }

            XmlElement podpis = (XmlElement)vsebina.SelectSingleNode("ds:Signature", prostori);
            if (podpis == null)
            {
                return Odgovor(vrstaOdgovora, Napaka("S004", "Zahtevek ni podpisan."));
            }

            string serijskaStevilka = BigInteger.Parse("0" + _certifikat.SerialNumber, NumberStyles.HexNumber).ToString(CultureInfo.InvariantCulture);
            if (podpis.SelectSingleNode(".//ds:X509IssuerSerial/ds:X509IssuerName", prostori)?.InnerText != _certifikat.Issuer
                || podpis.SelectSingleNode(".//ds:X509IssuerSerial/ds:X509SerialNumber", prostori)?.InnerText != serijskaStevilka)
            {
                return Odgovor(vrstaOdgovora, Napaka("S003", "Certifikat podpisa ni znan."));
            }

            SignedXml preverjanje = new SignedXml(zahteva);
            preverjanje.LoadXml(podpis);
            if (!preverjanje.CheckSignature(_certifikat, true))
            {
                return Odgovor(vrstaOdgovora, Napaka("S004", "Podpis ni veljaven."));
            }

            return Odgovor(vrstaOdgovora, vsebina.SelectSingleNode("fu:Invoice", prostori) != null ? "<fu:UniqueInvoiceID>" + Guid.NewGuid() + "</fu:UniqueInvoiceID>" : "");
        }

        private static string Napaka(string koda, string sporocilo)
        {
            return "<fu:Error><fu:ErrorCode>" + koda + "</fu:ErrorCode><fu:ErrorMessage>" + SecurityElement.Escape(sporocilo) + "</fu:ErrorMessage></fu:Error>";
        }

        /// <summary>
        /// A reply with its own Header.
        /// </summary>
        private static string Odgovor(string vrstaOdgovora, string vsebina)
        {
            return Ovojnica("<fu:" + vrstaOdgovora + "><fu:Header><fu:MessageID>" + Guid.NewGuid() + "</fu:MessageID><fu:DateTime>"
                + DateTime.Now.ToString("s") + "</fu:DateTime></fu:Header>" + vsebina + "</fu:" + vrstaOdgovora + ">");
        }

        private static string Ovojnica(string telo)
        {
            return "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:fu=\"" + FursImenskiProstor + "\"><soapenv:Body>"
                + telo + "</soapenv:Body></soapenv:Envelope>";
        }
    }
}

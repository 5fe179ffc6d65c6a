/*
 * Completes and signs one request envelope before it is sent. IzvediPodpis saves the unsigned copy
 * and fills an invoice's ProtectedID with the ZOI computed from the envelope's own text. It then
 * signs the element that Ovojnica marked Id="data" and saves the signed copy. The certificate
 * comes from DavcnaBlagajnaNastavitve.Mojcertifikat, which must be loaded first, and the ZOI is
 * left in IzracunanZoi.
 */
using System;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// A request envelope that is completed with the ZOI and signed before it is sent.
    /// </summary>
    public class XMLData
    {
        /// <summary>
        /// PreserveWhitespace keeps whitespace nodes from being dropped between loading and
        /// signing, which would change what the digest covers.
        /// </summary>
        private readonly XmlDocument _dokument = new XmlDocument { PreserveWhitespace = true };

        public XMLData(string ovojnica)
        {
            _dokument.LoadXml(ovojnica);
        }

        /// <summary>
        /// Puts the ZOI of an invoice into ProtectedID and IzracunanZoi, then adds an enveloped
        /// RSA-SHA256 signature of the element with Id="data" as its last child. The echo has no
        /// such element and goes unsigned.
        /// </summary>
        public XmlDocument IzvediPodpis()
        {
            // This copy is saved before ProtectedID is filled, so it shows the envelope as
            // Ovojnica built it.
            DavcnaBlagajnaNastavitve.ZapisiDatoteko(DavcnaBlagajnaNastavitve.ZapisNepodpisaneDatoteke, "nepodpisan", _dokument);
            Certificate certifikat = DavcnaBlagajnaNastavitve.Mojcertifikat;
            XmlNamespaceManager prostori = new XmlNamespaceManager(_dokument.NameTable);
            prostori.AddNamespace("fu", Ovojnica.FursImenskiProstor);

            XmlNode racun = _dokument.SelectSingleNode("//fu:Invoice", prostori);
            if (racun != null)
            {
                // A missing element makes SelectSingleNode return null and this throw, so an
                // invoice needs every field read below.
                string Vrednost(string pot) => racun.SelectSingleNode(pot, prostori).InnerText;
                // RoundtripKind keeps a time without an offset, or with Z, as written; only a time
                // with an offset is converted to local time before formatting.
                DateTime casIzdaje = XmlConvert.ToDateTime(Vrednost("fu:IssueDateTime"), XmlDateTimeSerializationMode.RoundtripKind);
                // The ZOI input joins the tax number, issue time, invoice number, premise id,
                // device id and amount with no separators, each taken as the serialized text.
                string zoi = ZOI.IzracunajPoStringu(Vrednost("fu:TaxNumber") + casIzdaje.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture)
                    + Vrednost("fu:InvoiceIdentifier/fu:InvoiceNumber") + Vrednost("fu:InvoiceIdentifier/fu:BusinessPremiseID")
                    + Vrednost("fu:InvoiceIdentifier/fu:ElectronicDeviceID") + Vrednost("fu:InvoiceAmount"));
                // This throws when ProtectedID is absent, which happens when the object's value
                // was null at serialization.
                racun.SelectSingleNode("fu:ProtectedID", prostori).InnerText = zoi;
                DavcnaBlagajnaNastavitve.IzracunanZoi = zoi;
            }

            // Ovojnica sets Id="data" only on invoice and premise requests, so an echo envelope
            // returns here unsigned.
            XmlElement podatki = (XmlElement)_dokument.SelectSingleNode("//*[@Id='data']");
            if (podatki == null)
            {
                return _dokument;
            }

            SignedXml podpis = new SignedXml(_dokument) { SigningKey = certifikat.GetRSAPrivateKey() };
            podpis.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
            Reference referenca = new Reference("#data") { DigestMethod = SignedXml.XmlDsigSHA256Url };
            // The enveloped transform leaves the Signature out of the digest; otherwise appending
            // it inside the signed element would break its own digest.
            referenca.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            podpis.AddReference(referenca);
            KeyInfoX509Data podatkiCertifikata = new KeyInfoX509Data();
            // Issuer and serial number let the receiver find the certificate to check the
            // signature with.
            podatkiCertifikata.AddIssuerSerial(certifikat.Issuer, certifikat.SerialNumber);
            podatkiCertifikata.AddSubjectName(certifikat.Subject);
            podpis.KeyInfo.AddClause(podatkiCertifikata);
            podpis.ComputeSignature();
            // The signature is appended after ComputeSignature, which the enveloped transform
            // allows.
            podatki.AppendChild(_dokument.ImportNode(podpis.GetXml(), true));

            DavcnaBlagajnaNastavitve.ZapisiDatoteko(DavcnaBlagajnaNastavitve.ZapisPodpisaneDatoteke, "podpisan", _dokument);
            return _dokument;
        }
    }
}

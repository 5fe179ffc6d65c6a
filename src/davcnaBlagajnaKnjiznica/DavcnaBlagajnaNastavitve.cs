using System;
using System.IO;
using System.Xml;

namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// Settings read from davcnaBlagajnaNastavitve.txt and the state of the one request that is
    /// being prepared, signed and sent. Everything is static, so a process handles one request at
    /// a time.
    /// </summary>
    public static class DavcnaBlagajnaNastavitve
    {
        /// <summary>
        /// The kind of message that is being sent.
        /// </summary>
        public enum Sporocilo { Echo, Racun, Vkr, Prostor }

        /// <summary>
        /// The kind of input file: the positional text layout or a ready SOAP envelope.
        /// </summary>
        public enum TipDatoteke { Text, XML }

        /// <summary>
        /// The version that -ver prints.
        /// </summary>
        public const string Razlicica = "1.0.0";

        /// <summary>
        /// True when the settings come from the settings file.
        /// </summary>
        public static bool BranjePrekoDatoteke;
        /// <summary>
        /// Folder that the unsigned request, the signed request and the reply are written into.
        /// </summary>
        public static string MapaZapisovanja;
        public static bool ZapisNepodpisaneDatoteke;
        public static bool ZapisPodpisaneDatoteke;
        public static bool ZapisOdgovora;
        /// <summary>
        /// True sends to FURS's test service, false to the production one.
        /// </summary>
        public static bool DebugFursa;
        /// <summary>
        /// Send timeout in milliseconds.
        /// </summary>
        public static int TimeoutStoritve;
        public static string DavcnaStevilka;
        /// <summary>
        /// True loads the certificate from CertifikatDatotekaPot, false from the user's store.
        /// </summary>
        public static bool CertifikatDatoteka;
        public static string CertifikatDatotekaPot;
        public static string CertifikatDatotekageslo;
        /// <summary>
        /// Service address from the optional settings line 13. When set, it replaces the FURS
        /// address that DebugFursa picks.
        /// </summary>
        public static string NaslovStoritve;

        public static Sporocilo sporocilo;
        public static TipDatoteke tipDatoteke;
        /// <summary>
        /// The SOAPAction header of the message type, set by PripravaSpremenljivk.
        /// </summary>
        public static string SoapAkcija;
        /// <summary>
        /// The loaded certificate, kept for every later request of the process.
        /// </summary>
        public static Certificate Mojcertifikat;

        public static string VhodnaDatoteka;
        public static string IzhodnaDatoteka;
        /// <summary>
        /// The EOR of an invoice reply or the text of an echo reply.
        /// </summary>
        public static string OdgFursNodeId;
        /// <summary>
        /// The error code of an error reply, null when the reply has no error.
        /// </summary>
        public static string OdgFursResponeNapaka;
        public static string OdgFursResponseOpisNapake;
        /// <summary>
        /// The ZOI computed while the invoice was signed.
        /// </summary>
        public static string IzracunanZoi;
        public static string QrInvoiceTaxNumber;
        public static DateTime QrInvoiceIssueDateTime;

        /// <summary>
        /// Stores the message type and the SOAPAction that sending it needs.
        /// </summary>
        public static void PripravaSpremenljivk(Sporocilo vrsta)
        {
            sporocilo = vrsta;
            switch (vrsta)
            {
                case Sporocilo.Echo:
                    SoapAkcija = "/echo";
                    break;
                case Sporocilo.Prostor:
                    SoapAkcija = "/invoice/register";
                    break;
                default:
                    SoapAkcija = "/invoice";
                    break;
            }
        }

        /// <summary>
        /// Clears the state of one request: files, reply fields and ZOI. Settings and the loaded
        /// certificate stay.
        /// </summary>
        public static void ResetSpremenljivk()
        {
            VhodnaDatoteka = null;
            IzhodnaDatoteka = null;
            OdgFursNodeId = null;
            OdgFursResponeNapaka = null;
            OdgFursResponseOpisNapake = null;
            IzracunanZoi = null;
        }

        /// <summary>
        /// Writes the document into MapaZapisovanja when its flag is on, named by message type,
        /// time and kind, so runs don't overwrite each other.
        /// </summary>
        internal static void ZapisiDatoteko(bool zapis, string vrsta, XmlDocument dokument)
        {
            if (!zapis)
            {
                return;
            }

            Directory.CreateDirectory(MapaZapisovanja);
            dokument.Save(Path.Combine(MapaZapisovanja, sporocilo + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + "_" + vrsta + ".xml"));
        }
    }
}

using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using QRCoder;
using Xunit;

namespace davcnaBlagajnaConsole.Tests
{
    /// <summary>
    /// The jobs that send nothing: -ver, -zoi and an invoice whose line 26 asks for the ZOI only.
    /// </summary>
    public class BrezStoritveTests
    {
        private readonly X509Certificate2 _certifikat = Orodja.UstvariCertifikat("12345678");

        [Fact]
        public void VerIzpiseRazlicicoInBrezNastavitevNapako()
        {
            string mapa = Orodja.NovaMapa(_certifikat);
            Assert.Equal("1.0.0", Orodja.Zazeni(mapa, "-ver").Trim());

            File.Delete(Path.Combine(mapa, "davcnaBlagajnaNastavitve.txt"));
            Assert.Equal("Napaka; Datoteke z nastavitvami ni mogoče prebrati.", Orodja.Zazeni(mapa, "-ver").Trim());
        }

        [Fact]
        public void ZoiIzDatotekeP12()
        {
            string mapa = Orodja.NovaMapa(_certifikat);
            string zoi = Orodja.Zoi(_certifikat, "1234567813.12.2026 10:15:0015PP1BLAG112.20");

            Assert.Equal(zoi, Orodja.Zazeni(mapa, "-zoi", "1234567813.12.2026 10:15:0015PP1BLAG112.20", "out.txt").Trim());
            Assert.Equal(new[] { zoi }, File.ReadAllLines(Path.Combine(mapa, "out.txt")));
        }

        [Fact]
        public void ZoiIzShrambeCertifikatov()
        {
            string davcnaStevilka = "9" + System.Random.Shared.Next(1000000, 9999999);
            X509Certificate2 certifikat = Orodja.UstvariCertifikat(davcnaStevilka);
            string mapa = Orodja.NovaMapa(certifikat, certifikatDatoteka: "0");
            File.WriteAllText(Path.Combine(mapa, "davcnaBlagajnaNastavitve.txt"), File.ReadAllText(Path.Combine(mapa, "davcnaBlagajnaNastavitve.txt")).Replace("12345678", davcnaStevilka));

            Assert.Equal("Napaka; Zoi ni mogoče izračunati.", Orodja.Zazeni(mapa, "-zoi", "besedilo", "out.txt").Trim());

            using X509Store shramba = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            shramba.Open(OpenFlags.ReadWrite);
            shramba.Add(certifikat);
            try
            {
                Assert.Equal(Orodja.Zoi(certifikat, "besedilo"), Orodja.Zazeni(mapa, "-zoi", "besedilo", "out.txt").Trim());
            }
            finally
            {
                shramba.Remove(certifikat);
            }
        }

        [Fact]
        public void RacunSamoZoiZQrInZapisiPodpisanegaZahtevka()
        {
            string mapa = Orodja.NovaMapa(_certifikat);
            string[] racun = (string[])Orodja.Racun.Clone();
            racun[26] = "0";
            File.WriteAllLines(Path.Combine(mapa, "racun.txt"), racun);

            string zoi = Orodja.Zoi(_certifikat, "1234567813.12.2026 10:15:0015PP1BLAG112.20");
            Assert.Equal(zoi + ";;", Orodja.Zazeni(mapa, "racun", "TxtDatoteka", "racun.txt", "0", "izhod.txt").Trim());
            Assert.Equal(new[] { zoi, "", "" }, File.ReadAllLines(Path.Combine(mapa, "izhod.txt")));

            string stevke = BigInteger.Parse("0" + zoi, System.Globalization.NumberStyles.HexNumber).ToString().PadLeft(39, '0') + "12345678261213101500";
            string qr = stevke + stevke.Sum(c => c - '0') % 10;
            using QRCodeData podatki = new QRCodeGenerator().CreateQrCode(qr, QRCodeGenerator.ECCLevel.M);
            Assert.Equal(new PngByteQRCode(podatki).GetGraphic(4), File.ReadAllBytes(Path.Combine(mapa, "izhod.png")));

            string[] zapisi = Directory.GetFiles(Path.Combine(mapa, "zapisi"));
            string nepodpisan = File.ReadAllText(zapisi.Single(z => z.EndsWith("_nepodpisan.xml")));
            Assert.Contains("Id=\"data\"", nepodpisan);
            Assert.DoesNotContain("nil", nepodpisan);

            XmlDocument podpisan = new XmlDocument { PreserveWhitespace = true };
            podpisan.Load(zapisi.Single(z => z.EndsWith("_podpisan.xml")));
            Assert.Equal(zoi, podpisan.GetElementsByTagName("ProtectedID", "http://www.fu.gov.si/")[0].InnerText);
            SignedXml podpis = new SignedXml(podpisan);
            podpis.LoadXml((XmlElement)podpisan.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            Assert.True(podpis.CheckSignature(_certifikat, true));
        }
    }
}

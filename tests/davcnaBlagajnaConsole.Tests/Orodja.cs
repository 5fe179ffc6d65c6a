using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace davcnaBlagajnaConsole.Tests
{
    /// <summary>
    /// Runs the built till program the way a till calls it: in a folder of its own with a
    /// settings file and a certificate.
    /// </summary>
    internal static class Orodja
    {
        public const string Geslo = "geslo";

        /// <summary>
        /// An invoice in the text layout: 15 at PP1/BLAG1, 12,20 EUR with 22 % VAT, sent.
        /// </summary>
        public static readonly string[] Racun =
        {
            "12345678", "2026-12-13T10:15:00", "C", "PP1", "BLAG1", "15", "", "12,20", "12,20",
            "22", "10,00", "2,20", "", "", "", "", "", "", "", "", "12345678", "", "", "", "", "", "", ""
        };

        public static X509Certificate2 UstvariCertifikat(string davcnaStevilka)
        {
            using RSA kljuc = RSA.Create(2048);
            CertificateRequest zahteva = new CertificateRequest("CN=TEST " + davcnaStevilka + ", O=Test", kljuc, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return zahteva.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        }

        /// <summary>
        /// A new folder with certifikat.p12 and the settings file, all three Zapis flags and QR on.
        /// </summary>
        public static string NovaMapa(X509Certificate2 certifikat, string naslovStoritve = null, string certifikatDatoteka = "1")
        {
            string mapa = Path.Combine(Path.GetTempPath(), "blagajna-" + Guid.NewGuid().ToString("n"));
            Directory.CreateDirectory(mapa);
            File.WriteAllBytes(Path.Combine(mapa, "certifikat.p12"), certifikat.Export(X509ContentType.Pfx, Geslo));
            string[] vrednosti = { "zapisi", "1", "1", "1", "1", "10000", "12345678", certifikatDatoteka, "certifikat.p12", Geslo, "1", "png", "4", naslovStoritve };
            string[] nazivi = { "MapaZapisovanja", "ZapisNepodpisaneDatoteke", "ZapisPodpisaneDatoteke", "ZapisOdgovora", "DebugFursa", "TimeoutStoritve", "DavcnaStevilka",
                "CertifikatDatoteka", "CertifikatDatotekaPot", "CertifikatDatotekageslo", "QrKodaIzdelava", "QrKodaTip", "QrKodaVelikost", "NaslovStoritve" };
            StringBuilder nastavitve = new StringBuilder();
            for (int i = 0; i < nazivi.Length && vrednosti[i] != null; i++)
            {
                nastavitve.AppendLine(nazivi[i] + "=\"" + vrednosti[i] + "\"");
            }

            File.WriteAllText(Path.Combine(mapa, "davcnaBlagajnaNastavitve.txt"), nastavitve.ToString());
            return mapa;
        }

        public static Process Zacni(string mapa, string program, params string[] argumenti)
        {
            ProcessStartInfo zagon = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = mapa,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            zagon.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program));
            foreach (string argument in argumenti)
            {
                zagon.ArgumentList.Add(argument);
            }

            return Process.Start(zagon);
        }

        /// <summary>
        /// Runs davcnaBlagajnaConsole to its end and returns what it printed.
        /// </summary>
        public static string Zazeni(string mapa, params string[] argumenti)
        {
            using Process proces = Zacni(mapa, "davcnaBlagajnaConsole.dll", argumenti);
            string izpis = proces.StandardOutput.ReadToEnd();
            proces.WaitForExit();
            return izpis;
        }

        /// <summary>
        /// The ZOI as FURS defines it: the MD5 of the RSA-SHA256 signature, in hex.
        /// </summary>
        public static string Zoi(X509Certificate2 certifikat, string besedilo)
        {
            using RSA kljuc = certifikat.GetRSAPrivateKey();
            return Convert.ToHexStringLower(MD5.HashData(kljuc.SignData(Encoding.UTF8.GetBytes(besedilo), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)));
        }

        public static string ProstaVrata()
        {
            TcpListener poslusalec = new TcpListener(IPAddress.Loopback, 0);
            poslusalec.Start();
            int vrata = ((IPEndPoint)poslusalec.LocalEndpoint).Port;
            poslusalec.Stop();
            return "http://127.0.0.1:" + vrata + "/v1/cash_registers";
        }
    }
}

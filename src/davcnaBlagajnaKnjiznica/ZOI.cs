using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// FURS's protection code of an invoice (zaščitna oznaka izdajatelja računa).
    /// </summary>
    public static class ZOI
    {
        /// <summary>
        /// Signs the text's UTF-8 bytes with RSA-SHA256 (PKCS#1 v1.5) and the private key of
        /// Mojcertifikat, and returns the MD5 of the signature as 32 lower-case hex digits.
        /// </summary>
        public static string IzracunajPoStringu(string vhod)
        {
            using RSA kljuc = DavcnaBlagajnaNastavitve.Mojcertifikat.GetRSAPrivateKey();
            byte[] podpis = kljuc.SignData(Encoding.UTF8.GetBytes(vhod), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return Convert.ToHexStringLower(MD5.HashData(podpis));
        }
    }
}

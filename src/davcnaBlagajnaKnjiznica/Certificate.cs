using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace davcnaBlagajnaKnjiznica
{
    /// <summary>
    /// The company's certificate with its private key, used for the ZOI, the XML signature and
    /// as the TLS client certificate.
    /// </summary>
    public class Certificate : X509Certificate2
    {
        private Certificate(X509Certificate2 certifikat) : base(certifikat)
        {
        }

        /// <summary>
        /// Loads a .p12/.pfx (or .cer) file with its private key. Throws when it can't.
        /// </summary>
        public static Certificate GetCertFromFile(string pot, string geslo)
        {
            using X509Certificate2 certifikat = X509Certificate2.GetCertContentType(pot) == X509ContentType.Pkcs12
                ? X509CertificateLoader.LoadPkcs12FromFile(pot, geslo)
                : X509CertificateLoader.LoadCertificateFromFile(pot);
            if (!certifikat.HasPrivateKey)
            {
                throw new CryptographicException("Certifikat nima zasebnega ključa.");
            }

            return new Certificate(certifikat);
        }

        /// <summary>
        /// Returns the certificate with a private key in the current user's personal store whose
        /// subject contains the tax number, or null when there is none.
        /// </summary>
        public static Certificate GetCertFromStore(string davcnaStevilka)
        {
            using X509Store shramba = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            shramba.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 certifikat in shramba.Certificates)
            {
                if (certifikat.HasPrivateKey && certifikat.Subject.Contains(davcnaStevilka, StringComparison.Ordinal))
                {
                    return new Certificate(certifikat);
                }
            }

            return null;
        }
    }
}

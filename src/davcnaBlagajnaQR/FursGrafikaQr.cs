using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using QRCoder;

namespace davcnaBlagajnaQR
{
    /// <summary>
    /// The QR code that FURS asks for on a printed invoice, written as an image beside the
    /// output file.
    /// </summary>
    public static class FursGrafikaQr
    {
        /// <summary>
        /// True makes a QR image for every invoice.
        /// </summary>
        public static bool QrKodaIzdelava;
        /// <summary>
        /// The image type and file extension, "png" or "bmp".
        /// </summary>
        public static string QrKodaTip = "png";
        /// <summary>
        /// Pixels per module of the QR code.
        /// </summary>
        public static int QrKodaVelikost = 4;

        /// <summary>
        /// The 60-digit text of the last QR code.
        /// </summary>
        private static string _qrBesedilo;

        /// <summary>
        /// Writes the QR code of FURS's 60-digit text: the ZOI as a decimal number padded to 39
        /// digits, the tax number, the issue time as yyMMddHHmmss and a check digit, the sum of
        /// the 59 digits modulo 10. The image goes to the output file's path with its extension
        /// replaced by QrKodaTip. Without a tax number (XML input, or one already used) no image
        /// is made.
        /// </summary>
        public static void IzdelajQr(string zoi, string davcnaStevilka, DateTime casIzdaje, string izhodnaDatoteka)
        {
            if (string.IsNullOrEmpty(davcnaStevilka))
            {
                return;
            }

            string stevke = BigInteger.Parse("0" + zoi, NumberStyles.HexNumber).ToString(CultureInfo.InvariantCulture).PadLeft(39, '0')
                + davcnaStevilka + casIzdaje.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture);
            _qrBesedilo = stevke + stevke.Sum(stevka => stevka - '0') % 10;

            using QRCodeGenerator generator = new QRCodeGenerator();
            using QRCodeData podatki = generator.CreateQrCode(_qrBesedilo, QRCodeGenerator.ECCLevel.M);
            byte[] slika = QrKodaTip == "bmp"
                ? new BitmapByteQRCode(podatki).GetGraphic(QrKodaVelikost)
                : new PngByteQRCode(podatki).GetGraphic(QrKodaVelikost);
            File.WriteAllBytes(Path.ChangeExtension(izhodnaDatoteka, QrKodaTip), slika);
        }

        /// <summary>
        /// Clears the text of the last QR code.
        /// </summary>
        public static void IzdelajQrPonastaviSpremenljivke()
        {
            _qrBesedilo = null;
        }
    }
}

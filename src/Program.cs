/*
 * Command-line tool that turns a settings file and its arguments into signed SOAP requests for
 * cash-register reporting: invoices, sales-book invoices (vkr), business premises and echo, plus a
 * mode that only computes a ZOI. Main reads davcnaBlagajnaNastavitve.txt into the static
 * DavcnaBlagajnaNastavitve and FursGrafikaQr settings, then picks a mode from the argument count
 * and the first argument. The sending paths share one sequence: ObdelavaIzKonzole validates
 * arguments and loads the certificate, a Ustvari method builds or reads the XML, XMLData and SOAP
 * sign and send it, and HandleSoapResponse feeds the outcome back into the static settings for
 * console and file output. All state passes through those static classes, so ResetSpremenljivk and
 * PripravaSpremenljivk are called before each request. Watcher mode feeds each input file from a
 * folder through the same path, one file at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using davcnaBlagajnaKnjiznica;
using davcnaBlagajnaQR;

namespace davcnaBlagajnaConsole
{
    internal class Program
    {
        /// <summary>
        /// Busy flag shared by OnFound and OnCreated: each spins until it swaps the flag from false
        /// to true and clears it when done, so handlers process one input file at a time even
        /// though FileSystemWatcher raises events on thread-pool threads.
        /// </summary>
        private static bool _datotekaVdelu = false;
        /// <summary>
        /// Console output switch for the request builders, set per request from the fourth
        /// argument, where "1" turns printing off; UstvariEcho and the error messages in Main and
        /// ObdelavaIzKonzole print regardless of it.
        /// </summary>
        private static bool _izpisuj = true;

        private static void Main(string[] args)
        {

            
            DavcnaBlagajnaNastavitve.BranjePrekoDatoteke = true;

            try
            {
                string[] nastavitveNiz = File.ReadAllLines("davcnaBlagajnaNastavitve.txt");
                DavcnaBlagajnaNastavitve.MapaZapisovanja = nastavitveNiz[0].Split('"')[1];
                // Flags count as on only when the quoted value is exactly "1"; "0", "yes" or an
                // empty value all give false.
                DavcnaBlagajnaNastavitve.ZapisNepodpisaneDatoteke = nastavitveNiz[1].Split('"')[1].Equals("1");
                DavcnaBlagajnaNastavitve.ZapisPodpisaneDatoteke = nastavitveNiz[2].Split('"')[1].Equals("1");
                DavcnaBlagajnaNastavitve.ZapisOdgovora = nastavitveNiz[3].Split('"')[1].Equals("1");
                DavcnaBlagajnaNastavitve.DebugFursa = nastavitveNiz[4].Split('"')[1].Equals("1");
                DavcnaBlagajnaNastavitve.TimeoutStoritve = int.Parse(nastavitveNiz[5].Split('"')[1]);
                DavcnaBlagajnaNastavitve.DavcnaStevilka = nastavitveNiz[6].Split('"')[1];
                DavcnaBlagajnaNastavitve.CertifikatDatoteka = nastavitveNiz[7].Split('"')[1].Equals("1");
                DavcnaBlagajnaNastavitve.CertifikatDatotekaPot = nastavitveNiz[8].Split('"')[1];
                DavcnaBlagajnaNastavitve.CertifikatDatotekageslo = nastavitveNiz[9].Split('"')[1];
                

                FursGrafikaQr.QrKodaIzdelava = nastavitveNiz[10].Split('"')[1].Equals("1");
                if (FursGrafikaQr.QrKodaIzdelava)
                {
                    FursGrafikaQr.QrKodaTip = nastavitveNiz[11].Split('"')[1];
                    FursGrafikaQr.QrKodaVelikost = int.Parse(nastavitveNiz[12].Split('"')[1]);
                }
                // Line 13 is optional: the service address, which replaces the FURS address that
                // DebugFursa picks.
                if (nastavitveNiz.Length > 13)
                {
                    DavcnaBlagajnaNastavitve.NaslovStoritve = nastavitveNiz[13].Split('"')[1];
                }


            }
            catch
            {
                // Reached for any failure above, including a missing settings file; no mode runs
                // without settings.
                Console.WriteLine("Napaka; Datoteke z nastavitvami ni mogoče prebrati.");
                return;
            }


            // Mode: 0 sends a request described by positional arguments, 1 watches a folder, 2
            // only computes a ZOI, 3 sends an echo. Four or more arguments always mean mode 0,
            // whatever the first one is.
            int nacinDela = 0;

            if (args.Length < 4)
            {
                if (args.Length == 2)
                {
                    // IndexOf(...) == 0 is an ordinal prefix test, so "-permanentX" also selects
                    // this mode while "-Permanent" does not; the folder is the second argument.
                    if(args[0].IndexOf("-permanent", StringComparison.Ordinal) == 0)
                    {
                        nacinDela = 1;
                    }
                    else
                    {
                        Console.WriteLine("Napaka; Manjkajo obvezni parametri.");
                        return;
                    }



                } else if (args.Length == 3)
                {
                    // -zoi takes the input string as the second argument and the output file as
                    // the third.
                    if (args[0].IndexOf("-zoi", StringComparison.Ordinal) == 0)
                    {
                        nacinDela = 2;
                    }
                    else
                    {
                        Console.WriteLine("Napaka; Manjkajo obvezni parametri.");
                        return;
                    }
                }else if (args.Length == 1)
                {
                    // Prints DavcnaBlagajnaNastavitve.Razlicica and exits before any certificate
                    // or network work.
                    if (args[0].IndexOf("-ver", StringComparison.Ordinal) == 0)
                    {
                        Console.WriteLine(DavcnaBlagajnaNastavitve.Razlicica);
                        return;
                    }
                    else if(args[0].IndexOf("-echo", StringComparison.Ordinal) == 0)
                    {
                        nacinDela = 3;
                    }
                    else
                    {
                        Console.WriteLine("Napaka; Manjkajo obvezni parametri.");
                        return;
                    }
                }
                else
                { 
                    Console.WriteLine("Napaka; Manjkajo obvezni parametri.");
                    return;
                }
            }


            // nacinDela is still 0 only when four or more arguments were given, because every
            // other branch that leaves it unset has already returned, so no default case is
            // needed.
            switch (nacinDela)
            {
                case 0:
                    ObdelavaIzKonzole(args);
                    break;
                case 1:
                    ObdelavaPrekoDatoteke(args[1].Trim());
                    break;
                case 2:
                    SamoZoi(args[1].Trim(), args[2].Trim());
                    break;
                case 3:
                    SamoEcho();
                    break;
            }


        }

        /// <summary>
        /// Echo mode: resets the shared settings, prepares them for an echo message, loads the
        /// certificate if none is held yet, then hands over to UstvariEcho. vmesni names the step
        /// in progress so the outer catch can say where preparation failed.
        /// </summary>
        private static void SamoEcho()
        {
            string vmesni = "Priprava spremenjljivk";
            try
            {
                DavcnaBlagajnaNastavitve.ResetSpremenljivk();
                DavcnaBlagajnaNastavitve.PripravaSpremenljivk(DavcnaBlagajnaNastavitve.Sporocilo.Echo);
                DavcnaBlagajnaNastavitve.tipDatoteke = DavcnaBlagajnaNastavitve.TipDatoteke.Text;
                
                
                vmesni = "Certifikat branje";

                // The certificate is loaded only when none is held yet: from the file at
                // CertifikatDatotekaPot with CertifikatDatotekageslo when CertifikatDatoteka is
                // on, otherwise from the store by DavcnaStevilka. The same block appears in
                // SamoZoi and ObdelavaIzKonzole.
                if (DavcnaBlagajnaNastavitve.Mojcertifikat == null)
                {
                    try
                    {

                        if (DavcnaBlagajnaNastavitve.CertifikatDatoteka)
                        {
                            if (!File.Exists(DavcnaBlagajnaNastavitve.CertifikatDatotekaPot))
                            {
                                Console.WriteLine("Napaka; Datoteka s certifikatom ne obstaja.");
                                return;
                            }

                            string extension = Path.GetExtension(DavcnaBlagajnaNastavitve.CertifikatDatotekaPot);
                            // The extension comparison is ordinal and case-sensitive, so cert.P12
                            // is rejected; a path with no extension gives an empty string, which
                            // is rejected too.
                            if (extension != null && !extension.Equals(".p12") && !extension.Equals(".cer") && !extension.Equals(".pfx"))
                            {
                                Console.WriteLine("Napaka; Datoteka je lahko tipa p12, cer ali pfx.");
                                return;
                            }

                            DavcnaBlagajnaNastavitve.Mojcertifikat = Certificate.GetCertFromFile(DavcnaBlagajnaNastavitve.CertifikatDatotekaPot, DavcnaBlagajnaNastavitve.CertifikatDatotekageslo);
                        }
                        else
                        {
                            DavcnaBlagajnaNastavitve.Mojcertifikat = Certificate.GetCertFromStore(DavcnaBlagajnaNastavitve.DavcnaStevilka);
                        }



                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Napaka; Certifikata ni mogoče naložiti.");
                        return;
                    }
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Napaka; Nepravilni parametri - " + vmesni);
                return;
            }

            try
            {
                // Kept apart from the preparation block so failures while building, signing or
                // sending print the exception message rather than a step name.
                UstvariEcho();
            }
            catch (Exception e)
            {
                Console.WriteLine("Napaka; Napaka pri obdelavi." + e.Message);
            }


        }
        /// <summary>
        /// ZOI-only mode: makes sure a certificate is held in the shared settings, computes the ZOI
        /// from vhod with ZOI.IzracunajPoStringu, writes it as the only line of izhodnaDatoteka,
        /// replacing earlier content, and prints it. No request is sent.
        /// </summary>
        private static void SamoZoi(string vhod, string izhodnaDatoteka)
        {
            try
            {
                if (DavcnaBlagajnaNastavitve.Mojcertifikat == null)
                {
                    try
                    {

                        if (DavcnaBlagajnaNastavitve.CertifikatDatoteka)
                        {
                            if (!File.Exists(DavcnaBlagajnaNastavitve.CertifikatDatotekaPot))
                            {
                                Console.WriteLine("Napaka; Datoteka s certifikatom ne obstaja.");
                                return;
                            }

                            string extension = Path.GetExtension(DavcnaBlagajnaNastavitve.CertifikatDatotekaPot);
                            if (extension != null && !extension.Equals(".p12") && !extension.Equals(".cer") && !extension.Equals(".pfx"))
                            {
                                Console.WriteLine("Napaka; Datoteka je lahko tipa p12, cer ali pfx.");
                                return;
                            }

                            DavcnaBlagajnaNastavitve.Mojcertifikat = Certificate.GetCertFromFile(DavcnaBlagajnaNastavitve.CertifikatDatotekaPot, DavcnaBlagajnaNastavitve.CertifikatDatotekageslo);
                        }
                        else
                        {
                            DavcnaBlagajnaNastavitve.Mojcertifikat = Certificate.GetCertFromStore(DavcnaBlagajnaNastavitve.DavcnaStevilka);
                        }

                        

                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Napaka; Certifikata ni mogoče naložiti.");
                        return;
                    }
                }
                try
                {
                    // Computation and file write share one catch, so a failure writing the output
                    // is also reported as a ZOI that could not be computed, and the ZOI itself is
                    // not printed then.
                    string izracunaniZoi = ZOI.IzracunajPoStringu(vhod);

                    string[] izhodneVrstice = { izracunaniZoi };
                    File.WriteAllLines(izhodnaDatoteka, izhodneVrstice);
                    Console.WriteLine(izracunaniZoi);
                }
                catch (Exception )
                {
                    Console.WriteLine("Napaka; Zoi ni mogoče izračunati.");
                    return;
                }

            }
            catch (Exception)
            {
                Console.WriteLine("Napaka; Zoi ni mogoče izračunati.");
            }

        }

        /// <summary>
        /// Watcher mode. Events are enabled first, and only then are the files already in the
        /// folder handled, so a file written while the start-up scan is sending is not missed.
        /// </summary>
        private static void ObdelavaPrekoDatoteke(string mapa)
        {
            // Only LastWrite changes are reported, through the Changed event, so a new file is
            // picked up when its content is written rather than on creation alone.
            FileSystemWatcher watcher = new FileSystemWatcher();

            if (Directory.Exists(mapa))
            {
                watcher.Path = mapa;
                watcher.NotifyFilter = NotifyFilters.LastWrite; 
                watcher.Filter = "*.DB_in.txt";


                // OnCreated is attached to Changed, not Created. One write can raise several
                // Changed events for the same file, which OnCreated absorbs by checking that the
                // file still exists.
                watcher.Changed += new FileSystemEventHandler(OnCreated);
                watcher.EnableRaisingEvents = true;

                // Files already present are processed on this thread through OnFound, sharing the
                // busy flag with the event handler, so the scan and event handling never run at
                // the same time.
                string[] datoteke = Directory.GetFiles(mapa, "*.DB_in.txt");
                Console.WriteLine("Pregled obstojecih datotek tipa *.DB_in.txt v mapi: " + mapa);
                foreach (string d in datoteke)
                {
                    OnFound(d);
                }

                Console.WriteLine("Cakam na datoteke tipa *.DB_in.txt v mapi: " + mapa);
                // Blocks this thread on console input until a q is read, while change events keep
                // being handled on other threads.
                do
                {
                } while (Console.Read() != 'q');
            }
            else
            {
                Console.WriteLine("Napaka, ni dostopa do mape");
            }
        }
        /// <summary>
        /// Processes one file found by the start-up scan the same way OnCreated does. On failure it
        /// clears the busy flag and rethrows, so an error during the scan propagates out of
        /// ObdelavaPrekoDatoteke.
        /// </summary>
        private static void OnFound(string datoteka)
        {
            try
            {
                // CompareExchange returns the previous value: true means another handler holds the
                // flag, so the loop spins, and it exits only once this call has swapped false to
                // true itself.
                while (Interlocked.CompareExchange(ref _datotekaVdelu, true, false))
                {
                }
                // The file may already have been processed and deleted by an earlier handler, in
                // which case only the flag is released.
                if (File.Exists(datoteka))
                {
                    Console.WriteLine("Datoteka: " + datoteka + " zaznana");
                    string tipSporocila = "racun";
                    string tipDatoteke = "TxtDatoteka";
                    string vhodnaDatoteka = datoteka;
                    string izpisuj = "0";
                    // The output name comes from a lower-cased copy of the whole path with every
                    // .db_in.txt replaced, e.g. D:\In\Bon7.DB_in.txt gives d:\in\bon7.DB_out.txt.
                    string izhodnaDatoteka = datoteka.ToLower().Replace(".db_in.txt", ".DB_out.txt");

                    // Same positional layout as the command line: message type, input mode, input
                    // file, quiet flag "0" so results are printed, output file.
                    var tabela = new[] { tipSporocila, tipDatoteke, vhodnaDatoteka, izpisuj, izhodnaDatoteka };
                    ObdelavaIzKonzole(tabela);
                    // The input is deleted once ObdelavaIzKonzole returns, whether the request
                    // succeeded or not, because it reports its own errors; only an exception that
                    // escapes leaves the file in place.
                    if(File.Exists(datoteka))
                    {
                        File.Delete(datoteka);
                    }
                    
                   
                }
                // Released only after the delete, so a waiting handler finds the file gone instead
                // of sending it a second time.
                _datotekaVdelu = false;
            }
            catch 
            {
                _datotekaVdelu = false;
                throw;
            }
        }





        /// <summary>
        /// Changed-event handler doing the same work as OnFound, but any exception is swallowed and
        /// the flag released after a one-second pause, so the watcher keeps serving later files. A
        /// file whose processing threw before the delete stays in the folder.
        /// </summary>
        private static void OnCreated(object source, FileSystemEventArgs e)
        {
            try
            {
                while (Interlocked.CompareExchange(ref _datotekaVdelu, true, false))
                {
                    
                }
                
                if (File.Exists(e.FullPath))
                {
                    
                    Console.WriteLine("Datoteka: " + e.FullPath + " zaznana");
                    string tipSporocila = "racun";
                    string tipDatoteke = "TxtDatoteka";
                    string vhodnaDatoteka = e.FullPath;
                    string izpisuj = "0";
                    string izhodnaDatoteka = e.FullPath.ToLower().Replace(".db_in.txt", ".DB_out.txt");
                    
                    var tabela = new[] { tipSporocila, tipDatoteke, vhodnaDatoteka, izpisuj, izhodnaDatoteka };
                    ObdelavaIzKonzole(tabela);
                    if (File.Exists(e.FullPath))
                    {
                        File.Delete(e.FullPath);
                    }
                }
                _datotekaVdelu = false;
            }
            catch 
            {
                // The pause comes before the flag is cleared, so other waiting handlers stay
                // blocked during it.
                Thread.Sleep(1000);
                _datotekaVdelu = false;
            }
        }


        /// <summary>
        /// Validates the five positional arguments (message type, input mode, input file, quiet
        /// flag, output file), stores them in the shared settings, loads the certificate if needed,
        /// then calls the builder for the chosen message. The reset at the start means leftovers
        /// from an earlier request, including one that returned early, do not reach this one.
        /// Validation failures print a message and return.
        /// </summary>
        private static void ObdelavaIzKonzole(string[] args)
        {
            DavcnaBlagajnaNastavitve.ResetSpremenljivk();
            string vmesni = "";
            try
            {

                vmesni = "Argument 1";
                // The dispatch at the end switches on DavcnaBlagajnaNastavitve.sporocilo, not on
                // this argument.
                switch (args[0])
                {
                    case "racun":
                        DavcnaBlagajnaNastavitve.PripravaSpremenljivk(DavcnaBlagajnaNastavitve.Sporocilo.Racun);
                        break;
                    case "vkr":
                        DavcnaBlagajnaNastavitve.PripravaSpremenljivk(DavcnaBlagajnaNastavitve.Sporocilo.Vkr);
                        break;
                    case "prostor":
                        DavcnaBlagajnaNastavitve.PripravaSpremenljivk(DavcnaBlagajnaNastavitve.Sporocilo.Prostor);
                        break;
                    default:
                        Console.WriteLine("Napaka; Nepravilni parameter <Zahteva>.");
                        return;
                }
                
                vmesni = "Argument 2";
                // TxtDatoteka means a line-per-field text file that the builder turns into a
                // request object; XmlDatoteka means the file already holds the request XML, which
                // is read as strict UTF-8 and goes straight to signing.
                switch (args[1])
                {
                    case "TxtDatoteka":
                        DavcnaBlagajnaNastavitve.tipDatoteke = DavcnaBlagajnaNastavitve.TipDatoteke.Text;
                        break;
                    case "XmlDatoteka":
                        DavcnaBlagajnaNastavitve.tipDatoteke = DavcnaBlagajnaNastavitve.TipDatoteke.XML;
                        break;
                    default:
                        Console.WriteLine("Napaka; Nepravilni parameter <Nacin>.");
                        return;
                }

                vmesni = "Argument 3";
                    if (args[2].Trim().Length > 0)
                {
                    // The path is trimmed before both the existence check and storage, e.g. "
                    // in.txt " is looked up as in.txt.
                    DavcnaBlagajnaNastavitve.VhodnaDatoteka = args[2].Trim();

                    if (!File.Exists(DavcnaBlagajnaNastavitve.VhodnaDatoteka))
                    {
                        Console.WriteLine("Napaka; Vhodna datoteka ne obstaja.");
                        return;
                    }
                }
                else
                {
                    Console.WriteLine("Napaka; Nepravilni parameter <DatotekaVhod>.");
                    return;
                }

                vmesni = "Argument 3";
                // The quiet flag accepts only "1", which turns console output off, and "0", which
                // turns it on; any other value is rejected.
                if (args[3].Equals("1") || args[3].Equals("0"))
                {
                    _izpisuj = !args[3].Equals("1");
                }
                else
                {
                    Console.WriteLine("Napaka; Nepravilni parameter <Tiho>.");
                    return;
                }

                vmesni = "Argument 4";
                // A given output file is created or truncated to empty at once, which both tests
                // that it can be written and clears any earlier result. A blank argument leaves
                // IzhodnaDatoteka null, and the builders then skip file output.
                if (args[4].Trim().Length > 0)
                {
                    DavcnaBlagajnaNastavitve.IzhodnaDatoteka = args[4].Trim();

                    try
                    {
                        File.WriteAllLines(DavcnaBlagajnaNastavitve.IzhodnaDatoteka, new string[0]);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Napaka; Izhodna datoteka ni zapisljiva ali mapa ne obstaja.");
                        return;
                    }
                }
                else
                {
                    DavcnaBlagajnaNastavitve.IzhodnaDatoteka = null;
                }

                vmesni = "Certifikat branje";

                // Skipped when a certificate is already held, so in watcher mode the certificate
                // is not reloaded for every file while the shared setting keeps it.
                if (DavcnaBlagajnaNastavitve.Mojcertifikat == null)
                {
                    try
                    {

                        if (DavcnaBlagajnaNastavitve.CertifikatDatoteka)
                        {
                            if (!File.Exists(DavcnaBlagajnaNastavitve.CertifikatDatotekaPot))
                            {
                                Console.WriteLine("Napaka; Datoteka s certifikatom ne obstaja.");
                                return;
                            }

                            string extension = Path.GetExtension(DavcnaBlagajnaNastavitve.CertifikatDatotekaPot);
                            if (extension != null && !extension.Equals(".p12") && !extension.Equals(".cer") && !extension.Equals(".pfx"))
                            {
                                Console.WriteLine("Napaka; Datoteka je lahko tipa p12, cer ali pfx.");
                                return;
                            }

                            DavcnaBlagajnaNastavitve.Mojcertifikat = Certificate.GetCertFromFile(DavcnaBlagajnaNastavitve.CertifikatDatotekaPot, DavcnaBlagajnaNastavitve.CertifikatDatotekageslo);
                        }
                        else
                        {
                            DavcnaBlagajnaNastavitve.Mojcertifikat = Certificate.GetCertFromStore(DavcnaBlagajnaNastavitve.DavcnaStevilka);
                        }



                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Napaka; Certifikata ni mogoče naložiti.");
                        return;
                    }
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Napaka; Nepravilni parametri - " + vmesni);
                return;
            }

            try
            { 
                // Any exception from a builder, such as a parse error in the text file or a
                // failure while sending, ends here with a generic message and no ZOI or node ID.
                switch (DavcnaBlagajnaNastavitve.sporocilo)
                {
                    case DavcnaBlagajnaNastavitve.Sporocilo.Racun:
                        UstvariRacun();
                        break;
                    case DavcnaBlagajnaNastavitve.Sporocilo.Vkr:
                        UstvariVKR();
                        break;
                    case DavcnaBlagajnaNastavitve.Sporocilo.Prostor:
                        UstvariPP();
                        break;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Napaka; Napaka pri obdelavi.");
            }
        }




        /// <summary>
        /// Builds a sales-book invoice request from a 21-line text file, or takes the XML file as
        /// it is, then signs and sends it and reports the node ID and any error text to the console
        /// and the output file. Every request field comes from a fixed line index.
        /// </summary>
        public static void UstvariVKR()
        {
            InvoiceRequest zahtevekObjektVKR = null;
            if (DavcnaBlagajnaNastavitve.tipDatoteke == DavcnaBlagajnaNastavitve.TipDatoteke.Text)
            {

                // A clone of the thread culture with a comma as decimal separator, so
                // decimal.Parse reads 12,50 as 12.5; the change stays on this thread after the
                // method returns.
                CultureInfo customCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
                customCulture.NumberFormat.NumberDecimalSeparator = ",";
                Thread.CurrentThread.CurrentCulture = customCulture;



                string[] vsebinaDatoteke = File.ReadAllLines(DavcnaBlagajnaNastavitve.VhodnaDatoteka);

                // The line array is forced to 21 entries: lines past index 20 are dropped, and the
                // new slots that Resize fills with null become empty strings, so blank trailing
                // fields need no lines. Assigning elements while a foreach walks the same array is
                // allowed for arrays.
                Array.Resize(ref vsebinaDatoteke, 21);
                int indexI = 0;
                foreach (string v in vsebinaDatoteke)
                {

                    if (v == null)
                    {
                        vsebinaDatoteke[indexI] = "";
                    }

                    indexI++;
                }



                List<VAT> listaVat = null;

                if ((vsebinaDatoteke[9].Trim().Length > 0) || (vsebinaDatoteke[12].Trim().Length > 0))
                {
                    listaVat = new List<VAT>();
                    if (vsebinaDatoteke[9].Trim().Length > 0)
                    {
                        VAT novaVAT = new VAT
                        {
                            TaxRate = decimal.Parse(vsebinaDatoteke[9].Trim()),
                            TaxAmount = decimal.Parse(vsebinaDatoteke[11].Trim()),
                            TaxableAmount = decimal.Parse(vsebinaDatoteke[10].Trim())
                        };
                        listaVat.Add(novaVAT);
                    }

                    if (vsebinaDatoteke[12].Trim().Length > 0)
                    {
                        VAT novaVAT2 = new VAT
                        {
                            TaxRate = decimal.Parse(vsebinaDatoteke[12].Trim()),
                            TaxAmount = decimal.Parse(vsebinaDatoteke[14].Trim()),
                            TaxableAmount = decimal.Parse(vsebinaDatoteke[13].Trim())
                        };
                        listaVat.Add(novaVAT2);
                    }
                }



                // Field map: 0 tax number, 1 issue date kept as text, 2 invoice number, 3 set
                // number, 4 serial number, 5 premise ID, 6 customer VAT number, 7 invoice amount,
                // 8 payment amount, 15 to 19 optional amounts, 20 seller tax number. Optional
                // fields become null when blank. The header carries local time in the sortable "s"
                // pattern and a fresh GUID per request.
                zahtevekObjektVKR = new InvoiceRequest
                {
                    Header = new _Header
                    {
                        DateTime = DateTime.Now.ToString("s"),
                        MessageID = Guid.NewGuid()
                    },
                    SalesBookInvoice = new _SalesBookInvoice
                    {
                        TaxNumber = vsebinaDatoteke[0].Trim(),
                        IssueDate = vsebinaDatoteke[1].Trim(),
                        SalesBookIdentifier = new SalesBookIdentifier
                        {
                            InvoiceNumber = int.Parse(vsebinaDatoteke[2].Trim()),
                            SetNumber = vsebinaDatoteke[3].Trim(),
                            SerialNumber = vsebinaDatoteke[4].Trim()
                        },
                        BusinessPremiseID = vsebinaDatoteke[5].Trim(),
                        CustomerVATNumber = vsebinaDatoteke[6].Trim().Length > 0 ? vsebinaDatoteke[6].Trim() : null,
                        InvoiceAmount = decimal.Parse(vsebinaDatoteke[7].Trim()),
                        PaymentAmount = decimal.Parse(vsebinaDatoteke[8].Trim()),

                        TaxesPerSeller = new TaxesPerSeller
                        {
                            SellerTaxNumber = vsebinaDatoteke[20].Trim().Length > 0 ? int.Parse(vsebinaDatoteke[20].Trim()) : null,
                            ExemptVATTaxableAmount = vsebinaDatoteke[15].Trim().Length > 0 ? decimal.Parse(vsebinaDatoteke[15].Trim()) : null,
                            ReverseVATTaxableAmount = vsebinaDatoteke[16].Trim().Length > 0 ? decimal.Parse(vsebinaDatoteke[16].Trim()) : null,
                            NontaxableAmount = vsebinaDatoteke[17].Trim().Length > 0 ? decimal.Parse(vsebinaDatoteke[17].Trim()) : null,
                            SpecialTaxRulesAmount = vsebinaDatoteke[18].Trim().Length > 0 ? decimal.Parse(vsebinaDatoteke[18].Trim()) : null,
                            OtherTaxesAmount = vsebinaDatoteke[19].Trim().Length > 0 ? decimal.Parse(vsebinaDatoteke[19].Trim()) : null,
                            Vats = listaVat
                        }

                    }
                };



            }

            
            


            // Checked after the text parse, so parse errors surface first; in XML mode this is the
            // first step.
            if (DavcnaBlagajnaNastavitve.Mojcertifikat == null)
            {
                if(_izpisuj)
                {
                    Console.WriteLine("NP;NP;Napaka, certifikata ni mogoče najti ali prebrati.");
                }
                
                return;
            }


            
            XMLData vhod = null;

            // In XML mode the request object is never built and the file text is used; in text
            // mode Ovojnica builds the envelope. The strict UTF8Encoding throws on invalid bytes,
            // which ends in the catch below.
            string zahtevekNiz = null;
            try
            {
                if (DavcnaBlagajnaNastavitve.tipDatoteke == DavcnaBlagajnaNastavitve.TipDatoteke.XML)
                {
                    zahtevekNiz = File.ReadAllText(DavcnaBlagajnaNastavitve.VhodnaDatoteka, new UTF8Encoding(false, true));
                }
                else if (DavcnaBlagajnaNastavitve.tipDatoteke == DavcnaBlagajnaNastavitve.TipDatoteke.Text)
                {
                    zahtevekNiz = Ovojnica.UstvariOvojnicoRacun(zahtevekObjektVKR);
                }
            }
            catch (Exception)
            {
                // When the shared node ID is already set it is printed in place of the error text;
                // otherwise the NP-prefixed message appears. The same pattern runs through all the
                // messages that follow.
                if (_izpisuj)
                {
                    Console.WriteLine(DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP;Napaka pri branju datoteke ali objekta.");
                }
                return;
            }

            try
            {
                if (zahtevekNiz == null)
                {
                    if (_izpisuj)
                    {
                        Console.WriteLine(DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP;Napaka - prazni podatki.");
                    }
                    return;
                }
                vhod = new XMLData(zahtevekNiz);
            }
            catch (Exception)
            {
                if (_izpisuj)
                {
                    Console.WriteLine(DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP;Napaka pri obdelavi podatkov - nepravilni podatki.");
                }
                return;
            }
            SOAP zahtevek = null;
            try
            {
                // The result of IzvediPodpis is what SOAP carries; failures in this step are
                // reported as signing errors.
                zahtevek = new SOAP(vhod.IzvediPodpis());
            }
            catch (Exception)
            {
                if (_izpisuj)
                {
                    Console.WriteLine(DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP;Napaka pri podpisovanju zahtevka.");
                }
                return;
            }
            
             // Execute is not wrapped, so a network or server failure throws up to
             // ObdelavaIzKonzole. The lines below read the outcome from the shared settings rather
             // than from a return value.
             HandleSoapResponse.ObdelajOdgovor(zahtevek.Execute());

             // A non-null error marker takes the error path: the console shows the node ID or NP,
             // a semicolon and the description. The output file gets the same two lines as on
             // success, node ID or NP and the description or an empty line.
             if (DavcnaBlagajnaNastavitve.OdgFursResponeNapaka != null)
             {
                 if (_izpisuj)
                 {
                     Console.WriteLine((DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP")  + ";" + DavcnaBlagajnaNastavitve.OdgFursResponseOpisNapake);
                 }
                 
                 if (DavcnaBlagajnaNastavitve.IzhodnaDatoteka != null)
                 {
                     string[] izhodneVrstice = {DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP", DavcnaBlagajnaNastavitve.OdgFursResponseOpisNapake ?? ""};
                     File.WriteAllLines(DavcnaBlagajnaNastavitve.IzhodnaDatoteka, izhodneVrstice);
                 }

                 return;
             }
             
             if (DavcnaBlagajnaNastavitve.IzhodnaDatoteka != null)
             {
                 string[] izhodneVrstice = {DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP", DavcnaBlagajnaNastavitve.OdgFursResponseOpisNapake ?? ""};
                 File.WriteAllLines(DavcnaBlagajnaNastavitve.IzhodnaDatoteka, izhodneVrstice);
             }
             if (_izpisuj)
             {
                 Console.WriteLine((DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP") + ";");
             }
            
             // Only the success path resets here; error paths rely on the reset at the start of
             // the next ObdelavaIzKonzole call.
             DavcnaBlagajnaNastavitve.ResetSpremenljivk();
        }

        /// <summary>
        /// Builds a business-premise request from a text file of at least 15 lines, or takes the
        /// XML file as it is, then signs, sends and reports like UstvariVKR. The lines are not
        /// padded, so a shorter file throws IndexOutOfRangeException, which ObdelavaIzKonzole
        /// reports as a processing error.
        /// </summary>
        public static void UstvariPP()
        {
            BusinessPremiseRequest zahtevekObjekt = null;
            if (DavcnaBlagajnaNastavitve.tipDatoteke == DavcnaBlagajnaNastavitve.TipDatoteke.Text)
            {
                
               
                //zapolni template in ustvari zahtevek

                string[] vsebinaDatoteke = File.ReadAllLines(DavcnaBlagajnaNastavitve.VhodnaDatoteka);

                RealEstateBP nepremicnina = null;
                if (vsebinaDatoteke[4].Trim().Length == 0)
                {
                    nepremicnina = new RealEstateBP
                    {
                        PropertyID = new PropertyID
                        {
                            CadastralNumber = vsebinaDatoteke[5].Trim(),
                            BuildingNumber = vsebinaDatoteke[6].Trim(),
                            BuildingSectionNumber = vsebinaDatoteke[7].Trim()
                        },
                        Address = new Address
                        {
                            Street = vsebinaDatoteke[8].Trim(),
                            HouseNumber = vsebinaDatoteke[9].Trim(),
                            HouseNumberAdditional = vsebinaDatoteke[10].Trim().Length > 0 ? vsebinaDatoteke[10].Trim() : null,
                            Community = vsebinaDatoteke[11].Trim(),
                            City = vsebinaDatoteke[12].Trim(),
                            PostalCode = vsebinaDatoteke[13].Trim()
                        }
                    };
                }

                zahtevekObjekt = new BusinessPremiseRequest
                {
                    Header = new _Header
                    {
                        DateTime = DateTime.Now.ToString("s"),
                        MessageID = Guid.NewGuid()
                    },

                    BusinessPremise = new _BusinessPremise
                    {
                        TaxNumber = vsebinaDatoteke[0].Trim(),
                        BusinessPremiseID = vsebinaDatoteke[1].Trim(),
                        ValidityDate = vsebinaDatoteke[2].Trim(),
                        SpecialNotes = vsebinaDatoteke[3].Trim(),
                        ClosingTag = vsebinaDatoteke.Length >= 16 ? (vsebinaDatoteke[15].Trim().Length > 0 ? vsebinaDatoteke[15].Trim() :null):null,
                        BPIdentifier = new BPIdentifier
                        {
                            PremiseType = vsebinaDatoteke[4].Trim().Length>0 ? vsebinaDatoteke[4].Trim():null,
                            RealEstateBP = nepremicnina
                        },
                        SoftwareSupplier = new SoftwareSupplier
                        {
                            TaxNumber = vsebinaDatoteke[14].Trim()
                        }
                    }
                };

            }

            if (DavcnaBlagajnaNastavitve.Mojcertifikat == null)
            {
                if(_izpisuj)
                {
                    Console.WriteLine("NP;NP;Napaka, certifikata ni mogoče najti ali prebrati.");
                }

                return;
            }


            XMLData vhod = null;
            
            string zahtevekNiz = null;
            try
            {
                if (DavcnaBlagajnaNastavitve.tipDatoteke == DavcnaBlagajnaNastavitve.TipDatoteke.XML)
                {
                    zahtevekNiz = File.ReadAllText(DavcnaBlagajnaNastavitve.VhodnaDatoteka, new UTF8Encoding(false, true));
                }
                else if (DavcnaBlagajnaNastavitve.tipDatoteke == DavcnaBlagajnaNastavitve.TipDatoteke.Text)
                {
                    zahtevekNiz = Ovojnica.UstvariOvojnicoProstor(zahtevekObjekt);
                }
            }
            catch (Exception)
            {
                if(_izpisuj)
                {
                    Console.WriteLine(DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP;Napaka pri branju datoteke ali objekta.");
                }
                
                return;
            }

            try
            {
                if (zahtevekNiz == null)
                {
                    if(_izpisuj)
                    {
                        Console.WriteLine(DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP;Napaka - prazni podatki.");
                    }
                    
                    return;
                }
                vhod = new XMLData(zahtevekNiz);
            }
            catch (Exception)
            {
                if(_izpisuj)
                {
                    Console.WriteLine(DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP;Napaka pri obdelavi podatkov - nepravilni podatki.");
                }
                
                return;
            }
            SOAP zahtevek = null;
            try
            {
                zahtevek = new SOAP(vhod.IzvediPodpis());
            }
            catch (Exception)
            {
                if(_izpisuj)
                {
                    Console.WriteLine(DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP;Napaka pri podpisovanju zahtevka.");
                }
                return;
            }

            // As in UstvariVKR, sending is outside any local try and the outcome is read from the
            // shared settings.
            HandleSoapResponse.ObdelajOdgovor(zahtevek.Execute());
            

            if (DavcnaBlagajnaNastavitve.OdgFursResponeNapaka != null)
            {
                if (_izpisuj)
                {
                    Console.WriteLine((DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP") + ";" + DavcnaBlagajnaNastavitve.OdgFursResponseOpisNapake);
                }

                if (DavcnaBlagajnaNastavitve.IzhodnaDatoteka != null)
                {
                    string[] izhodneVrstice = { DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP", DavcnaBlagajnaNastavitve.OdgFursResponseOpisNapake ?? "" };
                    File.WriteAllLines(DavcnaBlagajnaNastavitve.IzhodnaDatoteka, izhodneVrstice);
                }

                return;
            }

            if (DavcnaBlagajnaNastavitve.IzhodnaDatoteka != null)
            {
                string[] izhodneVrstice = { DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP", DavcnaBlagajnaNastavitve.OdgFursResponseOpisNapake ?? "" };
                File.WriteAllLines(DavcnaBlagajnaNastavitve.IzhodnaDatoteka, izhodneVrstice);
            }
            if (_izpisuj)
            {
                Console.WriteLine((DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP") + ";");
            }
            
            DavcnaBlagajnaNastavitve.ResetSpremenljivk();

        }

        /// <summary>
        /// Sends an echo request and prints the node ID or NP, followed by the error text when the
        /// reply carries one. It always prints, whatever _izpisuj holds, and writes no output file.
        /// </summary>
        public static void UstvariEcho()
        {
            var zahtevekObjekt = new EchoRequest();

            DavcnaBlagajnaNastavitve.PripravaSpremenljivk(DavcnaBlagajnaNastavitve.Sporocilo.Echo);

            CultureInfo customCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            customCulture.NumberFormat.NumberDecimalSeparator = ",";
            Thread.CurrentThread.CurrentCulture = customCulture;
            
            
            
            if (DavcnaBlagajnaNastavitve.Mojcertifikat == null)
            {
                Console.WriteLine("NP;NP;Napaka, certifikata ni mogoče najti ali prebrati.");
                return;
            }


            XMLData vhod = null;

            string zahtevekNiz = null;
            try
            {
                zahtevekNiz = Ovojnica.UstvariOvojnicoEcho(zahtevekObjekt);
            }
            catch (Exception)
            {
                Console.WriteLine(DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP;Napaka pri branju datoteke ali objekta.");
                return;
            }

            try
            {
                if (zahtevekNiz == null)
                {
                    Console.WriteLine(DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP;Napaka - prazni podatki.");
                    return;
                }
                vhod = new XMLData(zahtevekNiz);
            }
            catch (Exception)
            {
                Console.WriteLine(DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP;Napaka pri obdelavi podatkov - nepravilni podatki.");
                return;
            }
            SOAP zahtevek = null;
            try
            {
                zahtevek = new SOAP(vhod.IzvediPodpis());
            }
            catch (Exception)
            {
                Console.WriteLine(DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP;Napaka pri podpisovanju zahtevka.");
                return;
            }
             HandleSoapResponse.ObdelajOdgovor(zahtevek.Execute());

             if (DavcnaBlagajnaNastavitve.OdgFursResponeNapaka != null)
             {
                 Console.WriteLine((DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP") + ";" + DavcnaBlagajnaNastavitve.OdgFursResponseOpisNapake);
                 return;
             }

             Console.WriteLine((DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP") + ";");


             // Both reset calls run only after a reply without an error; an error reply returns
             // before them.
             FursGrafikaQr.IzdelajQrPonastaviSpremenljivke();



             DavcnaBlagajnaNastavitve.ResetSpremenljivk();

        }



        public static void UstvariRacun()
        {
            bool potrdiObstoj = true;
            InvoiceRequest zahtevekObjekt = null;
                if (DavcnaBlagajnaNastavitve.tipDatoteke == DavcnaBlagajnaNastavitve.TipDatoteke.Text)
                {

                    CultureInfo customCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
                    customCulture.NumberFormat.NumberDecimalSeparator = ",";
                    Thread.CurrentThread.CurrentCulture = customCulture;



                    string[] vsebinaDatoteke = File.ReadAllLines(DavcnaBlagajnaNastavitve.VhodnaDatoteka);

                    // Padded to 28 entries as in UstvariVKR, and lines past index 27 are dropped.
                    Array.Resize(ref vsebinaDatoteke, 28);
                    int indexI = 0;
                    foreach (string v in vsebinaDatoteke)
                    {
                        
                        if (v == null)
                        {
                            vsebinaDatoteke[indexI] = "";
                        }

                        indexI++;
                    }

                    potrdiObstoj = vsebinaDatoteke[26].Length > 0 ? !vsebinaDatoteke[26].Trim().Equals("0") : true;



                    List<VAT> listaVat = null;

                    // Same two VAT groups and field order as in UstvariVKR: rate, taxable amount,
                    // tax amount.
                    if ((vsebinaDatoteke[9].Trim().Length > 0) || (vsebinaDatoteke[12].Trim().Length > 0))
                    {
                        listaVat = new List<VAT>();
                        if (vsebinaDatoteke[9].Trim().Length > 0)
                        {
                            VAT novaVAT = new VAT
                            {
                                TaxRate = decimal.Parse(vsebinaDatoteke[9].Trim()),
                                TaxAmount = decimal.Parse(vsebinaDatoteke[11].Trim()),
                                TaxableAmount = decimal.Parse(vsebinaDatoteke[10].Trim())
                            };
                            listaVat.Add(novaVAT);
                        }

                        if (vsebinaDatoteke[12].Trim().Length > 0)
                        {
                            VAT novaVAT = new VAT
                            {
                                TaxRate = decimal.Parse(vsebinaDatoteke[12].Trim()),
                                TaxAmount = decimal.Parse(vsebinaDatoteke[14].Trim()),
                                TaxableAmount = decimal.Parse(vsebinaDatoteke[13].Trim())
                            };
                            listaVat.Add(novaVAT);
                        }
                    }

                    ReferenceInvoice referencnaFaktura = null;

                    
                    if(vsebinaDatoteke[22].Trim().Length>0)
                    {
                        referencnaFaktura = new ReferenceInvoice
                        {
                            ReferenceInvoiceIdentifier = new ReferenceInvoiceIdentifier
                            {
                                BusinessPremiseID = vsebinaDatoteke[22].Trim(),
                                ElectronicDeviceID = vsebinaDatoteke[23].Trim(),
                                InvoiceNumber = int.Parse(vsebinaDatoteke[24].Trim())
                            },
                            ReferenceInvoiceIssueDateTime = Convert.ToDateTime(vsebinaDatoteke[25].Trim())
                        };
                    }


                    // Field map: 0 tax number, 1 issue date-time, 2 numbering structure, 3 to 5
                    // premise ID, device ID and invoice number, 6 customer VAT number, 7 and 8
                    // invoice and payment amounts, 15 to 19 optional amounts, 20 operator tax
                    // number, 21 subsequent-submit flag, 27 seller tax number. SubsequentSubmit is
                    // true only for the exact text true; any other value, True included, gives
                    // null rather than false. ProtectedID is set to an empty string.
                    zahtevekObjekt = new InvoiceRequest
                    {
                        Header = new _Header
                        {
                            DateTime = DateTime.Now.ToString("s"),
                            MessageID = Guid.NewGuid()
                        },
                        Invoice = new _Invoice
                        {
                            TaxNumber = vsebinaDatoteke[0].Trim(),
                            IssueDateTime = Convert.ToDateTime(vsebinaDatoteke[1].Trim()),
                            NumberingStructure = vsebinaDatoteke[2].Trim(),
                            InvoiceIdentifier = new InvoiceIdentifier
                            {
                                BusinessPremiseID = vsebinaDatoteke[3].Trim(),
                                ElectronicDeviceID = vsebinaDatoteke[4].Trim(),
                                InvoiceNumber = int.Parse(vsebinaDatoteke[5].Trim())
                            },
                            CustomerVATNumber = vsebinaDatoteke[6].Trim().Length > 0 ? vsebinaDatoteke[6].Trim() : null,
                            InvoiceAmount = decimal.Parse(vsebinaDatoteke[7].Trim()),
                            PaymentAmount = decimal.Parse(vsebinaDatoteke[8].Trim()),
                            TaxesPerSeller = new TaxesPerSeller
                            {
                                SellerTaxNumber = vsebinaDatoteke[27].Trim().Length > 0 ? int.Parse(vsebinaDatoteke[27].Trim()) : null,
                                ExemptVATTaxableAmount = vsebinaDatoteke[15].Trim().Length > 0 ? decimal.Parse(vsebinaDatoteke[15].Trim()) : null,
                                ReverseVATTaxableAmount = vsebinaDatoteke[16].Trim().Length > 0 ? decimal.Parse(vsebinaDatoteke[16].Trim()) : null,
                                NontaxableAmount = vsebinaDatoteke[17].Trim().Length > 0 ? decimal.Parse(vsebinaDatoteke[17].Trim()) : null,
                                SpecialTaxRulesAmount = vsebinaDatoteke[18].Trim().Length > 0 ? decimal.Parse(vsebinaDatoteke[18].Trim()) : null,
                                OtherTaxesAmount = vsebinaDatoteke[19].Trim().Length > 0 ? decimal.Parse(vsebinaDatoteke[19].Trim()) : null,
                                Vats = listaVat
                            },

                            OperatorTaxNumber = vsebinaDatoteke[20].Trim(),
                            SubsequentSubmit = vsebinaDatoteke[21].Trim().Length > 0 ? (vsebinaDatoteke[21].Trim().Equals("true") ? true : null) : null,
                            ProtectedID = "",
                            ReferenceInvoice = referencnaFaktura
                        }
                    };


                    DavcnaBlagajnaNastavitve.QrInvoiceTaxNumber = vsebinaDatoteke[0].Trim();
                    DavcnaBlagajnaNastavitve.QrInvoiceIssueDateTime = Convert.ToDateTime(vsebinaDatoteke[1].Trim());
                }


            if (DavcnaBlagajnaNastavitve.Mojcertifikat == null)
            {
                if(_izpisuj)
                {
                    Console.WriteLine("NP;NP;Napaka, certifikata ni mogoče najti ali prebrati.");
                }

                return;
            }


            XMLData vhod = null;
            
            string zahtevekNiz = null;
            try
            {
                if (DavcnaBlagajnaNastavitve.tipDatoteke == DavcnaBlagajnaNastavitve.TipDatoteke.XML)
                {
                    zahtevekNiz = File.ReadAllText(DavcnaBlagajnaNastavitve.VhodnaDatoteka, new UTF8Encoding(false, true));
                }
                else if (DavcnaBlagajnaNastavitve.tipDatoteke == DavcnaBlagajnaNastavitve.TipDatoteke.Text)
                {
                    zahtevekNiz = Ovojnica.UstvariOvojnicoRacun(zahtevekObjekt);
                }
            }
            catch (Exception)
            {
                // Invoice messages start with IzracunanZoi and a semicolon, whatever that field
                // holds at this point, so every line splits on semicolons into ZOI, node ID and
                // error text.
                if(_izpisuj)
                {
                    Console.WriteLine(DavcnaBlagajnaNastavitve.IzracunanZoi + ";" + (DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP;Napaka pri branju datoteke ali objekta."));
                }
                
                return;
            }

            try
            {
                if (zahtevekNiz == null)
                {
                    if(_izpisuj)
                    {
                        Console.WriteLine(DavcnaBlagajnaNastavitve.IzracunanZoi + ";" + (DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP;Napaka - prazni podatki."));
                    }
                    
                    return;
                }
                vhod = new XMLData(zahtevekNiz);
            }
            catch (Exception)
            {
                if(_izpisuj)
                {
                    Console.WriteLine(DavcnaBlagajnaNastavitve.IzracunanZoi + ";" + (DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP;Napaka pri obdelavi podatkov - nepravilni podatki."));
                }
                return;
            }
            SOAP zahtevek = null;
            try
            {
                zahtevek = new SOAP(vhod.IzvediPodpis());
            }
            catch (Exception)
            {
                if(_izpisuj)
                {
                    Console.WriteLine(DavcnaBlagajnaNastavitve.IzracunanZoi + ";" + (DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP;Napaka pri podpisovanju zahtevka."));
                }
                return;
            }

            // With sending off the request is signed but not sent: the output file gets the ZOI
            // and two empty lines, the console shows ZOI;; and the shared state is reset. A
            // failure writing the file or the QR code prints a message starting with ;; even when
            // _izpisuj is off.
            if (!potrdiObstoj)
            {
                try
                {
                    if (DavcnaBlagajnaNastavitve.IzhodnaDatoteka != null)
                    {
                        string[] izhodneVrstice = { DavcnaBlagajnaNastavitve.IzracunanZoi, "", "" };
                        File.WriteAllLines(DavcnaBlagajnaNastavitve.IzhodnaDatoteka, izhodneVrstice);
                        if (FursGrafikaQr.QrKodaIzdelava)
                        {
                            FursGrafikaQr.IzdelajQr(DavcnaBlagajnaNastavitve.IzracunanZoi, DavcnaBlagajnaNastavitve.QrInvoiceTaxNumber, DavcnaBlagajnaNastavitve.QrInvoiceIssueDateTime, DavcnaBlagajnaNastavitve.IzhodnaDatoteka);
                            // Cleared after each drawing so a later request does not pick up this
                            // tax number.
                            DavcnaBlagajnaNastavitve.QrInvoiceTaxNumber = "";
                        }

                    }

                    if (_izpisuj)
                    {
                        Console.WriteLine(DavcnaBlagajnaNastavitve.IzracunanZoi + ";;");
                    }


                }
                catch
                {
                    Console.WriteLine(";;Napaka pri ustvarjanju ZOI in/ali QR kode");
                }


                FursGrafikaQr.IzdelajQrPonastaviSpremenljivke();
                DavcnaBlagajnaNastavitve.ResetSpremenljivk();

                return;
                
            }

            // Execute is not wrapped here either; a failure throws up to ObdelavaIzKonzole, which
            // prints only a generic message without the ZOI.
            HandleSoapResponse.ObdelajOdgovor(zahtevek.Execute());
            

            // On an error reply the ZOI, node ID or NP and the description are written, and
            // IzdelajQr still runs when QR output is on; the method then returns before the two
            // reset calls at the end.
            if (DavcnaBlagajnaNastavitve.OdgFursResponeNapaka != null)
            {
                if (_izpisuj)
                {
                    Console.WriteLine(DavcnaBlagajnaNastavitve.IzracunanZoi + ";" + (DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP") + ";" + DavcnaBlagajnaNastavitve.OdgFursResponseOpisNapake);
                }

                if (DavcnaBlagajnaNastavitve.IzhodnaDatoteka != null)
                {
                    string[] izhodneVrstice = { DavcnaBlagajnaNastavitve.IzracunanZoi, DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP", DavcnaBlagajnaNastavitve.OdgFursResponseOpisNapake ?? "" };
                    File.WriteAllLines(DavcnaBlagajnaNastavitve.IzhodnaDatoteka, izhodneVrstice);
                    if (FursGrafikaQr.QrKodaIzdelava)
                    {
                        FursGrafikaQr.IzdelajQr(DavcnaBlagajnaNastavitve.IzracunanZoi, DavcnaBlagajnaNastavitve.QrInvoiceTaxNumber, DavcnaBlagajnaNastavitve.QrInvoiceIssueDateTime, DavcnaBlagajnaNastavitve.IzhodnaDatoteka);
                        DavcnaBlagajnaNastavitve.QrInvoiceTaxNumber = "";
                    }
                }

                return;
            }

            if (DavcnaBlagajnaNastavitve.IzhodnaDatoteka != null)
            {
                string[] izhodneVrstice = { DavcnaBlagajnaNastavitve.IzracunanZoi, DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP", DavcnaBlagajnaNastavitve.OdgFursResponseOpisNapake ?? "" };
                File.WriteAllLines(DavcnaBlagajnaNastavitve.IzhodnaDatoteka, izhodneVrstice);
                if (FursGrafikaQr.QrKodaIzdelava)
                {
                    FursGrafikaQr.IzdelajQr(DavcnaBlagajnaNastavitve.IzracunanZoi, DavcnaBlagajnaNastavitve.QrInvoiceTaxNumber, DavcnaBlagajnaNastavitve.QrInvoiceIssueDateTime, DavcnaBlagajnaNastavitve.IzhodnaDatoteka);
                    DavcnaBlagajnaNastavitve.QrInvoiceTaxNumber = "";
                }
            }
            if (_izpisuj)
            {
                // The success line is ZOI;node ID; with an empty third field, keeping the same
                // three fields as the error line.
                Console.WriteLine(DavcnaBlagajnaNastavitve.IzracunanZoi + ";" + (DavcnaBlagajnaNastavitve.OdgFursNodeId ?? "NP") + ";");
            }
            

            // These resets run only on this success path and on the path that skips sending.
            FursGrafikaQr.IzdelajQrPonastaviSpremenljivke();
           
            DavcnaBlagajnaNastavitve.ResetSpremenljivk();

        }





    }
}

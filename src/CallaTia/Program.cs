/*
 * Command-line entry point that converts one address-layer directory. It parses options into local
 * settings, sets up the log file, runs ExportCSVFile and, only if that succeeds, CallPOIImporter
 * on the .poi file just written. The last segment of the -p path names the log file, the
 * intermediate .poi file and the default bitmap alike, which is how the export and the importer
 * call find the same file. At verbosity 0, the intermediate .poi file and the copied bitmaps are
 * deleted afterwards, and the importer's exit code becomes the process exit code.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Data.Common;
using System.Data.OleDb;
using FenveNix.Tools;

namespace CallaTia
{
    class Program
    {
        static void Main(string[] args)
        {
            int ReturnCode = 0;

            // Defaults used when an option is absent.
            string in_DataDir = ".";
            string in_DatabasePassword = "";
            string out_PoiDir = "..\\tns";
            string out_PoiFile = "Filename.dat";
            string out_BitmapDir = "..\\tns";
            string out_BitmapPrefix = "";
            int	in_Format = 0;
            int ContinentalCode = 2;
            string LogPath = ".\\log";

            // The default of 2 is the level at which the export logs every output line and writes
            // a KML file.
            int LogLevel = 2; 

            // parse command line
            try
            {
                // Each option takes the next argument as its value and skips it with i++. An
                // option given last with no value throws IndexOutOfRangeException, which ends
                // parsing with the settings read so far. A non-numeric -k or -v throws a different
                // exception and exits with code 1.
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case  "-p": in_DataDir = args[i + 1]; i++; break;
                        case  "-k": ContinentalCode = Convert.ToInt16(args[i + 1]); i++; break;
                        case  "-P": out_PoiDir  = args[i + 1]; i++; break;
                        case  "-D": out_PoiFile = args[i + 1]; i++; break;
                        case  "-B": out_BitmapDir  = args[i + 1]; i++; break;
                        case  "-l": LogPath = args[i + 1]; i++; break;
                        case  "-v": LogLevel = Convert.ToInt16(args[i + 1]); i++; break;
                        case "-pwd": in_DatabasePassword = args[i + 1]; i++; break;
                        // -h exits at once with code 0, so any arguments after it are ignored.
                        case  "-h": WriteHelp(); Environment.Exit(0); break;
                        // An unknown argument is reported and skipped, and parsing goes on with
                        // the next one. A value belonging to an unknown option is therefore
                        // reported as well.
                        default: Console.WriteLine("ERROR parsing command line parameter - invalid parameter " + args[i]); break;
                    }
                }
            }
            catch (IndexOutOfRangeException)
            {
                // no problem, all parameters processed
            }
            catch (Exception)
            {
                Console.WriteLine("ERROR parsing command line parameter - no logging");
                Environment.Exit(1);
            }

            // prepare log file
            string LogfileName =Path.GetFileNameWithoutExtension(Path.GetFileName(in_DataDir));

            // File logging is set up only when -l is not empty, and it lowers MaxLogLevel to
            // llDetail so that every level passes. With an empty -l the default llFatal stays in
            // effect, and the detail and error messages below are not printed at all.
            if (LogPath.Length > 0)
            {
                try
                {
                    Directory.CreateDirectory(LogPath);
                }
                catch
                {
                    Console.WriteLine("ERROR: can not create log file");
                    Environment.Exit(2);
                }

                // The log is named after the data directory plus _convert.log, and File.Create
                // replaces an earlier log of that name. Debug output from CLoggingHelper reaches
                // this stream through the listener added next.
                Stream MyStream = File.Create(LogPath + "\\" + LogfileName + "_convert.log");
                CLoggingHelper.MaxLogLevel = CLoggingHelper.eLogLevel.llDetail;
                Debug.Listeners.Add(new TextWriterTraceListener(MyStream));
            }

            // The start header and the parameter list are written only at verbosity 0. The
            // password is masked.
            if (LogLevel == 0)
            {
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, "CallaTia startet: " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, "");
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, "Command line parameters");
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, "");
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, " -p     " + in_DataDir);
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, " -pwd   " + (in_DatabasePassword.Length > 0 ? "********" : ""));
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, " -f     " + in_Format.ToString());
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, " -k     " + ContinentalCode.ToString());
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, " -P     " + out_PoiDir);
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, " -D     " + out_PoiFile);
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, " -B     " + out_BitmapDir);
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, " -l     " + LogPath);
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, " -v     " + LogLevel.ToString());
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, "");
            }

            CGeoMDB2CSV Export = new CGeoMDB2CSV();
            Console.WriteLine("");

            // LogfileName is passed as the CSV file name, so the export writes
            // out_PoiDir\LogfileName.poi.
            CGeoMDB2CSV.ReturnCodes Result = Export.ExportCSVFile(in_DataDir, in_DatabasePassword, out_PoiDir, LogfileName,  out_BitmapDir, out_BitmapPrefix, LogLevel);
            if (Result == CGeoMDB2CSV.ReturnCodes.s_OK)
            {
                    // The importer reads that .poi file as its input file and writes out_PoiFile
                    // into the same directory. Its result becomes the exit code: the importer's
                    // own code, or -2 or -1 from CallPOIImporter.
                    ReturnCode = Export.CallPOIImporter(out_PoiDir, LogfileName, out_BitmapDir, out_PoiDir, out_PoiFile, out_BitmapDir, in_Format, ContinentalCode, LogPath, LogLevel);
            }
            else
            {
                // Any export failure skips the importer and exits with 2, the same code used when
                // the log directory can't be created.
                ReturnCode = 2; 
            }

            // Cleanup happens only at verbosity 0; at other levels the copied bitmaps and the .poi
            // file stay for inspection.
            if (LogLevel == 0)
            {
                Export.DeleteTemporaryBitmaps();
                if (File.Exists(out_PoiDir + "\\" + LogfileName + ".poi")) File.Delete(out_PoiDir + "\\" + LogfileName + ".poi");
            }

            if (LogLevel == 0) CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, "Exported Adresses: " + Export.ExportedAdresses.ToString());
            CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, "Errors: " + Export.ErrorCount.ToString());
            CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, "Warnings: " + Export.WarningCount.ToString());
            CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, "");

            if (LogLevel == 0) CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, "CallaTia terminated: " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());

            // Flushed here because Environment.Exit ends the process right after, and the
            // listener's pending output would otherwise be lost.
            CLoggingHelper.Flush();

            Environment.Exit(ReturnCode);
        }

        private static void WriteHelp()
        {
            Console.WriteLine("CallaTia - version 1.0 r 1");
            Console.WriteLine("");
            Console.WriteLine("Input");
            Console.WriteLine("  -p  path to the data to be imported - must be set!");
            Console.WriteLine("  -pwd  password of the database (optional)");
            Console.WriteLine("  -k  continental code");
            Console.WriteLine("Output:");
            Console.WriteLine("  -P  path for the generated data");
            Console.WriteLine("  -D  name of the file to be generated");
            Console.WriteLine("  -B  path for the converted opms");
            Console.WriteLine("  -F  specifies the output format");
            Console.WriteLine("Control");
            Console.WriteLine("  -l  path for the log files");
            Console.WriteLine("  -v  verbosity");
            Console.WriteLine("  -h  shows this screen");
            Console.WriteLine("");
            Console.WriteLine("Calling without parameter, the following defaults will be used");
            Console.WriteLine("  -p  [not optional - must be set]");
            Console.WriteLine("  -f  0");
            Console.WriteLine("  -k  2");
            Console.WriteLine("  -P  ../tns/ ");
            Console.WriteLine("  -D  \"\"");
            Console.WriteLine("  -B  ../tns/ ");
            Console.WriteLine("  -F  0");
            Console.WriteLine("  -l  ../log/ ");
            Console.WriteLine("");
            Console.WriteLine("Without specifying a file name for the input data, all *.poi files will be imported.");
            Console.WriteLine("");
            Console.WriteLine("");
            Console.WriteLine("Input format enumeration:");
            Console.WriteLine("0: EPI_ATF");
            Console.WriteLine("1: EPI_NAVILOG  - not supported");
            Console.WriteLine("2: EPI_MAPSERV4 - not supported");
            Console.WriteLine("");
            Console.WriteLine("Output format enumeration:");
            Console.WriteLine("0: EPI_DF3DAT");
            Console.WriteLine("");
            Console.WriteLine("continental code");
            Console.WriteLine("0: ECC_EUROPE");
            Console.WriteLine("1: ECC_SOUTHAFRIKA");
            Console.WriteLine("2: ECC_NORTHAMERICA");
            Console.WriteLine("3: ECC_BRASIL");
            Console.WriteLine("4: ECC_AUSTRALIA");
            Console.WriteLine("5: ECC_CHINA");
            Console.WriteLine("");
            Console.WriteLine("verbosity");
            Console.WriteLine("0: ELL_ERRORSONLY");
            Console.WriteLine("1: ELL_HINTANDERROR");
            Console.WriteLine("2: ELL_PARANOIA");
        }        
    }
}

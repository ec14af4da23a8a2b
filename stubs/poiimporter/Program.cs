// Stand-in for poiimporter.exe, the outside POI importer that CallaTia starts after an export,
// written from its caller (CGeoMDB2CSV.CallPOIImporter). It checks each line of <-p>/<-d>.poi as
// CallaTia writes it and lists the POIs it takes in <-P>/<-D>, one plain line each: this output
// is not the device format of the real importer.
// Exit codes: 0 every line went in, 1 a line was refused, 2 a missing option or input file,
// 3 an input format or continental code it does not know.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PoiImporter
{
    class Program
    {
        // Fields of a line as CGeoMDB2CSV builds it.
        const int FIELDCOUNT = 35;
        const int NAMEFIELD = 0;
        const int LONFIELD = 7;
        const int LATFIELD = 8;
        const int IDFIELD = 9;

        static int Main(string[] args)
        {
            Dictionary<string, string> Options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2) Options[args[i]] = args[i + 1];

            foreach (string Option in new string[] { "-p", "-d", "-b", "-P", "-D" })
            {
                if (!Options.ContainsKey(Option))
                {
                    Console.WriteLine("poiimporter: option " + Option + " is missing");
                    return 2;
                }
            }

            int ContinentalCode;
            // 0: EPI_ATF is the only input format; continental codes run from 0: ECC_EUROPE to 5: ECC_CHINA.
            if (Options.ContainsKey("-f") && Options["-f"] != "0")
            {
                Console.WriteLine("poiimporter: input format " + Options["-f"] + " not supported");
                return 3;
            }
            if (Options.ContainsKey("-k") && (!int.TryParse(Options["-k"], out ContinentalCode) || ContinentalCode < 0 || ContinentalCode > 5))
            {
                Console.WriteLine("poiimporter: unknown continental code " + Options["-k"]);
                return 3;
            }

            Encoding enc = Encoding.GetEncoding(1252);
            string InputFile = Path.Combine(Options["-p"], Options["-d"] + ".poi");
            if (!File.Exists(InputFile))
            {
                Console.WriteLine("poiimporter: " + InputFile + " not found");
                return 2;
            }

            int Refused = 0;
            List<string> Imported = new List<string>();
            foreach (string Line in File.ReadAllLines(InputFile, enc))
            {
                if (Line.Length == 0) continue;
                string[] Fields = Line.Split(',');
                int Longitude = 0;
                int Latitude = 0;
                if (Fields.Length != FIELDCOUNT
                    || !int.TryParse(Fields[LONFIELD], out Longitude) || Math.Abs(Longitude) > 18000000
                    || !int.TryParse(Fields[LATFIELD], out Latitude) || Math.Abs(Latitude) > 9000000
                    || !File.Exists(Path.Combine(Options["-b"], Fields[FIELDCOUNT - 1])))
                {
                    Console.WriteLine("poiimporter: refused line " + Line);
                    Refused++;
                    continue;
                }
                Imported.Add(Fields[IDFIELD] + "\t" + Fields[NAMEFIELD] + "\t" + Longitude + "\t" + Latitude + "\t" + Fields[FIELDCOUNT - 1]);
            }

            Directory.CreateDirectory(Options["-P"]);
            File.WriteAllLines(Path.Combine(Options["-P"], Options["-D"]), Imported, enc);
            Console.WriteLine("poiimporter: " + Imported.Count + " POIs imported, " + Refused + " refused");
            return Refused == 0 ? 0 : 1;
        }
    }
}

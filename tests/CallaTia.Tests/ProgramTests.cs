/*
 * Runs CallaTia.exe end to end under Mono, each test in a fresh CallaTiaRun folder, and checks
 * exit codes, printed text, the files in tns and the convert logs under bin/log. Run starts the
 * program in bin, so ../Sample is the copied sample layer. Filename.dat, written by
 * poiimporter.exe beside it, shows which POIs the importer accepted.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace CallaTia.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void HelpPrintsUsageAndExitsWithZero()
        {
            CallaTiaRun Run = new CallaTiaRun();

            Assert.Equal(0, Run.Run("-h"));
            Assert.StartsWith("CallaTia - version 1.0 r 1", Run.Output);
            Assert.Contains("  -p  path to the data to be imported - must be set!", Run.Output);
            Assert.Contains("2: ELL_PARANOIA", Run.Output);
        }

        [Fact]
        public void ExportWritesThePoiFileAndTheImporterTakesIt()
        {
            CallaTiaRun Run = new CallaTiaRun();

            Assert.Equal(0, Run.Run("-p ../Sample -v 1"));
            // Commas in fields become spaces; A3's category "9" lies outside both bounded filter
            // rows as text, and the row without bounds names no bitmap, so it gets the default icon.
            Assert.Equal(
                "Dom,Domkloster 4,,50667,Köln  Innenstadt Altstadt-Nord,0,0,695812,5094129,A1,,,,,,,,,,Sehenswürdigkeit ,,,,,,,,,,,,,,,sight.bmp\r\n" +
                "Hafen,Große Elbstraße 1,,20095,Hamburg ,0,0,996913,5354453,A2,,,,,,,,,, ,,,,,,,,,,,,,,,harbour.bmp\r\n" +
                "Bahnhof,Europaplatz 1,,10557,Berlin Moabit,0,0,1336940,5252505,A3,,,,,,,,,,Hbf ,,,,,,,,,,,,,,,Sample.bmp\r\n",
                File.ReadAllText(Run.In("tns", "Sample.poi"), Encoding.GetEncoding(1252)));
            // The default icon is written beside the POI file under the layer's name, which is the
            // bitmap the third line names.
            Assert.True(File.Exists(Run.In("tns", "Sample.bmp")));
            // Filename.dat is poiimporter's output: one tab-separated line per POI of id, name,
            // longitude, latitude and bitmap. Three lines mean it refused none and found every
            // bitmap in the -b folder.
            Assert.Equal(new string[] { "A1\tDom\t695812\t5094129\tsight.bmp", "A2\tHafen\t996913\t5354453\tharbour.bmp", "A3\tBahnhof\t1336940\t5252505\tSample.bmp" },
                File.ReadAllLines(Run.In("tns", "Filename.dat")));
        }

        [Fact]
        public void ImporterExitCodeIsPassedOn()
        {
            CallaTiaRun Run = new CallaTiaRun();

            // the importer refuses continental code 7 with its exit code 3
            Assert.Equal(3, Run.Run("-p ../Sample -v 1 -k 7"));

            // Without the importer beside CallaTia.exe the export ends with 254 and says so in the
            // layer's convert log.
            File.Delete(Run.In("bin", "poiimporter.exe"));
            Assert.Equal(254, Run.Run("-p ../Sample -v 1"));
            Assert.Contains("ERROR: POIImporter.exe not found", File.ReadAllText(Run.In("bin", "log", "Sample_convert.log")));
        }

        [Fact]
        public void FailedExportsEndWithTheirExitCodes()
        {
            CallaTiaRun Run = new CallaTiaRun();

            Directory.CreateDirectory(Run.In("Empty"));
            // A folder with no database ends the run with 2.
            Assert.Equal(2, Run.Run("-p ../Empty"));

            Directory.CreateDirectory(Run.In("Broken"));
            // A file that is no database cannot be opened; the expected log text keeps the
            // backslash with which the program joins folder and file name.
            File.WriteAllText(Run.In("Broken", "GEO0001.MDB"), "no database");
            Assert.Equal(2, Run.Run("-p ../Broken"));
            Assert.Contains("ERROR: opening ../Broken\\GEO0001.MDB failed", File.ReadAllText(Run.In("bin", "log", "Broken_convert.log")));

            // A second database file beside GEO0001.MDB also ends the run with 2.
            File.Copy(Run.In("Sample", "GEO0001.MDB"), Run.In("Sample", "GEO0002.MDB"));
            Assert.Equal(2, Run.Run("-p ../Sample"));

            // A continental code that is no number gives 1, where poiimporter itself would answer
            // 3.
            Assert.Equal(1, Run.Run("-p ../Sample -k x"));
        }

        [Fact]
        public void AtVerbosity2BitmapsAre24BitAndTheKmlIsWhole()
        {
            CallaTiaRun Run = new CallaTiaRun();
            string BitmapDir = Run.In("bitmaps");

            Assert.Equal(0, Run.Run("-p ../Sample -B " + BitmapDir));
            // Five bitmaps land in the -B folder. The 16-bit word at offset 28 of a BMP file is
            // its bits per pixel, which must be 24.
            Assert.Equal(5, Directory.GetFiles(BitmapDir).Length);
            foreach (string Bitmap in Directory.GetFiles(BitmapDir))
                Assert.Equal(24, BitConverter.ToInt16(File.ReadAllBytes(Bitmap), 28));

            XNamespace Kml = "http://earth.google.com/kml/2.2";
            XDocument Overview = XDocument.Load(Run.In("tns", "Sample.kml"));
            // Each placemark's StyleMap leads to its normal Style, and every id is unique.
            Func<XName, string, XElement> ById = (Name, Url) => Overview.Descendants(Name).Single(e => "#" + (string)e.Attribute("id") == Url);
            string[] Icons = Overview.Descendants(Kml + "Placemark")
                .Select(p => ById(Kml + "StyleMap", p.Element(Kml + "styleUrl").Value))
                .Select(m => ById(Kml + "Style", m.Element(Kml + "Pair").Element(Kml + "styleUrl").Value))
                .Select(s => s.Descendants(Kml + "href").Single().Value).ToArray();
            // The hrefs are the -B folder joined with '/' to each bitmap name, in the order of the
            // lines in Sample.poi.
            Assert.Equal(new string[] { BitmapDir + "/sight.bmp", BitmapDir + "/harbour.bmp", BitmapDir + "/Sample.bmp" }, Icons);
        }

        [Fact]
        public void AtVerbosity0TheLogHoldsTheCountAndTemporaryFilesAreGone()
        {
            CallaTiaRun Run = new CallaTiaRun();

            Assert.Equal(0, Run.Run("-p ../Sample -v 0"));
            string Log = File.ReadAllText(Run.In("bin", "log", "Sample_convert.log"));
            Assert.Contains("CallaTia startet: ", Log);
            Assert.Contains("Exported Adresses: 3", Log);
            // At -v 0, no Sample.poi, Sample.bmp or Sample.kml is left in tns; only the importer's
            // Filename.dat remains.
            Assert.Equal(new string[] { "Filename.dat" }, Directory.GetFiles(Run.In("tns")).Select(Path.GetFileName));
        }
    }
}

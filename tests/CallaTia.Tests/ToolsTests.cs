/*
 * Tests the FenveNix.Tools helpers in process: CGeoCalc's Mercator, distance and NMEA conversions,
 * the KML that CKMLLogger writes, and CLoggingHelper's log folder and level filter. Tests that
 * change the thread culture, Console.Out or the static MaxLogLevel restore them in finally,
 * because these outlive the test and would change the results of others.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using FenveNix.Tools;
using Xunit;

namespace CallaTia.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void MercatorAndWgs84ConvertBothWays()
        {
            long X = 0;
            long Y = 0;
            // On a sphere of 6371 km: lon 180 is R * pi, lat 45 is R * ln(tan(67.5°)).
            Assert.True(CGeoCalc.GeodezToMercator(180, 45, ref X, ref Y));
            // 6371000 · π ≈ 20015086.8, so the result drops the fraction rather than rounding it.
            Assert.Equal(20015086, X);
            Assert.Equal(5615231, Y);

            double Longitude = 0;
            double Latitude = 0;
            // Converting to degrees and back may lose up to a metre, so the result may lie one
            // below the start.
            CGeoCalc.MercatorToGeodez(773708, 6603517, ref Longitude, ref Latitude);
            Assert.True(CGeoCalc.GeodezToMercator(Longitude, Latitude, ref X, ref Y));
            Assert.InRange(X, 773707, 773708);
            Assert.InRange(Y, 6603516, 6603517);

            // Y is 0 on the equator, which counts as a failed conversion.
            Assert.False(CGeoCalc.GeodezToMercator(10, 0, ref X, ref Y));
        }

        [Fact]
        public void CrowFlightDistanceOnTheSphere()
        {
            Assert.Equal(0, CGeoCalc.GeodezCrowFlightDistance(8.4, 49.0, 8.4, 49.0));
            // One degree along a meridian is R * pi / 180.
            Assert.Equal(111194.9, CGeoCalc.GeodezCrowFlightDistance(8.4, 49.0, 8.4, 50.0), 1);
            // Points less than a centimetre apart, whose cosine rounds above 1.
            Assert.Equal(0, CGeoCalc.GeodezCrowFlightDistance(8.4, 47.4, 8.4000001, 47.4), 1);
        }

        [Fact]
        public void NmeaValuesBecomeDegrees()
        {
            // NMEA gives ddmm.mmmm: 49° plus 22.9604 / 60 = 0.382673° makes 49.38267. S and W make
            // the result negative.
            Assert.Equal(49.38267, CGeoCalc.GPSPosToGeodez("N", "4922.9604"), 5);
            Assert.Equal(-49.38267, CGeoCalc.GPSPosToGeodez("S", "4922.9604"), 5);
            Assert.Equal(-8.375, CGeoCalc.GPSPosToGeodez("W", 822.5), 5);
            Assert.Equal(49.5, CGeoCalc.GPSPosToGeodez("N", 4930.0), 5);
            // 7.5 is 0° and 7.5 minutes, so 7.5 / 60 = 0.125°.
            Assert.Equal(0.125, CGeoCalc.GPSPosToGeodez("N", 7.5), 5);
            Assert.Equal(12.5, CGeoCalc.StringToDouble("12.5"));
            // Text that is no number gives -1.
            Assert.Equal(-1, CGeoCalc.StringToDouble("twelve"));

            // English texts with German number formats: '.' is a group separator there.
            CultureInfo Culture = Thread.CurrentThread.CurrentCulture;
            CultureInfo UICulture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            try
            {
                // The same results under de-DE show that the parsing does not follow the thread
                // culture.
                Assert.Equal(49.38267, CGeoCalc.GPSPosToGeodez("N", "4922.9604"), 5);
                Assert.Equal(12.5, CGeoCalc.StringToDouble("12.5"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = Culture;
                Thread.CurrentThread.CurrentUICulture = UICulture;
            }
        }

        [Fact]
        public void KmlPlacemarksCountTheirStylesAndWriteLonLatWithADot()
        {
            // A fresh folder under runs keeps Test.kml from meeting a file left by an earlier run.
            string Directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runs", Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Directory);
            CultureInfo Culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so the coordinates checked below show that
            // placemarks use a dot.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                WritePlaceMarks(Directory);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = Culture;
            }
            // The finalizer closes the file and writes the end of the document; on Mono the
            // logger is found unreachable at the second collection.
            for (int i = 0; i < 2; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            string Text;
            // FileShare.ReadWrite lets the file be read even while another handle on it is still
            // open for writing.
            using (StreamReader Reader = new StreamReader(new FileStream(Path.Combine(Directory, "Test.kml"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Text = Reader.ReadToEnd();
            Assert.EndsWith("</Placemark>\n</Folder>\n</Document>\n</kml>\n", Text);
            string[] Placemarks = Text.Split(new string[] { "<Placemark>" }, StringSplitOptions.None);
            // Splitting at the tag leaves the text before the first placemark plus one piece per
            // placemark: 4 pieces for 3 placemarks.
            Assert.Equal(4, Placemarks.Length);
            // The GPS position placemark takes a fixed style. Each piece also holds the styles
            // written before the next placemark, so the StyleMap Style0 and Style sn_Style0 for
            // a.bmp appear in the first piece, with the backslashes of its path turned into
            // slashes.
            Assert.Contains("<styleUrl>#msn_target_copy2</styleUrl>", Placemarks[1]);
            Assert.Contains("<href>C:/icons/a.bmp</href>", Placemarks[1]);
            Assert.Contains("<StyleMap id=\"Style0\">", Placemarks[1]);
            Assert.Contains("<Style id=\"sn_Style0\">", Placemarks[1]);
            // A and B then refer to Style0 and Style1: bitmaps get styles numbered from 0 in the
            // order they are added.
            Assert.Contains("<styleUrl>#Style0</styleUrl>", Placemarks[2]);
            Assert.Contains("<href>C:/icons/b.bmp</href>", Placemarks[2]);
            Assert.Contains("<styleUrl>#Style1</styleUrl>", Placemarks[3]);
            for (int i = 1; i < 4; i++)
                Assert.Contains("<coordinates>\n8.25,49.5</coordinates>", Placemarks[i]);
        }

        // Kept out of the test's own frame, so that nothing holds the logger at the collection.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WritePlaceMarks(string Directory)
        {
            CKMLLogger Kml = new CKMLLogger(Directory, "Test", "Folder", "");
            Kml.AddPlaceMark(CKMLLogger.eLoggingType.LTGPSPosition, "Here", "", 8.25, 49.5);
            // The icon paths use backslashes on purpose; the assertions expect them written with
            // forward slashes.
            Kml.AddPlaceMark("C:\\icons\\a.bmp", "A", "", 8.25, 49.5);
            Kml.AddPlaceMark("C:\\icons\\b.bmp", "B", "", 8.25, 49.5);
        }

        [Fact]
        public void LogDirectoryFallsBackToTheDefaultWhenItCantBeCreated()
        {
            // A file is put at the Logs path beside the assembly; while it is there, LogDirectory
            // is expected to return the default it is given.
            string Logs = Path.GetDirectoryName(typeof(CLoggingHelper).Assembly.Location) + @"\Logs";
            File.Create(Logs).Close();
            try
            {
                Assert.Equal("default", CLoggingHelper.LogDirectory("default"));
            }
            finally
            {
                // The file is deleted again so that later runs can make a log folder there.
                File.Delete(Logs);
            }
        }

        [Fact]
        public void OnlyLevelsAtOrAboveMaxLogLevelGetThrough()
        {
            TextWriter Out = Console.Out;
            StringWriter Captured = new StringWriter();
            CLoggingHelper.eLogLevel MaxLogLevel = CLoggingHelper.MaxLogLevel;
            // Console output is captured and MaxLogLevel is set to llError. Both are process-wide,
            // so finally restores them.
            Console.SetOut(Captured);
            CLoggingHelper.MaxLogLevel = CLoggingHelper.eLogLevel.llError;
            try
            {
                // With llError as the bar, llCritical is dropped while llError and llFatal pass,
                // so llCritical ranks below llError. WriteLineIf with false writes nothing
                // whatever the level.
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llCritical, "critical");
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llError, "error");
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llFatal, "fatal");
                CLoggingHelper.WriteLineIf(CLoggingHelper.eLogLevel.llCritical, true, "critical if");
                CLoggingHelper.WriteLineIf(CLoggingHelper.eLogLevel.llFatal, false, "not wanted");
                CLoggingHelper.WriteLineIf(CLoggingHelper.eLogLevel.llFatal, true, "wanted");
            }
            finally
            {
                Console.SetOut(Out);
                CLoggingHelper.MaxLogLevel = MaxLogLevel;
            }
            // Only the three lines that got through remain, split on the platform's newline.
            Assert.Equal(new string[] { "error", "fatal", "wanted" }, Captured.ToString().Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}

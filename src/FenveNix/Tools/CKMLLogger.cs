/*
 * Writes a KML document of map placemarks to a file, one placemark per call. The constructor
 * creates the file, writes the XML header with a fixed set of shared icon styles, opens a Folder
 * and flushes. Each AddPlaceMark call then appends one flushed Placemark while holding a lock on
 * the instance. The finalizer later reopens the file in append mode to close the Folder, Document
 * and kml elements, so the file is not well-formed until the object is finalized. One overload
 * points its placemark at a style from the header; the other first writes a new numbered style
 * pair for a given icon image. If creating the file or its writer fails, the writer stays null and
 * both AddPlaceMark overloads write nothing.
 */
using System;
using System.IO;
using System.Threading;

namespace FenveNix.Tools {
   public class CKMLLogger {
      /// <summary>
      /// Selects the styleUrl in the first AddPlaceMark overload; both values currently map to the
      /// same header style.
      /// </summary>
      public enum eLoggingType {  LTNone,  LTGPSPosition }

      /// <summary>
      /// Full path of the .kml file; the finalizer reopens the file by this path, so it is kept
      /// even when creating the stream failed.
      /// </summary>
      private string m_LogFile;
      /// <summary>
      /// Underlying file stream, null if File.Create threw; the finalizer closes it before
      /// reopening the file.
      /// </summary>
      private Stream m_KMLLogFile;
      /// <summary>
      /// Writer that the constructor and both AddPlaceMark overloads write through; null means
      /// every placemark call is skipped.
      /// </summary>
      private StreamWriter m_KMLLogFileWriter;
      /// <summary>
      /// Suffix for the style ids written by the image-file AddPlaceMark overload; it starts at 0
      /// and is raised by one after each placemark that overload writes.
      /// </summary>
      private int m_StyleCount = 0;
      private Object m_KMLLoggerThreadLock = new Object();

      /// <summary>
      /// The writer is created and left open, and the document is closed only by the finalizer, so
      /// callers must keep nothing else holding the file open.
      /// </summary>
      public CKMLLogger(string LoggingDirecory, string LoggingFilename, string Name, string Description) {
         // An empty filename is replaced by a name with a timestamp to the second; a null filename
         // throws here because Length is read before any check.
         if (LoggingFilename.Length == 0) LoggingFilename = "KMLLog." + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
         // The path is joined with a backslash and gets a .kml extension, so directory "Logs" and
         // name "track" give "Logs\track.kml".
         m_LogFile = LoggingDirecory + "\\" + LoggingFilename + ".kml";
         CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, m_LogFile);

         try {
            // File.Create replaces any existing file at that path; if it throws, the error is
            // logged and the stream stays null, so no writer is made below.
            m_KMLLogFile = File.Create(m_LogFile);
         } catch ( Exception E ) {
            CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llError, "KML log: error creating file stream - " + E.Message);
         }

         if (m_KMLLogFile != null) {
            try {
               // With ASCII encoding, characters outside that range in names or descriptions are
               // written as '?'.
               m_KMLLogFileWriter = new StreamWriter(m_KMLLogFile, System.Text.Encoding.ASCII);
            } catch ( Exception E ) {
               CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llError, "KML log: error creating stream writer - " + E.Message);
            }
         }

         // The header and folder opening are written only when a writer exists, and the order
         // matters: the Folder must open inside the Document that WriteHeader opens.
         if (m_KMLLogFileWriter != null) {
            WriteHeader(m_KMLLogFileWriter);
            StartFolder(m_KMLLogFileWriter, Name, Description);
            // Flushing here puts the opening of the document on disk before any placemark is
            // added.
            m_KMLLogFileWriter.Flush();
         }
      }

      /// <summary>
      /// Closes the document from the finalizer. m_KMLLogFile is closed first, since the file can't
      /// be opened again while it is open, and the file is then opened again in append mode instead
      /// of using m_KMLLogFileWriter. Every exception is swallowed because an exception leaving a
      /// finalizer ends the process. If creating the file failed in the constructor, this still
      /// appends the closing tags to m_LogFile when that path can be opened.
      /// </summary>
      ~CKMLLogger()
      {
         try
         {
            // A new stream is used instead of m_KMLLogFileWriter, so the closing tags go through a
            // fresh writer and file handle.
            FileStream KMLLogFile = null;
            try
            {
               // Every placemark was flushed, so closing loses nothing.
               if (m_KMLLogFile != null) m_KMLLogFile.Close();
               // Append mode positions the stream at the end, so the closing tags follow the last
               // flushed placemark.
               KMLLogFile = new FileStream(m_LogFile, FileMode.Append, FileAccess.Write);
            }
            catch (Exception E)
            {
               CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llError, "KML log: error creating stream writer - " + E.Message);
            }

            // Stays null when the file could not be reopened, which skips the closing tags below.
            StreamWriter KMLLogFileWriter = null;
            if (KMLLogFile != null)
            {
               try
               {
                  KMLLogFileWriter = new StreamWriter(KMLLogFile, System.Text.Encoding.ASCII);
               }
               catch (Exception E)
               {
                  CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llError, "KML log: error creating stream writer - " + E.Message);
               }
            }

            // EndFolder must come before WriteFooter so that Folder closes inside Document and
            // Document inside kml.
            if (KMLLogFileWriter != null) {
               EndFolder(KMLLogFileWriter);
               WriteFooter(KMLLogFileWriter);
               // Close flushes the buffered closing tags and releases the file.
               KMLLogFileWriter.Close();
            }
         }
         catch
         {
         }
      }

      /// <summary>
      /// Writes one Placemark that uses a style defined by WriteHeader, looked up by LoggingType,
      /// with the map view placed over the point.
      /// </summary>
      public void AddPlaceMark(CKMLLogger.eLoggingType LoggingType, string Name, string Description, double Longitude, double Latitude)
      {
         // The lock is taken on the instance, the same object AddStyle and the other overload
         // lock, so calls from different threads never interleave lines of different placemarks.
         Monitor.Enter(this);
         try
         {
            if (m_KMLLogFileWriter != null) {
               m_KMLLogFileWriter.Write("<Placemark>\n");
               // CDATA keeps markup characters in Name literal; the newline after "<![CDATA["
               // becomes part of the name text, and a Name containing "]]>" would end the section
               // early.
               m_KMLLogFileWriter.Write("  <name><![CDATA[\n" + Name + "]]></name>\n");
               m_KMLLogFileWriter.Write("  <description><![CDATA[\n" + Description + "]]></description>\n");
               m_KMLLogFileWriter.Write("  <LookAt>\n");
               // ToString uses the current culture, so in a culture with a decimal comma 8.5
               // becomes "8,5"; the Replace turns it into "8.5", the form KML expects.
               m_KMLLogFileWriter.Write("    <longitude>\n" + Longitude.ToString().Replace(',', '.') + "</longitude>\n");
               m_KMLLogFileWriter.Write("    <latitude>\n" + Latitude.ToString().Replace(',', '.') + "</latitude>\n");
               m_KMLLogFileWriter.Write("    <altitude>0</altitude>\n");
               // LookAt range is the viewing distance in meters, fixed here for every placemark.
               m_KMLLogFileWriter.Write("    <range>400.5</range>\n");
               m_KMLLogFileWriter.Write("    <tilt>0</tilt>\n");
               m_KMLLogFileWriter.Write("    <heading>0</heading>\n");
               m_KMLLogFileWriter.Write("    <altitudeMode>relativeToGround</altitudeMode>\n");
               m_KMLLogFileWriter.Write("  </LookAt>\n");
               // Both enum values share the "msn_target_copy2" StyleMap written in the header; a
               // value outside the enum matches no case and the placemark gets no styleUrl.
               switch (LoggingType) {
                  case eLoggingType.LTNone : case eLoggingType.LTGPSPosition : m_KMLLogFileWriter.Write("  <styleUrl>#msn_target_copy2</styleUrl>\n"); break;
               }
               m_KMLLogFileWriter.Write("  <Point>\n");
               // KML coordinates are ordered longitude then latitude, with the same decimal-comma
               // replacement as above.
               m_KMLLogFileWriter.Write("    <coordinates>\n" + Longitude.ToString().Replace(',','.') + "," + Latitude.ToString().Replace(',','.') + "</coordinates>\n");
               m_KMLLogFileWriter.Write("  </Point>\n");
               m_KMLLogFileWriter.Write("</Placemark>\n");
               // Flushing after every placemark puts it on disk as soon as the call returns, which
               // the finalizer relies on when it closes the raw stream.
               m_KMLLogFileWriter.Flush();
            }
         }
         finally
         {
            // Exit in finally releases the lock even if a write throws, so a failed write does not
            // block other threads.
            Monitor.Exit(this);
         }
      }

      /// <summary>
      /// Writes a StyleMap under the given id and its normal and highlight Styles under the ids
      /// "sn_" and "sh_" + StyleName, pointing at a caller-supplied icon image. This is called only
      /// from inside the locked AddPlaceMark overload. Monitor is re-entrant, so the nested Enter
      /// on the same thread does not block.
      /// </summary>
      private void AddStyle(string StyleName, string ImageFilename) {
         Monitor.Enter(this);
         try {
            if (m_KMLLogFileWriter != null) {
               // The normal and highlight entries point to the two Styles below.
               m_KMLLogFileWriter.Write("\t<StyleMap id=\"" + StyleName + "\">\n");
               m_KMLLogFileWriter.Write("\t\t<Pair>\n");
               m_KMLLogFileWriter.Write("\t\t\t<key>normal</key>\n");
               m_KMLLogFileWriter.Write("\t\t\t<styleUrl>#sn_" + StyleName + "</styleUrl>\n");
               m_KMLLogFileWriter.Write("\t\t</Pair>\n");
               m_KMLLogFileWriter.Write("\t\t<Pair>\n");
               m_KMLLogFileWriter.Write("\t\t\t<key>highlight</key>\n");
               m_KMLLogFileWriter.Write("\t\t\t<styleUrl>#sh_" + StyleName + "</styleUrl>\n");
               m_KMLLogFileWriter.Write("\t\t</Pair>\n");
               m_KMLLogFileWriter.Write("\t</StyleMap>\n");
               m_KMLLogFileWriter.Write("\t<Style id=\"sn_" + StyleName + "\">\n");
               m_KMLLogFileWriter.Write("\t\t<IconStyle>\n");
               m_KMLLogFileWriter.Write("\t\t\t<scale>1.1</scale>\n");
               m_KMLLogFileWriter.Write("\t\t\t<Icon>\n");
               // Backslashes become forward slashes for the href, so "icons\car.png" is written as
               // "icons/car.png"; a null ImageFilename throws here.
               m_KMLLogFileWriter.Write("\t\t\t\t<href>" + ImageFilename.Replace("\\","/") + "</href>\n");
               m_KMLLogFileWriter.Write("\t\t\t</Icon>\n");
               m_KMLLogFileWriter.Write("\t\t</IconStyle>\n");
               m_KMLLogFileWriter.Write("\t\t<ListStyle>\n");
               m_KMLLogFileWriter.Write("\t\t</ListStyle>\n");
               m_KMLLogFileWriter.Write("\t</Style>\n");
               m_KMLLogFileWriter.Write("\t<Style id=\"sh_" + StyleName + "\">\n");
               m_KMLLogFileWriter.Write("\t\t<IconStyle>\n");
               // The highlight style differs from the normal one only by its larger scale, 1.3
               // against 1.1, so the icon grows when highlighted.
               m_KMLLogFileWriter.Write("\t\t\t<scale>1.3</scale>\n");
               m_KMLLogFileWriter.Write("\t\t\t<Icon>\n");
               m_KMLLogFileWriter.Write("\t\t\t\t<href>" + ImageFilename.Replace("\\", "/") + "</href>\n");
               m_KMLLogFileWriter.Write("\t\t\t</Icon>\n");
               m_KMLLogFileWriter.Write("\t\t</IconStyle>\n");
               m_KMLLogFileWriter.Write("\t\t<ListStyle>\n");
               m_KMLLogFileWriter.Write("\t\t</ListStyle>\n");
               m_KMLLogFileWriter.Write("\t</Style>\n");
            }
         }
         finally {
            Monitor.Exit(this);
         }
      }

      /// <summary>
      /// Writes a new style pair for ImageFilename and then a Placemark that references it; each
      /// call gets its own style, even when the image repeats.
      /// </summary>
      public void AddPlaceMark(string ImageFilename, string Name, string Description, double Longitude, double Latitude) {
         Monitor.Enter(this);
         try {
            if (m_KMLLogFileWriter != null) {
               // The style is written before the placemark that uses it. With m_StyleCount at 0
               // this writes StyleMap "Style0" with Styles "sn_Style0" and "sh_Style0", and the
               // placemark below refers to "#Style0".
               AddStyle("Style" + m_StyleCount.ToString(), ImageFilename);

               m_KMLLogFileWriter.Write("<Placemark>\n");
               m_KMLLogFileWriter.Write("  <name><![CDATA[\n" + Name + "]]></name>\n");
               m_KMLLogFileWriter.Write("  <description><![CDATA[\n" + Description + "]]></description>\n");
               m_KMLLogFileWriter.Write("  <LookAt>\n");
               m_KMLLogFileWriter.Write("    <longitude>\n" + Longitude.ToString().Replace(',', '.') + "</longitude>\n");
               m_KMLLogFileWriter.Write("    <latitude>\n" + Latitude.ToString().Replace(',', '.') + "</latitude>\n");
               m_KMLLogFileWriter.Write("    <altitude>0</altitude>\n");
               m_KMLLogFileWriter.Write("    <range>400.5</range>\n");
               m_KMLLogFileWriter.Write("    <tilt>0</tilt>\n");
               m_KMLLogFileWriter.Write("    <heading>0</heading>\n");
               m_KMLLogFileWriter.Write("    <altitudeMode>relativeToGround</altitudeMode>\n");
               m_KMLLogFileWriter.Write("  </LookAt>\n");
               // Uses the same m_StyleCount value as the AddStyle call above; it must not be
               // raised in between, or the reference would point at a style not written yet.
               m_KMLLogFileWriter.Write("  <styleUrl>#Style" + m_StyleCount.ToString() + "</styleUrl>\n");
               m_KMLLogFileWriter.Write("  <Point>\n");
               m_KMLLogFileWriter.Write("    <coordinates>\n" + Longitude.ToString().Replace(',', '.') + "," + Latitude.ToString().Replace(',', '.') + "</coordinates>\n");
               m_KMLLogFileWriter.Write("  </Point>\n");
               m_KMLLogFileWriter.Write("</Placemark>\n");
               m_KMLLogFileWriter.Flush();

               // Raised only after the placemark is written and only when a writer exists, so the
               // next call's ids move on by one, for example from "Style0" to "Style1".
               m_StyleCount++;
            }
         }
         finally {
            Monitor.Exit(this);
         }
      }

      /// <summary>
      /// Opens a Folder that stays open for every later placemark; EndFolder, called only from the
      /// finalizer, closes it.
      /// </summary>
      private void StartFolder(StreamWriter LogFileWriter, string Name, string Description) {
         if (LogFileWriter != null) {
            LogFileWriter.Write("  <Folder>\n");
            // Name and Description are written as raw text without CDATA, so they must not contain
            // XML markup characters.
            LogFileWriter.Write("\t  <name>\n" + Name + "</name>\n");
            // open set to 1 makes viewers show the folder expanded.
            LogFileWriter.Write("\t  <open>1</open>\n");
            LogFileWriter.Write("\t  <description>\n" + Description + "</description>\n");
         }
      }

      /// <summary>
      /// Closes the Folder opened by StartFolder; it must be written before WriteFooter.
      /// </summary>
      private void EndFolder(StreamWriter LogFileWriter) {
         if (LogFileWriter != null) {
            LogFileWriter.Write("</Folder>\n");
         }
      }

      /// <summary>
      /// Opens the XML declaration, the kml root and the Document, then writes the shared styles
      /// and style maps that placemarks can reference by id.
      /// </summary>
      private void WriteHeader(StreamWriter LogFileWriter)
      {
         if (LogFileWriter != null)
         {
            // The output is written in ASCII, which is also valid UTF-8, so the declared encoding
            // holds for everything the writer emits.
            LogFileWriter.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
            LogFileWriter.Write("<kml xmlns=\"http://earth.google.com/kml/2.2\">\n");
            LogFileWriter.Write("<Document>\n");
            LogFileWriter.Write("\t<name>NavDispatch2.kml</name>\n");
            LogFileWriter.Write("\t<Style id=\"sn_target\">\n");
            LogFileWriter.Write("\t\t<IconStyle>\n");
            // KML colors are hex in alpha, blue, green, red order rather than the usual RGB order.
            LogFileWriter.Write("\t\t\t<color>ffffaa55</color>\n");
            LogFileWriter.Write("\t\t\t<scale>1.2</scale>\n");
            LogFileWriter.Write("\t\t\t<Icon>\n");
            LogFileWriter.Write("\t\t\t\t<href>http://maps.google.com/mapfiles/kml/shapes/target.png</href>\n");
            LogFileWriter.Write("\t\t\t</Icon>\n");
            LogFileWriter.Write("\t\t</IconStyle>\n");
            LogFileWriter.Write("\t</Style>\n");
            LogFileWriter.Write("\t<Style id=\"sn_info\">\n");
            LogFileWriter.Write("\t\t<IconStyle>\n");
            LogFileWriter.Write("\t\t\t<color>ff0000ff</color>\n");
            LogFileWriter.Write("\t\t\t<scale>1.2</scale>\n");
            LogFileWriter.Write("\t\t\t<Icon>\n");
            LogFileWriter.Write("\t\t\t\t<href>http://maps.google.com/mapfiles/kml/shapes/info.png</href>\n");
            LogFileWriter.Write("\t\t\t</Icon>\n");
            // The hotSpot fractions anchor the icon at its horizontal center and its bottom edge,
            // so the point sits under the icon's base.
            LogFileWriter.Write("\t\t\t<hotSpot x=\"0.5\" y=\"0\" xunits=\"fraction\" yunits=\"fraction\"/>\n");
            LogFileWriter.Write("\t\t</IconStyle>\n");
            LogFileWriter.Write("\t\t<ListStyle>\n");
            LogFileWriter.Write("\t\t</ListStyle>\n");
            LogFileWriter.Write("\t</Style>\n");
            // A StyleMap pairs a normal and a highlight style by id; the highlight styles below
            // use scale 1.4 against 1.2 for the normal ones.
            LogFileWriter.Write("\t<StyleMap id=\"msn_ranger_station\">\n");
            LogFileWriter.Write("\t\t<Pair>\n");
            LogFileWriter.Write("\t\t\t<key>normal</key>\n");
            LogFileWriter.Write("\t\t\t<styleUrl>#sn_ranger_station</styleUrl>\n");
            LogFileWriter.Write("\t\t</Pair>\n");
            LogFileWriter.Write("\t\t<Pair>\n");
            LogFileWriter.Write("\t\t\t<key>highlight</key>\n");
            LogFileWriter.Write("\t\t\t<styleUrl>#sh_ranger_station</styleUrl>\n");
            LogFileWriter.Write("\t\t</Pair>\n");
            LogFileWriter.Write("\t</StyleMap>\n");
            LogFileWriter.Write("\t<Style id=\"sn_ranger_station\">\n");
            LogFileWriter.Write("\t\t<IconStyle>\n");
            LogFileWriter.Write("\t\t\t<scale>1.2</scale>\n");
            LogFileWriter.Write("\t\t\t<Icon>\n");
            LogFileWriter.Write("\t\t\t\t<href>http://maps.google.com/mapfiles/kml/shapes/ranger_station.png</href>\n");
            LogFileWriter.Write("\t\t\t</Icon>\n");
            LogFileWriter.Write("\t\t\t<hotSpot x=\"0.5\" y=\"0\" xunits=\"fraction\" yunits=\"fraction\"/>\n");
            LogFileWriter.Write("\t\t</IconStyle>\n");
            LogFileWriter.Write("\t\t<ListStyle>\n");
            LogFileWriter.Write("\t\t</ListStyle>\n");
            LogFileWriter.Write("\t</Style>\n");
            LogFileWriter.Write("\t<Style id=\"sh_target_copy2\">\n");
            LogFileWriter.Write("\t\t<IconStyle>\n");
            LogFileWriter.Write("\t\t\t<color>ffffaa55</color>\n");
            LogFileWriter.Write("\t\t\t<scale>1.4</scale>\n");
            LogFileWriter.Write("\t\t\t<Icon>\n");
            LogFileWriter.Write("\t\t\t\t<href>http://maps.google.com/mapfiles/kml/shapes/target.png</href>\n");
            LogFileWriter.Write("\t\t\t</Icon>\n");
            LogFileWriter.Write("\t\t</IconStyle>\n");
            LogFileWriter.Write("\t</Style>\n");
            LogFileWriter.Write("\t<StyleMap id=\"msn_info_copy2\">\n");
            LogFileWriter.Write("\t\t<Pair>\n");
            LogFileWriter.Write("\t\t\t<key>normal</key>\n");
            LogFileWriter.Write("\t\t\t<styleUrl>#sn_info_copy2</styleUrl>\n");
            LogFileWriter.Write("\t\t</Pair>\n");
            LogFileWriter.Write("\t\t<Pair>\n");
            LogFileWriter.Write("\t\t\t<key>highlight</key>\n");
            LogFileWriter.Write("\t\t\t<styleUrl>#sh_info_copy2</styleUrl>\n");
            LogFileWriter.Write("\t\t</Pair>\n");
            LogFileWriter.Write("\t</StyleMap>\n");
            LogFileWriter.Write("\t<StyleMap id=\"msn_flag\">\n");
            LogFileWriter.Write("\t\t<Pair>\n");
            LogFileWriter.Write("\t\t\t<key>normal</key>\n");
            LogFileWriter.Write("\t\t\t<styleUrl>#sn_flag</styleUrl>\n");
            LogFileWriter.Write("\t\t</Pair>\n");
            LogFileWriter.Write("\t\t<Pair>\n");
            LogFileWriter.Write("\t\t\t<key>highlight</key>\n");
            LogFileWriter.Write("\t\t\t<styleUrl>#sh_flag</styleUrl>\n");
            LogFileWriter.Write("\t\t</Pair>\n");
            LogFileWriter.Write("\t</StyleMap>\n");
            // "msn_target_copy2" is the id the enum AddPlaceMark overload writes as its styleUrl;
            // renaming or removing it would leave those placemarks without a resolvable style.
            LogFileWriter.Write("\t<StyleMap id=\"msn_target_copy2\">\n");
            LogFileWriter.Write("\t\t<Pair>\n");
            LogFileWriter.Write("\t\t\t<key>normal</key>\n");
            LogFileWriter.Write("\t\t\t<styleUrl>#sn_target_copy2</styleUrl>\n");
            LogFileWriter.Write("\t\t</Pair>\n");
            LogFileWriter.Write("\t\t<Pair>\n");
            LogFileWriter.Write("\t\t\t<key>highlight</key>\n");
            LogFileWriter.Write("\t\t\t<styleUrl>#sh_target_copy2</styleUrl>\n");
            LogFileWriter.Write("\t\t</Pair>\n");
            LogFileWriter.Write("\t</StyleMap>\n");
            LogFileWriter.Write("\t<Style id=\"sh_flag\">\n");
            LogFileWriter.Write("\t\t<IconStyle>\n");
            LogFileWriter.Write("\t\t\t<scale>1.4</scale>\n");
            LogFileWriter.Write("\t\t\t<Icon>\n");
            LogFileWriter.Write("\t\t\t\t<href>http://maps.google.com/mapfiles/kml/shapes/flag.png</href>\n");
            LogFileWriter.Write("\t\t\t</Icon>\n");
            LogFileWriter.Write("\t\t\t<hotSpot x=\"0.5\" y=\"0\" xunits=\"fraction\" yunits=\"fraction\"/>\n");
            LogFileWriter.Write("\t\t</IconStyle>\n");
            LogFileWriter.Write("\t\t<ListStyle>\n");
            LogFileWriter.Write("\t\t</ListStyle>\n");
            LogFileWriter.Write("\t</Style>\n");
            LogFileWriter.Write("\t<StyleMap id=\"msn_target\">\n");
            LogFileWriter.Write("\t\t<Pair>\n");
            LogFileWriter.Write("\t\t\t<key>normal</key>\n");
            LogFileWriter.Write("\t\t\t<styleUrl>#sn_target</styleUrl>\n");
            LogFileWriter.Write("\t\t</Pair>\n");
            LogFileWriter.Write("\t\t<Pair>\n");
            LogFileWriter.Write("\t\t\t<key>highlight</key>\n");
            LogFileWriter.Write("\t\t\t<styleUrl>#sh_target</styleUrl>\n");
            LogFileWriter.Write("\t\t</Pair>\n");
            LogFileWriter.Write("\t</StyleMap>\n");
            LogFileWriter.Write("\t<Style id=\"sh_ranger_station\">\n");
            LogFileWriter.Write("\t\t<IconStyle>\n");
            LogFileWriter.Write("\t\t\t<scale>1.4</scale>\n");
            LogFileWriter.Write("\t\t\t<Icon>\n");
            LogFileWriter.Write("\t\t\t\t<href>http://maps.google.com/mapfiles/kml/shapes/ranger_station.png</href>\n");
            LogFileWriter.Write("\t\t\t</Icon>\n");
            LogFileWriter.Write("\t\t\t<hotSpot x=\"0.5\" y=\"0\" xunits=\"fraction\" yunits=\"fraction\"/>\n");
            LogFileWriter.Write("\t\t</IconStyle>\n");
            LogFileWriter.Write("\t\t<ListStyle>\n");
            LogFileWriter.Write("\t\t</ListStyle>\n");
            LogFileWriter.Write("\t</Style>\n");
            LogFileWriter.Write("\t<Style id=\"sn_flag\">\n");
            LogFileWriter.Write("\t\t<IconStyle>\n");
            LogFileWriter.Write("\t\t\t<scale>1.2</scale>\n");
            LogFileWriter.Write("\t\t\t<Icon>\n");
            LogFileWriter.Write("\t\t\t\t<href>http://maps.google.com/mapfiles/kml/shapes/flag.png</href>\n");
            LogFileWriter.Write("\t\t\t</Icon>\n");
            LogFileWriter.Write("\t\t\t<hotSpot x=\"0.5\" y=\"0\" xunits=\"fraction\" yunits=\"fraction\"/>\n");
            LogFileWriter.Write("\t\t</IconStyle>\n");
            LogFileWriter.Write("\t\t<ListStyle>\n");
            LogFileWriter.Write("\t\t</ListStyle>\n");
            LogFileWriter.Write("\t</Style>\n");
            LogFileWriter.Write("\t<StyleMap id=\"msn_info\">\n");
            LogFileWriter.Write("\t\t<Pair>\n");
            LogFileWriter.Write("\t\t\t<key>normal</key>\n");
            LogFileWriter.Write("\t\t\t<styleUrl>#sn_info</styleUrl>\n");
            LogFileWriter.Write("\t\t</Pair>\n");
            LogFileWriter.Write("\t\t<Pair>\n");
            LogFileWriter.Write("\t\t\t<key>highlight</key>\n");
            LogFileWriter.Write("\t\t\t<styleUrl>#sh_info</styleUrl>\n");
            LogFileWriter.Write("\t\t</Pair>\n");
            LogFileWriter.Write("\t</StyleMap>\n");
            // "sn_target_copy2" is the normal style of that map; its highlight, "sh_target_copy2",
            // is written earlier, and KML resolves ids by name, so the order does not matter.
            LogFileWriter.Write("\t<Style id=\"sn_target_copy2\">\n");
            LogFileWriter.Write("\t\t<IconStyle>\n");
            LogFileWriter.Write("\t\t\t<color>ffffaa55</color>\n");
            LogFileWriter.Write("\t\t\t<scale>1.2</scale>\n");
            LogFileWriter.Write("\t\t\t<Icon>\n");
            LogFileWriter.Write("\t\t\t\t<href>http://maps.google.com/mapfiles/kml/shapes/target.png</href>\n");
            LogFileWriter.Write("\t\t\t</Icon>\n");
            LogFileWriter.Write("\t\t</IconStyle>\n");
            LogFileWriter.Write("\t</Style>\n");
            LogFileWriter.Write("\t<Style id=\"sh_target\">\n");
            LogFileWriter.Write("\t\t<IconStyle>\n");
            LogFileWriter.Write("\t\t\t<color>ffffaa55</color>\n");
            LogFileWriter.Write("\t\t\t<scale>1.4</scale>\n");
            LogFileWriter.Write("\t\t\t<Icon>\n");
            LogFileWriter.Write("\t\t\t\t<href>http://maps.google.com/mapfiles/kml/shapes/target.png</href>\n");
            LogFileWriter.Write("\t\t\t</Icon>\n");
            LogFileWriter.Write("\t\t</IconStyle>\n");
            LogFileWriter.Write("\t</Style>\n");
            LogFileWriter.Write("\t<Style id=\"sh_info\">\n");
            LogFileWriter.Write("\t\t<IconStyle>\n");
            LogFileWriter.Write("\t\t\t<color>ff0000ff</color>\n");
            LogFileWriter.Write("\t\t\t<scale>1.4</scale>\n");
            LogFileWriter.Write("\t\t\t<Icon>\n");
            LogFileWriter.Write("\t\t\t\t<href>http://maps.google.com/mapfiles/kml/shapes/info.png</href>\n");
            LogFileWriter.Write("\t\t\t</Icon>\n");
            LogFileWriter.Write("\t\t\t<hotSpot x=\"0.5\" y=\"0\" xunits=\"fraction\" yunits=\"fraction\"/>\n");
            LogFileWriter.Write("\t\t</IconStyle>\n");
            LogFileWriter.Write("\t\t<ListStyle>\n");
            LogFileWriter.Write("\t\t</ListStyle>\n");
            LogFileWriter.Write("\t</Style>\n");
            LogFileWriter.Write("\t<Style id=\"sn_info_copy2\">\n");
            LogFileWriter.Write("\t\t<IconStyle>\n");
            LogFileWriter.Write("\t\t\t<color>ff00ffff</color>\n");
            LogFileWriter.Write("\t\t\t<scale>1.2</scale>\n");
            LogFileWriter.Write("\t\t\t<Icon>\n");
            LogFileWriter.Write("\t\t\t\t<href>http://maps.google.com/mapfiles/kml/shapes/info.png</href>\n");
            LogFileWriter.Write("\t\t\t</Icon>\n");
            LogFileWriter.Write("\t\t\t<hotSpot x=\"0.5\" y=\"0\" xunits=\"fraction\" yunits=\"fraction\"/>\n");
            LogFileWriter.Write("\t\t</IconStyle>\n");
            LogFileWriter.Write("\t\t<ListStyle>\n");
            LogFileWriter.Write("\t\t</ListStyle>\n");
            LogFileWriter.Write("\t</Style>\n");
            LogFileWriter.Write("\t<Style id=\"sh_info_copy2\">\n");
            LogFileWriter.Write("\t\t<IconStyle>\n");
            LogFileWriter.Write("\t\t\t<color>ff00ffff</color>\n");
            LogFileWriter.Write("\t\t\t<scale>1.4</scale>\n");
            LogFileWriter.Write("\t\t\t<Icon>\n");
            LogFileWriter.Write("\t\t\t\t<href>http://maps.google.com/mapfiles/kml/shapes/info.png</href>\n");
            LogFileWriter.Write("\t\t\t</Icon>\n");
            LogFileWriter.Write("\t\t\t<hotSpot x=\"0.5\" y=\"0\" xunits=\"fraction\" yunits=\"fraction\"/>\n");
            LogFileWriter.Write("\t\t</IconStyle>\n");
            LogFileWriter.Write("\t\t<ListStyle>\n");
            LogFileWriter.Write("\t\t</ListStyle>\n");
            LogFileWriter.Write("\t</Style>\n");
         }
      }

      /// <summary>
      /// Closes the Document and kml elements opened by WriteHeader; only the finalizer calls it,
      /// after EndFolder.
      /// </summary>
      private void WriteFooter(StreamWriter LogFileWriter) {
         if (LogFileWriter != null) {
            LogFileWriter.Write("</Document>\n");
            LogFileWriter.Write("</kml>\n");
         }
      }
   }
}

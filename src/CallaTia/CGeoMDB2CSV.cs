/*
 * Reads address records from the single GEO*.MDB Access database in an address-layer directory and
 * writes them as comma-separated lines to a .poi file, copying the bitmaps they refer to into an
 * output directory, and can then run poiimporter.exe on that output. ExportCSVFile drives the
 * export: it reads the first _References row once, which maps each logical field to a column of
 * _Indexdata. For every _Indexdata row, ExtractDataField fetches values through that mapping and
 * GetBitmapByFilterDefinition picks a bitmap from the _Filterdefinitions rules. Every bitmap
 * written goes through CopyBitmapTo24Bit and is recorded in m_TemporaryBitmapFile, so
 * DeleteTemporaryBitmaps can remove them once CallPOIImporter has run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Drawing;
using System.Data.Common;
using System.Data.OleDb;
using FenveNix.Tools;

namespace CallaTia
{
    class CGeoMDB2CSV
    {
        /// <summary>
        /// Output values are never quoted, so every occurrence of this separator inside a value is
        /// replaced by a space before the value is written.
        /// </summary>
        const string CSVSEPARATOR = ",";
        const string CSVLINEBREAK = "\r\n";

        /// <summary>
        /// Raised once per failed step, including each field or bitmap lookup that fails inside the
        /// record loop, so one bad record can add several errors.
        /// </summary>
        private int m_ErrorCount = 0;
        public int ErrorCount
        {
            get { return m_ErrorCount; }
        }

        private int m_WarningCount = 0;
        public int WarningCount
        {
            get { return m_WarningCount; }
        }

        /// <summary>
        /// Counts the lines actually written to the .poi file, one per _Indexdata row.
        /// </summary>
        private int m_ExportedAdresses = 0;
        public int ExportedAdresses
        {
            get { return m_ExportedAdresses; }
        }

        /// <summary>
        /// Every bitmap this instance has written into the bitmap output directory, default icons
        /// included; DeleteTemporaryBitmaps tries to delete each of these paths.
        /// </summary>
        List<String> m_TemporaryBitmapFile = new List<string>();



        /// <summary>
        /// Negative values are failures. w_GeoDBNotUnique is returned when more than one database
        /// file matches, and it also raises ErrorCount. Program treats every value other than s_OK
        /// alike.
        /// </summary>
        public enum ReturnCodes
        {
            s_OK = 0, 
            w_GeoDBNotUnique = -1, 
            e_DataExportDirectoryCreationFailed = -2, 
            e_BitmapExportDirectoryCreationFailed = -3, 
            e_GeoDBNotFound = -4, 
            e_GeoDBOpenFailed = -5, 
            e_Unknown = -99 
        }

        /// <summary>
        /// Each early return except e_Unknown happens before the .poi file is opened. e_Unknown
        /// comes from any exception, including one raised in the record loop after part of the file
        /// has been written.
        /// </summary>
        public ReturnCodes ExportCSVFile(string AddrLayerDirectory, string DatabasePassword, string CSVDirectory, string CSVFilename, string OutputBitmapDir, string OutputBitmapPrefix, int LogLevel)
        {
            OleDbConnection cn = null;
            OleDbDataReader References = null;
            OleDbDataReader CSVData = null;
            StreamWriter sw_CSV = null;
            try
            {
                // connect to Adresslayer geo*.mdb
                string[] Files = Directory.GetFiles(AddrLayerDirectory, "GEO*.MDB");

                // Zero matches and more than one match both stop the export, so the directory must
                // hold exactly one GEO*.MDB file.
                if (Files.Length == 0)
                {
                    m_ErrorCount++;
                    return ReturnCodes.e_GeoDBNotFound;
                }
                else if (Files.Length != 1)
                {
                    m_ErrorCount++;
                    return ReturnCodes.w_GeoDBNotUnique;
                }
                
                string GeoDBFile = Path.GetFileName(Files[0]);
                try
                {
                    // The password part is appended only for a non-empty password; with an empty
                    // one the connection string ends at the data source.
                    cn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + AddrLayerDirectory + "\\" + GeoDBFile + (DatabasePassword.Length > 0 ? ";Persist Security Info=True;Jet OLEDB:Database Password=" + DatabasePassword
 : ""));
                    cn.Open();
                }
                catch (Exception)
                {
                    CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llError, "ERROR: opening " + AddrLayerDirectory + "\\" + GeoDBFile + " failed" );
                    m_ErrorCount++;
                    return ReturnCodes.e_GeoDBOpenFailed;
                }

                // get references
                string sql = "SELECT * FROM _References";
                OleDbCommand cmd = new OleDbCommand(sql, cn);
                References = cmd.ExecuteReader();
                // Only the first _References row is read. The reader stays on that row for the
                // whole record loop, so ExtractDataField can look up the mapping for each record,
                // and the finally block closes it.
                References.Read();

                // create bitmaps export target directory
                try
                {
                    Directory.CreateDirectory(OutputBitmapDir);
                }
                catch
                {
                    m_ErrorCount++;
                    return ReturnCodes.e_BitmapExportDirectoryCreationFailed;
                }

                // create default bitmap - this is used, if no filter definition matches
                if (File.Exists(".\\DefaultIcon.bmp"))
                {
                    // The default icon from the working directory is copied three times, with no
                    // suffix, with s and with l. The name without a suffix is the one a record
                    // falls back to when no filter rule yields a bitmap.
                    CopyBitmapTo24Bit(".\\DefaultIcon.bmp", OutputBitmapDir + "\\" + OutputBitmapPrefix + CSVFilename + ".bmp");
                    CopyBitmapTo24Bit(".\\DefaultIcon.bmp", OutputBitmapDir + "\\" + OutputBitmapPrefix + CSVFilename + "s.bmp");
                    CopyBitmapTo24Bit(".\\DefaultIcon.bmp", OutputBitmapDir + "\\" + OutputBitmapPrefix + CSVFilename + "l.bmp");
                    m_TemporaryBitmapFile.Add(OutputBitmapDir + "\\" + OutputBitmapPrefix + CSVFilename + ".bmp");
                    m_TemporaryBitmapFile.Add(OutputBitmapDir + "\\" + OutputBitmapPrefix + CSVFilename + "s.bmp");
                    m_TemporaryBitmapFile.Add(OutputBitmapDir + "\\" + OutputBitmapPrefix + CSVFilename + "l.bmp");
                }
 
                // create export target directory
                try
                {
                    Directory.CreateDirectory(CSVDirectory);
                }
                catch
                {
                    m_ErrorCount++;
                    return ReturnCodes.e_DataExportDirectoryCreationFailed;
                }

                // open output file
                Encoding enc = Encoding.GetEncoding(1252);

                // The name is CSVFilename plus .poi, which is the file Program later hands to the
                // importer as its input.
                string Filename = CSVDirectory + "\\" + CSVFilename + ".poi";
                if (File.Exists(Filename)) File.Delete(Filename);
                FileStream fs_CSV = new FileStream(Filename, FileMode.Create);
                sw_CSV = new StreamWriter(fs_CSV, enc);

                CKMLLogger Log = null;

                // The KML log is created only at LogLevel 2 and is used only under the same test
                // inside the loop, so Log is never null where it is used.
                if (LogLevel == 2) Log = new CKMLLogger(CSVDirectory, Path.GetFileName(AddrLayerDirectory), "GEO0001.kml", "");

                // export data records
                sql = "SELECT * FROM _Indexdata";
                OleDbCommand rec = new OleDbCommand(sql, cn);
                CSVData = rec.ExecuteReader();
                string Line;
                while (CSVData.Read())
                {
                    // calculate WGS84 coordinates
                    int mX = Convert.ToInt32(CSVData["X"].ToString());
                    // X and Y are read as text and parsed, so a value that is not an integer
                    // throws and ends the export with e_Unknown.
                    int mY = Convert.ToInt32(CSVData["Y"].ToString());

                    double lon = 0;
                    double lat = 0;
                    // The converted longitude and latitude come back through the ref arguments and
                    // feed both the output line and the KML placemark.
                    CGeoCalc.MercatorToGeodez(mX, mY, ref lon, ref lat);

                    // build output line
                    Line = "";
                    // Each line has 35 fields and 34 separators: name, street, an empty field,
                    // postal code, town with town part, two zeros, longitude, latitude, ID, nine
                    // empty fields, the second and third descriptions joined, fourteen empty
                    // fields and the bitmap name.
                    Line += ExtractDataField("Description1", References, CSVData).Replace(CSVSEPARATOR, " ") + CSVSEPARATOR;
                    Line += ExtractDataField("Street", References, CSVData).Replace(CSVSEPARATOR, " ") + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += ExtractDataField("PostalCode", References, CSVData).Replace(CSVSEPARATOR, " ") + CSVSEPARATOR;
                    // Town and TownPart share one field, joined by a space instead of a separator.
                    Line += ExtractDataField("Town", References, CSVData).Replace(CSVSEPARATOR, " ") + " ";
                    Line += ExtractDataField("TownPart", References, CSVData).Replace(CSVSEPARATOR, " ") + CSVSEPARATOR;
                    Line += "0" + CSVSEPARATOR;
                    Line += "0" + CSVSEPARATOR;
                    // Coordinates are scaled by 100000 and rounded to an integer, so a longitude
                    // of 8.123456 is written as 812346.
                    Line += Convert.ToInt32(lon*100000).ToString() + CSVSEPARATOR;
                    Line += Convert.ToInt32(lat*100000).ToString() + CSVSEPARATOR;
                    Line += ExtractDataField("ID", References, CSVData).Replace(CSVSEPARATOR, " ") + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += ExtractDataField("Description2", References, CSVData).Replace(CSVSEPARATOR, " ") + " ";
                    Line += ExtractDataField("Description3", References, CSVData).Replace(CSVSEPARATOR, " ") + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;
                    Line += "" + CSVSEPARATOR;

                    // Runs one filter query per record. An empty result means that no rule matched
                    // and selects the default icon name.
                    string Bitmap = GetBitmapByFilterDefinition(cn, CSVData);
                    if (Bitmap.Trim().Length == 0)  Bitmap =  CSVFilename + ".bmp";

                    // Bitmap export
                    if (File.Exists(OutputBitmapDir + "\\" + OutputBitmapPrefix + Bitmap) == false)
                    {
                        if (File.Exists(AddrLayerDirectory + "\\" + Bitmap))
                        {
                            CopyBitmapTo24Bit(AddrLayerDirectory + "\\" + Bitmap, OutputBitmapDir + "\\" + OutputBitmapPrefix + Bitmap);
                            m_TemporaryBitmapFile.Add(OutputBitmapDir + "\\" + OutputBitmapPrefix + Bitmap);
                        }
                    }

                    // The bitmap name is the last field and is not followed by a separator. The
                    // prefix is prepended so that the line names the copied file.
                    Line += OutputBitmapPrefix + Bitmap;
                    // Logged before the line break is appended, so each log entry is one output
                    // line.
                    if (LogLevel == 2) CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, Line);

                    Line += CSVLINEBREAK;
                    sw_CSV.Write(Line);
                    m_ExportedAdresses++;

                    // KML logging
                    if (LogLevel == 2)
                    {
                        Log.AddPlaceMark(PathToAbsolutePath(OutputBitmapDir) + OutputBitmapPrefix + Bitmap, ExtractDataField("Description1", References, CSVData), ExtractDataField("Description2", References, CSVData) + " " + ExtractDataField("Description3", References, CSVData), lon, lat);
                    }
                }

                sw_CSV.Flush();
                sw_CSV.Close();
                fs_CSV.Close();
                sw_CSV.Dispose();
                fs_CSV.Dispose(); 

                return ReturnCodes.s_OK;
            }
            catch (Exception e)
            {
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llError, "ERROR: " + e.Message + " [in ExportCSVFile()" );
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llError, "Callstack:" );
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llError, e.StackTrace );
                m_ErrorCount++;
                return ReturnCodes.e_Unknown;
            }
            finally
            {
                // Every way out releases the output file and the database.
                if (CSVData != null) CSVData.Close();
                if (References != null) References.Close();
                if (sw_CSV != null) sw_CSV.Close();
                if (cn != null) cn.Close();
            }
        }

        /// <summary>
        /// Runs poiimporter.exe from the working directory and blocks until it exits. Returns the
        /// importer's exit code, -2 when the executable is missing and -1 when starting or waiting
        /// throws.
        /// </summary>
        public int CallPOIImporter(string InputDataDir, string InputDataFile, string InputBitmapDir, string OutputDataDir, string OutputDataFile, string OutputBitmapDir, int InputFormat, int ContinentalCode, string LogPath, int LogLevel)
        {
            try
            {
                if (File.Exists(".\\poiimporter.exe"))
                {
                    System.Diagnostics.Process poiImporter = new System.Diagnostics.Process();
                    poiImporter.StartInfo.WorkingDirectory = ".";
                    // The argument string below quotes path values through MakeParamLineStr,
                    // passes the numeric options as plain numbers and always passes -x 1.
                    poiImporter.StartInfo.FileName = "poiimporter.exe";
                    // now call POIImporter
                    poiImporter.StartInfo.Arguments = " -p " 
                        + MakeParamLineStr(InputDataDir) 
                        + " -d " 
                        + MakeParamLineStr(InputDataFile) 
                        + " -b " 
                        + MakeParamLineStr(InputBitmapDir) 
                        + " -x 1 " 
                        + " -f " + InputFormat.ToString() 
                        + " -k " + ContinentalCode.ToString() 
                        + " -P " 
                        + MakeParamLineStr(OutputDataDir) 
                      + " -D " 
                      + MakeParamLineStr(OutputDataFile) 
                      + " -B " 
                      + MakeParamLineStr(OutputBitmapDir) 
                      + " -l " 
                      + MakeParamLineStr(LogPath) 
                      + " -v " + LogLevel.ToString();

                    // Combined with the hidden window style, the importer runs without a visible
                    // console window.
                    poiImporter.StartInfo.CreateNoWindow = false;
                    poiImporter.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

                    if (LogLevel == 2) CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, "calling poiimporter.exe " + poiImporter.StartInfo.Arguments);
                    poiImporter.Start();
                    poiImporter.WaitForExit();
                    if (LogLevel == 2) CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llDetail, "poiimporter.exe returns with " + poiImporter.ExitCode.ToString());
                    return poiImporter.ExitCode;
                }
                else
                {
                    CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llError, "ERROR: POIImporter.exe not found");
                    return -2;
                }
            }
            catch (Exception)
            {
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llError, "ERROR: calling POIImporter.exe" );
                return -1;
            }
        }

        /// <summary>
        /// A failed delete is ignored, so the remaining files are still tried. The list is not
        /// cleared, so a second call tries the same paths again.
        /// </summary>
        public void DeleteTemporaryBitmaps()
        {
            for (int i = 0; i < m_TemporaryBitmapFile.Count(); i++)
            {
                try
                {
                    File.Delete(m_TemporaryBitmapFile[i]);
                }
                catch { }
            }
        }

        /// <summary>
        /// Looks up the column name stored under ReferenceID in the _References row, then reads
        /// that column from the current record. For instance, if the Town entry holds CITY, the
        /// record's CITY value is returned. An empty mapping gives an empty string. A failing
        /// lookup, such as a mapped column the record lacks, gives the text ERROR and one more
        /// error.
        /// </summary>
        private String ExtractDataField(string ReferenceID, OleDbDataReader References, OleDbDataReader IndexData)
        {
            try
            {
                // Extract column name for this export format
                if (References[ReferenceID].ToString().Trim().Length > 0) return IndexData[References[ReferenceID].ToString()].ToString();
                return "";
            }
            catch (Exception e)
            {
                m_ErrorCount++;
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llError, "ERROR: " + e.Message + " [in ExtractDataField(" + ReferenceID + ", ..., ...)" );
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llError, "Callstack:");
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llError, e.StackTrace);
                return "ERROR";
            }
        }

        /// <summary>
        /// Scans the rows of filter Standard, part 2, in the order the query returns them. Returns
        /// the IMAGEFILE of the first row that matches the current record, or an empty string when
        /// none does.
        /// </summary>
        private String GetBitmapByFilterDefinition(OleDbConnection con, OleDbDataReader IndexData)
        {
            try
            {
                string ImageFile = "";
                // Get name of the bitmap file for this record from filterdefinition table
                string sql = "SELECT * FROM _Filterdefinitions WHERE Filtername='Standard' AND Part=2";
                OleDbCommand fd = new OleDbCommand(sql, con);
                OleDbDataReader filterdefinitions = fd.ExecuteReader();
                string Column = "";
                string LowBound = "";
                string HighBound = "";
                string Value = "";
                if (filterdefinitions.HasRows)
                {
                    while (filterdefinitions.Read())
                    {
                        Column = filterdefinitions["COLUMNNAME"].ToString();
                        LowBound = filterdefinitions["LOWBOUND"].ToString();
                        HighBound = filterdefinitions["HIGHBOUND"].ToString();
                        try
                        {
                            Value = IndexData[Column].ToString();
                        }
                        catch
                        {
                            // A rule naming a column the record does not have is treated as
                            // matching.
                            Value = "NOT_USED";
                        }

                        // A row matches unless the record has the column, at least one bound is
                        // set, and the value lies outside the bounds. Values are compared as
                        // strings, not as numbers: with bounds 1 and 10, the value 5 sorts above
                        // 10 and fails. A row with both bounds empty matches every record.
                        if (((Value != "NOT_USED") && ((LowBound != "") || (HighBound != "")) && ((Value.CompareTo(LowBound) < 0) || (Value.CompareTo(HighBound) > 0))) == false)
                        {
                            ImageFile = filterdefinitions["IMAGEFILE"].ToString();
                            filterdefinitions.Close();
                            return ImageFile;
                        }

                    }
                }

                filterdefinitions.Close();

                return ImageFile;
            }
            catch (Exception e)
            {
                m_ErrorCount++;
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llError, "ERROR: " + e.Message + " [in GetBitmapByFilterDefinition(..., ...)" );
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llError, "Callstack:" );
                CLoggingHelper.WriteLine(CLoggingHelper.eLogLevel.llError, e.StackTrace );
                return "ERROR";
            }
        }
        
        /// <summary>
        /// Redraws the image pixel by pixel into a 24-bit RGB bitmap, which has no alpha channel,
        /// and saves it as BMP. If loading, drawing or saving throws, it falls back to a
        /// byte-for-byte File.Copy of the source, and an exception from that copy reaches the
        /// caller.
        /// </summary>
        private void CopyBitmapTo24Bit(string SourceBitmap, string DestinationBitmap)
        {
            // System.Drawing hands the path on to native code, which takes no backslash on Mono.
            SourceBitmap = SourceBitmap.Replace('\\', Path.DirectorySeparatorChar);
            DestinationBitmap = DestinationBitmap.Replace('\\', Path.DirectorySeparatorChar);
            try
            {
                Bitmap Source = new Bitmap(SourceBitmap);
                Bitmap Dest = new Bitmap(Source.Width, Source.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

                for (int i = 0; i < Source.Width; i++)
                {
                    for (int j = 0; j < Source.Height; j++)
				    {
                        Dest.SetPixel(i, j, Source.GetPixel(i,j));
				    }
                }

                Dest.Save(DestinationBitmap, System.Drawing.Imaging.ImageFormat.Bmp);
                Source.Dispose();
                Dest.Dispose();
            }
            catch
            {
                File.Copy(SourceBitmap, DestinationBitmap);
            }
        }

        /// <summary>
        /// Always appends a trailing backslash, so callers can add a file name directly. For
        /// example, ..\tns becomes the executable directory followed by \..\tns\.
        /// </summary>
        private string PathToAbsolutePath(string Path)
        {
            // The executable directory is taken from the path of the assembly's first module.
            string ExecutableDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);

            // UNC paths, drive-letter paths and paths rooted at '/' are kept as they are. Any other
            // path is taken as relative to the directory holding the executable, not the working
            // directory.
            if (Path.StartsWith("\\\\") || Path.IndexOf(':') == 1 || Path.StartsWith("/")) return Path + "\\";
            return ExecutableDirectory + "\\" + Path + "\\";
        }

        /// <summary>
        /// Quotes an argument only when it contains a space, a quote or a backslash; Mono drops a
        /// backslash outside quotes. It doubles the backslashes in front of each quote and at the
        /// end, so "a b\" is passed as "a b\\".
        /// </summary>
        private static string MakeParamLineStr(string Parameter)
        {
            if (Parameter.IndexOf(' ') == -1 && Parameter.IndexOf('"') == -1 && Parameter.IndexOf('\\') == -1) return Parameter;
            // Each run of n backslashes before a quote becomes 2n backslashes and an escaped
            // quote, so a\"b becomes a\\\"b.
            string Escaped = Regex.Replace(Parameter, @"(\\*)""", @"$1$1\""");
            Escaped = Regex.Replace(Escaped, @"(\\+)$", "$1$1");
            return "\"" + Escaped + "\"";
        }

    }
}

using System;
using System.Diagnostics;
using System.IO;

namespace CallaTia.Tests
{
    /// <summary>
    /// A fresh folder for runs of CallaTia.exe as a user starts them: bin holds the program and
    /// what the build puts beside it, Sample a copy of the sample address layer. The program's
    /// default output folder is then tns beside them.
    /// </summary>
    class CallaTiaRun
    {
        public readonly string Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runs", Guid.NewGuid().ToString("N"));
        public string Output = "";

        public CallaTiaRun()
        {
            string Build = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(Root, "bin"));
            Directory.CreateDirectory(Path.Combine(Root, "Sample"));
            foreach (string File in new string[] { "CallaTia.exe", "poiimporter.exe", "DefaultIcon.bmp" })
                System.IO.File.Copy(Path.Combine(Build, File), Path.Combine(Root, "bin", File));
            foreach (string File in Directory.GetFiles(Path.Combine(Build, "Sample")))
                System.IO.File.Copy(File, Path.Combine(Root, "Sample", Path.GetFileName(File)));
        }

        public string In(params string[] Parts)
        {
            return Path.Combine(Root, Path.Combine(Parts));
        }

        /// <summary>
        /// Runs mono CallaTia.exe from bin and returns its exit code; Output gets what it printed.
        /// </summary>
        public int Run(string Arguments)
        {
            ProcessStartInfo StartInfo = new ProcessStartInfo("mono", "CallaTia.exe " + Arguments);
            StartInfo.WorkingDirectory = In("bin");
            StartInfo.UseShellExecute = false;
            StartInfo.RedirectStandardOutput = true;
            StartInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process CallaTia = Process.Start(StartInfo))
            {
                Output = CallaTia.StandardOutput.ReadToEnd();
                CallaTia.WaitForExit();
                return CallaTia.ExitCode;
            }
        }
    }
}

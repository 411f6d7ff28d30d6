// Stand-in for the NReco.VideoConverter library (not served here): only the thumbnail call the app
// makes. It runs the separate ffmpeg program found in FFMpegToolPath to write one frame as a JPEG.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace NReco.VideoConverter
{
    public class FFMpegConverter
    {
        /// <summary>Folder that holds ffmpeg (ffmpeg.exe on Windows).</summary>
        public string FFMpegToolPath { get; set; }

        /// <summary>Writes the frame at the given second (the first frame when null) of inputFile to outputJpegFile;
        /// throws when ffmpeg can't be started, ends with an error or writes no file.</summary>
        public void GetVideoThumbnail(string inputFile, string outputJpegFile, float? frameTime)
        {
            string tool = Path.Combine(FFMpegToolPath ?? "", OperatingSystem.IsWindows() ? "ffmpeg.exe" : "ffmpeg");
            ProcessStartInfo start = new ProcessStartInfo(tool) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardError = true };
            foreach (string arg in new[] { "-nostdin", "-v", "error", "-y", "-ss", (frameTime ?? 0).ToString(CultureInfo.InvariantCulture),
                "-i", inputFile, "-frames:v", "1", "-f", "image2", "-c:v", "mjpeg", outputJpegFile })
                start.ArgumentList.Add(arg);
            File.Delete(outputJpegFile);
            using (Process ffmpeg = Process.Start(start))
            {
                string errors = ffmpeg.StandardError.ReadToEnd();
                ffmpeg.WaitForExit();
                if (ffmpeg.ExitCode != 0 || !File.Exists(outputJpegFile))
                    throw new Exception("ffmpeg made no thumbnail of " + inputFile + " (exit code " + ffmpeg.ExitCode + "): " + errors);
            }
        }
    }
}

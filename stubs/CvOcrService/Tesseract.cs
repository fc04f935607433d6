// Part of the stand-in for the vision/OCR service: the recognition itself, done by Debian's
// tesseract-ocr (`tesseract <png> stdout -l <lang> tsv`), read back as text lines with their boxes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace CvOcrService
{
    /// <summary>One recognised text line (or word) and its box in the posted image's pixels.</summary>
    public class TextLine
    {
        public string Text;
        public Rectangle Box;
        public List<TextLine> Words = new List<TextLine>();
    }

    public static class Tesseract
    {
        public static string Language = "eng";

        /// <summary>Small screen text reads better enlarged; boxes are scaled back.</summary>
        private const int Scale = 2;

        /// <summary>The lines of the region (the whole image when region is null), boxes relative to the image.</summary>
        public static List<TextLine> Read(Bitmap image, Rectangle? region = null)
        {
            Rectangle area = Rectangle.Intersect(region ?? new Rectangle(Point.Empty, image.Size), new Rectangle(Point.Empty, image.Size));
            if (area.Width <= 0 || area.Height <= 0)
            {
                return new List<TextLine>();
            }
            string file = Path.Combine(Path.GetTempPath(), "cvocr_" + Guid.NewGuid().ToString("N") + ".png");
            try
            {
                using (var scaled = new Bitmap(area.Width * Scale, area.Height * Scale))
                {
                    using (Graphics g = Graphics.FromImage(scaled))
                    {
                        g.Clear(Color.White);
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(image, new Rectangle(0, 0, scaled.Width, scaled.Height), area, GraphicsUnit.Pixel);
                    }
                    scaled.Save(file, ImageFormat.Png);
                }
                return ParseTsv(Run(file), area.Location);
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static string Run(string file)
        {
            var info = new ProcessStartInfo("tesseract", $"\"{file}\" stdout -l {Language} tsv")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // One thread: tesseract's OpenMP threads spin, and on a busy machine take many times longer.
            info.EnvironmentVariables["OMP_THREAD_LIMIT"] = "1";
            using (Process process = Process.Start(info))
            {
                string errors = null;
                process.ErrorDataReceived += (s, e) => errors += e.Data == null ? "" : e.Data + "\n";
                process.BeginErrorReadLine();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("tesseract exited " + process.ExitCode + ": " + errors);
                }
                return output;
            }
        }

        /// <summary>Words (TSV level 5) grouped by block, paragraph and line, in reading order.</summary>
        private static List<TextLine> ParseTsv(string tsv, Point offset)
        {
            var lines = new List<TextLine>();
            var byKey = new Dictionary<string, TextLine>();
            foreach (string row in tsv.Split('\n').Skip(1))
            {
                string[] f = row.TrimEnd('\r').Split('\t');
                if (f.Length < 12 || f[0] != "5" || string.IsNullOrWhiteSpace(f[11]))
                {
                    continue;
                }
                var word = new TextLine
                {
                    Text = f[11].Trim(),
                    Box = new Rectangle(offset.X + int.Parse(f[6]) / Scale, offset.Y + int.Parse(f[7]) / Scale,
                        (int.Parse(f[8]) + Scale - 1) / Scale, (int.Parse(f[9]) + Scale - 1) / Scale),
                };
                string key = f[2] + "/" + f[3] + "/" + f[4];
                if (!byKey.TryGetValue(key, out TextLine line))
                {
                    line = new TextLine { Box = word.Box };
                    byKey[key] = line;
                    lines.Add(line);
                }
                line.Words.Add(word);
                line.Box = Rectangle.Union(line.Box, word.Box);
                line.Text = string.Join(" ", line.Words.Select(w => w.Text));
            }
            return lines;
        }
    }
}

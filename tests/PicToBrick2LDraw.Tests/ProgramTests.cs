/*
 * Runs the built PicToBrick2LDraw program as a child process on PicToBrick-style XML mosaics and
 * checks its printed log and the LDraw model it writes. Mosaic writes the input into a per-test
 * temporary directory, Run starts the program on it, and Model reads back the "NAME.ldr" file.
 * That file name matches the project name that Mosaic writes into the XML.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace PicToBrick2LDraw.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own directory and no
        /// test sees another's in.xml or NAME.ldr.
        /// </summary>
        private readonly String dir = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// Runs the program as a user does and returns what it prints.
        /// </summary>
        private String Run(params String[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            // The program is started from its DLL beside the test assembly, with the arguments
            // passed unchanged after it.
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PicToBrick2LDraw.dll"));
            foreach (String arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            using Process process = Process.Start(info);
            // Standard output is read to the end before standard error, and both are returned as
            // one string so that tests can search either stream's messages.
            String output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        /// <summary>
        /// Writes a mosaic as PicToBrick exports it, top row first; a unit is "element color" or "" for an empty one.
        /// </summary>
        private String Mosaic(params String[][] rows)
        {
            String xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<project name=\"NAME\">";
            foreach (String[] row in rows)
            {
                xml += "<row>\r\n";
                foreach (String unit in row)
                {
                    String[] parts = unit.Split(' ');
                    // An empty string becomes an empty "<unit />", which the program leaves out of
                    // the model; any other unit must hold exactly one space between element and
                    // color.
                    xml += unit == "" ? "<unit />\r\n" : String.Format(
                        "<unit>\r\n<element>\r\n{0}\r\n</element>\r\n<color>\r\n{1}\r\n</color>\r\n</unit>\r\n", parts[0], parts[1]);
                }
                xml += "</row>\r\n";
            }
            String file = Path.Combine(dir, "in.xml");
            File.WriteAllText(file, xml + "</project>\r\n");
            return file;
        }

        private String[] Model()
        {
            // Only LDraw part lines of type 1 and the step markers are kept, so headers and
            // comments in the file do not affect comparisons.
            return File.ReadAllLines(Path.Combine(dir, "NAME.ldr")).Where(l => l.StartsWith("1 ") || l == "0 STEP").ToArray();
        }

        [Fact]
        public void UsageIsPrintedForNoArgumentsHelpAndBothViews()
        {
            Assert.Contains("Usage:", Run());
            Assert.Contains("Usage:", Run("-h"));
            // Asking for both views at once is rejected with the usage text, and the assertion
            // below checks that no model is written.
            Assert.Contains("Usage:", Run(Mosaic(new[] { "Plate_1x1_(3024) 05_Red" }), "-top", "-side"));
            Assert.False(File.Exists(Path.Combine(dir, "NAME.ldr")));
        }

        [Fact]
        public void SideViewIsTheDefault()
        {
            String output = Run(Mosaic(
                new[] { "Plate_1x1_(3024) 01_White", "" },
                new[] { "Plate_1x1_(3024) 99_Unknown", "Brick_1x1_(3005) 11_Black" },
                new[] { "Plate_1x2_(3023) 05_Red", "", "Plate_1x1_(3024) 07_Blue" }));

            Assert.Contains("INFO Convert with 'LEGO in side view.'", output);
            // Rows are emitted bottom row first, one STEP each, with y dropping 8 per row. x is
            // the part centre: the 1x2 plate in column 0 sits at 20, and the 1x1 plate in column 2
            // sits at 2*20+10 = 50. The unknown color name is written through as it stands.
            Assert.Equal(new[] {
                "1 4 20 0 0 1 0 0 0 1 0 0 0 1 3023.dat",
                "1 1 50 0 0 1 0 0 0 1 0 0 0 1 3024.dat",
                "0 STEP",
                "1 99_Unknown 10 -8 0 1 0 0 0 1 0 0 0 1 3024.dat",
                "1 0 30 -8 0 1 0 0 0 1 0 0 0 1 3005.dat",
                "0 STEP",
                "1 15 10 -16 0 1 0 0 0 1 0 0 0 1 3024.dat",
                "0 STEP" }, Model());
        }

        [Fact]
        public void TopViewStacksRowsInZ()
        {
            Run(Mosaic(
                new[] { "Plate_8x2_(3034) 01_White" },
                new[] { "Plate_1x2_(3023) 05_Red" },
                new[] { "Plate_2x1_(3023) 11_Black", "" }), "-top");

            // Every part stays at y 0, and rows differ in z instead. The 1x2 plate gets a 90
            // degree turn about y, while the 2x1 plate uses the same 3023 part unturned.
            Assert.Equal(new[] {
                "1 0 20 0 -10 1 0 0 0 1 0 0 0 1 3023.dat",
                "0 STEP",
                "1 4 10 0 0 0 0 -1 0 1 0 1 0 0 3023.dat",
                "0 STEP",
                "1 15 80 0 20 1 0 0 0 1 0 0 0 1 3034.dat",
                "0 STEP" }, Model());
        }

        [Fact]
        public void UndefinedPartsAndMissingFilesAreLogged()
        {
            String file = Mosaic(new[] { "Foo_(1) 05_Red", "Brick_1x1_(3005) 05_Red" });

            String output = Run(file);
            Assert.Contains("ERROR The part Foo_(1) is not defined for the 'LEGO in side view' conversion!", output);
            Assert.DoesNotContain("log4net:ERROR", output);
            Assert.Equal(new[] { "1 4 30 0 0 1 0 0 0 1 0 0 0 1 3005.dat", "0 STEP" }, Model());

            output = Run(file, "-top");
            Assert.Contains("ERROR The part Foo_(1) is not defined for the 'LEGO in top view' conversion!", output);
            Assert.Contains("ERROR The part Brick_1x1_(3005) is not defined for the 'LEGO in top view' conversion!", output);
            // Even with no part left, the single row still yields its STEP line.
            Assert.Equal(new[] { "0 STEP" }, Model());

            // The old model is deleted so that the check below proves the failing run wrote
            // nothing.
            File.Delete(Path.Combine(dir, "NAME.ldr"));
            Assert.Contains("FATAL Unhandled Exception cought", Run(Path.Combine(dir, "missing.xml")));
            Assert.False(File.Exists(Path.Combine(dir, "NAME.ldr")));
        }

        [Fact]
        public void CenterPutsTheMiddleOfTheMosaicAtTheOrigin()
        {
            String side = Mosaic(new[] { "", "", "" }, new[] { "", "", "" }, new[] { "Plate_1x1_(3024) 11_Black", "", "" });
            Run(side, "-center");
            // In the 60-unit-wide side mosaic, the plate's x moves from 10 to -20, a shift of half
            // the width, and y moves from 0 to 4.
            Assert.Contains("1 0 -20 4 0 1 0 0 0 1 0 0 0 1 3024.dat", Model());

            String top = Mosaic(new[] { "", "", "", "" }, new[] { "", "", "", "" }, new[] { "Plate_4x1_(3710) 07_Blue", "", "", "" });
            Run(top, "-top", "-center");
            // The 4x1 plate spans the full 80-unit width, so its x of 40 becomes 0.
            Assert.Contains("1 1 0 0 -20 1 0 0 0 1 0 0 0 1 3710.dat", Model());
        }
    }
}

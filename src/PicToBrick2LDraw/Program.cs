/*
 * Converts a mosaic described in an XML file into an LDraw model file (.ldr). The constructor
 * reads the command line and fills lookup tables. These map the XML's color names to LDraw color
 * codes and its part names to Part records, each holding an LDraw part file, placement offsets and
 * a rotation matrix. It then loads the XML and walks its row and unit elements, visiting rows from
 * last to first. Each unit advances a 20-wide cursor along X, and each row moves the cursor either
 * up by one plate height (side view, the default) or along Z by one cell (top view). Every placed
 * unit becomes one LDraw type 1 line, a STEP line closes each row, and errors go to the log4net
 * log rather than to the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using log4net.Config;

namespace PicToBrick2LDraw
{
    /// <summary>
    /// All work runs inside the constructor; the fields below are set there and read only during
    /// that same call.
    /// </summary>
    class Program
    {
        /// <summary>
        /// log4net logger named after the declaring class; its output is routed only after
        /// XmlConfigurator.Configure has run in Main.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(
                       MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Path of the XML to convert, taken from the first argument; its directory also receives
        /// the generated .ldr file.
        /// </summary>
        private String inputFile;

        /// <summary>
        /// Configures log4net from the application configuration before constructing Program, so
        /// the constructor's log calls are routed; the whole run happens inside that constructor.
        /// </summary>
        static void Main(string[] args)
        {
            XmlConfigurator.Configure();
            new Program(args);
        }

        /// <summary>
        /// Printed when no arguments are given, when -h appears, or when -side follows -top; each
        /// of these paths returns before any file is read.
        /// </summary>
        private void ConsoleHelp()
        {
            Console.WriteLine("Usage:");
            Console.WriteLine();
            Console.WriteLine("PicToBrick2LDraw.exe inputFile [-top|-side] [-center]");
            Console.WriteLine();
            Console.WriteLine("-top : The content of the inputFile is 'LEGO in top view'.");
            Console.WriteLine("-side : The content of the inputFile is 'LEGO in side view'. This is default.");
            Console.WriteLine("-center : The middle of the mosaic lies at the LDraw origin.");
        }

        /// <summary>
        /// Mapping Table for Color Strings into the LDraw-Color-Code.
        /// </summary>
        private Dictionary<String, int> colorDict = new Dictionary<string, int>();
        /// <summary>
        /// Side-view table from XML part name to Part. OffsetX is 10 per stud of length, so a 1x4
        /// plate gets 40 and its center lands mid-way across the four 20-wide cells starting at the
        /// cursor.
        /// </summary>
        private Dictionary<String, Part> partSideDict = new Dictionary<string, Part>();
        /// <summary>
        /// Top-view table; keys distinguish orientations, so 2x1 and 1x2 map to the same part file
        /// placed differently.
        /// </summary>
        private Dictionary<String, Part> partTopDict = new Dictionary<string, Part>();

        /// <summary>
        /// Only legoTopView selects the conversion branch below; without -top the side-view branch
        /// runs.
        /// </summary>
        private bool legoTopView = false;
        private bool legoSideView = false;
        /// <summary>
        /// Set by -center; shifts the starting cursor so the mosaic is placed around the LDraw
        /// origin.
        /// </summary>
        private bool center = false;

        public Program(String[] args)
        {
            try
            {
                // args[0] is always taken as the input file, which is why option parsing below
                // starts at index 1.
                if (args.Length < 1)
                {
                    ConsoleHelp(); return;
                }

                inputFile = args[0];

                if (inputFile.Equals("-h"))
                {
                    ConsoleHelp(); return;
                }

                // Options are read in order and unknown ones are ignored. Order matters: "-top
                // -side" prints help and stops, while "-side -top" leaves top view switched on.
                for (int i = 1; i < args.Length; i++)
                {
                    try
                    {
                        switch (args[i])
                        {
                            case "-top":
                                legoTopView = true;
                                break;
                            case "-side":
                                legoSideView = true;
                                if (legoTopView)
                                {
                                    ConsoleHelp(); return;
                                }
                                break;
                            case "-center":
                                center = true;
                                break;
                            case "-h":
                                ConsoleHelp(); return;
                        }
                    }
                    catch (Exception)
                    {
                        ConsoleHelp(); return;
                    }
                }

                // Keys are the color names as they appear in a unit's color element, and values
                // are LDraw color codes. Dictionary.Add throws on a duplicate key, so every key
                // here must stay unique.
                colorDict.Add("11_Black", 0);
                colorDict.Add("07_Blue", 1);
                colorDict.Add("06_Green", 2);
                colorDict.Add("39_Dark_Turquoise", 3);
                colorDict.Add("05_Red", 4);
                colorDict.Add("47_Dark_Pink", 5);
                colorDict.Add("62_Light_Blue", 9);
                colorDict.Add("40_Light_Turquoise", 11);
                colorDict.Add("25_Salmon", 12);
                colorDict.Add("23_Pink", 13);
                colorDict.Add("03_Yellow", 14);
                colorDict.Add("01_White", 15);
                colorDict.Add("38_Light_Green", 17);
                colorDict.Add("33_Light_Yellow", 18);
                colorDict.Add("02_Tan", 19);
                colorDict.Add("24_Purple", 22);
                colorDict.Add("04_Orange", 25);
                colorDict.Add("71_Magenta", 26);
                colorDict.Add("34_Lime", 27);
                colorDict.Add("69_Dark_Tan", 28);
                colorDict.Add("93_Light_Purple", 69);
                colorDict.Add("88_Reddish_Brown", 70);
                colorDict.Add("86_Light_Bluish_Gray", 71);
                colorDict.Add("85_Dark_Bluish_Gray", 72);
                colorDict.Add("42_Medium_Blue", 73);
                colorDict.Add("37_Medium_Green", 74);
                colorDict.Add("89_Dark_Purple", 85);
                colorDict.Add("26_Light_Salmon", 100);
                colorDict.Add("76_Medium_Lime", 115);
                colorDict.Add("41_Aqua", 118);
                colorDict.Add("35_Light_Lime", 120);
                colorDict.Add("99_Very_Light_Bluish_Gray", 151);
                colorDict.Add("63_Dark_Blue", 272);
                colorDict.Add("80_Dark_Green", 288);
                colorDict.Add("59_Dark_Red", 320);
                colorDict.Add("31_Medium_Orange", 462);

                // 3x1 Unit = 20x20x8
                Part sidePlate1x1 = new Part { Name = "3024.dat", OffsetX = 10 };
                Part sidePlate1x2 = new Part { Name = "3023.dat", OffsetX = 20 };
                Part sidePlate1x3 = new Part { Name = "3623.dat", OffsetX = 30 };
                Part sidePlate1x4 = new Part { Name = "3710.dat", OffsetX = 40 };
                Part sidePlate1x6 = new Part { Name = "3666.dat", OffsetX = 60 };
                Part sidePlate1x8 = new Part { Name = "3460.dat", OffsetX = 80 };

                // Keys must match the trimmed text of a unit's element child exactly, including
                // the part number in parentheses.
                partSideDict.Add("Plate_1x1_(3024)", sidePlate1x1);
                partSideDict.Add("Plate_1x2_(3023)", sidePlate1x2);
                partSideDict.Add("Plate_1x3_(3623)", sidePlate1x3);
                partSideDict.Add("Plate_1x4_(3710)", sidePlate1x4);
                partSideDict.Add("Plate_1x6_(3666)", sidePlate1x6);
                partSideDict.Add("Plate_1x8_(3460)", sidePlate1x8);

                // Bricks use the same OffsetX as plates of equal length and no vertical offset;
                // only the part file differs.
                Part sideBrick1x1 = new Part { Name = "3005.dat", OffsetX = 10 };
                Part sideBrick1x2 = new Part { Name = "3004.dat", OffsetX = 20 };
                Part sideBrick1x3 = new Part { Name = "3622.dat", OffsetX = 30 };
                Part sideBrick1x4 = new Part { Name = "3010.dat", OffsetX = 40 };
                Part sideBrick1x6 = new Part { Name = "3009.dat", OffsetX = 60 };
                Part sideBrick1x8 = new Part { Name = "3008.dat", OffsetX = 80 };

                partSideDict.Add("Brick_1x1_(3005)", sideBrick1x1);
                partSideDict.Add("Brick_1x2_(3004)", sideBrick1x2);
                partSideDict.Add("Brick_1x3_(3622)", sideBrick1x3);
                partSideDict.Add("Brick_1x4_(3010)", sideBrick1x4);
                partSideDict.Add("Brick_1x6_(3009)", sideBrick1x6);
                partSideDict.Add("Brick_1x8_(3008)", sideBrick1x8);

                // 5x1 Unit = 20x20x32
                Part topPlate1x1 = new Part { Name = "3024.dat", OffsetX = 10, OffsetZ = -10 };

                // In each orientation pair, the Nx1 variant runs along X with the default identity
                // matrix. The 1xN variant reuses the same file rotated a quarter turn about Y by
                // "0 0 -1 0 1 0 1 0 0", with OffsetX and OffsetZ swapped.
                Part topPlate2x1 = new Part { Name = "3023.dat", OffsetX = 20, OffsetZ = -10 };
                // Z grows by 20 per processed row, and rows are processed last to first, so a
                // negative OffsetZ shifts a part toward the rows that follow this unit in the XML.
                // For example, a 1x2 placed at cursor z is centered at z-20, mid-way between this
                // row's cell center z-10 and the next XML row's center z-30.
                Part topPlate1x2 = new Part { Name = "3023.dat", OffsetX = 10, OffsetZ = -20, Matrix = "0 0 -1 0 1 0 1 0 0" };

                Part topPlate3x1 = new Part { Name = "3623.dat", OffsetX = 30, OffsetZ = -10 };
                Part topPlate1x3 = new Part { Name = "3623.dat", OffsetX = 10, OffsetZ = -30, Matrix = "0 0 -1 0 1 0 1 0 0" };

                Part topPlate4x1 = new Part { Name = "3710.dat", OffsetX = 40, OffsetZ = -10 };
                Part topPlate1x4 = new Part { Name = "3710.dat", OffsetX = 10, OffsetZ = -40, Matrix = "0 0 -1 0 1 0 1 0 0" };

                Part topPlate6x1 = new Part { Name = "3666.dat", OffsetX = 60, OffsetZ = -10 };
                Part topPlate1x6 = new Part { Name = "3666.dat", OffsetX = 10, OffsetZ = -60, Matrix = "0 0 -1 0 1 0 1 0 0" };

                Part topPlate8x1 = new Part { Name = "3460.dat", OffsetX = 80, OffsetZ = -10 };
                Part topPlate1x8 = new Part { Name = "3460.dat", OffsetX = 10, OffsetZ = -80, Matrix = "0 0 -1 0 1 0 1 0 0" };

                // The corner plates get one entry per rotation, each with its own matrix and
                // offsets; the 270 variant keeps Part's default identity matrix.
                Part topPlate2x2Corner = new Part { Name = "2420.dat", OffsetX = 10, OffsetZ = -10,  Matrix = "0 0 1 0 1 0 -1 0 0" };
                Part topPlate2x2Corner90 = new Part { Name = "2420.dat", OffsetX = 30, OffsetZ = -10, Matrix = "-1 0 0 0 1 0 0 0 -1" };
                Part topPlate2x2Corner180 = new Part { Name = "2420.dat", OffsetX = 10, OffsetZ = -30, Matrix = "0 0 -1 0 1 0 1 0 0" };
                Part topPlate2x2Corner270 = new Part { Name = "2420.dat", OffsetX = 10, OffsetZ = -30 };

                // Square and rectangular plates follow the same scheme, with offsets of 10 per
                // stud along each axis, for example 3x2 gives 30 and -20.
                Part topPlate2x2 = new Part { Name = "3022.dat", OffsetX = 20, OffsetZ = -20 };

                Part topPlate3x2 = new Part { Name = "3021.dat", OffsetX = 30, OffsetZ = -20 };
                Part topPlate2x3 = new Part { Name = "3021.dat", OffsetX = 20, OffsetZ = -30, Matrix = "0 0 -1 0 1 0 1 0 0" };

                Part topPlate4x2 = new Part { Name = "3020.dat", OffsetX = 40, OffsetZ = -20 };
                Part topPlate2x4 = new Part { Name = "3020.dat", OffsetX = 20, OffsetZ = -40, Matrix = "0 0 -1 0 1 0 1 0 0" };
                
                Part topPlate6x2 = new Part { Name = "3795.dat", OffsetX = 60, OffsetZ = -20 };
                Part topPlate2x6 = new Part { Name = "3795.dat", OffsetX = 20, OffsetZ = -60, Matrix = "0 0 -1 0 1 0 1 0 0" };
                
                Part topPlate8x2 = new Part { Name = "3034.dat", OffsetX = 80, OffsetZ = -20 };
                Part topPlate2x8 = new Part { Name = "3034.dat", OffsetX = 20, OffsetZ = -80, Matrix = "0 0 -1 0 1 0 1 0 0" };

                Part topPlate4x4 = new Part { Name = "3031.dat", OffsetX = 40, OffsetZ = -40 };
                Part topPlate4x4Corner = new Part { Name = "2639.dat", OffsetX = 20, OffsetZ = -20, Matrix = "0 0 1 0 1 0 -1 0 0" };
                Part topPlate4x4Corner90 = new Part { Name = "2639.dat", OffsetX = 60, OffsetZ = -20, Matrix = "-1 0 0 0 1 0 0 0 -1" };
                Part topPlate4x4Corner180 = new Part { Name = "2639.dat", OffsetX = 20, OffsetZ = -60, Matrix = "0 0 -1 0 1 0 1 0 0" };
                Part topPlate4x4Corner270 = new Part { Name = "2639.dat", OffsetX = 20, OffsetZ = -60 };

                Part topPlate6x4 = new Part { Name = "3032.dat", OffsetX = 60, OffsetZ = -40 };
                Part topPlate4x6 = new Part { Name = "3032.dat", OffsetX = 40, OffsetZ = -60, Matrix = "0 0 -1 0 1 0 1 0 0" };
                
                Part topPlate8x4 = new Part { Name = "3035.dat", OffsetX = 80, OffsetZ = -40 };
                Part topPlate4x8 = new Part { Name = "3035.dat", OffsetX = 40, OffsetZ = -80, Matrix = "0 0 -1 0 1 0 1 0 0" };

                Part topPlate6x6 = new Part { Name = "3958.dat", OffsetX = 60, OffsetZ = -60 };
                Part topPlate8x6 = new Part { Name = "3036.dat", OffsetX = 80, OffsetZ = -60 };
                Part topPlate6x8 = new Part { Name = "3036.dat", OffsetX = 60, OffsetZ = -80, Matrix = "0 0 -1 0 1 0 1 0 0" };
                
                Part topPlate8x8 = new Part { Name = "41539.dat", OffsetX = 80, OffsetZ = -80 };

                partTopDict.Add("Plate_1x1_(3024)", topPlate1x1);

                partTopDict.Add("Plate_2x1_(3023)", topPlate2x1);
                partTopDict.Add("Plate_1x2_(3023)", topPlate1x2);

                partTopDict.Add("Plate_3x1_(3623)", topPlate3x1);
                partTopDict.Add("Plate_1x3_(3623)", topPlate1x3);

                partTopDict.Add("Plate_4x1_(3710)", topPlate4x1);
                partTopDict.Add("Plate_1x4_(3710)", topPlate1x4);

                partTopDict.Add("Plate_6x1_(3666)", topPlate6x1);
                partTopDict.Add("Plate_1x6_(3666)", topPlate1x6);
                
                partTopDict.Add("Plate_8x1_(3460)", topPlate8x1);
                partTopDict.Add("Plate_1x8_(3460)", topPlate1x8);

                partTopDict.Add("Plate_2x2_Corner_(2420)", topPlate2x2Corner);
                partTopDict.Add("Plate_2x2_Corner_90_(2420)", topPlate2x2Corner90);
                partTopDict.Add("Plate_2x2_Corner_180_(2420)", topPlate2x2Corner180);
                partTopDict.Add("Plate_2x2_Corner_270_(2420)", topPlate2x2Corner270);

                partTopDict.Add("Plate_2x2_(3022)", topPlate2x2);

                partTopDict.Add("Plate_3x2_(3021)", topPlate3x2);
                partTopDict.Add("Plate_2x3_(3021)", topPlate2x3);

                partTopDict.Add("Plate_4x2_(3020)", topPlate4x2);
                partTopDict.Add("Plate_2x4_(3020)", topPlate2x4);

                partTopDict.Add("Plate_6x2_(3795)", topPlate6x2);
                partTopDict.Add("Plate_2x6_(3795)", topPlate2x6);
                
                partTopDict.Add("Plate_8x2_(3034)", topPlate8x2);
                partTopDict.Add("Plate_2x8_(3034)", topPlate2x8);

                partTopDict.Add("Plate_4x4_(3031)", topPlate4x4);
                partTopDict.Add("Plate_4x4_Corner_(2639)", topPlate4x4Corner);
                partTopDict.Add("Plate_4x4_Corner_90_(2639)", topPlate4x4Corner90);
                partTopDict.Add("Plate_4x4_Corner_180_(2639)", topPlate4x4Corner180);
                partTopDict.Add("Plate_4x4_Corner_270_(2639)", topPlate4x4Corner270);

                partTopDict.Add("Plate_6x4_(3032)", topPlate6x4);
                partTopDict.Add("Plate_4x6_(3032)", topPlate4x6);

                partTopDict.Add("Plate_8x4_(3035)", topPlate8x4);
                partTopDict.Add("Plate_4x8_(3035)", topPlate4x8);

                partTopDict.Add("Plate_6x6_(3958)", topPlate6x6);
                partTopDict.Add("Plate_8x6_(3036)", topPlate8x6);
                partTopDict.Add("Plate_6x8_(3036)", topPlate6x8);

                partTopDict.Add("Plate_8x8_(41539)", topPlate8x8);

                // Without -center, the first cell written (first unit of the last XML row) starts
                // at the LDraw origin.
                int offsetX = 0, offsetY = 0, offsetZ = 0;
                log.InfoFormat("Load XML-File {0}.", inputFile); 
                // XElement.Load throws on a missing or malformed file; the outer catch logs that,
                // and no output is created.
                XElement project = XElement.Load(args[0]);
                if (center)
                {
                    // Worked example for 5 rows with the widest row holding 10 units. offsetX is
                    // -100, so 1x1 part centers run from -90 to 90. In side view offsetY is 12,
                    // and the rows sit at Y = 12, 4, -4, -12, -20. In top view offsetZ is -30, and
                    // 1x1 plate centers (OffsetZ -10) fall at -40, -20, 0, 20, 40.
                    int rows = project.Elements("row").Count();
                    // DefaultIfEmpty makes Max return 0 when there are no rows, instead of
                    // throwing on an empty sequence.
                    offsetX = -10 * project.Elements("row").Select(row => row.Elements("unit").Count()).DefaultIfEmpty().Max();
                    offsetY = legoTopView ? 0 : 4 * rows - 8;
                    offsetZ = legoTopView ? 20 - 10 * rows : 0;
                }
                // Left edge kept so the X cursor can restart at it for every row.
                int startX = offsetX;
                log.InfoFormat("Create LDraw-File {0}.", Path.Combine(Path.GetDirectoryName(inputFile),
                                                project.Attribute("name").Value + ".ldr"));
                // Output file is the root element's name attribute plus ".ldr", placed beside the
                // input. A missing name attribute throws and ends the run through the outer catch.
                StreamWriter sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(inputFile),
                                                project.Attribute("name").Value + ".ldr"));

                // Create Header
                DateTime created = DateTime.Now;
                // Local date formatted as year-month-day with zero padding, used only in the
                // HISTORY header line.
                String creationDate = String.Format("{0:0000}-{1:00}-{2:00}", created.Year, created.Month, created.Day);
                
                // Header lines start with 0, LDraw's comment and meta line type; the author fields
                // are literal placeholders.
                sw.WriteLine("0 {0}", project.Attribute("name").Value);
                sw.WriteLine("0 Name: {0}", project.Attribute("name").Value + ".dat");
                sw.WriteLine("0 Author: <AuthorRealName> [<AuthorLDrawName>]");
                sw.WriteLine("0 !LDRAW_ORG Unofficial_Model");
                sw.WriteLine("0 !LICENSE Redistributable under CCAL version 2.0 : see CAreadme.txt");
                sw.WriteLine();
                sw.WriteLine("0 !HISTORY " + creationDate + " [<AuthorLDrawName>] Creation");
                sw.WriteLine();

                // Both branches below share the same per-unit logic and differ only in the lookup
                // table and in which axis moves per row.
                if (legoTopView)
                {
                    log.InfoFormat("Convert with 'LEGO in top view.'");

                    // Reversed so the last XML row is written first.
                    foreach (XElement row in project.Elements("row").Reverse())
                    {
                        // Each row restarts at the left edge; offsetZ, by contrast, carries over
                        // from row to row.
                        offsetX = startX;
                        foreach (XElement unit in row.Elements("unit"))
                        {
                            // IsEmpty is true for a self-closing unit such as <unit/>. Such a unit
                            // writes nothing but still advances the cursor at the end of the loop,
                            // leaving a one-cell gap.
                            if (!unit.IsEmpty)
                            {
                                // A non-empty unit needs both element and color children; if
                                // either is absent the access throws and the whole conversion
                                // stops in the outer catch. Trimming lets surrounding whitespace
                                // in the XML still match the table keys.
                                String element = unit.Element("element").Value.Trim();
                                if (partTopDict.ContainsKey(element))
                                {
                                    Part part = partTopDict[element];
                                    
                                    String color = unit.Element("color").Value.Trim();
                                    // The type 1 line is written as color, x y z, the nine matrix
                                    // values, then the file name. If a color name is not in the
                                    // table, its text goes unchanged into the color field, so an
                                    // input already holding an LDraw code passes through.
                                    if (colorDict.ContainsKey(color))
                                    {
                                        int ldrawColorId = colorDict[color];
                                        sw.WriteLine("1 {0} {1} {2} {3} {4} {5}", ldrawColorId, offsetX + part.OffsetX,
                                           offsetY + part.OffsetY, offsetZ + part.OffsetZ, part.Matrix, part.Name);
                                    }
                                    else
                                    {
                                        sw.WriteLine("1 {0} {1} {2} {3} {4} {5}", color, offsetX + part.OffsetX,
                                           offsetY + part.OffsetY, offsetZ + part.OffsetZ, part.Matrix, part.Name);
                                    }
                                }
                                else
                                {
                                    // Unknown parts are logged and skipped; the cursor still
                                    // advances, so later units keep their positions.
                                    log.ErrorFormat("The part {0} is not defined for the 'LEGO in top view' conversion!", element);
                                }
                            }
                            // One cell is 20 wide, whatever the part placed in it, so wider parts
                            // rely on the following units being empty.
                            offsetX += 20;
                        }
                        // Written after every row, including rows that produced no part lines.
                        sw.WriteLine("0 STEP");
                        // Top view lays rows out flat: the next row is 20 further along Z while Y
                        // stays unchanged.
                        offsetZ += 20;
                    }
                }
                else
                {
                    log.InfoFormat("Convert with 'LEGO in side view.'");

                    // Reversed to start from Bottom
                    foreach (XElement row in project.Elements("row").Reverse())
                    {
                        offsetX = startX;
                        foreach (XElement unit in row.Elements("unit"))
                        {
                            // Same handling as the top-view loop, but lookups use partSideDict.
                            if (!unit.IsEmpty)
                            {
                                String element = unit.Element("element").Value.Trim();
                                if (partSideDict.ContainsKey(element))
                                {
                                    Part part = partSideDict[element];
                                    
                                    String color = unit.Element("color").Value.Trim();
                                    if (colorDict.ContainsKey(color))
                                    {
                                        int ldrawColorId = colorDict[color];
                                        sw.WriteLine("1 {0} {1} {2} {3} {4} {5}", ldrawColorId, offsetX + part.OffsetX,
                                           offsetY + part.OffsetY, offsetZ + part.OffsetZ, part.Matrix, part.Name);
                                    }
                                    else
                                    {
                                        sw.WriteLine("1 {0} {1} {2} {3} {4} {5}", color, offsetX + part.OffsetX,
                                           offsetY + part.OffsetY, offsetZ + part.OffsetZ, part.Matrix, part.Name);
                                    }
                                }
                                else
                                {
                                    // Unknown parts are logged and skipped here too, and the
                                    // cursor still moves on.
                                    log.ErrorFormat("The part {0} is not defined for the 'LEGO in side view' conversion!", element);
                                }
                            }
                            offsetX += 20;
                        }
                        sw.WriteLine("0 STEP");
                        // In LDraw negative Y points up, so each row stacks one plate height (8)
                        // above the previous one. Because rows run in reverse, the first XML row
                        // ends up on top.
                        offsetY -= 8;
                    }
                }
                // Closing flushes the buffered text; without it the file may be left incomplete.
                sw.Close();

                log.InfoFormat("Done.");
            }
            catch (Exception e)
            {
                // Any exception thrown in the constructor lands here. Its message and stack trace
                // are logged at Fatal level, and the process then ends without rethrowing.
                log.FatalFormat("Unhandled Exception cought: {0}", e.Message);
                log.Fatal(e.StackTrace);
            }
        }
	}

    /// <summary>
    /// Placement record for one LDraw part. Name is the part file, OffsetX, OffsetY and OffsetZ are
    /// added to the cell cursor, and Matrix supplies the nine rotation values written between the
    /// position and the file name. Offsets default to 0 and Name to null.
    /// </summary>
    class Part
    {
        private String name;
        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        private int offsetX = 0;
        public int OffsetX
        {
            get { return offsetX; }
            set { offsetX = value; }
        }

        private int offsetY = 0;
        public int OffsetY
        {
            get { return offsetY; }
            set { offsetY = value; }
        }

        private int offsetZ = 0;
        public int OffsetZ
        {
            get { return offsetZ; }
            set { offsetZ = value; }
        }

        /// <summary>
        /// Identity rotation, so parts that set no Matrix keep their default LDraw orientation.
        /// </summary>
        private String matrix = "1 0 0 0 1 0 0 0 1";
        public String Matrix
        {
            get { return matrix; }
            set { matrix = value; }
        }
    }
}

/*
 * Tests ZipHelper and VacationsOverallExcelExporter through real files. The zip tests work in
 * fresh temporary folders and compare what comes back out. The Excel tests export one month with a
 * day row and a total row, reload the bytes with ClosedXML, and check the first sheet's title,
 * header, cell text and fill colours.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using ICSharpCode.SharpZipLib.Zip;
using track.application.ViewModels;
using track.infrastructure.export.Helpers;
using track.resources.Resources.Localization;
using Xunit;

namespace track.Tests
{
    public class ExportHelpersTests
    {
        private static string NewDir()
        {
            // Each call makes a new folder named with a fresh Guid, so tests never share files.
            // The folders are not removed afterwards.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "track-" + Guid.NewGuid())).FullName;
        }

        [Fact]
        public void ZipPackThenUnPackGivesTheFileBackWhole()
        {
            var dir = NewDir();
            var source = Path.Combine(dir, "data.bin");
            // The content is 5000 bytes of i*7 cut down to a byte, a pattern that repeats but is
            // not constant.
            var bytes = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(source, bytes);
            var zip = Path.Combine(dir, "a.zip");
            var output = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;

            Assert.True(ZipHelper.ZipPack(source, zip));
            Assert.True(ZipHelper.ZipUnPack(zip, output));
            // The unpacked file lands directly in the output folder under the source's file name.
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(output, "data.bin")));
        }

        [Fact]
        public void ZipPackOfMissingSourceGivesTrueAndEmptyArchive()
        {
            var zip = Path.Combine(NewDir(), "a.zip");

            // The source file does not exist, yet ZipPack still returns true and writes an archive
            // with no entries.
            Assert.True(ZipHelper.ZipPack(Path.Combine(NewDir(), "none.txt"), zip));
            using var archive = new ZipFile(zip);
            Assert.Equal(0, archive.Count);
        }

        [Fact]
        public void ZipUnPackSkipsEntryThatClimbsOut()
        {
            var dir = NewDir();
            var zip = Path.Combine(dir, "a.zip");
            using (var stream = new ZipOutputStream(File.Create(zip)))
            {
                // Each entry holds its own name as text, so reading ok.txt back identifies the
                // entry. The path "../x.txt" would resolve to dir, one level above out.
                foreach (var name in new[] { "../x.txt", "ok.txt" })
                {
                    stream.PutNextEntry(new ZipEntry(name));
                    stream.Write(Encoding.UTF8.GetBytes(name));
                }
            }
            var output = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;

            // The archive as a whole still unpacks with true, so the entry that climbs out is
            // skipped rather than failing the call.
            Assert.True(ZipHelper.ZipUnPack(zip, output));
            Assert.Equal("ok.txt", File.ReadAllText(Path.Combine(output, "ok.txt")));
            Assert.False(File.Exists(Path.Combine(dir, "x.txt")));
        }

        private static IXLWorksheet Export(string weekendBack, params VacationCalendarDayKind[] kinds)
        {
            var row = new VacationsOverallInteractiveRow { Number = 7, Name = "Ann" };
            row.Days.AddRange(kinds.Select(k => new VacationsOverallInteractiveDay { Kind = k, DayOfWeekText = "Mon" }));
            // The total row gets Number 9, which the layout test expects to stay unwritten.
            var total = new VacationsOverallInteractiveRow { IsTotalRow = true, Number = 9, Name = "Total" };
            var month = new VacationsOverallInteractiveMonth { Name = "May", Rows = { row, total } };
            var bytes = VacationsOverallExcelExporter.Export(new[] { month }, 2024, "No.", "Name", " ", null, weekendBack, null);
            // The sheet is read back from the exported bytes, so the assertions check the file
            // itself.
            return new XLWorkbook(new MemoryStream(bytes)).Worksheet(1);
        }

        private static string Fill(IXLCell cell)
        {
            // The colour is written as eight hex digits with alpha first; opaque pure red would
            // read FFFF0000.
            return cell.Style.Fill.BackgroundColor.Color.ToArgb().ToString("X8");
        }

        [Fact]
        public void ExportLaysOutTitleHeaderDaysAndTotalRow()
        {
            var sheet = Export(null, VacationCalendarDayKind.FirstDayPortion, VacationCalendarDayKind.Normal, VacationCalendarDayKind.Holiday);

            Assert.Equal(Resx.VacationByGroup, sheet.Name);
            // Two label columns plus three day columns run from A to E, so the title is merged
            // across A1:E1.
            Assert.Equal("A1:E1", sheet.MergedRanges.Single().RangeAddress.ToString());
            Assert.Equal("May 2024", sheet.Cell(1, 1).GetString());
            Assert.Equal(new[] { "No.", "Name", "1", "2", "3" }, Enumerable.Range(1, 5).Select(c => sheet.Cell(2, c).GetString()));
            Assert.Equal("Mon FM", sheet.Cell(3, 3).GetString());
            Assert.Equal("FFEFE15F", Fill(sheet.Cell(3, 3)));
            // Column 5 holds the Holiday day. With a blank fifth argument it is still filled
            // F7ABBE.
            Assert.Equal("FFF7ABBE", Fill(sheet.Cell(3, 5)));
            Assert.Equal("7", sheet.Cell(3, 1).GetString());
            Assert.Equal("Total", sheet.Cell(4, 2).GetString());
            // The total row shows its name, but its number cell is left empty.
            Assert.Equal(string.Empty, sheet.Cell(4, 1).GetString());
        }

        [Fact]
        public void ExportParsesEachWeekendColourForm()
        {
            // Each CSS form is paired with the fill it must give. Three-digit hex doubles each
            // digit, and eight-digit hex and four-number lists put alpha first. rgba's 0.5 alpha
            // comes out as 80, the same as 128, and an empty string falls back to opaque A0A0A0.
            var table = new (string Css, string Argb)[]
            {
                ("#f80", "FFFF8800"),
                ("#336699", "FF336699"),
                ("#80112233", "80112233"),
                ("LightGrey", "FFD3D3D3"),
                ("rgb(1, 2, 3)", "FF010203"),
                ("rgba(0, 0, 255, 0.5)", "800000FF"),
                ("10,20,30", "FF0A141E"),
                ("128,255,0,0", "80FF0000"),
                ("", "FFA0A0A0"),
            };

            foreach (var (css, argb) in table)
            {
                // The css string is the failure message, so a failing case names its own input.
                Assert.True(argb == Fill(Export(css, VacationCalendarDayKind.Weekend).Cell(3, 3)), css);
            }
        }
    }
}

/*
 * Writes a vacations summary into one ClosedXML worksheet and returns the saved workbook as bytes.
 * Export stacks the months vertically: each month gets a merged title row, a header row of number,
 * name and day numbers, one row per entry, and a blank spacer row. Day cells take their text from
 * GetCellText and their colours from ApplyKindStyle. ApplyKindStyle resolves the caller's CSS-like
 * colour strings through TryParseCssColor and its three format parsers, falling back to fixed
 * colours when a string can't be read. All members are static, and the only shared state is the
 * compiled rgb()/rgba() regex.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using ClosedXML.Excel;

using track.application.ViewModels;
using track.resources.Resources.Localization;

using Color = System.Drawing.Color;

#endregion

namespace track.infrastructure.export.Helpers
{
    /// <summary>Generates an .xlsx layout of the vacations summary (title merge, header row, day cells).</summary>
    public static class VacationsOverallExcelExporter
    {
        /// <summary>Builds an .xlsx workbook containing each month's grid (title row, numeric headers, cells, kind fills).</summary>
        /// <param name="months">Ordered months with their <see cref="VacationsOverallInteractiveMonth.Rows" />.</param>
        public static byte[] Export(
            IReadOnlyList<VacationsOverallInteractiveMonth> months,
            int year,
            string numberHeader,
            string nameHeader,
            string holidayBackColor,
            string holidayForeColor,
            string weekendBackColor,
            string weekendForeColor)
        {
            // The workbook is saved into this in-memory stream and copied out with ToArray before
            // either object is disposed.
            using var ms = new MemoryStream();
            using var workbook = new XLWorkbook();
            var worksheetName = Resx.VacationByGroup;
            // Excel rejects worksheet names longer than 31 characters, so the localized title is
            // truncated to fit.
            if (worksheetName.Length > 31)
            {
                worksheetName = worksheetName.Substring(0, 31);
            }

            var worksheet = workbook.Worksheets.Add(worksheetName);
            // A single 1-based row cursor is shared by all months. Each month advances it once for
            // the title, once for the header, once per row and once for the spacer.
            var rowIndex = 1;

            foreach (var month in months)
            {
                // The day-column count comes from the first non-total row. If the month has no
                // rows, or every row is a total row, it is 0 and only the number and name columns
                // are written. Example: a 30-day month gives 30 day columns and a totalColumns of
                // 32.
                var dayColumns = month.Rows
                    .FirstOrDefault(r => !r.IsTotalRow)?.Days.Count ?? 0;
                var totalColumns = 2 + dayColumns;

                // The title merge spans every column of this month's block, so its width follows
                // that month's day count.
                worksheet.Range(rowIndex, 1, rowIndex, totalColumns).Merge();
                worksheet.Cell(rowIndex, 1).Value = $"{month.Name} {year}";
                worksheet.Cell(rowIndex, 1).Style.Font.Bold = true;
                worksheet.Cell(rowIndex, 1).Style.Fill.BackgroundColor = XLColor.LightGray;
                rowIndex++;

                worksheet.Cell(rowIndex, 1).Value = numberHeader;
                worksheet.Cell(rowIndex, 2).Value = nameHeader;
                // Day headers are the integers 1 to dayColumns, placed from column 3 onward. This
                // matches the 0-based day index plus 3 used for the data cells below.
                for (var day = 1; day <= dayColumns; day++)
                {
                    worksheet.Cell(rowIndex, 2 + day).Value = day;
                }

                StyleHeaderRow(worksheet, rowIndex, totalColumns);
                rowIndex++;

                foreach (var row in month.Rows)
                {
                    // Total rows leave the number column blank, while other rows format Number
                    // with the current culture.
                    worksheet.Cell(rowIndex, 1).Value = row.IsTotalRow ? string.Empty : row.Number.ToString(CultureInfo.CurrentCulture);
                    worksheet.Cell(rowIndex, 2).Value = row.Name;

                    for (var day = 0; day < dayColumns; day++)
                    {
                        var columnIndex = 3 + day;
                        // A row shorter than the first non-total row leaves its trailing cells
                        // empty rather than failing. A longer row is cut off at dayColumns.
                        if (day >= row.Days.Count)
                        {
                            continue;
                        }

                        var src = row.Days[day];
                        var cell = worksheet.Cell(rowIndex, columnIndex);
                        // Read-only aggregate cells show their precomputed display value on white
                        // and skip the kind styling entirely.
                        if (src.IsReadOnlyAggregate)
                        {
                            cell.Value = src.AggregateDisplay;
                            cell.Style.Fill.BackgroundColor = XLColor.White;
                            continue;
                        }

                        cell.Value = GetCellText(src);
                        ApplyKindStyle(
                            cell,
                            src.Kind,
                            holidayBackColor,
                            holidayForeColor,
                            weekendBackColor,
                            weekendForeColor);
                    }

                    rowIndex++;
                }

                // Leaves one empty spacer row between month blocks.
                rowIndex++;
            }

            // Column widths are fitted once, after all months are written, so the widest content
            // across every month decides each width.
            worksheet.Columns().AdjustToContents();
            workbook.SaveAs(ms);
            return ms.ToArray();
        }

        /// <summary>
        /// Bolds and greys each header cell from column 1 to totalColumns, using the same grey fill
        /// as the title row.
        /// </summary>
        private static void StyleHeaderRow(IXLWorksheet worksheet, int rowIndex, int totalColumns)
        {
            for (var col = 1; col <= totalColumns; col++)
            {
                worksheet.Cell(rowIndex, col).Style.Font.Bold = true;
                worksheet.Cell(rowIndex, col).Style.Fill.BackgroundColor = XLColor.LightGray;
            }
        }

        /// <summary>
        /// Returns the day-of-week text, followed by a space and a short code for the
        /// vacation-portion and holiday kinds. Any other kind, including Weekend, gets the
        /// day-of-week text alone. Example: a MidDayPortionWithLetter day whose text is "Tu"
        /// becomes "Tu FA2".
        /// </summary>
        private static string GetCellText(VacationsOverallInteractiveDay day)
        {
            var series = day.Kind switch
            {
                VacationCalendarDayKind.FirstDayPortion => "FM",
                VacationCalendarDayKind.FirstDayPortionWithLetter => "FM2",
                VacationCalendarDayKind.MidDayPortion => "FA",
                VacationCalendarDayKind.MidDayPortionWithLetter => "FA2",
                VacationCalendarDayKind.LastDayPortion => "FP",
                VacationCalendarDayKind.LastDayPortionWithLetter => "FP2",
                VacationCalendarDayKind.Holiday => "H",
                _ => string.Empty
            };

            return string.IsNullOrEmpty(series) ? day.DayOfWeekText : $"{day.DayOfWeekText} {series}";
        }

        /// <summary>
        /// Weekend and Holiday cells use the caller's colour strings, with fixed fallbacks. The
        /// three portion pairs use fixed fills whatever the input, and any other kind gets white.
        /// The font is black in every fixed case.
        /// </summary>
        private static void ApplyKindStyle(
            IXLCell cell,
            VacationCalendarDayKind kind,
            string holidayBack,
            string holidayFore,
            string weekendBack,
            string weekendFore)
        {
            switch (kind)
            {
                case VacationCalendarDayKind.Weekend:
                    ApplyColors(cell, weekendBack, weekendFore, XLColor.FromArgb(160, 160, 160), XLColor.Black);
                    break;
                case VacationCalendarDayKind.Holiday:
                    ApplyColors(cell, holidayBack, holidayFore, XLColor.FromArgb(247, 171, 190), XLColor.Black);
                    break;
                case VacationCalendarDayKind.FirstDayPortion:
                case VacationCalendarDayKind.FirstDayPortionWithLetter:
                    cell.Style.Fill.BackgroundColor = XLColor.FromArgb(239, 225, 95);
                    cell.Style.Font.FontColor = XLColor.Black;
                    break;
                case VacationCalendarDayKind.MidDayPortion:
                case VacationCalendarDayKind.MidDayPortionWithLetter:
                    cell.Style.Fill.BackgroundColor = XLColor.FromArgb(147, 201, 73);
                    cell.Style.Font.FontColor = XLColor.Black;
                    break;
                case VacationCalendarDayKind.LastDayPortion:
                case VacationCalendarDayKind.LastDayPortionWithLetter:
                    cell.Style.Fill.BackgroundColor = XLColor.FromArgb(208, 119, 60);
                    cell.Style.Font.FontColor = XLColor.Black;
                    break;
                default:
                    cell.Style.Fill.BackgroundColor = XLColor.White;
                    cell.Style.Font.FontColor = XLColor.Black;
                    break;
            }
        }

        /// <summary>
        /// The background and font strings are parsed independently, so an unreadable background
        /// falls back on its own while a valid font colour still applies.
        /// </summary>
        private static void ApplyColors(
            IXLCell cell,
            string backCss,
            string foreCss,
            XLColor fallbackBack,
            XLColor fallbackFore)
        {
            cell.Style.Fill.BackgroundColor = TryParseCssColor(backCss, fallbackBack);
            cell.Style.Font.FontColor = TryParseCssColor(foreCss, fallbackFore);
        }

        /// <summary>
        /// Matches the whole string as rgb( or rgba( holding three integers of 1 to 3 digits, plus
        /// an optional fourth value made of digits and dots. The pattern allows channel values up
        /// to 999, so the 0–255 range is checked after matching.
        /// </summary>
        private static readonly Regex RgbFunctionRegex = new Regex(
            @"^rgba?\(\s*(\d{1,3})\s*,\s*(\d{1,3})\s*,\s*(\d{1,3})(?:\s*,\s*([\d.]+)\s*)?\)$",
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>
        /// Maps common CSS color forms to ClosedXML colors.
        /// Supports #RGB, #RRGGBB, #AARRGGBB, named colors, rgb()/rgba() with commas, and comma-only a/r/g/b values.
        /// </summary>
        private static XLColor TryParseCssColor(string raw, XLColor fallback)
        {
            // Formats are tried in a fixed order: comma lists, then rgb()/rgba(), then #hex, then
            // ColorTranslator.FromHtml. The first parser that succeeds wins. Null, blank or
            // unparseable input returns fallback.
            if (string.IsNullOrWhiteSpace(raw))
            {
                return fallback;
            }

            var s = raw.Trim();

            // Everything from the first semicolon on is dropped, so "#ff0000; border:0" is read as
            // "#ff0000". A string that begins with a semicolon becomes empty and returns fallback.
            var semi = s.IndexOf(';');
            if (semi >= 0)
            {
                s = s.Substring(0, semi).Trim();
            }

            if (s.Length == 0)
            {
                return fallback;
            }

            // LightGrey is rewritten to the LightGray spelling before the lookup by name.
            if (string.Equals(s, "LightGrey", StringComparison.OrdinalIgnoreCase))
            {
                s = "LightGray";
            }

            // Comma lists are tried first. A string such as "rgb(1,2,3)" also contains commas, but
            // "rgb(1" fails the integer parse there, so it falls through to the regex.
            if (TryParseCommaSeparatedColor(s, out var ea, out var er, out var eg, out var eb))
            {
                return XLColor.FromArgb(ea, er, eg, eb);
            }

            if (TryParseRgbFunctionColor(s, out var ra, out var rr, out var rg, out var rb))
            {
                return XLColor.FromArgb(ra, rr, rg, rb);
            }

            // Only strings starting with # reach the hex parser, and a # string that the hex
            // parser rejects still goes on to FromHtml.
            if (s.StartsWith("#", StringComparison.Ordinal) &&
                TryParseHexColor(s.Substring(1), out var pa, out var pr, out var pg, out var pb))
            {
                return XLColor.FromArgb(pa, pr, pg, pb);
            }

            // FromHtml handles named colours and any other forms it accepts, and any exception it
            // throws maps to fallback.
            try
            {
                var c = ColorTranslator.FromHtml(s);
                return XLColor.FromArgb(c.A, c.R, c.G, c.B);
            }
            catch
            {
                return fallback;
            }
        }

        /// <summary>
        /// Accepts exactly three (r,g,b) or four (a,r,g,b) comma-separated integers, each in 0–255.
        /// Empty pieces are discarded before counting, so "10,,20,30" counts as three values.
        /// Example: "128,255,0,0" gives alpha 128 and red 255.
        /// </summary>
        private static bool TryParseCommaSeparatedColor(string s, out int a, out int r, out int g, out int b)
        {
            a = 255;
            r = 0;
            g = 0;
            b = 0;

            if (s.IndexOf(',') < 0)
            {
                return false;
            }

            var parts = s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3 && parts.Length != 4)
            {
                return false;
            }

            var vals = new int[parts.Length];
            for (var i = 0; i < parts.Length; i++)
            {
                if (!int.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out vals[i]))
                {
                    return false;
                }

                if (vals[i] < 0 || vals[i] > 255)
                {
                    return false;
                }
            }

            if (parts.Length == 3)
            {
                r = vals[0];
                g = vals[1];
                b = vals[2];
                return true;
            }

            a = vals[0];
            r = vals[1];
            g = vals[2];
            b = vals[3];
            return true;
        }

        /// <summary>
        /// Alpha defaults to 255. An optional fourth value must be a fraction from 0 to 1 and is
        /// scaled, for example 0.5 → 127.5 → 128 with away-from-zero rounding. Because the regex
        /// makes the "a" optional, rgb( with four values and rgba( with three are both accepted.
        /// </summary>
        private static bool TryParseRgbFunctionColor(string s, out int a, out int r, out int g, out int b)
        {
            a = 255;
            r = 0;
            g = 0;
            b = 0;

            var m = RgbFunctionRegex.Match(s);
            if (!m.Success)
            {
                return false;
            }

            if (!int.TryParse(m.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out r) ||
                !int.TryParse(m.Groups[2].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out g) ||
                !int.TryParse(m.Groups[3].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out b))
            {
                return false;
            }

            // The regex permits up to 999 per channel, so values from 256 to 999 are rejected
            // here.
            if (r < 0 || r > 255 || g < 0 || g > 255 || b < 0 || b > 255)
            {
                return false;
            }

            if (m.Groups[4].Success)
            {
                if (!double.TryParse(m.Groups[4].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var alphaRaw))
                {
                    return false;
                }

                if (alphaRaw < 0 || alphaRaw > 1)
                {
                    return false;
                }

                a = (int)Math.Round(alphaRaw * 255, MidpointRounding.AwayFromZero);
            }

            return true;
        }

        /// <summary>
        /// Three digits are expanded by doubling each one ("f80" → ff, 88, 00). Six digits are read
        /// as RRGGBB with alpha 255, and eight digits go through the byte-order rules below. Any
        /// other length fails, and invalid hex digits are caught and fail.
        /// </summary>
        private static bool TryParseHexColor(string hex, out int a, out int r, out int g, out int b)
        {
            a = 255;
            r = 0;
            g = 0;
            b = 0;

            if (hex.Length == 0)
            {
                return false;
            }

            hex = hex.Trim();
            if (hex.Length == 3)
            {
                try
                {
                    r = Convert.ToByte(new string(hex[0], 2), 16);
                    g = Convert.ToByte(new string(hex[1], 2), 16);
                    b = Convert.ToByte(new string(hex[2], 2), 16);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            if (hex.Length == 6)
            {
                try
                {
                    r = Convert.ToByte(hex.Substring(0, 2), 16);
                    g = Convert.ToByte(hex.Substring(2, 2), 16);
                    b = Convert.ToByte(hex.Substring(4, 2), 16);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            if (hex.Length != 8)
            {
                return false;
            }

            try
            {
                // The eight-digit rules apply in this order. A leading FF with a trailing byte
                // other than FF or 00 reads as AARRGGBB. A trailing FF or 00 reads as RRGGBBAA. A
                // leading byte above 200 with a trailing byte strictly between 0 and 255 reads as
                // RRGGBBAA. Anything else reads as AARRGGBB. Examples: "FF336699" gives alpha FF;
                // "E0336680" gives red E0 and alpha 80; "80336699" gives alpha 80.
                var first = hex.Substring(0, 2).ToUpperInvariant();
                var last = hex.Substring(6, 2).ToUpperInvariant();
                var firstOpaque = string.Equals(first, "FF", StringComparison.Ordinal);
                var lastTransparent = string.Equals(last, "FF", StringComparison.Ordinal) ||
                                      string.Equals(last, "00", StringComparison.Ordinal);

                if (firstOpaque && !lastTransparent)
                {
                    a = Convert.ToByte(hex.Substring(0, 2), 16);
                    r = Convert.ToByte(hex.Substring(2, 2), 16);
                    g = Convert.ToByte(hex.Substring(4, 2), 16);
                    b = Convert.ToByte(hex.Substring(6, 2), 16);
                    return true;
                }

                if (lastTransparent)
                {
                    r = Convert.ToByte(hex.Substring(0, 2), 16);
                    g = Convert.ToByte(hex.Substring(2, 2), 16);
                    b = Convert.ToByte(hex.Substring(4, 2), 16);
                    a = Convert.ToByte(hex.Substring(6, 2), 16);
                    return true;
                }

                var h0 = Convert.ToByte(hex.Substring(0, 2), 16);
                var h3 = Convert.ToByte(hex.Substring(6, 2), 16);
                if (h0 > 200 && h3 > 0 && h3 < 255)
                {
                    r = Convert.ToByte(hex.Substring(0, 2), 16);
                    g = Convert.ToByte(hex.Substring(2, 2), 16);
                    b = Convert.ToByte(hex.Substring(4, 2), 16);
                    a = Convert.ToByte(hex.Substring(6, 2), 16);
                    return true;
                }

                a = Convert.ToByte(hex.Substring(0, 2), 16);
                r = Convert.ToByte(hex.Substring(2, 2), 16);
                g = Convert.ToByte(hex.Substring(4, 2), 16);
                b = Convert.ToByte(hex.Substring(6, 2), 16);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}

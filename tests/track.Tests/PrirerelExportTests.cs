/*
 * Tests PrirerelExport against the one database that PrirerelData builds. Build turns employee ids
 * and a period into each employee's cost-centre hours, absences, vacations and overtime.
 * BuildPreviewRows flattens a result into sorted display rows, and SerializeToJsonUtf8 and
 * GetSuggestedFileName give the file's bytes and name. The Describe helpers turn results into
 * one-line strings with hours always to two decimals. One assertion then checks order, codes and
 * rounding together.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using track.application.Logic;
using track.application.Logic.ImportExport;
using track.application.ReportViewModel;
using Xunit;
using static track.application.Logic.ImportExport.PrirerelExport;

namespace track.Tests
{
    /// <summary>
    /// One stand-in database: Bruno (no. 1) and Ana (no. 2) with a month's work in March 2025, and
    /// Carla (no. 3, blank RH number) with the clockings of the cost-centre rules; an employee row
    /// with the empty id, which the export never takes.
    /// </summary>
    public sealed class PrirerelData
    {
        /// <summary>
        /// The ids are new on every fixture instance, so tests must read them from here and never
        /// hard-code them.
        /// </summary>
        public readonly Guid Ana = Guid.NewGuid(), Bruno = Guid.NewGuid(), Carla = Guid.NewGuid();
        public readonly LogicContext Logic;

        public PrirerelData()
        {
            // Each fixture instance gets its own database file.
            var repository = StandInDatabase.Create();
            var department = Guid.NewGuid();
            var ccA = Guid.NewGuid();
            var ccB = Guid.NewGuid();
            repository.ExecuteCustom("INSERT INTO department (idDepartment, name) VALUES (@Id, @Name)", new { Id = department, Name = "Production" });
            // Ana is inserted before Bruno but has the higher number, so the number ordering in
            // the tests can't come from insert order. Carla's RH number is a single space, so it
            // counts as blank.
            foreach (var (id, number, name, rh) in new[] { (Ana, 2, "Ana", "RH-7"), (Bruno, 1, "Bruno", "RH-3"), (Carla, 3, "Carla", " "), (Guid.Empty, 4, "Nobody", "RH-0") })
            {
                repository.ExecuteCustom("INSERT INTO Employees (idEmployees, number, name, rhEmployeeNumber, idDepartment) VALUES (@Id, @Number, @Name, @Rh, @Department)",
                    new { Id = id, Number = number, Name = name, Rh = rh, Department = department });
            }

            // The two codes differ in case, and the expected outputs keep each one as stored.
            repository.ExecuteCustom("INSERT INTO CostCenter (idCostCenter, code) VALUES (@A, 'cc-a'), (@B, 'CC-B')", new { A = ccA, B = ccB });
            // T3's cost centre is not in CostCenter.
            foreach (var (code, name, costCenter) in new[] { ("T1", "Cutting", ccB), ("T2", "Welding", ccA), ("T3", "Painting", Guid.NewGuid()) })
            {
                repository.ExecuteCustom("INSERT INTO TaskManagement (idTaskManagement, code, name, idCostCenter) VALUES (@Id, @Code, @Name, @CostCenter)",
                    new { Id = Guid.NewGuid(), Code = code, Name = name, CostCenter = costCenter });
            }

            void Clock(Guid employee, string date, string workCode)
            {
                // Each clocking carries a task code as its workCode. Pairs of clockings become
                // cost-centre hours through that task.
                repository.ExecuteCustom("INSERT INTO Moviments (idMoviments, idEmployee, date, workCode) VALUES (@Id, @Employee, @Date, @WorkCode)",
                    new { Id = Guid.NewGuid(), Employee = employee, Date = Day(date), WorkCode = workCode });
            }

            void Record(string table, Guid employee, string date, string code, int minutes)
            {
                // The table name also forms the id column's name, so "Absences" writes idAbsences.
                // Minutes become hours in the export, so 240 becomes 4.00.
                repository.ExecuteCustom("INSERT INTO " + table + " (id" + table + ", idEmployees, date, code, minutes) VALUES (@Id, @Employee, @Date, @Code, @Minutes)",
                    new { Id = Guid.NewGuid(), Employee = employee, Date = Day(date), Code = code, Minutes = minutes });
            }

            // A pair is named by its first clocking's task.
            Clock(Bruno, "03-03 08:00", "T1");
            // Bruno's pair runs from 08:00 to 12:30 and counts under T1's CC-B, even though this
            // clocking names T2. That is 4.5 hours, printed 4.50.
            Clock(Bruno, "03-03 12:30", "T2");
            Clock(Ana, "03-10 08:00", "T1");
            // Ana's pair from 08:00 to 12:00 on T1 gives CC-B 4.00.
            Clock(Ana, "03-10 12:00", "T1");
            Clock(Ana, "03-31 13:00", "T2");
            // This 13:00 to 17:15 pair on T2 gives cc-a 4.25.
            Clock(Ana, "03-31 17:15", "T2");
            // This pair falls in the following month, outside the exported period, so it never
            // appears.
            Clock(Ana, "04-01 08:00", "T1");
            Clock(Ana, "04-01 09:00", "T1");
            foreach (var hour in new[] { "08", "09", "10" })
            {
                // Carla gets three pairs of 20 minutes each, all on T2, which is cc-a.
                Clock(Carla, "03-04 " + hour + ":00", "T2");
                Clock(Carla, "03-04 " + hour + ":20", "T2");
            }

            // This pair's task points at a cost centre that is missing, so it is skipped.
            Clock(Carla, "03-06 08:00", "T3");
            Clock(Carla, "03-06 09:00", "T3");
            // This is a single clocking with no partner, so it forms no pair.
            Clock(Carla, "03-07 08:00", "T1");
            Record("Absences", Bruno, "03-12", "FJ", 240);
            // This shares a date with the FJ row. The expected order puts DOENÇA first, at 90
            // minutes or 1.50.
            Record("Absences", Bruno, "03-12", "DOENÇA", 90);
            // This absence falls before the period and must not be exported.
            Record("Absences", Bruno, "02-28", "FJ", 60);
            // 45 minutes of overtime is 0.75 hours, and 150 minutes below is 2.50.
            Record("ExtraHours", Bruno, "03-05", "HE25", 45);
            Record("ExtraHours", Ana, "03-14", "HE50", 150);
            // The vacations are inserted out of date order, but the expected output lists the
            // earlier day first.
            Record("Vacations", Ana, "03-18", "FER", 480);
            Record("Vacations", Ana, "03-17", "FER", 480);
            Logic = new LogicContext(repository);
        }

        private static DateTime Day(string monthDayTime)
        {
            // A fixed year is put in front, and the string is parsed with the invariant culture,
            // so the result doesn't depend on the machine's culture.
            return DateTime.Parse("2025-" + monthDayTime, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// One PrirerelData is shared by every test here. The tests change only result objects, never
    /// the database.
    /// </summary>
    public class PrirerelExportTests : IClassFixture<PrirerelData>
    {
        private readonly PrirerelData _data;

        public PrirerelExportTests(PrirerelData data)
        {
            _data = data;
        }

        [Fact]
        public void BuildGivesEachEmployeesMonthInNumberOrderDroppingEmptyRepeatedAndUnknownIds()
        {
            // The input holds the empty id, Ana twice and an unknown id, and all three are
            // dropped. Bruno comes first by number although Ana is passed first.
            var result = Build(new PrirerelExportOptions(), _data.Ana, Guid.Empty, _data.Bruno, _data.Ana, Guid.NewGuid());

            Assert.Equal(new[]
            {
                "RH-3 2025-03-01 2025-03-31 | CC-B 4.50 | 2025-03-12 DOENÇA 1.50, 2025-03-12 FJ 4.00 |  | 2025-03-05 HE25 0.75",
                "RH-7 2025-03-01 2025-03-31 | cc-a 4.25, CC-B 4.00 |  | 2025-03-17 FER 8.00, 2025-03-18 FER 8.00 | 2025-03-14 HE50 2.50"
            }, result.Employees.Select(Describe));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void AnOptionOffEmptiesOnlyItsArray(int off)
        {
            // Each case switches off only the option at index off. For example, off = 1 turns
            // absences off and leaves the rest on.
            var options = new PrirerelExportOptions
            {
                IncludeCostCenterHours = off != 0,
                IncludeAbsences = off != 1,
                IncludeVacations = off != 2,
                IncludeOvertime = off != 3
            };
            var counts = Build(options, _data.Bruno, _data.Ana).Employees
                .Select(e => new[] { e.CostCenterHours.Count, e.Absences.Count, e.Vacations.Count, e.Overtime.Count })
                .ToList();

            // These are the counts with all options on, per employee: Bruno, then Ana. Each array
            // holds cost-centre hours, absences, vacations and overtime. The loop zeroes the
            // switched-off column in both rows, so off = 1 expects {1,0,0,1} and {2,0,2,1}.
            var expected = new[] { new[] { 1, 2, 0, 1 }, new[] { 2, 0, 2, 1 } };
            foreach (var row in expected)
            {
                row[off] = 0;
            }

            Assert.Equal(expected, counts);
        }

        [Fact]
        public void PreviewRowsAreSortedAndSkipEmployeesMissingFromTheLookup()
        {
            var ids = new[] { _data.Ana, _data.Bruno };
            var result = Build(new PrirerelExportOptions(), ids);
            var employees = _data.Logic.EmployeeDetails.EmployeeList.ToDictionary(e => e.IdEmployees);

            var rows = BuildPreviewRows(result, ids, employees);

            // Rows are sorted by number, then by section name alphabetically, then by date and
            // code. Cost-centre rows carry the period's first day as their date.
            Assert.Equal(new[]
            {
                "1 Absences 2025-03-12 DOENÇA 1.50",
                "1 Absences 2025-03-12 FJ 4.00",
                "1 Cost Center 2025-03-01 CC-B 4.50",
                "1 Extra Hours 2025-03-05 HE25 0.75",
                "2 Cost Center 2025-03-01 cc-a 4.25",
                "2 Cost Center 2025-03-01 CC-B 4.00",
                "2 Extra Hours 2025-03-14 HE50 2.50",
                "2 Vacations 2025-03-17 FER 8.00",
                "2 Vacations 2025-03-18 FER 8.00"
            }, rows.Select(Describe));
            // The name and department come from the employee lookup, not from the result.
            Assert.Equal("Bruno Production", rows[0].Name + " " + rows[0].DepartmentName);

            employees.Remove(_data.Bruno);
            // Once Bruno is removed from the lookup, his four rows vanish, and Ana's rows come out
            // the same as before.
            Assert.Equal(rows.Skip(4).Select(Describe), BuildPreviewRows(result, ids, employees).Select(Describe));
        }

        [Fact]
        public void JsonIsAnArrayOfTheNamedPropertiesWithNullsWritten()
        {
            var result = Build(new PrirerelExportOptions(), _data.Bruno);
            // A null cost centre checks that nulls are written out as null, not left off.
            result.Employees[0].CostCenterHours[0].CostCenter = null;

            var bytes = SerializeToJsonUtf8(result);

            // The first byte is '[', so nothing comes before the array.
            Assert.Equal((byte)'[', bytes[0]);
            // Property names are camelCase and dates are written as yyyy-MM-dd strings. An array
            // that is off or empty, like vacations, is written as [].
            var expected = JToken.Parse("[{'employeeId':'RH-3','periodStartDate':'2025-03-01','periodEndDate':'2025-03-31',"
                + "'costCenterHours':[{'hoursQuantity':4.5,'costCenter':null}],"
                + "'absences':[{'hoursQuantity':1.5,'date':'2025-03-12','absenceCode':'DOENÇA'},{'hoursQuantity':4.0,'date':'2025-03-12','absenceCode':'FJ'}],"
                + "'vacations':[],'overtime':[{'hoursQuantity':0.75,'date':'2025-03-05','overtimeCode':'HE25'}]}]");
            var actual = JToken.Parse(Encoding.UTF8.GetString(bytes));
            // The actual JSON is the failure message, so a mismatch shows the whole document.
            Assert.True(JToken.DeepEquals(expected, actual), actual.ToString());
            // A null result serializes to an empty array.
            Assert.Equal("[]", Encoding.UTF8.GetString(SerializeToJsonUtf8(null)));
            Assert.Equal("Prirerel_20250401_140507.json", GetSuggestedFileName(new DateTime(2025, 4, 1, 14, 5, 7)));
        }

        [Fact]
        public void CostCentreHoursRoundEachPairSkipUnknownCostCentresAndUnpairedClockings()
        {
            // Carla: three 00:20 pairs on T2 (cc-a), a T3 pair whose cost centre is missing, then
            // a T1 clocking with no partner; her blank RH number falls back to her number.
            var carla = Build(new PrirerelExportOptions(), _data.Carla).Employees.Single();

            // Each pair is rounded before the pairs are added: 20/60 = 0.333… becomes 0.33, and
            // three of those give 0.99, not 1.00.
            Assert.Equal("3 2025-03-01 2025-03-31 | cc-a 0.99 |  |  | ", Describe(carla));
        }

        private PrirerelExportResult Build(PrirerelExportOptions options, params Guid[] ids)
        {
            // Every test uses the same period, from the 1st to the 31st of the fixture's month.
            return PrirerelExport.Build(_data.Logic, ids, new DateTime(2025, 3, 1), new DateTime(2025, 3, 31), options);
        }

        private static string Describe(PrirerelEmployeeExportDto e)
        {
            // The fields are joined with " | " in a fixed order. An empty list leaves an empty
            // segment, which is why "|  |" appears in the expected strings.
            return string.Join(" | ",
                e.EmployeeId + " " + e.PeriodStartDate + " " + e.PeriodEndDate,
                string.Join(", ", e.CostCenterHours.Select(c => c.CostCenter + " " + Hours(c.HoursQuantity))),
                string.Join(", ", e.Absences.Select(a => a.Date + " " + a.AbsenceCode + " " + Hours(a.HoursQuantity))),
                string.Join(", ", e.Vacations.Select(v => v.Date + " " + v.VacationCode + " " + Hours(v.HoursQuantity))),
                string.Join(", ", e.Overtime.Select(o => o.Date + " " + o.OvertimeCode + " " + Hours(o.HoursQuantity))));
        }

        private static string Describe(PrirerelExportPreviewRowViewModel r)
        {
            return r.Number + " " + r.Section + " " + r.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " " + r.Code + " " + Hours(r.HoursQuantity);
        }

        private static string Hours(decimal hours)
        {
            // The invariant culture with two decimals makes 4.5 read "4.50" on any machine.
            return hours.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}

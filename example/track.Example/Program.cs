/*
 * Runs the example end to end on a database file in the given output folder. It recreates the
 * file, runs schema.sql, inserts data.json's rows and builds one LogicContext. Four steps then
 * share that context and the month held in MonthStart and MonthEnd. The first writes a Prirerel
 * export as JSON, then zips and unzips it. The second opens and closes one task movement and
 * finishes the task's sectors. The last two write a vacations workbook and read a help text from
 * XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Serialization;
using stubs.SqlServerStandIn;
using time.track;
using track.application.Logic;
using track.application.Logic.ImportExport;
using track.application.ViewModels;
using track.domain.Entities;
using track.infrastructure.data.Repositories;
using track.infrastructure.export.Helpers;

namespace track.Example
{
    /// <summary>The README's example: track driven on the SQL Server stand-in, on the data in data.json.</summary>
    internal static class Program
    {
        private static readonly DateTime MonthStart = new DateTime(2025, 3, 1);
        /// <summary>
        /// This is the last day of MonthStart's month: one month on from the 1st is the next 1st,
        /// and one day back gives the 31st here. It is used as an inclusive end.
        /// </summary>
        private static readonly DateTime MonthEnd = MonthStart.AddMonths(1).AddDays(-1);

        private static int Main(string[] args)
        {
            // Exactly one argument, the output folder, is accepted. Anything else prints the usage
            // and returns 1 before any file is touched.
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: dotnet run --project example/track.Example -- <output folder>");
                return 1;
            }

            // CreateDirectory also returns a folder that already exists, so a rerun into the same
            // folder works. FullName makes every printed path absolute.
            var output = Directory.CreateDirectory(args[0]).FullName;
            var databasePath = Path.Combine(output, "track.db");
            // File.Delete does nothing when the file is absent. Deleting first means each run
            // starts empty, so data.json's inserts never meet an earlier run's rows and the Single
            // lookup in WorkOnTask finds one movement.
            File.Delete(databasePath);
            var repository = new GenericRepository(() => new SqlServerConnection("Data Source=" + databasePath));
            // The schema has to run before Load, because the inserts need its tables. Both files
            // are read from the build output folder, not from the current directory.
            repository.ExecuteCustom(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
            Load(repository, Path.Combine(AppContext.BaseDirectory, "data.json"));
            Console.WriteLine("Database (SQL Server stand-in): " + databasePath);

            // This context is built only after loading, and the four steps below all use it.
            var logic = new LogicContext(repository);
            ExportPrirerel(logic, output);
            WorkOnTask(logic);
            WriteVacations(logic, output);
            ReadHelp();
            return 0;
        }

        /// <summary>Inserts data.json's rows (table name: rows of column and value) as parameters.</summary>
        private static void Load(GenericRepository repository, string path)
        {
            using var document = JsonDocument.Parse(File.ReadAllText(path));
            foreach (var table in document.RootElement.EnumerateObject())
            {
                foreach (var row in table.Value.EnumerateArray())
                {
                    // Each JSON property becomes both a column name and a parameter of the same
                    // name. A property repeated within one row makes ToDictionary throw.
                    var values = row.EnumerateObject().ToDictionary(c => c.Name, c => Value(c.Value));
                    // Both lists come from the same Keys, so columns and parameters line up. For
                    // example, a row {"name":"A","number":1} under "x" gives INSERT INTO [x]
                    // (name, number) VALUES (@name, @number).
                    var sql = "INSERT INTO [" + table.Name + "] (" + string.Join(", ", values.Keys)
                        + ") VALUES (" + string.Join(", ", values.Keys.Select(k => "@" + k)) + ")";
                    repository.ExecuteCustom(sql, values);
                }
            }
        }

        /// <summary>
        /// Strings, whole numbers as long and booleans are passed through; null, arrays and objects
        /// become null. GetInt64 throws on a fractional or out-of-range number, so data.json's
        /// numbers must be whole.
        /// </summary>
        private static object Value(JsonElement value)
        {
            return value.ValueKind switch
            {
                JsonValueKind.String => value.GetString(),
                JsonValueKind.Number => value.GetInt64(),
                JsonValueKind.True or JsonValueKind.False => value.GetBoolean(),
                _ => null
            };
        }

        private static void ExportPrirerel(LogicContext logic, string output)
        {
            // Sorting by number gives the id list, and so the preview, employee-number order.
            var employees = logic.EmployeeDetails.EmployeeList.OrderBy(e => e.Number).ToList();
            var ids = employees.Select(e => e.IdEmployees).ToList();
            var result = PrirerelExport.Build(logic, ids, MonthStart, MonthEnd, new PrirerelExport.PrirerelExportOptions());
            Console.WriteLine($"\nPrirerel export, {MonthStart:yyyy-MM-dd} to {MonthEnd:yyyy-MM-dd} (preview rows):");
            // The preview matches the result to employees through an id lookup. ToDictionary
            // throws if two employees share an id.
            foreach (var row in PrirerelExport.BuildPreviewRows(result, ids, employees.ToDictionary(e => e.IdEmployees)))
            {
                // The text columns are left-padded to fixed widths, and hours are right-aligned in
                // five characters with two decimals, so 4.5 prints as " 4.50".
                Console.WriteLine($"  {row.Number} {row.Name,-10} {row.DepartmentName,-10} {row.Section,-11} {row.Date:yyyy-MM-dd} {row.Code,-6} {row.HoursQuantity,5:0.00} h");
            }

            // The suggested name carries the current time to the second, so a rerun writes new
            // files instead of overwriting.
            var jsonPath = Path.Combine(output, PrirerelExport.GetSuggestedFileName(DateTime.Now));
            File.WriteAllBytes(jsonPath, PrirerelExport.SerializeToJsonUtf8(result));
            var zipPath = Path.ChangeExtension(jsonPath, ".zip");
            var unzipped = Directory.CreateDirectory(Path.Combine(output, "unzipped")).FullName;
            // ZipPack returns true even for a missing source, writing an empty archive, so only
            // the byte comparison below proves the JSON went in.
            var packed = ZipHelper.ZipPack(jsonPath, zipPath);
            var unpacked = ZipHelper.ZipUnPack(zipPath, unzipped);
            // The && skips the read when unpacking failed. Otherwise the unpacked file is expected
            // at the folder's root under the JSON's own name.
            var same = unpacked && File.ReadAllBytes(Path.Combine(unzipped, Path.GetFileName(jsonPath))).SequenceEqual(File.ReadAllBytes(jsonPath));
            Console.WriteLine("Wrote the export's JSON: " + jsonPath);
            Console.WriteLine($"Packed it (ZipPack: {packed}): {zipPath}");
            Console.WriteLine($"Unpacked it (ZipUnPack: {unpacked}) into {unzipped}; same bytes as the JSON: {same}");
        }

        /// <summary>An employee works on the first sector of task T-001, then the task's sectors are finished in order.</summary>
        private static void WorkOnTask(LogicContext logic)
        {
            var repository = logic.TaskManagementRepository;
            // First throws unless data.json holds a task coded T-001 with a sector and an employee
            // numbered 2.
            var task = logic.CrudService.GetAll<TaskManagementDto>().First(t => t.Code == "T-001");
            var sector = repository.GetSectorsForTaskMovement(task.IdTaskManagement, Guid.Empty, true).First();
            var employee = logic.EmployeeDetails.EmployeeList.First(e => e.Number == 2);
            var start = new DateTime(2025, 3, 20, 8, 0, 0);

            // The movement is opened with no end time. The employee is passed both as the worker
            // and as the one who started it, and no machine is given.
            repository.InsertOpenTaskManagementMovement(task.IdTaskManagement, sector.IdSectors, employee.IdEmployees, null, employee.IdEmployees, start, false);
            // The search window is the start's whole day. Single throws unless exactly one open
            // movement is found there.
            var movement = repository.GetTaskManagementEmployeeOrMachineMovementListDtoToClose(new List<Guid> { employee.IdEmployees }, start.Date, start.Date.AddDays(1)).Single();
            Console.WriteLine($"\n{employee.Name} started {task.Code} in sector {sector.Name} at {movement.StartDate:yyyy-MM-dd HH:mm}");
            // The movement is closed three and a half hours after the 08:00 start, at 11:30, and
            // the returned string is printed as it is.
            var closed = repository.CloseTaskManagementMovementForDashboard(movement.IdTaskManagementEmployeesOrMachinesMovements, employee.IdEmployees,
                task.IdTaskManagement, sector.IdSectors, employee.IdEmployees, start.AddHours(3.5), false, true);
            Console.WriteLine($"Closed it at {start.AddHours(3.5):HH:mm} (\"{closed}\"); open movements left: {repository.CheckIfTaskHasOpenMovements(sector.IdSectors, task.IdTaskManagement)}");
            // The sectors are fetched again and each one is finished in the returned order.
            foreach (var finished in repository.GetSectorsForTaskMovement(task.IdTaskManagement, Guid.Empty, true))
            {
                Console.WriteLine($"FinishTaskManagementSectors({task.Code}, {finished.Name}): \"{repository.FinishTaskManagementSectors(task.IdTaskManagement, finished.IdSectors)}\"");
            }

            Console.WriteLine("Sector time summary:");
            // The end is one second before the day after MonthEnd, 23:59:59, so the whole last day
            // counts.
            foreach (var row in repository.GetSectorTimeSummary("-1", MonthStart, MonthEnd.AddDays(1).AddSeconds(-1), false))
            {
                Console.WriteLine($"  {row.TaskCode} {row.Task,-14} {row.SectorNumber} {row.Sector,-8} {row.TotalMinutes,4} min  done: {row.Done}");
            }
        }

        /// <summary>The month's grid: weekends, and each employee's vacation days as mid-day portions.</summary>
        private static void WriteVacations(LogicContext logic, string output)
        {
            // All vacations are loaded once and searched for each employee and day below.
            var vacations = logic.CrudService.GetAll<VacationDto>();
            var month = new VacationsOverallInteractiveMonth { Name = MonthStart.ToString("MMMM", CultureInfo.InvariantCulture) };
            foreach (var employee in logic.EmployeeDetails.EmployeeList.OrderBy(e => e.Number))
            {
                var row = new VacationsOverallInteractiveRow { Number = employee.Number, Name = employee.Name };
                // MonthStart has no time part, so each day is midnight and can be compared with
                // v.Date.Date.
                for (var day = MonthStart; day <= MonthEnd; day = day.AddDays(1))
                {
                    // The weekend test comes first, so a vacation on a Saturday or Sunday still
                    // shows as Weekend. Any vacation row for the employee on a weekday gives
                    // MidDayPortion, whatever its hours.
                    var kind = day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday ? VacationCalendarDayKind.Weekend
                        : vacations.Any(v => v.IdEmployees == employee.IdEmployees && v.Date.Date == day) ? VacationCalendarDayKind.MidDayPortion
                        : VacationCalendarDayKind.Normal;
                    row.Days.Add(new VacationsOverallInteractiveDay { Kind = kind, DayOfWeekText = day.ToString("ddd", CultureInfo.InvariantCulture) });
                }

                month.Rows.Add(row);
            }

            // The seventh argument is the weekend fill; ExportParsesEachWeekendColourForm checks
            // the forms it accepts.
            var bytes = VacationsOverallExcelExporter.Export(new[] { month }, MonthStart.Year, "Number", "Name", "#F7ABBE", "#000000", "#A0A0A0", "#000000");
            var path = Path.Combine(output, "Vacations_" + MonthStart.ToString("yyyyMM") + ".xlsx");
            File.WriteAllBytes(path, bytes);
            Console.WriteLine($"\nWrote the vacations workbook ({bytes.Length} bytes): {path}");
        }

        private static void ReadHelp()
        {
            const string xml = "<HelpXMLAuxiliarTables pt=\"Tabelas auxiliares: departamentos, centros de custo e setores.\" en=\"Auxiliary tables: departments, cost centres and sectors.\" />";
            // Deserialize returns object, hence the cast. The pt and en attributes land in the
            // members of the same names.
            var help = (HelpXMLAuxiliarTables)new XmlSerializer(typeof(HelpXMLAuxiliarTables)).Deserialize(new StringReader(xml));
            Console.WriteLine("\nHelp (HelpXMLAuxiliarTables):");
            Console.WriteLine("  pt: " + help.pt);
            Console.WriteLine("  en: " + help.en);
        }
    }
}

/*
 * Seeds one database for the TaskManagementRepository tests. It holds departments, three employees
 * with users, devices, sectors with dependencies and machines, and three tasks with a parent. It
 * also holds each task's sector order, six task movements, clockings and production starts. Every
 * id a test refers to is a constant built by G from a small number, so tests can name rows
 * directly and use In to put them into SQL. D builds times in a fixed month, and H builds the
 * time-of-day values stored in the hours columns.
 */
using System;
using System.Linq;
using track.infrastructure.data.Repositories;

namespace track.Tests
{
    /// <summary>The TaskManagementRepository tests' shared data; tests that write take a fresh database from Seed().</summary>
    public sealed class TaskManagementRepositoryData
    {
        /// <summary>
        /// The numbers are grouped in tens by table: 1–2 for department and 11–13 for Employees.
        /// Users use 21–22, Sectors 31–33, Machines 41–42 and TaskManagement 51–53. Movements use
        /// 61–66 and Devices 71–72, while 81–83 are the shared cost centre, profile and clocking
        /// type.
        /// </summary>
        public static readonly Guid Dp1 = G(1), Dp2 = G(2), E1 = G(11), E2 = G(12), E3 = G(13), U1 = G(21), U2 = G(22),
            S1 = G(31), S2 = G(32), S3 = G(33), M1 = G(41), M2 = G(42), T1 = G(51), T2 = G(52), T3 = G(53),
            V1 = G(61), V2 = G(62), V3 = G(63), V4 = G(64), V5 = G(65), V6 = G(66), Dv1 = G(71), Dv2 = G(72);

        public GenericRepository Db { get; } = Seed();

        public static DateTime D(int day, int hour, int minute)
        {
            return new DateTime(2024, 3, day, hour, minute, 0);
        }

        public static DateTime H(int hour, int minute)
        {
            // The date part here is a fixed base. Only the time part is meant to be read, as in
            // extra: H(0, 30) for half an hour.
            return new DateTime(2000, 1, 1, hour, minute, 0);
        }

        /// <summary>The ids quoted for an IN clause.</summary>
        public static string In(params Guid[] ids)
        {
            // Each id is quoted and the ids are joined with commas. For example, In(E1, E2) gives
            // '00000000-0000-0000-0000-000000000011','00000000-0000-0000-0000-000000000012'.
            return string.Join(",", ids.Select(id => "'" + id + "'"));
        }

        private static Guid G(int n)
        {
            // The number is padded to 32 digits and read as a hyphen-free Guid, so G(11) always
            // gives the same id ending in 11. n must not be negative, because the minus sign would
            // break the 32-digit form.
            return new Guid(n.ToString("D32"));
        }

        public static GenericRepository Seed()
        {
            var db = StandInDatabase.Create();
            void Add(string table, object row)
            {
                // The anonymous object's property names must match the table's column names. The
                // same list names both the columns and the parameters, so the order of properties
                // doesn't matter.
                var names = row.GetType().GetProperties().Select(p => p.Name).ToList();
                db.ExecuteCustom("INSERT INTO " + table + " (" + string.Join(", ", names) + ") VALUES (@" + string.Join(", @", names) + ")", row);
            }

            void Task(Guid id, string code, string name, bool active, Guid? parent, int month, int day)
            {
                // Every task shares cost centre G(81) and profile G(82), whose rows are added
                // further down. nameDevice is the name's first letter, so name must not be empty.
                Add("TaskManagement", new { idTaskManagement = id, code, name, nameDevice = name.Substring(0, 1), observations = "first", idCostCenter = G(81), idTaskManagementProfile = G(82), idParent = parent, active, createdAt = new DateTime(2024, month, day) });
            }

            void TaskSector(Guid task, Guid sector, int order, bool done = false, bool isAvailable = true, int day = 1)
            {
                // By default a sector link is not done, is available and is dated on the month's
                // 1st.
                Add("TaskManagementSectors", new { idTaskManagementSectors = Guid.NewGuid(), idTaskManagement = task, idSectors = sector, orderSectors = order, done, isAvailable, createdAt = D(day, 0, 0) });
            }

            void Movement(Guid id, Guid task, Guid sector, Guid? employee, Guid? machine, Guid started, Guid? finished, DateTime start, DateTime? end, bool approved, bool onBreak = false, DateTime? extra = null, DateTime? brk = null, DateTime? normal = null)
            {
                // done is true exactly when a finishing employee is given, and createdAt is the
                // start time. Either the employee or the machine is left null.
                Add("TaskManagementEmployeesOrMachinesMovements", new { idTaskManagementEmployeesOrMachinesMovements = id, idTaskManagement = task, idSectors = sector, idEmployees = employee, idMachines = machine, idEmployeesThatStarted = started, idEmployeesThatFinished = finished, startDate = start, endDate = end, done = finished.HasValue, approved, onBreak, extraHours = extra, breakHours = brk, normalHours = normal, createdAt = start });
            }

            void Clocking(Guid employee, DateTime date, string workCode, bool? approved, bool ignored = false)
            {
                // approved is nullable so that one clocking can store null. Every clocking shares
                // one type and device Dv1.
                Add("Moviments", new { idMoviments = Guid.NewGuid(), idEmployee = employee, date, workCode, movimentType = G(83), device = Dv1, approved, ignored, approvedBySuperior = true });
            }

            Add("department", new { idDepartment = Dp1, name = "Plant" });
            Add("department", new { idDepartment = Dp2, name = "Office" });
            // The prices are stored as text with a decimal comma. Carla, below, has neither an RH
            // number nor a price.
            Add("Employees", new { idEmployees = E1, number = 1, name = "Ana", rhEmployeeNumber = "RH1", price = "12,50", idDepartment = Dp1 });
            Add("Employees", new { idEmployees = E2, number = 2, name = "Bruno", rhEmployeeNumber = "RH2", price = "10,00", idDepartment = Dp2 });
            Add("Employees", new { idEmployees = E3, number = 3, name = "Carla", idDepartment = Dp1 });
            // U1 has no all-sectors access and gets only S1 through UsersSectors. U2 has both
            // flags set the other way.
            Add("Users", new { idUsers = U1, idEmployees = E1, allSectorsAvailable = false, notAppearOnSectorsAddMovements = false });
            Add("Users", new { idUsers = U2, idEmployees = E2, allSectorsAvailable = true, notAppearOnSectorsAddMovements = true });
            Add("UsersSectors", new { idUsersSectors = Guid.NewGuid(), idUsers = U1, idSectors = S1 });
            Add("Devices", new { idDevices = Dv1, serialNumber = "SN-1" });
            // Dv2 carries a deletedAt value, while Dv1 does not.
            Add("Devices", new { idDevices = Dv2, serialNumber = "SN-2", deletedAt = D(1, 0, 0) });
            Add("MovimentsType", new { idMovimentsType = G(83) });
            Add("CostCenter", new { idCostCenter = G(81), code = "CC1" });
            Add("TaskManagementProfile", new { idTaskManagementProfile = G(82) });
            Task(T1, "T01", "Alpha", true, null, 1, 10);
            // T2 and T3 are both children of T1. T3 is inactive, and the three creation months
            // differ.
            Task(T2, "T02", "Beta", true, T1, 2, 10);
            Task(T3, "T03", "Gamma", false, T1, 1, 20);
            // Three of the links are live and E2's link to T2 is soft-deleted. That leaves E1 on
            // both tasks and E2 only on T1.
            foreach (var (employee, task, deleted) in new[] { (E1, T2, false), (E1, T1, false), (E2, T1, false), (E2, T2, true) })
            {
                Add("EmployeesTaskManagement", new { idEmployeesTaskManagement = Guid.NewGuid(), idEmployees = employee, idTaskManagement = task, deletedAt = deleted ? D(1, 0, 0) : (DateTime?)null });
            }

            Add("Sectors", new { idSectors = S1, number = 1, name = "Cutting", codeEticadata = "C1" });
            Add("Sectors", new { idSectors = S2, number = 2, name = "Welding", codeEticadata = "C2" });
            // S3 is the last sector, and both S1 and S2 list it as dependent.
            Add("Sectors", new { idSectors = S3, number = 3, name = "Paint", codeEticadata = "C3", lastSector = true });
            Add("SectorsDependent", new { idSectorsDependent = Guid.NewGuid(), idSectorsMain = S1, idSectorsSecondary = S3 });
            Add("SectorsDependent", new { idSectorsDependent = Guid.NewGuid(), idSectorsMain = S2, idSectorsSecondary = S3 });
            // M1 cannot work without an employee, while M2 can. Both machines belong to S1.
            Add("Machines", new { idMachines = M1, code = "M01", name = "Saw", price = "20,00", canWorkWithoutEmployee = false });
            Add("Machines", new { idMachines = M2, code = "M02", name = "Oven", price = "8,00", canWorkWithoutEmployee = true });
            Add("SectorsMachines", new { idSectorsMachines = Guid.NewGuid(), idSectors = S1, idMachines = M1 });
            Add("SectorsMachines", new { idSectorsMachines = Guid.NewGuid(), idSectors = S1, idMachines = M2 });
            // T1's sectors are ordered S2, S1, S3, which is not their number order, and S3 is not
            // available. T2's only sector is done, unavailable and dated the 2nd.
            TaskSector(T1, S2, 1);
            TaskSector(T1, S1, 2);
            TaskSector(T1, S3, 3, isAvailable: false);
            TaskSector(T2, S1, 1, true, false, 2);
            // V1 is an employee movement, closed and approved, with 30 minutes extra and a
            // 15-minute break.
            Movement(V1, T1, S1, E1, null, E1, E1, D(4, 8, 0), D(4, 9, 30), true, extra: H(0, 30), brk: H(0, 15));
            // V2 is a machine movement started by E1 and finished by E2.
            Movement(V2, T1, S1, null, M1, E1, E2, D(4, 8, 10), D(4, 10, 10), true);
            // V3 is still open: E2 on T1's S2 with no end.
            Movement(V3, T1, S2, E2, null, E2, null, D(4, 10, 0), null, true);
            // V4 is on T2 on a later day, closed but not approved, with normal hours of 9:00.
            Movement(V4, T2, S1, E2, null, E2, E2, D(5, 8, 0), D(5, 8, 30), false, normal: H(9, 0));
            // The final true is onBreak, so V5 is a closed machine movement that is on break.
            Movement(V5, T1, S2, null, M2, E2, E2, D(4, 10, 0), D(4, 10, 45), true, true);
            // V6 is an open machine movement on S2, overlapping V3 and V5.
            Movement(V6, T1, S2, null, M1, E2, null, D(4, 10, 5), null, true);
            // The work codes come in different forms: lower case "t01", a plain number and upper
            // case task codes.
            Clocking(E1, D(4, 8, 0), "t01", false);
            Clocking(E1, D(4, 12, 0), "T02", true);
            Clocking(E1, D(4, 13, 0), "5", false);
            Clocking(E1, D(6, 8, 0), "T01", false);
            // E2's only clocking is marked ignored.
            Clocking(E2, D(4, 9, 0), "T01", false, true);
            // This is the clocking with approved stored as null.
            Clocking(E1, D(4, 14, 0), "T01", null);
            // E1's production starts are inserted with 09:00 before 08:00 on the same day, so any
            // time order must come from the query.
            foreach (var (employee, start) in new[] { (E1, D(4, 9, 0)), (E1, D(4, 8, 0)), (E1, D(6, 8, 0)), (E2, D(4, 8, 30)) })
            {
                Add("TaskManagementProduction", new { idTaskManagementProduction = Guid.NewGuid(), idEmployees = employee, startDate = start });
            }

            return db;
        }
    }
}

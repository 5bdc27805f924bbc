/*
 * Runs TaskManagementRepository against the TaskManagementRepositoryData fixture. Read-only tests
 * share one repository built on the class fixture's Db. Tests that insert, close or update call
 * Seed() and build their own repository on the database it returns. Most assertions flatten result
 * rows into joined strings or tuples, so they check both the values and the order each query
 * returns. The Movements and Movement helpers read the movement table with raw SQL to check stored
 * columns that the repository methods don't return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using track.application.Dtos.TaskManagement;
using track.infrastructure.data.Repositories;
using Xunit;
using static System.FormattableString;
using static track.Tests.TaskManagementRepositoryData;

namespace track.Tests
{
    /// <summary>
    /// IClassFixture makes xUnit build one TaskManagementRepositoryData for the whole class and
    /// pass it to every test's constructor.
    /// </summary>
    public class TaskManagementRepositoryTests : IClassFixture<TaskManagementRepositoryData>
    {
        /// <summary>
        /// Built on the fixture's shared Db, so only tests that leave the data unchanged use it;
        /// the writing tests work on a seeded database of their own.
        /// </summary>
        private readonly TaskManagementRepository _shared;

        public TaskManagementRepositoryTests(TaskManagementRepositoryData data)
        {
            _shared = new TaskManagementRepository(data.Db);
        }

        /// <summary>
        /// Reads every movement row unfiltered, so assertions can see columns such as NormalHours,
        /// OnBreak and Observations exactly as stored.
        /// </summary>
        private static List<TaskManagementEmployeeOrMachineMovementDto> Movements(GenericRepository db)
        {
            return db.QueryCustom<TaskManagementEmployeeOrMachineMovementDto>("SELECT * FROM TaskManagementEmployeesOrMachinesMovements").ToList();
        }

        private static TaskManagementEmployeeOrMachineMovementDto Movement(GenericRepository db, Guid id)
        {
            // Single throws when the id is absent or repeated, so a missing row fails the test at
            // this call.
            return Movements(db).Single(m => m.IdTaskManagementEmployeesOrMachinesMovements == id);
        }

        [Fact]
        public void EmployeeTaskAssignmentsAreListedPerEmployeeByTaskName()
        {
            // The ids are passed E2 first, yet the rows come back with E1 first, and T1 before T2
            // within E1, so the input order doesn't decide the row order.
            var rows = _shared.GetEmployeeTaskManagementListDto(new List<Guid> { E2, E1 });

            Assert.Equal(new[] { (E1, T1), (E1, T2), (E2, T1) }, rows.Select(r => (r.IdEmployees, r.IdTaskManagement)));
            // An empty id list yields an empty result rather than an error.
            Assert.Empty(_shared.GetEmployeeTaskManagementListDto(new List<Guid>()));
        }

        [Fact]
        public void StartingWorkOpensMovementsAndTakesMachinesOutOfTheSector()
        {
            var db = Seed();
            var repository = new TaskManagementRepository(db);

            // Before any insert, M02 is the only machine in S1 offered for a movement.
            Assert.Equal(new[] { "M02" }, repository.GetMachinesBySectorAvailableForMovement(S1).Select(m => m.Code));
            // In the seeded data E2 and M1 already have open movements on T1 in S2, while E1 in S1
            // and M2 in S2 don't.
            Assert.True(repository.HasOpenEmployeeMovementForTaskSector(E2, T1, S2));
            Assert.False(repository.HasOpenEmployeeMovementForTaskSector(E1, T1, S1));
            Assert.True(repository.HasOpenMachineMovementForTaskSector(M1, T1, S2));
            Assert.False(repository.HasOpenMachineMovementForTaskSector(M2, T1, S2));

            // Opens an M2 movement with no employee, started by E2; it returns 1, and afterwards
            // M2 counts as open in S2 and S1 has no machine left to offer.
            Assert.Equal(1, repository.InsertOpenTaskManagementMovement(T1, S2, null, M2, E2, D(4, 11, 0), false));
            Assert.True(repository.HasOpenMachineMovementForTaskSector(M2, T1, S2));
            Assert.Empty(repository.GetMachinesBySectorAvailableForMovement(S1));
            // Only the seeded V6 is listed as started by E2, not the M2 row just opened.
            Assert.Equal(new[] { V6 }, repository.GetMachinesStartedByEmployee(E2, T1, S2).Select(m => m.IdTaskManagementEmployeesOrMachinesMovements));

            // The apostrophe in the observations checks that the text is stored unchanged.
            Assert.Equal(1, repository.InsertOpenTaskManagementMovementWithObservations(T1, S1, E1, null, E1, D(4, 11, 0), true, "it's"));
            Assert.True(repository.HasOpenEmployeeMovementForTaskSector(E1, T1, S1));
            // Single relies on E1 having exactly one movement that isn't done after the insert.
            var opened = Movements(db).Single(m => m.IdEmployees == E1 && !m.Done);
            // The insert puts the start time into EndDate as well, records E1 as starter and
            // stores the true flag as Approved. Invariant keeps the formatted dates independent of
            // culture.
            Assert.Equal(Invariant($"{E1} {D(4, 11, 0)} {D(4, 11, 0)} True it's"), Invariant($"{opened.IdEmployeesThatStarted} {opened.StartDate} {opened.EndDate} {opened.Approved} {opened.Observations}"));

            // Exactly one machine is on break for E2 on T1 in S2: V5, for M2, which can work
            // without an employee.
            var onBreak = repository.GetMachinesOnBreakByEmployee(E2, T1, S2).Single();
            Assert.Equal((V5, M2, true), (onBreak.IdTaskManagementEmployeesOrMachinesMovements, onBreak.IdMachines, onBreak.CanWorkWithoutEmployee));
            Assert.Empty(repository.GetMachinesOnBreakByEmployee(E1, T1, S2));
        }

        [Fact]
        public void ClosingWorkEndsMovementsAndTheEmployeesDependentMachines()
        {
            var db = Seed();
            var repository = new TaskManagementRepository(db);
            // Lists E2's movements still to close within one day, from 00:00 to 23:59.
            List<TaskManagementEmployeeOrMachineMovementDto> ToClose(int day) => repository.GetTaskManagementEmployeeOrMachineMovementListDtoToClose(new List<Guid> { E2 }, D(day, 0, 0), D(day, 23, 59));

            // On day 4, E2 has V6 and V3 to close, in that order; day 5 has none.
            Assert.Equal(new[] { V6, V3 }, ToClose(4).Select(m => m.IdTaskManagementEmployeesOrMachinesMovements));
            Assert.Empty(ToClose(5));

            // Adds an open M2 movement started by E2, so that one movement remains after V3 and V6
            // are closed.
            repository.InsertOpenTaskManagementMovement(T1, S2, null, M2, E2, D(4, 11, 0), true);
            // Closing V3 as finished by E1 at 11:30 returns "0" and also closes V6, leaving only
            // the new M2 movement open for day 4.
            Assert.Equal("0", repository.CloseTaskManagementMovementForDashboard(V3, E2, T1, S2, E1, D(4, 11, 30), false, false));
            var oven = ToClose(4).Single();
            Assert.Equal(M2, oven.IdMachines);
            foreach (var id in new[] { V3, V6 })
            {
                var closed = Movement(db, id);
                // Both closed rows get Done, the 11:30 end, E1 as finisher and Approved false.
                Assert.Equal(Invariant($"True {D(4, 11, 30)} {E1} False"), Invariant($"{closed.Done} {closed.EndDate} {closed.IdEmployeesThatFinished} {closed.Approved}"));
            }

            var ovenId = oven.IdTaskManagementEmployeesOrMachinesMovements;
            // Closing the M2 movement at 12:00 with the flag true returns "0" and leaves OnBreak
            // set on the row.
            Assert.Equal("0", repository.UpdateTaskManagementEmployeesOrMachinesMovementsDone(ovenId, E2, D(4, 12, 0), true));
            oven = Movement(db, ovenId);
            Assert.Equal(Invariant($"True {D(4, 12, 0)} {E2} True"), Invariant($"{oven.Done} {oven.EndDate} {oven.IdEmployeesThatFinished} {oven.OnBreak}"));
            // With that row done, nothing remains to close on day 4.
            Assert.Empty(ToClose(4));
            // Clearing OnBreak returns 1, and the change is read back from the table.
            Assert.Equal(1, repository.UpdateTaskManagementMovementOnBreak(ovenId, false));
            Assert.False(Movement(db, ovenId).OnBreak);
        }

        [Fact]
        public void FinishingASectorWaitsForOpenMovementsAndFreesTheDependentSector()
        {
            var db = Seed();
            var repository = new TaskManagementRepository(db);
            // Labels T1's sectors in orderSectors order as done, open (available) or waiting,
            // reading TaskManagementSectors directly.
            string States() => string.Join(" ", db.QueryCustom<TaskManagementSectorStatusRowDto>(
                "SELECT done AS Done, isAvailable AS IsAvailable FROM TaskManagementSectors WHERE idTaskManagement = @Task ORDER BY orderSectors", new { Task = T1 })
                .Select(s => s.Done ? "done" : s.IsAvailable ? "open" : "waiting"));

            // S2 has open T1 movements in the seeded data; S1 has none.
            Assert.True(repository.CheckIfTaskHasOpenMovements(S2, T1));
            Assert.False(repository.CheckIfTaskHasOpenMovements(S1, T1));
            // Finishing S2 while its movements are open returns "-4". Finishing S1 returns "2".
            // The states show the first sector still open and the second done, so the "-4" call
            // changed nothing.
            Assert.Equal("-4", repository.FinishTaskManagementSectors(T1, S2));
            Assert.Equal("2", repository.FinishTaskManagementSectors(T1, S1));
            Assert.Equal("open done waiting", States());

            // Marks every S2 movement done with SQL, so S2 has no open movements left.
            db.ExecuteCustom("UPDATE TaskManagementEmployeesOrMachinesMovements SET done = 1 WHERE idSectors = @Sector", new { Sector = S2 });
            // Now S2 finishes, and the third sector moves from waiting to open.
            Assert.Equal("2", repository.FinishTaskManagementSectors(T1, S2));
            Assert.Equal("done done open", States());
            // Finishing the last sector returns "1" and leaves all three done.
            Assert.Equal("1", repository.FinishTaskManagementSectors(T1, S3));
            Assert.Equal("done done done", States());
        }

        [Fact]
        public void SectorScreensShowTheSectorsTasksMovementsAndMinutes()
        {
            // Type 1 rows show the employee or machine name plus characters 11 to 15 of the
            // StartDate text, the HH:mm of a yyyy-MM-dd HH:mm:ss string. Other rows show the task
            // name.
            string Grid(Guid sector, string departments, Guid? employee, bool movementsDone, bool tasksDone) => string.Join(" ",
                _shared.GetSectorMovementsGridInformation(sector, departments, employee, movementsDone, tasksDone).Select(r => r.Type == 1 ? r.EmployeeName + r.MachineNam + "@" + r.StartDate.Substring(11, 5) : r.TaskName));
            // Unfiltered S1 lists the movement rows first, then the tasks Alpha and Beta.
            Assert.Equal("Ana@08:00 Saw@08:10 Bruno@08:00 Alpha Beta", Grid(S1, null, null, true, true));
            // A department list with the last flag false drops one employee's movement and the
            // Beta task.
            Assert.Equal("Ana@08:00 Saw@08:10 Alpha", Grid(S1, In(Dp1), null, true, false));
            // Filtering by E2 keeps only E2's movement but still lists both tasks.
            Assert.Equal("Bruno@08:00 Alpha Beta", Grid(S1, null, E2, true, true));
            // With movementsDone false, S2 shows its open movements, starting at 10:00 and 10:05.
            Assert.Equal("Bruno@10:00 Saw@10:05 Alpha", Grid(S2, null, null, false, true));
            // Index 1 of the unfiltered S1 grid is the machine row. Its Duration is HH:mm:ss text
            // and its starter and finisher are names.
            var saw = _shared.GetSectorMovementsGridInformation(S1, null, null, true, true)[1];
            Assert.Equal("M" + M1 + " 2024-03-04 10:10:00 02:00:00 Ana Bruno T01 True", $"M{saw.IdMachines} {saw.EndDate} {saw.Duration} {saw.EmployeesThatStarted} {saw.EmployeesThatFinished} {saw.TaskCode} {saw.Done}");

            // Type 2 rows are sector totals with TotalMovs; other types show a name, the end text
            // and the duration.
            string Dashboard(string sectors, bool all, Guid employee) => string.Join(" ", _shared.GetSectorsTasksAndMovementsDashboardRows(sectors, all, employee)
                .Select(r => r.Type + ":" + (r.Type == 2 ? r.SectorName + "/" + r.TotalMovs : r.EmployeeName + r.MachineName + "/" + r.EndDate + "/" + r.Duration)));
            // With "-1" and the flag true, every sector appears, Paint with 0 movements. Type 0
            // rows have an empty end and a 00:00:00 duration, while the type 1 row has 00:45:00.
            Assert.Equal("0:Bruno//00:00:00 0:Saw//00:00:00 1:Oven/2024-03-04 10:45:00/00:45:00 2:Cutting/2 2:Welding/3 2:Paint/0", Dashboard("-1", true, E1));
            // Limited to S2 for E2, the movement rows stay and only the S2 total remains.
            Assert.Equal("0:Bruno//00:00:00 0:Saw//00:00:00 1:Oven/2024-03-04 10:45:00/00:45:00 2:Welding/3", Dashboard(In(S2), false, E2));
            // For E1 in S2, only the S2 total remains.
            Assert.Equal("2:Welding/3", Dashboard(In(S2), false, E1));

            string Minutes(IEnumerable<SectorTimeSummaryRowDto> rows) => string.Join(" ", rows.Select(r => r.TaskCode + r.Sector + r.TotalMinutes));
            // Cutting's 210 minutes for T01 are the 90 employee minutes plus the 120 machine
            // minutes seen in the hours report; T02 appears with 0.
            Assert.Equal("T01Cutting210 T02Cutting0", Minutes(_shared.GetSectorTimeSummary(In(S1), D(4, 0, 0), D(4, 23, 59), false)));
            // With "-1", days 4 to 5 and the flag true, only T01 rows appear: Cutting 210 and
            // Welding 45.
            Assert.Equal("T01Cutting210 T01Welding45", Minutes(_shared.GetSectorTimeSummary("-1", D(4, 0, 0), D(5, 23, 59), true)));
            Assert.Equal("T01Cutting210 T02Cutting30", Minutes(_shared.GetTasksInProgressBySectors(In(S1))));

            // A sector without movements shows 0 minutes, and its null start and end format as
            // empty text.
            Assert.Equal(new[] { "Cutting True False 210 08:00 10:10", "Welding True False 45 10:00 10:45", "Paint False False 0  " },
                _shared.GetTaskManagementSectorStatusRows(In(T1)).Select(s => Invariant($"{s.SectorName} {s.IsAvailable} {s.Done} {s.TotalMinutes} {s.StartDate:HH:mm} {s.EndDate:HH:mm}")));

            // Empty sector and task strings apply no filter; with the flag true, day 4 yields V3
            // then V6.
            Assert.Equal(new[] { V3, V6 }, _shared.GetMovementsBySectorsAndTasks("", "", D(4, 0, 0), D(4, 23, 59), true).Select(m => m.IdTaskManagementEmployeesOrMachinesMovements));
            // For S1 and T1 over two days with the flag false, durations 01:30:00 and 02:00:00 are
            // the 90 and 120 minutes counted above.
            Assert.Equal(new[] { "Alpha Cutting Ana 01:30:00 Ana True", "Alpha Cutting Saw 02:00:00 Bruno True" }, _shared.GetMovementsBySectorsAndTasks(In(S1), In(T1), D(4, 0, 0), D(5, 23, 59), false)
                .Select(m => $"{m.TaskName} {m.SectorName} {m.EmployeeName}{m.MachineName} {m.Duration} {m.EmployeesThatFinished} {m.TaskEnded}"));
        }

        [Fact]
        public void MovementPickersOfferTheTasksSectorsTasksAndEmployees()
        {
            // With the flag true, T1's sectors come back in the order Welding, Cutting, Paint, and
            // only Paint has LastSector set.
            Assert.Equal(new[] { "2 Welding C2 False", "1 Cutting C1 False", "3 Paint C3 True" }, _shared.GetSectorsForTaskMovement(T1, U1, true).Select(s => $"{s.Number} {s.Name} {s.CodeEticadata} {s.LastSector}"));
            // With the flag false, only S1 is offered.
            Assert.Equal(new[] { S1 }, _shared.GetSectorsForTaskMovement(T1, U1, false).Select(s => s.IdSectors));
            Assert.Equal(new[] { "T01 Alpha" }, _shared.GetTasksInSectorForAddMovements(S1).Select(t => t.Code + " " + t.Name));

            // Passes only.HasValue as the filter switch and Guid.Empty when no employee is named.
            string Pick(Guid sector, string departments, bool admin, Guid? only = null, bool exclude = false) => string.Join(" ",
                _shared.GetEmployeesForSectorMovementAdd(sector, departments, admin, only.HasValue, only ?? Guid.Empty, exclude).Select(e => e.Number + e.Name));
            Assert.Equal("1Ana 2Bruno 3Carla", Pick(S1, null, true));
            // The first employee isn't offered in S2.
            Assert.Equal("2Bruno 3Carla", Pick(S2, null, true));
            // Without admin, the department list removes the second employee; with admin, the list
            // doesn't limit the result.
            Assert.Equal("1Ana 3Carla", Pick(S1, In(Dp1), false));
            Assert.Equal("1Ana 2Bruno 3Carla", Pick(S1, In(Dp1), true));
            Assert.Equal("2Bruno", Pick(S1, null, true, E2));
            // The exclude flag with no employee named drops the second employee.
            Assert.Equal("1Ana 3Carla", Pick(S1, null, true, null, true));
        }

        [Fact]
        public void ValidationSheetWorksOutNormalHoursAndSavesTheChecks()
        {
            var db = Seed();
            var repository = new TaskManagementRepository(db);
            // Shows each task's code with its HasTasksToApprove flag.
            string Sheet(bool approved, bool all) => string.Join(" ", repository.GetTaskManagementValidationSheetRows(approved, all).Select(t => t.Code + ":" + t.HasTasksToApprove));
            // Both tasks appear with all true; all false keeps only T02 for unapproved and only
            // T01 for approved.
            Assert.Equal("T02:True T01:False", Sheet(false, true));
            Assert.Equal("T02:True", Sheet(false, false));
            Assert.Equal("T01:False", Sheet(true, false));

            // Asks for a single day with start and end both at midnight; the hour columns come
            // back as HH:mm text.
            IEnumerable<string> Rows(Guid task, bool approved, int day) => repository.GetTaskManagementValidationMovements(task, approved, false, D(day, 0, 0), D(day, 0, 0))
                .Select(m => $"{m.Number}{m.EmployeeName}/{m.Employee} {m.StartTime}-{m.EndTime} n{m.NormalHoursTime} x{m.ExtraHoursTime} b{m.BreakHoursTime} d{m.DriveHoursTime} {m.Observations}|{m.HighlightAsLowNormalHours}");
            // V1 ran 08:00 to 09:30, 90 minutes, shown as 45 normal, 30 extra and 15 break (45 +
            // 30 + 15 = 90). V3 is still open and shows all zeros.
            Assert.Equal(new[] { "1Ana/Ana 08:00-09:30 n00:45 x00:30 b00:15 d00:00 |True", "2Bruno/Bruno 10:00-10:00 n00:00 x00:00 b00:00 d00:00 |True" }, Rows(T1, true, 4));
            Assert.Equal(H(0, 45), Movement(db, V1).NormalHours);
            // V3 has no stored NormalHours.
            Assert.Null(Movement(db, V3).NormalHours);
            Assert.Equal("0", repository.UpdateTaskManagementEmployeesOrMachinesMovementsDone(V3, E2, D(4, 12, 30), false));
            // After V3 is closed at 12:30, its normal hours show as 02:30, the 150 minutes from
            // its 10:00 start.
            Assert.Equal("n02:30", Rows(T1, true, 4).Last().Split(' ')[2]);
            Assert.Empty(Rows(T1, false, 4));
            // T2's unapproved day-5 row shows nine normal hours over 08:00 to 08:30 and isn't
            // highlighted.
            Assert.Equal(new[] { "2Bruno/Bruno 08:00-08:30 n09:00 x00:00 b00:00 d00:00 |False" }, Rows(T2, false, 5));

            // Sets V4's start to 07:00 with a null end, normal 7:00, extra 1:00, break 0:10 and
            // drive 0:20, and approves it. The row moves to the approved list, where the end shows
            // the same as the start.
            Assert.Equal(1, repository.UpdateTaskManagementMovementValidation(V4, D(5, 7, 0), null, H(7, 0), H(1, 0), H(0, 10), H(0, 20), "ok's", true));
            Assert.Empty(Rows(T2, false, 5));
            Assert.Equal(new[] { "2Bruno/Bruno 07:00-07:00 n07:00 x01:00 b00:10 d00:20 ok's|True" }, Rows(T2, true, 5));
        }

        [Fact]
        public void HoursReportsSumMinutesAndCostsPerTaskSectorEmployeeAndMachine()
        {
            // Each row fills only one of Task, Sector, Employee or Machine, so concatenating them
            // prints that row's level.
            string Row(TaskHoursByTaskAndSectorRowDto r) => Invariant($"{r.TaskCode} {r.Task}{r.Sector}{r.Employee}{r.Machine} {r.TotalMinutes} {r.Cost}");
            // The Alpha task row totals 255 minutes, which is Cutting's 210 plus the 45 in
            // Welding, even though Welding has no sector row in this window.
            Assert.Equal(new[] { "T01 Alpha 255 0", "T01 Cutting 210 0", "T01 Ana 90 18.75", "T01 Saw 120 40", "T01 Paint 0 0" }, _shared.GetTaskHoursByTaskAndSectorRows(In(T1), D(4, 0, 0), D(4, 9, 0)).Select(Row));

            string Sector(TaskHoursByTaskAndSectorRowDto r) => Invariant($"{r.TaskCode} {r.Task} {r.Sector} {r.Employee}{r.Machine} {r.TotalMinutes} {r.Cost} {r.EmployeesThatStarted}/{r.EmployeesThatFinished}");
            // Employee rows leave the starter and finisher names empty.
            Assert.Equal(new[] { "T01 Alpha Cutting Ana 90 18.75 /", "T01 Alpha Welding Bruno 0 0 /", "T02 Beta Cutting Bruno 30 5 /" },
                _shared.GetEmployeeHoursBySectorRows("", D(4, 0, 0), D(5, 23, 59)).Select(Sector));
            Assert.Equal(new[] { "T02 Beta Cutting Bruno 30 5 /" }, _shared.GetEmployeeHoursBySectorRows(In(E2), D(5, 0, 0), D(5, 23, 59)).Select(Sector));
            // Machine rows carry the starter and finisher names; the Welding row has no finisher.
            Assert.Equal(new[] { "T01 Alpha Cutting Saw 120 40 Ana/Bruno", "T01 Alpha Welding Saw 0 0 Bruno/" },
                _shared.GetMachineHoursBySectorRows(In(M1), D(4, 0, 0), D(4, 23, 59)).Select(Sector));

            // Day is preformatted text in day-month-year order with dashes.
            Assert.Equal(new[] { "04-03-2024 T01 first Cutting 1Ana/Ana", "04-03-2024 T01 first Welding 2Bruno/Bruno" },
                _shared.GetSheetMovementsForTasks(In(T1), D(4, 0, 0), D(4, 23, 59)).Select(m => $"{m.Day} {m.Code} {m.TaskObservations} {m.Sector} {m.Number}{m.EmployeeName}/{m.Employee}"));
        }

        [Fact]
        public void ClockingsOnTaskCodesAreListedCountedAndApproved()
        {
            var repository = new TaskManagementRepository(Seed());

            // All three clockings belong to number 1 and come back in time order; only Beta is
            // approved.
            Assert.Equal(new[] { "1 08:00 Alpha False", "1 12:00 Beta True", "1 14:00 Alpha False" },
                repository.GetTaskManagementMovements(new List<Guid> { E1, E2 }, D(4, 0, 0), D(5, 0, 0)).Select(m => Invariant($"{m.Number} {m.Date:HH:mm} {m.Task} {m.Approved}")));
            // E1's work-code list for day 4 has the 12:00 and 14:00 clockings but not the 08:00
            // one.
            Assert.Equal(new[] { "12:00 Beta", "14:00 Alpha" }, repository.GetEmployeeWorkCodeMovementsFromInterval(E1, D(4, 0, 0), D(4, 23, 59)).Select(m => Invariant($"{m.Date:HH:mm} {m.TaskName}")));
            // One clocking is pending before day 5, and two are pending before day 7.
            Assert.Equal(1, repository.CountPendingTaskMovementsToApprove(E1, D(5, 0, 0)));
            Assert.Equal(2, repository.CountPendingTaskMovementsToApprove(E1, D(7, 0, 0)));

            // Approving everything before day 5 changes one row, which leaves one pending before
            // day 7.
            Assert.Equal(1, repository.ApprovePendingTaskMovementsBefore(D(5, 0, 0)));
            Assert.Equal(1, repository.CountPendingTaskMovementsToApprove(E1, D(7, 0, 0)));
        }

        [Fact]
        public void EticadataSyncReadsStatesCostsAndHoursAndMarksTasks()
        {
            var db = Seed();
            var repository = new TaskManagementRepository(db);

            // T1's states from 10:01 on come back newest first, each with its sector code.
            Assert.Equal(new[] { "10:45 C2", "10:10 C1", "10:05 C2" }, repository.GetLastTaskManagementMovementStates(T1, D(4, 10, 1)).Select(s => Invariant($"{s.Date:HH:mm} {s.CodeEticadata}")));
            Assert.Equal(new[] { "1 C2 False False", "2 C1 False False", "3 C3 False True" }, repository.GetTaskManagementSectorsForEticadata(T1).Select(s => $"{s.OrderSectors} {s.CodeEticadata} {s.Done} {s.LastSector}"));
            Assert.Equal(18.75m, repository.GetTaskEmployeesCost(T1, E1));
            Assert.Equal(46m, repository.GetTaskMachinesCost(T1));
            // OrderBy fixes the order so the assertion doesn't depend on how the method sorts.
            Assert.Equal(new[] { "T01 1 Ana RH1 90", "T01 2 Bruno RH2 0" }, repository.GetTaskEmployeesHours(T1).OrderBy(h => h.Number).Select(h => Invariant($"{h.Code} {h.Number} {h.EmployeeName} {h.RhEmployeeNumber} {h.Minutes}")));

            // Marks S3 done with an updatedAt at noon on day 6, so it is reported from day 6
            // midnight but not from day 7.
            db.ExecuteCustom("UPDATE TaskManagementSectors SET done = 1, updatedAt = @At WHERE idSectors = @Sector", new { At = D(6, 12, 0), Sector = S3 });
            var finished = repository.GetTaskManagementUpdatedInLastSector(D(6, 0, 0)).Single();
            Assert.Equal("T01 Alpha C3", finished.Task.Code + " " + finished.Task.Name + " " + finished.CodeEticadata);
            Assert.Empty(repository.GetTaskManagementUpdatedInLastSector(D(7, 0, 0)));

            Assert.Equal(1, repository.UpdateTaskManagementSendedEticadata(T1, true));
            // Ordered by code, only T01 has the flag set.
            Assert.Equal(new[] { true, false, false }, db.QueryCustom<bool>("SELECT sendedEticadata FROM TaskManagement ORDER BY code"));
            Assert.Equal(new[] { "T02 Beta B", "T03 Gamma G" }, repository.GetTaskManagementChildrenForSync(T1).Select(c => $"{c.Code} {c.Name} {c.NameDevice}"));
            // Two tasks are deactivated by creation date, and only T02 stays active.
            Assert.Equal(2, repository.UpdateTaskManagementActiveByCreatedAt(false, new DateTime(2024, 2, 1)));
            Assert.Equal(new[] { false, true, false }, db.QueryCustom<bool>("SELECT active FROM TaskManagement ORDER BY code"));
        }

        [Fact]
        public void ProductionAndDeviceSerialsAreReadForTheEmployeeAndDevice()
        {
            // E1's production on day 4 starts at 08:00 and 09:00.
            Assert.Equal(new[] { D(4, 8, 0), D(4, 9, 0) }, _shared.GetTaskManagementProductionByDateAndEmployee(E1, D(4, 0, 0), D(5, 0, 0)).Select(p => p.StartDate));
            Assert.Equal("SN-1", _shared.GetDeviceSerialNumber(Dv1));
            // A device without a serial yields an empty string, not null.
            Assert.Equal("", _shared.GetDeviceSerialNumber(Dv2));
        }
    }
}

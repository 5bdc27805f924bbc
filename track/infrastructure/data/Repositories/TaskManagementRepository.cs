/*
 * Reads and updates task-tracking data in a SQL Server database: task definitions, the sectors
 * each task passes through, the employee and machine work periods logged against a task and
 * sector, and attendance movements whose work code matches a task. Every method builds one SQL
 * text, sometimes with a parameter object, and hands it to the shared GenericRepository. Results
 * map onto DTOs by column alias, so aliases and property names must stay in step. Most statements
 * begin with SET DATEFORMAT ymd so that date literals are read year-month-day.
 * FinishTaskManagementSectors and the validation read also write back, so their call order affects
 * later reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using track.application.Dtos.TaskManagement;
using track.application.Interfaces;
using track.application.Models;
using track.domain.Constants;
using track.application.Helpers;
using track.domain.Entities;
using track.domain.Helpers;
using track.infrastructure.logging;
using track.application.Dtos.GenericObjects;

namespace track.infrastructure.data.Repositories
{
    /// <summary>
    /// Repository over the task-management tables. It holds no state besides the injected
    /// GenericRepository, so each call stands alone and sees whatever earlier calls have already
    /// written.
    /// </summary>
    public class TaskManagementRepository : ITaskManagementRepository
    {
        /// <summary>
        /// Every query and update in this class runs through this instance; none of the methods
        /// opens its own connection.
        /// </summary>
        private readonly GenericRepository _repository;

        public TaskManagementRepository(GenericRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Returns the employee-to-task links for the given employees, ordered by employee and then
        /// task name. A link is skipped when either the link row or its task is soft-deleted.
        /// </summary>
        public List<EmployeeTaskManagementDto> GetEmployeeTaskManagementListDto(List<Guid> idEmployeesList)
        {
            // A null or empty list returns an empty result without querying, because an empty IN
            // () list would not be valid SQL.
            if (idEmployeesList == null || !idEmployeesList.Any()) return new List<EmployeeTaskManagementDto>();

            var strSql = @"
                SET DATEFORMAT ymd;
                SELECT et.*
                FROM EmployeesTaskManagement et
                JOIN TaskManagement t ON t.idTaskManagement = et.idTaskManagement
                WHERE et.deletedAt IS NULL AND t.deletedAt IS NULL 
                AND et.idEmployees IN ("
                + DomainLogicHelper.ListGuidToStringSql(idEmployeesList)
                + @")
                ORDER BY et.idEmployees, t.name ";

            return _repository.QueryCustom<EmployeeTaskManagementDto>(strSql).ToList();
        }

        /// <summary>
        /// Returns the unfinished work periods (done = 0) that started inside [startDate, endDate]
        /// and in which one of the given employees is either the worker or the one who started the
        /// period.
        /// </summary>
        public List<TaskManagementEmployeeOrMachineMovementDto> GetTaskManagementEmployeeOrMachineMovementListDtoToClose(List<Guid> idEmployeesList, DateTime startDate, DateTime endDate)
        {
            // Same empty-list guard as above, since the id list is placed into two IN lists.
            if (idEmployeesList == null || !idEmployeesList.Any()) return new List<TaskManagementEmployeeOrMachineMovementDto>();

            // BETWEEN is inclusive at both ends, so a period that starts exactly at endDate is
            // still returned. Both IN lists are built from the same employee list.
            var strSql = @"
                SET DATEFORMAT ymd;
                SELECT tmemm.*
                FROM TaskManagementEmployeesOrMachinesMovements tmemm
                WHERE tmemm.deletedAt IS NULL
                    AND (tmemm.idEmployees IN ("
                + DomainLogicHelper.ListGuidToStringSql(idEmployeesList)
                + @") OR tmemm.idEmployeesThatStarted IN ("
                + DomainLogicHelper.ListGuidToStringSql(idEmployeesList)
                + @"))
                    AND tmemm.startDate BETWEEN '"
                + DateTimeHelper.DateTimeToString(startDate)
                + @"' AND '"
                + DateTimeHelper.DateTimeToString(endDate)
                + @"'
                    AND tmemm.done = 0 
                ORDER BY tmemm.idEmployees, tmemm.startDate";

            return _repository.QueryCustom<TaskManagementEmployeeOrMachineMovementDto>(strSql).ToList();
        }

        /// <summary>
        /// Returns one employee's non-deleted production rows whose startDate falls inside the
        /// inclusive range, oldest first.
        /// </summary>
        public List<TaskManagementProductionDto> GetTaskManagementProductionByDateAndEmployee(Guid idEmployees, DateTime startDate, DateTime endDate)
        {
            var strSql = string.Format(@"
                SET DATEFORMAT ymd;
                SELECT tmp.*
                FROM TaskManagementProduction tmp
                WHERE tmp.deletedAt IS NULL
                    AND tmp.idEmployees = '{0}'
                    AND tmp.startDate BETWEEN '{1}' AND '{2}'
                ORDER BY tmp.startDate",
                idEmployees,
                DateTimeHelper.DateTimeToString(startDate),
                DateTimeHelper.DateTimeToString(endDate));

            return _repository.QueryCustom<TaskManagementProductionDto>(strSql).ToList();
        }

        /// <summary>
        /// Approves, in one statement, every pending attendance movement dated strictly before the
        /// given date whose work code matches a non-deleted task code, and stamps updatedAt with
        /// the local time. The method returns whatever ExecuteCustom reports.
        /// </summary>
        public int ApprovePendingTaskMovementsBefore(DateTime date)
        {
            // A NULL isTimeMoviment counts as a time movement here. Ignored and already approved
            // rows are left untouched, so running this again changes nothing new.
            var strSql = @"
                SET DATEFORMAT ymd;
                UPDATE Moviments
                SET approved = 1,
                    updatedAt = @UpdatedAt
                WHERE (isTimeMoviment = 'True' OR isTimeMoviment IS NULL)
                  AND deletedAt IS NULL
                  AND ignored = 0
                  AND approved = 0
                  AND workCode IN (
                      SELECT code
                      FROM TaskManagement
                      WHERE deletedAt IS NULL
                  )
                  AND date < @Date";

            return _repository.ExecuteCustom(strSql, new { UpdatedAt = DateTime.Now, Date = date });
        }

        /// <summary>
        /// Counts the movements the matching approval call above would touch for one employee,
        /// using the same filters plus the employee id.
        /// </summary>
        public int CountPendingTaskMovementsToApprove(Guid employeeId, DateTime date)
        {
            // approved = 'False' relies on SQL Server turning the string into bit 0, so it matches
            // the same rows as approved = 0 in the update above.
            var strSql = @"
                SET DATEFORMAT ymd;
                SELECT COUNT(1) AS Count
                FROM Moviments AS m
                WHERE (m.isTimeMoviment = 'True' OR m.isTimeMoviment IS NULL)
                    AND m.deletedAt IS NULL
                    AND m.ignored = 0
                    AND m.approved = 'False'
                    AND m.idEmployee = @EmployeeId
                    AND m.workCode IN (
                        SELECT code
                        FROM TaskManagement
                        WHERE deletedAt IS NULL
                    )
                    AND m.date < @Date";

            var result = _repository.QueryCustom<CountOnlyDto>(strSql, new { EmployeeId = employeeId, Date = date }).FirstOrDefault();
            // No result row gives 0 rather than null.
            return result?.Count ?? 0;
        }

        /// <summary>
        /// Sets the active flag on every non-deleted task created strictly before the given date
        /// and returns ExecuteCustom's result.
        /// </summary>
        public int UpdateTaskManagementActiveByCreatedAt(bool active, DateTime date)
        {
            var strSql = @"
                SET DATEFORMAT ymd;
                UPDATE TaskManagement
                SET active = @Active,
                    updatedAt = @UpdatedAt
                WHERE deletedAt IS NULL
                    AND createdAt < @Date";

            return _repository.ExecuteCustom(strSql, new { Active = active, UpdatedAt = DateTime.Now, Date = date });
        }

        /// <summary>
        /// Turns each work period of the task into two state points, one at its start and one at
        /// its end, each tagged with the sector's code. It keeps only the points at or after the
        /// given date, newest first.
        /// </summary>
        public List<EticadataTaskMovementStateModel> GetLastTaskManagementMovementStates(Guid taskId, DateTime date)
        {
            // UNION ALL keeps duplicates, so two periods starting at the same moment in the same
            // sector give two rows. End points with a NULL endDate fail the >= comparison and are
            // dropped.
            var strSql = @"
                SET DATEFORMAT ymd;
                SELECT *
                FROM (
                    SELECT s.codeEticadata AS CodeEticadata,
                           tmm.startDate AS Date
                    FROM TaskManagementEmployeesOrMachinesMovements AS tmm
                    INNER JOIN Sectors AS s ON s.idSectors = tmm.idSectors AND s.deletedAt IS NULL
                    WHERE tmm.deletedAt IS NULL
                        AND tmm.idTaskManagement = @TaskId

                    UNION ALL

                    SELECT s.codeEticadata AS CodeEticadata,
                           tmm.endDate AS Date
                    FROM TaskManagementEmployeesOrMachinesMovements AS tmm
                    INNER JOIN Sectors AS s ON s.idSectors = tmm.idSectors AND s.deletedAt IS NULL
                    WHERE tmm.deletedAt IS NULL
                        AND tmm.idTaskManagement = @TaskId
                ) AS movementStates
                WHERE movementStates.Date >= @Date
                ORDER BY movementStates.Date DESC";

            return _repository.QueryCustom<EticadataTaskMovementStateModel>(strSql, new { TaskId = taskId, Date = date }).ToList();
        }

        /// <summary>
        /// Sets the sent flag on one task. There is no deletedAt filter, so soft-deleted tasks are
        /// updated too. Values are passed as parameters, so no DATEFORMAT prefix is needed.
        /// </summary>
        public int UpdateTaskManagementSendedEticadata(Guid taskId, bool sendedEticadata)
        {
            var strSql = @"
                UPDATE TaskManagement
                SET sendedEticadata = @SendedEticadata,
                    updatedAt = @UpdatedAt
                WHERE idTaskManagement = @TaskId";

            return _repository.ExecuteCustom(strSql, new { TaskId = taskId, SendedEticadata = sendedEticadata, UpdatedAt = DateTime.Now });
        }

        /// <summary>
        /// Lists the task's sector steps with their done flag and each sector's last-sector marker
        /// and code, ordered by the step order and then by sector number.
        /// </summary>
        public List<EticadataTaskSectorModel> GetTaskManagementSectorsForEticadata(Guid taskId)
        {
            var strSql = @"
                SET DATEFORMAT ymd;
                SELECT tms.idTaskManagement AS IdTaskManagement,
                       tms.idSectors AS IdSectors,
                       tms.orderSectors AS OrderSectors,
                       tms.done AS Done,
                       s.lastSector AS LastSector,
                       s.codeEticadata AS CodeEticadata
                FROM TaskManagementSectors AS tms
                INNER JOIN Sectors AS s ON s.idSectors = tms.idSectors AND s.deletedAt IS NULL
                WHERE tms.deletedAt IS NULL
                    AND tms.idTaskManagement = @TaskId
                ORDER BY tms.orderSectors, s.number";

            return _repository.QueryCustom<EticadataTaskSectorModel>(strSql, new { TaskId = taskId }).ToList();
        }

        /// <summary>
        /// Computes one employee's labour cost on a task. Minutes are summed per sector, multiplied
        /// by the hourly price, rounded to two decimals, and those per-sector amounts are then
        /// added up.
        /// </summary>
        public decimal GetTaskEmployeesCost(Guid taskId, Guid employeeId)
        {
            // The price column is text with a possible comma decimal separator. For example, 90
            // minutes at price 12,50 becomes 12.50, and 90 / 60 × 12.50 gives 18.75. Open periods
            // have a NULL DATEDIFF and count as 0 minutes.
            var strSql = @"
                SET DATEFORMAT ymd;
                SELECT SUM(cost) AS Total
                FROM (
                    SELECT CAST(CAST(SUM(ISNULL(DATEDIFF(minute, startDate, endDate), 0)) AS decimal) / 60 * CAST(REPLACE(e.price, ',', '.') AS float) AS decimal(10,2)) AS cost
                    FROM TaskManagementEmployeesOrMachinesMovements AS tmm
                    INNER JOIN TaskManagement AS tm ON tm.idTaskManagement = tmm.idTaskManagement AND tm.deletedAt IS NULL
                    INNER JOIN Sectors AS s ON s.idSectors = tmm.idSectors AND s.deletedAt IS NULL
                    INNER JOIN Employees AS e ON e.idEmployees = tmm.idEmployees AND e.deletedAt IS NULL
                    WHERE tmm.deletedAt IS NULL
                        AND tmm.idTaskManagement = @TaskId
                        AND e.idEmployees = @EmployeeId
                    GROUP BY tmm.idTaskManagement, tm.code, tm.name, s.number, s.name, e.number, e.name, e.price
                ) AS employeeCosts";

            // With no matching periods, SUM returns NULL, which falls back to 0.
            var result = _repository.QueryCustom<DecimalOnlyDto>(strSql, new { TaskId = taskId, EmployeeId = employeeId }).FirstOrDefault();
            return result?.Total ?? 0;
        }

        /// <summary>
        /// Same cost calculation as the employee version, but for all machine periods on the task.
        /// Grouping is per sector and machine, and each group is rounded before the outer SUM.
        /// </summary>
        public decimal GetTaskMachinesCost(Guid taskId)
        {
            var strSql = @"
                SET DATEFORMAT ymd;
                SELECT SUM(cost) AS Total
                FROM (
                    SELECT CAST(CAST(SUM(ISNULL(DATEDIFF(minute, startDate, endDate), 0)) AS decimal) / 60 * CAST(REPLACE(m.price, ',', '.') AS float) AS decimal(10,2)) AS cost
                    FROM TaskManagementEmployeesOrMachinesMovements AS tmm
                    INNER JOIN TaskManagement AS tm ON tm.idTaskManagement = tmm.idTaskManagement AND tm.deletedAt IS NULL
                    INNER JOIN Sectors AS s ON s.idSectors = tmm.idSectors AND s.deletedAt IS NULL
                    INNER JOIN Machines AS m ON m.idMachines = tmm.idMachines AND m.deletedAt IS NULL
                    WHERE tmm.deletedAt IS NULL
                        AND tmm.idTaskManagement = @TaskId
                    GROUP BY tmm.idTaskManagement, tm.code, tm.name, s.number, s.name, m.code, m.name, m.price
                ) AS machineCosts";

            var result = _repository.QueryCustom<DecimalOnlyDto>(strSql, new { TaskId = taskId }).FirstOrDefault();
            return result?.Total ?? 0;
        }

        /// <summary>
        /// Returns, per employee who worked on the task, the total minutes across all sectors. Open
        /// periods count as 0 minutes.
        /// </summary>
        public List<EticadataTaskEmployeeHoursModel> GetTaskEmployeesHours(Guid taskId)
        {
            var strSql = @"
                SET DATEFORMAT ymd;
                SELECT tmm.idTaskManagement AS IdTaskManagement,
                       tm.code AS Code,
                       tm.name AS Name,
                       e.number AS Number,
                       e.name AS EmployeeName,
                       e.rhEmployeeNumber AS RhEmployeeNumber,
                       e.idEmployees AS IdEmployees,
                       CAST(SUM(ISNULL(DATEDIFF(minute, startDate, endDate), 0)) AS decimal) AS Minutes
                FROM TaskManagementEmployeesOrMachinesMovements AS tmm
                INNER JOIN TaskManagement AS tm ON tm.idTaskManagement = tmm.idTaskManagement AND tm.deletedAt IS NULL
                INNER JOIN Employees AS e ON e.idEmployees = tmm.idEmployees AND e.deletedAt IS NULL
                WHERE tmm.deletedAt IS NULL
                    AND tmm.idTaskManagement = @TaskId
                GROUP BY tmm.idTaskManagement, tm.code, tm.name, e.number, e.name, e.rhEmployeeNumber, e.idEmployees";

            return _repository.QueryCustom<EticadataTaskEmployeeHoursModel>(strSql, new { TaskId = taskId }).ToList();
        }

        /// <summary>
        /// Finds tasks whose last-sector step was marked done at or after the given date, oldest
        /// update first, pairing each full task row with that sector's code.
        /// </summary>
        public List<EticadataTaskStateUpdateModel> GetTaskManagementUpdatedInLastSector(DateTime date)
        {
            // The empty Split1 column sits between the task columns and the sector code, and its
            // name is passed as the final argument below. The select list and that argument must
            // change together.
            var strSql = @"
                SET DATEFORMAT ymd;
                SELECT t.*, '' AS Split1, s.codeEticadata AS CodeEticadata
                FROM Sectors AS s
                INNER JOIN TaskManagementSectors AS tms ON tms.idSectors = s.idSectors AND tms.deletedAt IS NULL
                INNER JOIN TaskManagement AS t ON t.idTaskManagement = tms.idTaskManagement AND t.deletedAt IS NULL
                WHERE s.deletedAt IS NULL
                    AND s.lastSector = 1
                    AND tms.updatedAt >= @Date
                    AND tms.done = 1
                ORDER BY tms.updatedAt";

            // objects[0] is read as the task and objects[1] as a model carrying only the sector
            // code. The order matches the Type array.
            return _repository.QueryMultipleObjects<EticadataTaskStateUpdateModel>(
                strSql,
                new Type[] { typeof(TaskManagementDto), typeof(EticadataTaskStateUpdateModel) },
                objects => new EticadataTaskStateUpdateModel
                {
                    Task = (TaskManagementDto)objects[0],
                    CodeEticadata = ((EticadataTaskStateUpdateModel)objects[1]).CodeEticadata
                },
                new { Date = date },
                "Split1"
            ).ToList();
        }

        /// <summary>
        /// Builds the rows for one sector's grid. Type 0 rows are the sector's task steps with
        /// empty movement columns. Type 1 rows are the work periods logged in that sector with
        /// employee, machine and times. Sorting by Type DESC lists the periods before the steps,
        /// each group by creation time.
        /// </summary>
        public List<SectorMovementGridRowDto> GetSectorMovementsGridInformation(
            Guid idSectors,
            string departmentIdInClause,
            Guid? filterEmployeeId,
            bool showMovementsDone,
            bool showTasksDone)
        {
            var idSectorsStr = idSectors.ToString();
            // departmentIdInClause is inserted as is into IN (...), so it must already be in SQL
            // list form. An empty or blank value applies no department filter. Periods with no
            // starter always pass.
            var responsibleFilter = string.IsNullOrWhiteSpace(departmentIdInClause)
                ? ""
                : " AND (tms.idEmployeesThatStarted is null OR tms.idEmployeesThatStarted in (select idemployees from employees where idDepartment in (" + departmentIdInClause + "))) ";
            // The optional employee filter also lets through periods with no starter.
            responsibleFilter += filterEmployeeId == null
                ? ""
                : string.Format(" AND (tms.idEmployeesThatStarted is null OR tms.idEmployeesThatStarted = '{0}')", filterEmployeeId);
            // These filters only reach the period half of the UNION. tasksDoneFilter below only
            // reaches the step half, where hiding done steps also hides steps that are not yet
            // available.
            responsibleFilter += showMovementsDone ? "" : " AND tms.done = 0";
            var tasksDoneFilter = showTasksDone ? "" : " AND tms.done = 0 AND tms.isAvailable = 1";

            // Both halves must keep the same column count and order for the UNION. The step half
            // fills the unused columns with '' or 0. UNION (not UNION ALL) also removes rows that
            // are exactly identical.
            var strSql = "SET DATEFORMAT ymd " +
                @"SELECT convert(nvarchar(36), tms.idTaskManagementSectors) as Id, tm.idTaskManagement, tm.name as TaskName, '' as IdEmployees, '' as EmployeeName, '' as IdMachines, '' as MachineNam, '' as StartDate, '' as EndDate, '' as Duration, 0 as Type, tms.createdAt as CreatedAt, tms.done as Done, tm.code as TaskCode, '' as EmployeesThatStarted, '' as EmployeesThatFinished

            FROM TaskManagementSectors tms, TaskManagement tm
        
            WHERE tms.deletedAt IS NULL AND tm.active = 1 AND tm.deletedAt IS NULL AND tm.idTaskManagement = tms.idTaskManagement 
            AND tms.idSectors = '" + idSectorsStr + @"' " + tasksDoneFilter + @"
            
            UNION

            SELECT convert(nvarchar(36), tms.idTaskManagementEmployeesOrMachinesMovements) as Id, tm.idTaskManagement, tm.name as TaskName, ISNULL(convert(nvarchar(36), e.idEmployees), '') as IdEmployees, ISNULL(e.name, '') as EmployeeName, ISNULL(convert(nvarchar(36), m.idMachines), '') as IdMachines, ISNULL(m.name, '') as MachineNam, convert(varchar, tms.startDate, 120) as StartDate, ISNULL(convert(varchar, tms.endDate, 120), '') as EndDate, ISNULL(convert(varchar, tms.endDate - tms.startDate, 8), '00:00:00') as Duration, 1 as Type, tms.createdAt as CreatedAt, tms.done as Done, tm.code as TaskCode, ISNULL(em2.name, '') as EmployeesThatStarted, ISNULL(em3.name, '') as EmployeesThatFinished

            FROM TaskManagementEmployeesOrMachinesMovements tms
            LEFT JOIN TaskManagement tm ON tm.deletedAt IS NULL AND tm.idTaskManagement = tms.idTaskManagement AND tm.active = 1
            LEFT JOIN Employees e ON e.deletedAt IS NULL AND e.idEmployees = tms.idEmployees
            LEFT JOIN Employees em2 ON em2.deletedAt IS NULL AND tms.idEmployeesThatStarted = em2.idEmployees
            LEFT JOIN Employees em3 ON em3.deletedAt IS NULL AND tms.idEmployeesThatFinished = em3.idEmployees
            LEFT JOIN Machines m ON m.deletedAt IS NULL AND m.idMachines = tms.idMachines
        
            WHERE tms.deletedAt IS NULL AND tms.idSectors = '" + idSectorsStr + @"' " + responsibleFilter + @"

            ORDER BY Type DESC, CreatedAt";

            return _repository.QueryCustom<SectorMovementGridRowDto>(strSql).ToList();
        }

        /// <summary>
        /// True when the task has at least one non-deleted, unfinished work period in the given
        /// sector.
        /// </summary>
        public bool CheckIfTaskHasOpenMovements(Guid idSectors, Guid idTaskManagement)
        {
            string strSql = string.Format(
                "SET DATEFORMAT ymd SELECT TOP 1 idTaskManagementEmployeesOrMachinesMovements AS Id FROM TaskManagementEmployeesOrMachinesMovements t WHERE t.deletedAt IS NULL AND t.idTaskManagement = '{0}' AND t.idSectors = '{1}' AND t.done = 0",
                idTaskManagement,
                idSectors);
            return _repository.QueryCustom<IdOnlyDto>(strSql).Any();
        }

        /// <summary>
        /// Closes one task's sector step and unlocks the sectors that depend on it. Return codes:
        /// "-4" if an unfinished period still exists there, "-1" if the update reports a negative
        /// result, "-3" on any exception (logged), "2" if this sector has dependent sectors,
        /// otherwise "1".
        /// </summary>
        public string FinishTaskManagementSectors(Guid idTaskManagement, Guid idSectors)
        {
            try
            {
                var idTaskManagementStr = idTaskManagement.ToString();
                var idSectorsStr = idSectors.ToString();

                // Checked first so that a step with running periods is never marked done.
                var strSql = "SET DATEFORMAT ymd " +
                             "SELECT TOP 1 idTaskManagementEmployeesOrMachinesMovements AS Id " +
                             "FROM [TaskManagementEmployeesOrMachinesMovements] " +
                             "WHERE [idTaskManagement] = '" + idTaskManagementStr + "' " +
                             "AND [idSectors] = '" + idSectorsStr + "' " +
                             "AND [done] = 0 " +
                             "AND deletedAt IS NULL";
                if (_repository.QueryCustom<IdOnlyDto>(strSql).ToList().Count > 0)
                {
                    return "-4";
                }

                // The step is marked done and no longer available before dependents are checked.
                // This matters because the check below re-reads this sector's done flag as one of
                // the main sectors.
                strSql = "SET DATEFORMAT ymd " +
                         "UPDATE [TaskManagementSectors] " +
                         "SET [done] = '1', [isAvailable] = '0', updatedAt = '" + DateTimeHelper.DateTimeToString(DateTime.Now) + "' " +
                         "WHERE [idTaskManagement] = '" + idTaskManagementStr + "' " +
                         "AND [idSectors] = '" + idSectorsStr + "'";
                if (_repository.ExecuteCustom(strSql) < 0)
                {
                    return "-1";
                }

                // Each dependent (secondary) sector of the finished one is read from
                // SectorsDependent.
                var strSql2 = "Select idSectorsSecondary " +
                              "FROM SectorsDependent " +
                              "WHERE  idSectorsMain = '" + idSectorsStr + "' AND deletedAt IS NULL";
                var idSectorsSecondaryList = _repository.QueryCustom<SectorsDependentRow>(strSql2).ToList();
                foreach (var idSectorsSecondaryRow in idSectorsSecondaryList)
                {
                    var idSectorsSecondary = idSectorsSecondaryRow.IdSectorsSecondary.ToString();
                    // A secondary can depend on several main sectors, so all of its mains are
                    // fetched.
                    var strSql3 = "SET DATEFORMAT ymd " +
                                  "SELECT [idSectorsMain] " +
                                  "FROM SectorsDependent " +
                                  "WHERE [idSectorsSecondary] = '" + idSectorsSecondary + "' AND deletedAt IS NULL";
                    var idSectorsMainList = _repository.QueryCustom<SectorsDependentMainRow>(strSql3).ToList();
                    // The secondary is unlocked only if every main sector has a step for this task
                    // that is done. For example, if C depends on A and B and A finishes while B is
                    // open, C stays locked. When B later finishes, C becomes available.
                    var remove = true;
                    foreach (var idSectorsMainRow in idSectorsMainList)
                    {
                        var strSql1 = string.Format(
                            "SET DATEFORMAT ymd " +
                            "SELECT [done] " +
                            "FROM [TaskManagementSectors] " +
                            "WHERE  [idTaskManagement] = '{0}' AND [idSectors] = '{1}' AND deletedAt IS NULL",
                            idTaskManagementStr,
                            idSectorsMainRow.IdSectorsMain);
                        var doneList = _repository.QueryCustom<DoneBitDto>(strSql1).ToList();
                        // A main sector with no step row for this task also blocks the unlock.
                        if (doneList.Count == 0)
                        {
                            remove = false;
                            break;
                        }
                        // Only the first row is read; if several step rows exist for the same task
                        // and sector, their order is whatever the query returns.
                        if (!doneList[0].Done)
                        {
                            remove = false;
                            break;
                        }
                    }
                    if (remove)
                    {
                        // Unlocking only sets isAvailable to 1 and leaves done alone. The
                        // affected-row result is not checked.
                        var strSql4 = "SET DATEFORMAT ymd " +
                                      "UPDATE [TaskManagementSectors] " +
                                      "SET updatedAt = '" + DateTimeHelper.DateTimeToString(DateTime.Now) + "', [isAvailable] = '1' " +
                                      "WHERE [idTaskManagement] = '" + idTaskManagementStr + "' " +
                                      "AND [idSectors] = '" + idSectorsSecondary + "' ";
                        _repository.ExecuteCustom(strSql4);
                    }
                }

                // "2" depends only on whether dependents exist, not on whether any was unlocked.
                return idSectorsSecondaryList.Count > 0 ? "2" : "1";
            }
            catch (Exception ex)
            {
                AppLog.Log.Error("FinishTaskManagementSectors", ex);
                return "-3";
            }
        }

        /// <summary>
        /// Marks one work period finished with the given end time, finisher and break flag. Returns
        /// "0" when ExecuteCustom is not negative, "-1" when it is, and "-3" after logging an
        /// exception.
        /// </summary>
        public string UpdateTaskManagementEmployeesOrMachinesMovementsDone(
            Guid idTaskManagementEmployeesOrMachinesMovements,
            Guid idEmployeesThatFinished,
            DateTime endDate,
            bool onBreak)
        {
            try
            {
                string strSql = string.Format(
                    "SET DATEFORMAT ymd " +
                    "UPDATE TaskManagementEmployeesOrMachinesMovements " +
                    "SET endDate = '{0}', updatedAt = '{1}', done = '1', idEmployeesThatFinished = '{2}', onBreak = '{3}' " +
                    "WHERE idTaskManagementEmployeesOrMachinesMovements = '{4}'",
                    DateTimeHelper.DateTimeToString(endDate),
                    DateTimeHelper.DateTimeToString(DateTime.Now),
                    idEmployeesThatFinished,
                    Conversions.BoolToInt(onBreak),
                    idTaskManagementEmployeesOrMachinesMovements);
                return _repository.ExecuteCustom(strSql) >= 0 ? "0" : "-1";
            }
            catch (Exception ex)
            {
                AppLog.Log.Error("UpdateTaskManagementEmployeesOrMachinesMovementsDone", ex);
                return "-3";
            }
        }

        /// <summary>
        /// Lists the attendance movements of the given employees inside the inclusive date range
        /// whose work code equals a task code, ordered by employee number and date.
        /// </summary>
        public List<TaskManagementMovementRawDto> GetTaskManagementMovements(List<Guid> idEmployeesList, DateTime startDate, DateTime endDate)
        {
            // An empty list returns early for the same IN () reason as the methods above.
            if (idEmployeesList == null || idEmployeesList.Count == 0)
            {
                return new List<TaskManagementMovementRawDto>();
            }

            var employeesSql = DomainLogicHelper.ListGuidToStringSql(idEmployeesList);
            // Only enabled employees with typeOfApproval in the listed values are included, and
            // ignored movements are skipped. Movements whose work code matches no non-deleted task
            // are dropped by the join.
            var strSql = "SET DATEFORMAT ymd " +
                         @"SELECT e.number AS Number, e.name AS Name, m.date AS Date, m.workCode AS WorkCode, m.idMoviments AS IdMoviments, e.idEmployees AS IdEmployees, tm.name AS Task, m.approved AS Approved, m.device AS Device, m.idUser AS IdUser
            FROM Moviments m, Employees e, TaskManagement tm
            WHERE m.deletedAt IS NULL AND e.deletedAt IS NULL AND tm.deletedAt IS NULL
            AND m.idEmployee = e.idEmployees AND m.ignored = 0 AND e.enable = 1 AND e.typeOfApproval IN (0, 3, 4) 
            AND m.workCode = tm.code
            AND m.idEmployee in (" + employeesSql + ") AND m.date BETWEEN '" + DateTimeHelper.DateTimeToString(startDate) + @"' AND '" + DateTimeHelper.DateTimeToString(endDate) + @"'
            ORDER BY e.number, m.date ";

            return _repository.QueryCustom<TaskManagementMovementRawDto>(strSql).ToList();
        }

        /// <summary>
        /// Returns one employee's time movements in the range that carry a task work code, with the
        /// matching task name, oldest first.
        /// </summary>
        public List<TaskManagementWorkCodeMovementGridRowDto> GetEmployeeWorkCodeMovementsFromInterval(Guid idEmployee, DateTime startDate, DateTime endDate)
        {
            var idEmployeeStr = idEmployee.ToString();
            var strInitialDate = DateTimeHelper.DateTimeToString(startDate);
            var strFinalDate = DateTimeHelper.DateTimeToString(endDate);

            // The comma joins to devices, department and MovimentsType mean a movement is only
            // returned when those related rows exist. Work codes '0' to '10' are excluded by text
            // comparison, and a movement must be approved by a superior and not explicitly
            // unapproved.
            var strSql = "SET DATEFORMAT ymd " +
                         @"SELECT m.date AS Date, tm.name AS TaskName
            FROM Moviments as m, MovimentsType as mt, devices as d, Employees as e, department as dep, TaskManagement tm
            WHERE m.deletedAt IS NULL AND mt.deletedAt IS NULL AND e.deletedAt IS NULL AND dep.deletedAt IS NULL AND tm.deletedAt IS NULL 
            AND (m.isTimeMoviment = 'True' OR m.isTimeMoviment IS NULL) AND m.idEmployee = '" + idEmployeeStr + @"' AND e.idEmployees = '" + idEmployeeStr + @"' 
            AND e.idDepartment = dep.idDepartment AND m.movimentType = mt.idMovimentsType AND m.device = d.idDevices AND m.ignored = 0 AND m.date BETWEEN '" + strInitialDate + @"' AND '" + strFinalDate + @"' 
            AND m.workcode <> '0' AND m.workcode <> '1' AND m.workcode <> '2' AND m.workcode <> '3' AND m.workcode <> '4' AND m.workcode <> '5' AND m.workcode <> '6' AND m.workcode <> '7' AND m.workcode <> '8' AND m.workcode <> '9' AND m.workcode <> '10' AND (m.approved IS NULL OR m.approved = 'True') AND m.approvedBySuperior = 1 AND tm.code = m.workCode
            ORDER BY m.date ASC";

            return _repository.QueryCustom<TaskManagementWorkCodeMovementGridRowDto>(strSql).ToList();
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, and treats null as
        /// an empty string. For example, it's becomes it''s.
        /// </summary>
        private static string SqlEsc(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Returns one row per task-sector step with the minutes logged there, filled with blanks
        /// for the employee and machine columns. The result is ordered by task code and sector
        /// number.
        /// </summary>
        public List<SectorTimeSummaryRowDto> GetSectorTimeSummary(
            string sectorIdInClause,
            DateTime startDate,
            DateTime endDate,
            bool justNotCompleted)
        {
            // An empty value or "-1" means every sector; otherwise the text is used as an IN list.
            var sectorFilter = string.IsNullOrEmpty(sectorIdInClause) || sectorIdInClause == "-1" ? "" : "AND tms.idSectors in (" + sectorIdInClause + ")";
            var completedFilter = justNotCompleted ? "AND tms.done = 0 AND tms.isAvailable = 1" : "";
            var sd = DateTimeHelper.DateTimeToString(startDate);
            var ed = DateTimeHelper.DateTimeToString(endDate);
            // The date range only limits which periods are summed inside the subquery. Steps with
            // no periods in range still appear, with TotalMinutes 0.
            var movementDateFilter = "AND tmm.deletedAt IS NULL AND tmm.startDate BETWEEN '" + sd + "' AND '" + ed + "'";
            var sqlSelectTotalTime = @"SET DATEFORMAT ymd 
            SELECT tm.code as TaskCode, tm.name as Task, s.name as Sector, s.number as SectorNumber, 0 as EmployeeNumber, '' as Employee, '' as Machine, '' as MachineCode, tms.done as Done, ISNULL((SELECT SUM(ISNULL(DATEDIFF(minute, startDate, endDate), 0)) FROM TaskManagementEmployeesOrMachinesMovements tmm WHERE tmm.idTaskManagement = tms.idTaskManagement AND tmm.idSectors = tms.idSectors " + movementDateFilter + @"), 0) as TotalMinutes, '' as Total, CAST(0 as decimal(18,2)) as Cost, 0 as NumberOfTasks, tms.idSectors as IdSectors
            FROM TaskManagementSectors tms, TaskManagement tm, Sectors s
            WHERE tms.deletedAt IS NULL AND tm.deletedAt IS NULL AND s.deletedAt IS NULL
            AND tms.idTaskManagement = tm.idTaskManagement AND tms.idSectors = s.idSectors " + sectorFilter + @" " + completedFilter + @"
            ORDER BY TaskCode, SectorNumber";

            // With justNotCompleted, only steps that are not done and are available are kept.
            return _repository.QueryCustom<SectorTimeSummaryRowDto>(sqlSelectTotalTime).ToList();
        }

        /// <summary>
        /// Same rows as GetSectorTimeSummary but without a date limit or a completion filter, so
        /// minutes cover all periods ever logged for each step.
        /// </summary>
        public List<SectorTimeSummaryRowDto> GetTasksInProgressBySectors(string sectorIdInClause)
        {
            var sectorFilter = string.IsNullOrEmpty(sectorIdInClause) || sectorIdInClause == "-1" ? "" : "AND tms.idSectors in (" + sectorIdInClause + ")";
            var strSql = @"SET DATEFORMAT ymd 
            SELECT tm.code as TaskCode, tm.name as Task, s.name as Sector, s.number as SectorNumber, 0 as EmployeeNumber, '' as Employee, '' as Machine, '' as MachineCode, tms.done as Done, ISNULL((SELECT SUM(ISNULL(DATEDIFF(minute, startDate, endDate), 0)) FROM TaskManagementEmployeesOrMachinesMovements tmm WHERE tmm.idTaskManagement = tms.idTaskManagement AND tmm.idSectors = tms.idSectors), 0) as TotalMinutes, '' as Total, CAST(0 as decimal(18,2)) as Cost, 0 as NumberOfTasks, tms.idSectors as IdSectors
            FROM TaskManagementSectors tms, TaskManagement tm, Sectors s
            WHERE tms.deletedAt IS NULL AND tm.deletedAt IS NULL AND s.deletedAt IS NULL
            AND tms.idTaskManagement = tm.idTaskManagement AND tms.idSectors = s.idSectors " + sectorFilter + @"
            ORDER BY TaskCode, SectorNumber";

            return _repository.QueryCustom<SectorTimeSummaryRowDto>(strSql).ToList();
        }

        /// <summary>
        /// For the tasks in the given IN list, returns each sector step with its availability, done
        /// flag, total minutes, and earliest start and latest end of its periods. A blank list
        /// returns an empty result without querying.
        /// </summary>
        public List<TaskManagementSectorStatusRowDto> GetTaskManagementSectorStatusRows(string taskIdInClause)
        {
            if (string.IsNullOrWhiteSpace(taskIdInClause))
            {
                return new List<TaskManagementSectorStatusRowDto>();
            }

            // StartDate and EndDate are NULL for steps that have no periods. MAX(endDate) ignores
            // NULLs, so open periods do not affect it.
            var strSql = @"SET DATEFORMAT ymd 
            SELECT tms.idTaskManagementSectors as IdTaskManagementSectors, tm.idTaskManagement as IdTaskManagement, s.idSectors as IdSectors, tm.code as TaskCode, tm.name as TaskName, s.name as SectorName, s.number as SectorNumber, tms.isAvailable as IsAvailable, tms.done as Done, ISNULL((SELECT SUM(ISNULL(DATEDIFF(minute, startDate, endDate), 0)) FROM TaskManagementEmployeesOrMachinesMovements tmm WHERE tmm.idTaskManagement = tms.idTaskManagement AND tmm.idSectors = tms.idSectors), 0) as TotalMinutes, '' as Total, CAST(0 as decimal(18,2)) as Cost, (SELECT MIN(startDate) FROM TaskManagementEmployeesOrMachinesMovements tmm WHERE tmm.idTaskManagement = tms.idTaskManagement AND tmm.idSectors = tms.idSectors) as StartDate, (SELECT MAX(endDate) FROM TaskManagementEmployeesOrMachinesMovements tmm WHERE tmm.idTaskManagement = tms.idTaskManagement AND tmm.idSectors = tms.idSectors) as EndDate
            FROM TaskManagementSectors tms, TaskManagement tm, Sectors s
            WHERE tms.deletedAt IS NULL AND tm.deletedAt IS NULL AND s.deletedAt IS NULL 
            AND tms.idTaskManagement = tm.idTaskManagement AND tms.idSectors = s.idSectors AND tm.idTaskManagement in (" + taskIdInClause + @")
            ORDER BY tm.code, s.number ";

            return _repository.QueryCustom<TaskManagementSectorStatusRowDto>(strSql).ToList();
        }

        /// <summary>
        /// Lists work periods started inside the inclusive range with task, sector, machine,
        /// worker, starter and finisher names, oldest first. Empty sector or task lists skip that
        /// filter, and onlyOpen keeps unfinished periods only.
        /// </summary>
        public List<TaskSectorMovementDetailRowDto> GetMovementsBySectorsAndTasks(
            string sectorIdInClause,
            string taskIdInClause,
            DateTime startDate,
            DateTime endDate,
            bool onlyOpen)
        {
            var filters = string.IsNullOrEmpty(sectorIdInClause) ? "" : " AND tm.idSectors in (" + sectorIdInClause + ") ";
            filters += string.IsNullOrEmpty(taskIdInClause) ? "" : " AND tm.idTaskManagement in (" + taskIdInClause + ") ";
            filters += onlyOpen ? " AND tm.done = 0 " : "";

            // LEFT JOINs keep a period even when the related task, sector, machine or employee is
            // missing or soft-deleted. In that case the name columns come back NULL.
            var strSql = @"SET DATEFORMAT ymd 
            SELECT tm.idTaskManagementEmployeesOrMachinesMovements as IdTaskManagementEmployeesOrMachinesMovements, 
                   tm.idTaskManagement as IdTaskManagement, 
                   ts.name as TaskName, 
                   tm.idSectors as IdSectors, 
                   st.name as SectorName, 
                   tm.idMachines as IdMachines,
                   ma.name as MachineName,
                   tm.idEmployees as IdEmployees,
                   em.name as EmployeeName,
                   tm.startDate as StartDate,
                   tm.endDate as EndDate, ISNULL(convert(varchar, tm.endDate - tm.startDate, 8), '00:00:00') as Duration,
                   tm.done as TaskEnded, em2.name as EmployeesThatStarted, em3.name as EmployeesThatFinished, tm.approved as Approved, 
                   ts.code as TaskCode
            FROM TaskManagementEmployeesOrMachinesMovements tm
			LEFT JOIN TaskManagement ts ON ts.deletedAt IS NULL AND tm.idTaskManagement = ts.idTaskManagement
			LEFT JOIN Sectors st ON st.deletedAt IS NULL AND tm.idSectors = st.idSectors 
			LEFT JOIN Machines ma ON ma.deletedAt IS NULL AND tm.idMachines = ma.idMachines
			LEFT JOIN Employees em ON em.deletedAt IS NULL AND tm.idEmployees = em.idEmployees
			LEFT JOIN Employees em2 ON em2.deletedAt IS NULL AND tm.idEmployeesThatStarted = em2.idEmployees
			LEFT JOIN Employees em3 ON em3.deletedAt IS NULL AND tm.idEmployeesThatFinished = em3.idEmployees
            WHERE tm.deletedAt IS NULL AND tm.startDate BETWEEN '" + DateTimeHelper.DateTimeToString(startDate) + @"' AND '" + DateTimeHelper.DateTimeToString(endDate) + @"'
            " + filters + @"
            ORDER BY tm.startDate ";

            return _repository.QueryCustom<TaskSectorMovementDetailRowDto>(strSql).ToList();
        }

        /// <summary>
        /// Returns the sectors a movement can be logged in for a task. With allSectorsAvailable it
        /// returns all of the task's sectors; otherwise it returns only those the user is assigned
        /// to through UsersSectors. Both are ordered by step order, then sector number.
        /// </summary>
        public List<SectorDto> GetSectorsForTaskMovement(Guid idTaskManagement, Guid idUsers, bool allSectorsAvailable)
        {
            var idTm = SqlEsc(idTaskManagement.ToString());
            string sql;
            if (allSectorsAvailable)
            {
                sql = @"SET DATEFORMAT ymd 
            SELECT s.idSectors as IdSectors, s.number as Number, s.name as Name, s.active as Active, s.lastSector as LastSector, s.codeEticadata as CodeEticadata
            FROM TaskManagementSectors tms
            INNER JOIN Sectors s ON s.deletedAt IS NULL AND tms.idSectors = s.idSectors
            WHERE tms.deletedAt IS NULL AND tms.idTaskManagement = '" + idTm + @"'
            ORDER BY tms.orderSectors, s.number";
            }
            else
            {
                var idUs = SqlEsc(idUsers.ToString());
                sql = @"SET DATEFORMAT ymd 
            SELECT s.idSectors as IdSectors, s.number as Number, s.name as Name, s.active as Active, s.lastSector as LastSector, s.codeEticadata as CodeEticadata
            FROM UsersSectors us
            INNER JOIN Sectors s ON s.deletedAt IS NULL AND us.deletedAt IS NULL AND us.idSectors = s.idSectors
            INNER JOIN TaskManagementSectors tms ON tms.deletedAt IS NULL AND tms.idSectors = s.idSectors
            WHERE us.idUsers = '" + idUs + @"' AND tms.idTaskManagement = '" + idTm + @"'
            ORDER BY tms.orderSectors, s.number";
            }

            return _repository.QueryCustom<SectorDto>(sql).ToList();
        }

        /// <summary>
        /// Returns the sector's active machines that have no unfinished period on any task or
        /// sector, ordered by code.
        /// </summary>
        public List<MachineDto> GetMachinesBySectorAvailableForMovement(Guid idSectors)
        {
            var sectorStr = SqlEsc(idSectors.ToString());
            var sql = @"SET DATEFORMAT ymd 
            SELECT m.idMachines as IdMachines, m.code as Code, m.name as Name, m.canWorkWithoutEmployee as CanWorkWithoutEmployee
            FROM Machines m, SectorsMachines sm 
            WHERE m.deletedAt IS NULL AND sm.deletedAt IS NULL AND m.active = 1 AND m.idMachines = sm.idMachines AND sm.idSectors = '" + sectorStr + @"' 
            AND m.idMachines NOT IN (SELECT idMachines FROM TaskManagementEmployeesOrMachinesMovements t WHERE t.deletedAt IS NULL AND t.idMachines = m.idMachines AND t.done = 0)
            ORDER BY m.code";
            return _repository.QueryCustom<MachineDto>(sql).ToList();
        }

        /// <summary>
        /// Returns the active tasks whose step in this sector is not yet done, ordered by name.
        /// </summary>
        public List<TaskManagementDto> GetTasksInSectorForAddMovements(Guid idSectors)
        {
            var sectorStr = SqlEsc(idSectors.ToString());
            var sql = @"SET DATEFORMAT ymd 
            SELECT tm.idTaskManagement as IdTaskManagement, tm.code as Code, tm.name as Name
            FROM TaskManagementSectors tms
            INNER JOIN TaskManagement tm ON tm.deletedAt IS NULL AND tm.idTaskManagement = tms.idTaskManagement
            WHERE tms.deletedAt IS NULL AND tm.active = 1 AND tms.done = 0 AND tms.idSectors = '" + sectorStr + @"'
            ORDER BY tm.name ASC";
            return _repository.QueryCustom<TaskManagementDto>(sql).ToList();
        }

        /// <summary>
        /// Returns the enabled employees who can be picked for a new period in the sector, ordered
        /// by number. An employee qualifies with no linked user, a user allowed in every sector, or
        /// a user assigned to this sector.
        /// </summary>
        public List<TaskMovementEmployeePickDto> GetEmployeesForSectorMovementAdd(Guid idSectors, string departmentIdInClause, bool isAdmin, bool onlyIsData, Guid onlyDataEmployeeId, bool excludeUsersNotAppearOnSectorsAddMovements = false)
        {
            var sectorStr = SqlEsc(idSectors.ToString());
            // The employee with this fixed id is always left out of the list.
            var superEmployeeId = "2f890c23-f934-4b95-ad6d-8a7cbda52b22";
            // The department filter applies only to non-admins who passed a department list.
            var filterEmployeesResponsible = !isAdmin && !string.IsNullOrWhiteSpace(departmentIdInClause)
                ? " AND e.idDepartment IN (" + departmentIdInClause + ") "
                : "";
            // onlyIsData narrows the list to the single given employee.
            var filterOnlyData = onlyIsData
                ? " AND e.idEmployees = '" + SqlEsc(onlyDataEmployeeId.ToString()) + "' "
                : "";
            // When requested, employees whose user is flagged notAppearOnSectorsAddMovements are
            // hidden. Employees without a user still pass.
            var filterNotAppearSectors = excludeUsersNotAppearOnSectorsAddMovements
                ? " AND (u.idUsers IS NULL OR ISNULL(u.notAppearOnSectorsAddMovements, 0) = 0) "
                : string.Empty;

            // DISTINCT keeps one row per employee even when several non-deleted users point to the
            // same employee through the LEFT JOIN.
            var sql = @"SET DATEFORMAT ymd 
            SELECT DISTINCT e.idEmployees as IdEmployees, e.number as Number, e.name as Name
            FROM Employees e
            LEFT JOIN Users u ON u.deletedAt IS NULL AND u.idEmployees = e.idEmployees
            WHERE e.deletedAt IS NULL AND e.idEmployees <> '" + superEmployeeId + @"' AND e.enable = 1 AND e.typeOfApproval IN (0, 3, 4)
            " + filterOnlyData + filterEmployeesResponsible + filterNotAppearSectors + @"
            AND (
                u.idUsers IS NULL 
                OR ISNULL(u.allSectorsAvailable, 0) = 1 
                OR u.idUsers IN (SELECT us.idUsers FROM UsersSectors us WHERE us.deletedAt IS NULL AND us.idSectors = '" + sectorStr + @"')
            )
            ORDER BY e.number";

            return _repository.QueryCustom<TaskMovementEmployeePickDto>(sql).ToList();
        }

        /// <summary>
        /// Lists the active, non-machine tasks that have a profile and cost center.
        /// HasTasksToApprove is 1 when any started period is still unapproved, and those tasks are
        /// sorted first.
        /// </summary>
        public List<TaskManagementValidationSheetRowDto> GetTaskManagementValidationSheetRows(bool showApproved, bool showAll)
        {
            var approvalFilter = "";
            // Unless showAll is set, only tasks with at least one started period whose approved
            // flag matches showApproved are kept.
            if (!showAll)
            {
                approvalFilter = string.Format("AND tm.idTaskManagement IN (SELECT DISTINCT t.idTaskManagement FROM TaskManagementEmployeesOrMachinesMovements t WHERE t.deletedAt IS NULL AND t.startDate IS NOT NULL AND t.approved = {0})", showApproved ? "1" : "0");
            }

            var sql = @"SET DATEFORMAT ymd 
SELECT tm.idTaskManagement AS IdTaskManagement, tm.code AS Code, tm.codeAuxiliar AS CodeAuxiliar, tm.name AS Name, tm.nameDevice AS NameDevice,
CAST(CASE WHEN EXISTS (SELECT t.idTaskManagement FROM TaskManagementEmployeesOrMachinesMovements t WHERE t.deletedAt IS NULL AND t.startDate IS NOT NULL AND t.approved = 0 AND t.idTaskManagement = tm.idTaskManagement) THEN 1 ELSE 0 END AS bit) AS HasTasksToApprove
FROM TaskManagement tm
INNER JOIN TaskManagementProfile tmp ON tmp.deletedAt IS NULL AND tm.idTaskManagementProfile = tmp.idTaskManagementProfile
INNER JOIN CostCenter cc ON cc.idCostCenter = tm.idCostCenter
WHERE tm.deletedAt IS NULL AND tmp.deletedAt IS NULL AND tm.idMachine IS NULL AND tm.active = 1
" + approvalFilter + @"
ORDER BY HasTasksToApprove DESC, tm.code ";
            return _repository.QueryCustom<TaskManagementValidationSheetRowDto>(sql).ToList();
        }

        /// <summary>
        /// Returns one task's started periods in the date range for validation, with start, end and
        /// hour fields formatted as HH:mm. Rows with no stored normal hours get them computed and
        /// written back.
        /// </summary>
        public List<TaskManagementValidationMovementRowDto> GetTaskManagementValidationMovements(
            Guid idTaskManagement,
            bool showApproved,
            bool showAll,
            DateTime startDate,
            DateTime endDate)
        {
            var idTaskManagementStr = SqlEsc(idTaskManagement.ToString());
            var approvalFilter = showAll ? string.Empty : string.Format("AND tm.approved = {0}", showApproved ? "1" : "0");
            // The upper bound is AppConstants.GetEndDay(endDate) rather than endDate itself. The
            // inner joins drop periods with no worker or no starter employee.
            var sql = @"SET DATEFORMAT ymd 
            SELECT tm.idTaskManagementEmployeesOrMachinesMovements AS IdTaskManagementEmployeesOrMachinesMovements,
                   tm.idTaskManagement AS IdTaskManagement,
                   tm.idEmployees AS IdEmployees,
                   tm.idSectors AS IdSectors,
                   e.number AS Number,
                   e.name AS EmployeeName,
                   e2.name AS Employee,
                   tm.startDate AS StartDate,
                   tm.endDate AS EndDate,
                   tm.extraHours AS ExtraHours,
                   tm.breakHours AS BreakHours,
                   tm.driveHours AS DriveHours,
                   tm.observations AS Observations,
                   tm.approved AS Approved,
                   tm.normalHours AS NormalHours
            FROM TaskManagementEmployeesOrMachinesMovements tm
            INNER JOIN TaskManagement t ON t.deletedAt IS NULL AND tm.idTaskManagement = t.idTaskManagement
            INNER JOIN Sectors s ON s.deletedAt IS NULL AND tm.idSectors = s.idSectors
            INNER JOIN Employees e ON e.deletedAt IS NULL AND e.idEmployees = tm.idEmployees
            INNER JOIN Employees e2 ON e2.deletedAt IS NULL AND tm.idEmployeesThatStarted = e2.idEmployees
            WHERE tm.deletedAt IS NULL AND tm.startDate IS NOT NULL
            AND tm.startDate BETWEEN '" + DateTimeHelper.DateTimeToString(startDate) + @"' AND '" + DateTimeHelper.DateTimeToString(AppConstants.GetEndDay(endDate)) + @"'
            AND tm.idTaskManagement = '" + idTaskManagementStr + @"'
            " + approvalFilter + @"
            ORDER BY tm.startDate, t.code";

            var rows = _repository.QueryCustom<TaskManagementValidationMovementRowDto>(sql).ToList();
            foreach (var item in rows)
            {
                // A missing end time is replaced by the start time, which makes the period zero
                // length.
                if (item.EndDate == default(DateTime)) item.EndDate = item.StartDate;
                // A default NormalHours marks a row whose normal hours have not been stored yet.
                if (item.NormalHours == default(DateTime))
                {
                    // Normal hours are the length minus the time-of-day parts of extraHours and
                    // breakHours. For example, 08:00 to 17:30 with 01:00 extra and 00:30 break
                    // gives 8:00, stored as 2000-01-01 08:00.
                    var timeSpan = item.EndDate - item.StartDate;
                    timeSpan = timeSpan.Subtract(new TimeSpan(item.ExtraHours.Hour, item.ExtraHours.Minute, item.ExtraHours.Second));
                    timeSpan = timeSpan.Subtract(new TimeSpan(item.BreakHours.Hour, item.BreakHours.Minute, item.BreakHours.Second));
                    // A negative result, where extra plus break exceed the length, is clamped to
                    // zero.
                    if (timeSpan.TotalHours < 0) timeSpan = TimeSpan.Zero;
                    item.NormalHours = new DateTime(2000, 1, 1).Add(timeSpan);
                    // Only periods with a positive length are written back, so zero-length rows
                    // are recomputed on every read.
                    if (item.EndDate > item.StartDate) UpdateTaskManagementMovementNormalHours(item.IdTaskManagementEmployeesOrMachinesMovements, item.NormalHours);
                }
                item.StartTime = item.StartDate.ToString("HH:mm");
                item.EndTime = item.EndDate.ToString("HH:mm");
                item.NormalHoursTime = item.NormalHours.ToString("HH:mm");
                item.ExtraHoursTime = item.ExtraHours.ToString("HH:mm");
                item.BreakHoursTime = item.BreakHours.ToString("HH:mm");
                item.DriveHoursTime = item.DriveHours.ToString("HH:mm");
                // Only the hour part is compared, so 07:59 is highlighted and 08:00 is not.
                item.HighlightAsLowNormalHours = item.NormalHours.Hour < 8;
            }

            return rows;
        }

        /// <summary>
        /// Builds an hours report for the listed tasks from four UNIONed row kinds. Task totals
        /// have a task name and a sent flag as Done. Sector totals have a sector name. Machine and
        /// employee totals carry a cost. A blank list returns empty.
        /// </summary>
        public List<TaskHoursByTaskAndSectorRowDto> GetTaskHoursByTaskAndSectorRows(string taskIdInClause, DateTime startDate, DateTime endDate)
        {
            if (string.IsNullOrWhiteSpace(taskIdInClause))
            {
                return new List<TaskHoursByTaskAndSectorRowDto>();
            }

            var taskPart = "AND tm.idTaskManagement in (" + taskIdInClause + ")";
            // Task-total rows have SectorNumber 0, so the ORDER BY lists them first within each
            // task. Machine and employee rows use inner comma joins to the starter and finisher,
            // so periods lacking either are left out of those two kinds.
            var strSql = @"SET DATEFORMAT ymd 
            SELECT tm.idTaskManagement as IdTaskManagement, tm.code as TaskCode, tm.name as Task, '' as Sector, 0 as SectorNumber, 0 as EmployeeNumber, '' as Employee, '' as Machine, '' as MachineCode, CAST(tm.sendedEticadata as bit) as Done, SUM(ISNULL(DATEDIFF(minute, startDate, endDate), 0)) as TotalMinutes, '' as Total, CAST(0 as decimal(18,2)) as Cost, MIN(tmm.startDate) as StartDate, MAX(tmm.endDate) as EndDate, '' as EmployeesThatStarted, '' as EmployeesThatFinished
            FROM TaskManagementEmployeesOrMachinesMovements tmm, TaskManagement tm
            WHERE tmm.deletedAt IS NULL AND tm.deletedAt IS NULL 
            AND tmm.idTaskManagement = tm.idTaskManagement " + taskPart + @"
            GROUP BY tm.idTaskManagement, tmm.idTaskManagement, tm.name, tm.code, tm.sendedEticadata
            UNION
            SELECT tm.idTaskManagement as IdTaskManagement, tm.code as TaskCode,'' as Task, s.name as Sector, s.number as SectorNumber, 0 as EmployeeNumber, '' as Employee, '' as Machine, '' as MachineCode, tms.done as Done, ISNULL((SELECT SUM(ISNULL(DATEDIFF(minute, startDate, endDate), 0)) FROM TaskManagementEmployeesOrMachinesMovements tmm WHERE tmm.idTaskManagement = tms.idTaskManagement AND tmm.idSectors = tms.idSectors), 0) as TotalMinutes, '' as Total, CAST(0 as decimal(18,2)) as Cost, (SELECT MIN(startDate) FROM TaskManagementEmployeesOrMachinesMovements tmm WHERE tmm.idTaskManagement = tms.idTaskManagement AND tmm.idSectors = tms.idSectors) as StartDate, (SELECT MAX(endDate) FROM TaskManagementEmployeesOrMachinesMovements tmm WHERE tmm.idTaskManagement = tms.idTaskManagement AND tmm.idSectors = tms.idSectors) as EndDate, '' as EmployeesThatStarted, '' as EmployeesThatFinished
            FROM TaskManagementSectors tms, TaskManagement tm, Sectors s
            WHERE tms.deletedAt IS NULL AND tm.deletedAt IS NULL AND s.deletedAt IS NULL 
            AND tms.idTaskManagement = tm.idTaskManagement AND tms.idSectors = s.idSectors " + taskPart + @"
            UNION
            SELECT tm.idTaskManagement as IdTaskManagement, tm.code as TaskCode,'' as Task, '' as Sector, s.number as SectorNumber, 0 as EmployeeNumber, '' as Employee, m.name as Machine, m.code as MachineCode, tmm.done as Done, SUM(ISNULL(DATEDIFF(minute, startDate, endDate), 0)) as TotalMinutes, '' as Total, CAST(CAST(SUM(ISNULL(DATEDIFF(minute, startDate, endDate), 0)) AS decimal) / 60 * CAST(REPLACE(m.price, ',', '.') AS float) as decimal(10,2)) as Cost, MIN(tmm.startDate) as StartDate, MAX(tmm.endDate) as EndDate, em2.name as EmployeesThatStarted, em3.name as EmployeesThatFinished
            FROM TaskManagementEmployeesOrMachinesMovements tmm, TaskManagement tm, Sectors s, Machines m, Employees em2, Employees em3
            WHERE tmm.deletedAt IS NULL AND tm.deletedAt IS NULL AND s.deletedAt IS NULL AND m.deletedAt IS NULL AND em2.deletedAt IS NULL AND em3.deletedAt IS NULL 
            AND tmm.idTaskManagement = tm.idTaskManagement AND tmm.idSectors = s.idSectors AND tmm.idEmployeesThatStarted = em2.idEmployees AND tmm.idEmployeesThatFinished = em3.idEmployees AND tmm.idMachines = m.idMachines " + taskPart + @"
            GROUP BY tm.idTaskManagement, tmm.idTaskManagement, tm.code, tm.name, s.number, s.name, m.code, m.name, m.price, tmm.done, em2.name, em3.name
            UNION
            SELECT tm.idTaskManagement as IdTaskManagement, tm.code as TaskCode, '' as Task, '' as Sector, s.number as SectorNumber, e.number as EmployeeNumber, e.name as Employee, '' as Machine, '' as MachineCode, tmm.done as Done, SUM(ISNULL(DATEDIFF(minute, startDate, endDate), 0)) as TotalMinutes, '' as Total, CAST(CAST(SUM(ISNULL(DATEDIFF(minute, startDate, endDate), 0))as decimal) / 60 * CAST(REPLACE(e.price, ',', '.') AS float) as decimal(10,2)) as Cost, MIN(tmm.startDate) as StartDate, MAX(tmm.endDate) as EndDate, em2.name as EmployeesThatStarted, em3.name as EmployeesThatFinished
            FROM TaskManagementEmployeesOrMachinesMovements tmm, TaskManagement tm, Sectors s, Employees e, Employees em2, Employees em3
            WHERE tmm.deletedAt IS NULL AND tm.deletedAt IS NULL AND s.deletedAt IS NULL AND e.deletedAt IS NULL AND em2.deletedAt IS NULL AND em3.deletedAt IS NULL 
            AND tmm.idTaskManagement = tm.idTaskManagement AND tmm.idSectors = s.idSectors AND tmm.idEmployeesThatStarted = em2.idEmployees AND tmm.idEmployeesThatFinished = em3.idEmployees AND tmm.idEmployees = e.idEmployees " + taskPart + @"
            GROUP BY tm.idTaskManagement, tmm.idTaskManagement, tm.code, tm.name, s.number, s.name, e.number, e.name, e.price, tmm.done, em2.name, em3.name
            ORDER BY TaskCode, SectorNumber, MachineCode, EmployeeNumber";

            // The date range is applied in memory after the query, not in SQL, so every period of
            // the listed tasks is read first.
            return FilterTaskHoursByTaskAndSectorRowsForDateRange(_repository.QueryCustom<TaskHoursByTaskAndSectorRowDto>(strSql).ToList(), startDate, endDate);
        }

        /// <summary>
        /// Keeps the rows that pass RowOverlapsReportDateRange, preserving the query order.
        /// </summary>
        private static List<TaskHoursByTaskAndSectorRowDto> FilterTaskHoursByTaskAndSectorRowsForDateRange(List<TaskHoursByTaskAndSectorRowDto> rows, DateTime startDate, DateTime endDate)
        {
            return rows.Where(row => RowOverlapsReportDateRange(row, startDate, endDate)).ToList();
        }

        /// <summary>
        /// A row with no start date is kept only when it has a sector name, which keeps sector
        /// steps with no periods. Other rows are kept when their span overlaps the range.
        /// </summary>
        private static bool RowOverlapsReportDateRange(TaskHoursByTaskAndSectorRowDto row, DateTime startDate, DateTime endDate)
        {
            if (!row.StartDate.HasValue)
            {
                return !string.IsNullOrEmpty(row.Sector);
            }

            // A missing end is treated as the start. For example, a row from the 5th to the 7th
            // against a range of the 6th to the 10th passes, because 5 ≤ 10 and 7 ≥ 6.
            var rowEnd = row.EndDate ?? row.StartDate.Value;
            return row.StartDate.Value <= endDate && rowEnd >= startDate;
        }

        /// <summary>
        /// Sums minutes and cost per task, sector and employee for periods started in the inclusive
        /// range, optionally limited to the given employees.
        /// </summary>
        public List<TaskHoursByTaskAndSectorRowDto> GetEmployeeHoursBySectorRows(string employeeIdInClause, DateTime startDate, DateTime endDate)
        {
            var employeePart = string.IsNullOrEmpty(employeeIdInClause) ? "" : "AND tmm.idEmployees in (" + employeeIdInClause + ")";
            // NEWID() gives each row a fresh random IdTaskManagement, so that column does not
            // identify the task and differs on every call.
            var strSql = @"SET DATEFORMAT ymd 
            SELECT CAST(NEWID() as uniqueidentifier) as IdTaskManagement, tm.code as TaskCode, tm.name as Task, s.name as Sector, s.number as SectorNumber, e.number as EmployeeNumber, e.name as Employee, '' as Machine, '' as MachineCode, CAST(0 as bit) as Done, SUM(ISNULL(DATEDIFF(minute, startDate, endDate), 0)) as TotalMinutes, '' as Total, CAST(CAST(SUM(ISNULL(DATEDIFF(minute, startDate, endDate), 0))as decimal) / 60 * CAST(REPLACE(e.price, ',', '.') AS float) as decimal(10,2)) as Cost, MIN(tmm.startDate) as StartDate, MAX(tmm.endDate) as EndDate, '' as EmployeesThatStarted, '' as EmployeesThatFinished
            FROM TaskManagementEmployeesOrMachinesMovements tmm, TaskManagement tm, Sectors s, Employees e
            WHERE tmm.deletedAt IS NULL AND tm.deletedAt IS NULL AND s.deletedAt IS NULL AND e.deletedAt IS NULL 
            AND tmm.idTaskManagement = tm.idTaskManagement AND tmm.idSectors = s.idSectors AND tmm.idEmployees = e.idEmployees AND tmm.startDate BETWEEN '" + DateTimeHelper.DateTimeToString(startDate) + @"' AND '" + DateTimeHelper.DateTimeToString(endDate) + @"' " + employeePart + @"
            GROUP BY tmm.idTaskManagement, tm.code, tm.name, s.number, s.name, e.number, e.name, e.price
            ORDER BY TaskCode, SectorNumber";

            return _repository.QueryCustom<TaskHoursByTaskAndSectorRowDto>(strSql).ToList();
        }

        /// <summary>
        /// Machine version of the employee report. It is also grouped by starter and finisher, so
        /// one machine on one task and sector can give several rows.
        /// </summary>
        public List<TaskHoursByTaskAndSectorRowDto> GetMachineHoursBySectorRows(string machineIdInClause, DateTime startDate, DateTime endDate)
        {
            var machinePart = string.IsNullOrEmpty(machineIdInClause) ? "" : "AND tmm.idMachines in (" + machineIdInClause + ")";
            // The starter and finisher names come from subqueries that ignore deletedAt, so
            // soft-deleted employees still show by name.
            var strSql = @"SET DATEFORMAT ymd 
            SELECT CAST(NEWID() as uniqueidentifier) as IdTaskManagement, tm.code as TaskCode, tm.name as Task, s.name as Sector, s.number as SectorNumber, 0 as EmployeeNumber, '' as Employee, m.name as Machine, m.code as MachineCode, CAST(0 as bit) as Done, SUM(ISNULL(DATEDIFF(minute, startDate, endDate), 0)) as TotalMinutes, '' as Total, CAST(CAST(SUM(ISNULL(DATEDIFF(minute, startDate, endDate), 0)) AS decimal) / 60 * CAST(REPLACE(m.price, ',', '.') AS float) as decimal(10,2)) as Cost, MIN(tmm.startDate) as StartDate, MAX(tmm.endDate) as EndDate, (SELECT name FROM Employees WHERE idEmployees = tmm.idEmployeesThatStarted) as EmployeesThatStarted, (SELECT name FROM Employees WHERE idEmployees = tmm.idEmployeesThatFinished) as EmployeesThatFinished
            FROM TaskManagementEmployeesOrMachinesMovements tmm, TaskManagement tm, Sectors s, Machines m
            WHERE tmm.deletedAt IS NULL AND tm.deletedAt IS NULL AND s.deletedAt IS NULL AND m.deletedAt IS NULL 
            AND tmm.idTaskManagement = tm.idTaskManagement AND tmm.idSectors = s.idSectors AND tmm.idMachines = m.idMachines AND tmm.startDate BETWEEN '" + DateTimeHelper.DateTimeToString(startDate) + @"' AND '" + DateTimeHelper.DateTimeToString(endDate) + @"' " + machinePart + @"
            GROUP BY tmm.idTaskManagement, tm.code, tm.name, s.number, s.name, m.code, m.name, m.price, tmm.idEmployeesThatStarted, tmm.idEmployeesThatFinished
            ORDER BY TaskCode, SectorNumber";

            return _repository.QueryCustom<TaskHoursByTaskAndSectorRowDto>(strSql).ToList();
        }

        /// <summary>
        /// Returns the sheet rows for the listed tasks' periods started in the inclusive range,
        /// oldest first. Day is the start date formatted dd-MM-yyyy by SQL Server. A blank list
        /// returns empty.
        /// </summary>
        public List<TaskManagementSheetMovementRowDto> GetSheetMovementsForTasks(string taskIdInClause, DateTime startDate, DateTime endDate)
        {
            if (string.IsNullOrWhiteSpace(taskIdInClause))
            {
                return new List<TaskManagementSheetMovementRowDto>();
            }

            var taskPart = " AND tm.idTaskManagement in (" + taskIdInClause + ")";
            var strSql = @"SET DATEFORMAT ymd 
            SELECT t.code, t.codeAuxiliar, t.name, t.observations as TaskObservations, s.name as Sector, e.number, e.name as EmployeeName, e2.name as Employee, FORMAT(tm.startDate, 'dd-MM-yyyy') as Day, tm.startDate, tm.endDate, tm.extraHours, tm.breakHours, tm.driveHours, tm.observations, tm.normalHours, tm.approved,
            tm.idTaskManagementEmployeesOrMachinesMovements
            FROM TaskManagementEmployeesOrMachinesMovements tm, TaskManagement t, Sectors s, Employees e, Employees e2
            WHERE tm.deletedAt IS NULL AND t.deletedAt IS NULL AND s.deletedAt IS NULL AND e.deletedAt IS NULL AND e2.deletedAt IS NULL
            AND tm.idTaskManagement = t.idTaskManagement AND tm.idSectors = s.idSectors AND e.idEmployees = tm.idEmployees AND tm.idEmployeesThatStarted = e2.idEmployees 
            AND tm.startDate BETWEEN '" + DateTimeHelper.DateTimeToString(startDate) + @"' AND '" + DateTimeHelper.DateTimeToString(endDate) + @"' " + taskPart + @"
            ORDER BY tm.startDate, t.code ";
            return _repository.QueryCustom<TaskManagementSheetMovementRowDto>(strSql).ToList();
        }

        /// <summary>
        /// Writes the computed normal hours of one period and stamps updatedAt. It is called from
        /// GetTaskManagementValidationMovements during a read.
        /// </summary>
        public int UpdateTaskManagementMovementNormalHours(Guid idMovement, DateTime normalHours)
        {
            var strSql = string.Format("SET DATEFORMAT ymd UPDATE TaskManagementEmployeesOrMachinesMovements SET normalHours = '{0}', updatedAt = '{1}' WHERE idTaskManagementEmployeesOrMachinesMovements = '{2}'", DateTimeHelper.DateTimeToString(normalHours), DateTimeHelper.DateTimeToString(DateTime.Now), idMovement);
            return _repository.ExecuteCustom(strSql);
        }

        /// <summary>
        /// Overwrites every validation field of one period at once. A null end date takes the start
        /// date, and the observations text has its quotes escaped.
        /// </summary>
        public int UpdateTaskManagementMovementValidation(Guid idMovement, DateTime startDate, DateTime? endDate, DateTime normalHours, DateTime extraHours, DateTime breakHours, DateTime driveHours, string observations, bool approved)
        {
            var end = endDate.GetValueOrDefault(startDate);
            var obs = SqlEsc(observations);
            var strSql = string.Format("SET DATEFORMAT ymd UPDATE TaskManagementEmployeesOrMachinesMovements SET startDate = '{0}', endDate = '{1}', normalHours = '{2}', extraHours = '{3}', breakHours = '{4}', driveHours = '{5}', observations = '{6}', approved = '{7}', updatedAt = '{8}' WHERE idTaskManagementEmployeesOrMachinesMovements = '{9}'", DateTimeHelper.DateTimeToString(startDate), DateTimeHelper.DateTimeToString(end), DateTimeHelper.DateTimeToString(normalHours), DateTimeHelper.DateTimeToString(extraHours), DateTimeHelper.DateTimeToString(breakHours), DateTimeHelper.DateTimeToString(driveHours), obs, Conversions.BoolToInt(approved), DateTimeHelper.DateTimeToString(DateTime.Now), idMovement);
            return _repository.ExecuteCustom(strSql);
        }

        /// <summary>
        /// Inserts a new unfinished period with end equal to start, no finisher, onBreak off, empty
        /// observations, and extra, break and drive hours set to midnight of 2000-01-01. The
        /// generated id is not returned, only ExecuteCustom's result.
        /// </summary>
        public int InsertOpenTaskManagementMovement(Guid idTaskManagement, Guid idSectors, Guid? idEmployees, Guid? idMachines, Guid idEmployeesThatStarted, DateTime startDate, bool approved)
        {
            var idNew = Guid.NewGuid();
            // A missing employee or machine id becomes an unquoted NULL; a present one is quoted.
            // That is why {3} and {4} have no quotes in the template.
            var idEmp = idEmployees.HasValue ? string.Format("'{0}'", idEmployees.Value) : "NULL";
            var idMac = idMachines.HasValue ? string.Format("'{0}'", idMachines.Value) : "NULL";
            var zero = new DateTime(2000, 1, 1, 0, 0, 0);
            var strSql = string.Format(
                "SET DATEFORMAT ymd " +
                "INSERT INTO TaskManagementEmployeesOrMachinesMovements (idTaskManagementEmployeesOrMachinesMovements, idTaskManagement, idSectors, idEmployees, idMachines, startDate, endDate, createdAt, done, idEmployeesThatStarted, idEmployeesThatFinished, onBreak, approved, extraHours, breakHours, driveHours, observations) " +
                "Values ('{0}', '{1}', '{2}', {3}, {4}, '{5}','{6}', '{7}', '0', '{8}', NULL, '0', '{9}', '{10}', '{11}', '{12}', '')",
                idNew, idTaskManagement, idSectors, idEmp, idMac,
                DateTimeHelper.DateTimeToString(startDate), DateTimeHelper.DateTimeToString(startDate), DateTimeHelper.DateTimeToString(DateTime.Now), idEmployeesThatStarted,
                Conversions.BoolToInt(approved), DateTimeHelper.DateTimeToString(zero), DateTimeHelper.DateTimeToString(zero), DateTimeHelper.DateTimeToString(zero));
            return _repository.ExecuteCustom(strSql);
        }

        /// <summary>
        /// Returns the device's serial number, or an empty string when no non-deleted device
        /// matches.
        /// </summary>
        public string GetDeviceSerialNumber(Guid idDevice)
        {
            var strSql = string.Format("SELECT TOP 1 serialNumber FROM Devices WHERE deletedAt IS NULL AND idDevices = '{0}'", idDevice);
            var serial = _repository.QueryScalar<string>(strSql);
            return serial ?? string.Empty;
        }

        /// <summary>
        /// Returns the non-deleted child tasks of the given parent, ordered by code.
        /// </summary>
        public List<TaskManagementChildSyncRowDto> GetTaskManagementChildrenForSync(Guid idParent)
        {
            var strSql = string.Format(@"SET DATEFORMAT ymd SELECT idTaskManagement as IdTaskManagement, code as Code, name as Name, nameDevice as NameDevice FROM TaskManagement WHERE deletedAt IS NULL AND idParent = '{0}' ORDER BY code", idParent);
            return _repository.QueryCustom<TaskManagementChildSyncRowDto>(strSql).ToList();
        }

        /// <summary>
        /// Builds dashboard rows in three groups. Type 0 is unfinished periods. Type 1 is finished
        /// periods left on break. Type 2 is the active tasks' undone sector steps, each with its
        /// count of non-deleted periods in TotalMovs.
        /// </summary>
        public List<SectorDashboardMovementRowDto> GetSectorsTasksAndMovementsDashboardRows(
            string sectorIdInClause,
            bool showAllTasks,
            Guid idEmployees)
        {
            // An empty value or "-1" means every sector, as in the sector summaries.
            var sectorFilter = string.IsNullOrEmpty(sectorIdInClause) || sectorIdInClause == "-1" ? "" : " AND tms.idSectors in (" + sectorIdInClause + ") ";
            // Unless showAllTasks is set, only periods the employee works on, or started when no
            // worker is set, are kept. This filter is not added to the Type 2 group.
            var employeeFilter = showAllTasks ? "" : string.Format(" AND (tms.idEmployees = '{0}' OR (tms.idEmployees IS NULL AND tms.idEmployeesThatStarted = '{0}')) ", idEmployees);

            // The three SELECTs must keep the same column list in the same order for the UNION.
            // Type 2 rows leave the period columns empty and use the sector number for the final
            // sort.
            var strSql = @"SET DATEFORMAT ymd 
            SELECT convert(nvarchar(36), tms.idTaskManagementEmployeesOrMachinesMovements) as Id, 
                    tms.idTaskManagement, 
                    ts.name as TaskName, 
                    tms.idSectors, 
                    st.name as SectorName, 
                    ISNULL(convert(nvarchar(36), tms.idMachines), '') as IdMachines,
                    ISNULL(ma.name, '') as MachineName,
                    ISNULL(convert(nvarchar(36), tms.idEmployees), '') as IdEmployees,
                    ISNULL(em.name, '') as EmployeeName,
                    convert(varchar, tms.startDate, 120) as StartDate, 
                    ISNULL(convert(varchar, tms.endDate, 120), '') as EndDate,
                    ISNULL(convert(varchar, tms.endDate - tms.startDate, 8), '00:00:00') as Duration,
                    tms.done as TaskEnded,
                    0 as Type, 0 as Number, 0 as TotalMovs, ISNULL(em2.name, '') as EmployeesThatStarted, ISNULL(em3.name, '') as EmployeesThatFinished, 
                    ISNULL(ts.code, '') as TaskCode
            FROM TaskManagementEmployeesOrMachinesMovements tms
            LEFT JOIN TaskManagement ts ON ts.deletedAt IS NULL AND tms.idTaskManagement = ts.idTaskManagement
            LEFT JOIN Sectors st ON st.deletedAt IS NULL AND tms.idSectors = st.idSectors 
            LEFT JOIN Machines ma ON ma.deletedAt IS NULL AND tms.idMachines = ma.idMachines
            LEFT JOIN Employees em ON em.deletedAt IS NULL AND tms.idEmployees = em.idEmployees
            LEFT JOIN Employees em2 ON em2.deletedAt IS NULL AND tms.idEmployeesThatStarted = em2.idEmployees
            LEFT JOIN Employees em3 ON em3.deletedAt IS NULL AND tms.idEmployeesThatFinished = em3.idEmployees
            WHERE tms.deletedAt IS NULL AND tms.done = '0'
            " + sectorFilter + " " + employeeFilter + @"
            UNION 
            SELECT convert(nvarchar(36), tms.idTaskManagementEmployeesOrMachinesMovements) as Id, 
                    tms.idTaskManagement, 
                    ts.name as TaskName, 
                    tms.idSectors, 
                    st.name as SectorName, 
                    ISNULL(convert(nvarchar(36), tms.idMachines), '') as IdMachines,
                    ISNULL(ma.name, '') as MachineName,
                    ISNULL(convert(nvarchar(36), tms.idEmployees), '') as IdEmployees,
                    ISNULL(em.name, '') as EmployeeName,
                    convert(varchar, tms.startDate, 120) as StartDate, 
                    ISNULL(convert(varchar, tms.endDate, 120), '') as EndDate,
                    ISNULL(convert(varchar, tms.endDate - tms.startDate, 8), '00:00:00') as Duration,
                    tms.done as TaskEnded,
                    1 as Type, 0 as Number, 0 as TotalMovs, ISNULL(em2.name, '') as EmployeesThatStarted, ISNULL(em3.name, '') as EmployeesThatFinished, 
                    ISNULL(ts.code, '') as TaskCode
            FROM TaskManagementEmployeesOrMachinesMovements tms
            LEFT JOIN TaskManagement ts ON ts.deletedAt IS NULL AND tms.idTaskManagement = ts.idTaskManagement
            LEFT JOIN Sectors st ON st.deletedAt IS NULL AND tms.idSectors = st.idSectors 
            LEFT JOIN Machines ma ON ma.deletedAt IS NULL AND tms.idMachines = ma.idMachines
            LEFT JOIN Employees em ON em.deletedAt IS NULL AND tms.idEmployees = em.idEmployees
            LEFT JOIN Employees em2 ON em2.deletedAt IS NULL AND tms.idEmployeesThatStarted = em2.idEmployees
            LEFT JOIN Employees em3 ON em3.deletedAt IS NULL AND tms.idEmployeesThatFinished = em3.idEmployees
            WHERE tms.deletedAt IS NULL AND tms.done = '1' AND tms.onBreak = '1'
            " + sectorFilter + " " + employeeFilter + @"
            UNION 
            SELECT convert(nvarchar(36), tms.idTaskManagementSectors) as Id, 
            tm.idTaskManagement, 
            tm.name as TaskName, 
            tms.idSectors, 
            st.name as SectorName, 
            '' as IdMachines, 
            '' as MachineName, 
            '' as IdEmployees, '' as EmployeeName,  
            '' as StartDate,
            '' as EndDate, 
            '' as Duration,
            tms.done as TaskEnded,
            2 as Type,
            st.number as Number,
            (SELECT COUNT(*) FROM TaskManagementEmployeesOrMachinesMovements tmm WHERE tmm.deletedAt IS NULL AND tmm.idTaskManagement = tms.idTaskManagement AND tmm.idSectors = st.idSectors) as TotalMovs,
            '' as EmployeesThatStarted, '' as EmployeesThatFinished, 
            ISNULL(tm.code, '') as TaskCode
            FROM TaskManagementSectors tms, TaskManagement tm, Sectors st
            WHERE tms.deletedAt IS NULL AND st.deletedAt IS NULL AND tm.deletedAt IS NULL 
            AND tm.idTaskManagement = tms.idTaskManagement AND st.idSectors = tms.idSectors
            AND tm.active = 1 AND tms.done = 0
            " + sectorFilter + @"
            ORDER BY Type, TaskCode, StartDate, Number";

            return _repository.QueryCustom<SectorDashboardMovementRowDto>(strSql).ToList();
        }

        /// <summary>
        /// True when the employee has an unfinished period on this task and sector.
        /// </summary>
        public bool HasOpenEmployeeMovementForTaskSector(Guid idEmployees, Guid idTaskManagement, Guid idSectors)
        {
            var strSql = string.Format(
                "SET DATEFORMAT ymd SELECT TOP 1 idTaskManagementEmployeesOrMachinesMovements AS Id FROM TaskManagementEmployeesOrMachinesMovements WHERE deletedAt IS NULL AND done = 0 AND idEmployees = '{0}' AND idTaskManagement = '{1}' AND idSectors = '{2}'",
                idEmployees,
                idTaskManagement,
                idSectors);
            return _repository.QueryCustom<DashboardIdOnlyDto>(strSql).Any();
        }

        /// <summary>
        /// True when the machine has an unfinished period on this task and sector.
        /// </summary>
        public bool HasOpenMachineMovementForTaskSector(Guid idMachines, Guid idTaskManagement, Guid idSectors)
        {
            var strSql = string.Format(
                "SET DATEFORMAT ymd SELECT TOP 1 idTaskManagementEmployeesOrMachinesMovements AS Id FROM TaskManagementEmployeesOrMachinesMovements WHERE deletedAt IS NULL AND done = 0 AND idMachines = '{0}' AND idTaskManagement = '{1}' AND idSectors = '{2}'",
                idMachines,
                idTaskManagement,
                idSectors);
            return _repository.QueryCustom<DashboardIdOnlyDto>(strSql).Any();
        }

        /// <summary>
        /// Returns the machine periods this employee finished with onBreak set on the given task
        /// and sector, with each machine's canWorkWithoutEmployee flag.
        /// </summary>
        public List<MachineOnBreakRowDto> GetMachinesOnBreakByEmployee(Guid idEmployees, Guid idTaskManagement, Guid idSectors)
        {
            var strSql = string.Format(
                @"SELECT t.idTaskManagementEmployeesOrMachinesMovements as IdTaskManagementEmployeesOrMachinesMovements, t.idMachines as IdMachines, m.canWorkWithoutEmployee as CanWorkWithoutEmployee 
            FROM TaskManagementEmployeesOrMachinesMovements t, Machines m 
            WHERE t.deletedAt IS NULL AND m.deletedAt IS NULL AND t.idMachines = m.idMachines
            AND t.done = '1' AND t.onBreak = '1' AND t.idMachines IS NOT NULL 
            AND t.idEmployeesThatFinished = '{0}' AND t.idSectors = '{1}' AND t.idTaskManagement = '{2}'",
                idEmployees,
                idSectors,
                idTaskManagement);
            return _repository.QueryCustom<MachineOnBreakRowDto>(strSql).ToList();
        }

        /// <summary>
        /// Returns the unfinished periods of machines that cannot work without an employee and were
        /// started by this employee on the given task and sector.
        /// </summary>
        public List<TaskManagementEmployeeOrMachineMovementDto> GetMachinesStartedByEmployee(Guid idEmployees, Guid idTaskManagement, Guid idSectors)
        {
            var strSql = string.Format(
                "SET DATEFORMAT ymd SELECT * FROM TaskManagementEmployeesOrMachinesMovements WHERE deletedAt IS NULL AND done = '0' AND idMachines IS NOT NULL AND idEmployeesThatStarted = '{0}' AND idSectors = '{1}' AND idTaskManagement = '{2}' AND idMachines in (SELECT idMachines FROM Machines WHERE deletedAt IS NULL AND canWorkWithoutEmployee = '0')",
                idEmployees,
                idSectors,
                idTaskManagement);
            return _repository.QueryCustom<TaskManagementEmployeeOrMachineMovementDto>(strSql).ToList();
        }

        /// <summary>
        /// Same insert as InsertOpenTaskManagementMovement, but it stores the escaped observations
        /// instead of an empty string.
        /// </summary>
        public int InsertOpenTaskManagementMovementWithObservations(Guid idTaskManagement, Guid idSectors, Guid? idEmployees, Guid? idMachines, Guid idEmployeesThatStarted, DateTime startDate, bool approved, string observations)
        {
            var id = Guid.NewGuid();
            var idEmp = idEmployees.HasValue ? string.Format("'{0}'", idEmployees.Value) : "NULL";
            var idMac = idMachines.HasValue ? string.Format("'{0}'", idMachines.Value) : "NULL";
            var zero = new DateTime(2000, 1, 1, 0, 0, 0);
            var obs = SqlEsc(observations);
            var strSql = string.Format(
                "SET DATEFORMAT ymd " +
                "INSERT INTO TaskManagementEmployeesOrMachinesMovements (idTaskManagementEmployeesOrMachinesMovements, idTaskManagement, idSectors, idEmployees, idMachines, startDate, endDate, createdAt, done, idEmployeesThatStarted, idEmployeesThatFinished, onBreak, approved, extraHours, breakHours, driveHours, observations) " +
                "Values ('{0}', '{1}', '{2}', {3}, {4}, '{5}','{6}', '{7}', '0', '{8}', NULL, '0', '{9}', '{10}', '{11}', '{12}', '{13}')",
                id, idTaskManagement, idSectors, idEmp, idMac,
                DateTimeHelper.DateTimeToString(startDate), DateTimeHelper.DateTimeToString(startDate), DateTimeHelper.DateTimeToString(DateTime.Now), idEmployeesThatStarted,
                Conversions.BoolToInt(approved), DateTimeHelper.DateTimeToString(zero), DateTimeHelper.DateTimeToString(zero), DateTimeHelper.DateTimeToString(zero), obs);
            return _repository.ExecuteCustom(strSql);
        }

        /// <summary>
        /// Closes one period, and when an employee id is given, closes in the same statement every
        /// unfinished period of machines that need an employee and were started by that employee on
        /// this task and sector. All of them get the same end, finisher, break and approval values.
        /// </summary>
        public string CloseTaskManagementMovementForDashboard(
            Guid idTaskManagementEmployeesOrMachinesMovements,
            Guid? idEmployees,
            Guid idTaskManagement,
            Guid idSectors,
            Guid idEmployeesThatFinished,
            DateTime endDate,
            bool onBreak,
            bool approved)
        {
            try
            {
                // This OR clause widens the WHERE of the single UPDATE. Without an employee it is
                // empty and only the named period changes.
                string filterMachine = idEmployees.HasValue
                    ? string.Format("OR (idMachines in (SELECT idMachines FROM Machines WHERE deletedAt IS NULL AND canWorkWithoutEmployee = '0') AND idEmployeesThatStarted = '{0}' AND done = '0' AND idSectors = '{1}' AND idTaskManagement = '{2}')", idEmployees.Value, idSectors, idTaskManagement)
                    : "";
                string strSql = string.Format(
                    "SET DATEFORMAT ymd UPDATE TaskManagementEmployeesOrMachinesMovements SET endDate = '{0}', updatedAt = '{1}', done = '1', idEmployeesThatFinished = '{2}', onBreak = '{3}', approved = '{4}' WHERE idTaskManagementEmployeesOrMachinesMovements = '{5}' {6}",
                    DateTimeHelper.DateTimeToString(endDate),
                    DateTimeHelper.DateTimeToString(DateTime.Now),
                    idEmployeesThatFinished,
                    Conversions.BoolToInt(onBreak),
                    Conversions.BoolToInt(approved),
                    idTaskManagementEmployeesOrMachinesMovements,
                    filterMachine);
                // Return codes match UpdateTaskManagementEmployeesOrMachinesMovementsDone: "0",
                // "-1", or "-3" after logging.
                return _repository.ExecuteCustom(strSql) >= 0 ? "0" : "-1";
            }
            catch (Exception ex)
            {
                AppLog.Log.Error("CloseTaskManagementMovementForDashboard", ex);
                return "-3";
            }
        }

        /// <summary>
        /// Sets or clears the break flag of one period and stamps updatedAt. The DATEFORMAT prefix
        /// is added when the statement runs.
        /// </summary>
        public int UpdateTaskManagementMovementOnBreak(Guid idMovement, bool onBreak)
        {
            var strSql = string.Format("UPDATE TaskManagementEmployeesOrMachinesMovements SET onBreak = '{0}', updatedAt = '{1}' WHERE idTaskManagementEmployeesOrMachinesMovements = '{2}'", Conversions.BoolToInt(onBreak), DateTimeHelper.DateTimeToString(DateTime.Now), idMovement);
            return _repository.ExecuteCustom("SET DATEFORMAT ymd " + strSql);
        }

        /// <summary>
        /// Holds the single COUNT(1) AS Count result of CountPendingTaskMovementsToApprove.
        /// </summary>
        private sealed class CountOnlyDto
        {
            public int Count { get; set; }
        }

        /// <summary>
        /// Holds the single SUM(cost) AS Total result of the cost queries.
        /// </summary>
        private sealed class DecimalOnlyDto
        {
            public decimal Total { get; set; }
        }

        /// <summary>
        /// Holds the Id column of the open-period checks in CheckIfTaskHasOpenMovements and
        /// FinishTaskManagementSectors; only whether any row exists is used.
        /// </summary>
        private sealed class IdOnlyDto
        {
            public Guid Id { get; set; }
        }

        /// <summary>
        /// Holds a sector step's done flag, read while deciding whether a dependent sector may be
        /// unlocked.
        /// </summary>
        private sealed class DoneBitDto
        {
            public bool Done { get; set; }
        }

        /// <summary>
        /// Holds one idSectorsSecondary value from SectorsDependent.
        /// </summary>
        private sealed class SectorsDependentRow
        {
            public Guid IdSectorsSecondary { get; set; }
        }

        /// <summary>
        /// Holds one idSectorsMain value from SectorsDependent.
        /// </summary>
        private sealed class SectorsDependentMainRow
        {
            public Guid IdSectorsMain { get; set; }
        }

        /// <summary>
        /// Holds the Id column of the dashboard's open-period checks; only whether any row exists
        /// is used.
        /// </summary>
        private sealed class DashboardIdOnlyDto
        {
            public Guid Id { get; set; }
        }
    }
}

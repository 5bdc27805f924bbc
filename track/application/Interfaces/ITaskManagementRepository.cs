/*
 * Declares the data access for task work: reading movements of employees and machines on tasks by
 * sector, opening, closing, validating and approving them, and deriving hours, costs and sector
 * states from them. Id filters come in two styles, either as List<Guid> or as ready-built strings
 * whose parameter names end in InClause. Writes return int, while the finishing and closing calls
 * return string. LogicContext supplies the implementation, built on the same GenericRepository as
 * CrudService, so these queries and the CRUD calls reach one database.
 */
using System;
using System.Collections.Generic;
using track.application.Dtos.GenericObjects;
using track.application.Dtos.TaskManagement;
using track.application.Models;
using track.domain.Entities;

namespace track.application.Interfaces
{
    public interface ITaskManagementRepository
    {
        List<EmployeeTaskManagementDto> GetEmployeeTaskManagementListDto(List<Guid> idEmployeesList);
        /// <summary>
        /// Takes the same list and date range as GetTaskManagementMovements but returns movement
        /// DTOs rather than raw rows.
        /// </summary>
        List<TaskManagementEmployeeOrMachineMovementDto> GetTaskManagementEmployeeOrMachineMovementListDtoToClose(List<Guid> idEmployeesList, DateTime startDate, DateTime endDate);
        List<TaskManagementProductionDto> GetTaskManagementProductionByDateAndEmployee(Guid idEmployees, DateTime startDate, DateTime endDate);
        /// <summary>
        /// Takes only a date, so it acts across all employees at once.
        /// CountPendingTaskMovementsToApprove is the per-employee counterpart for the same date.
        /// </summary>
        int ApprovePendingTaskMovementsBefore(DateTime date);
        int CountPendingTaskMovementsToApprove(Guid employeeId, DateTime date);
        /// <summary>
        /// Selects tasks by creation date rather than by id, so one call can set Active on many
        /// tasks.
        /// </summary>
        int UpdateTaskManagementActiveByCreatedAt(bool active, DateTime date);
        List<EticadataTaskMovementStateModel> GetLastTaskManagementMovementStates(Guid taskId, DateTime date);
        int UpdateTaskManagementSendedEticadata(Guid taskId, bool sendedEticadata);
        List<EticadataTaskSectorModel> GetTaskManagementSectorsForEticadata(Guid taskId);
        /// <summary>
        /// Employee cost is asked per task and employee, while machine cost is asked only for the
        /// whole task.
        /// </summary>
        decimal GetTaskEmployeesCost(Guid taskId, Guid employeeId);
        decimal GetTaskMachinesCost(Guid taskId);
        List<EticadataTaskEmployeeHoursModel> GetTaskEmployeesHours(Guid taskId);
        List<EticadataTaskStateUpdateModel> GetTaskManagementUpdatedInLastSector(DateTime date);
        /// <summary>
        /// departmentIdInClause is one preformatted string, not a list, so building its text is
        /// left to the caller. The same holds for every InClause parameter below.
        /// </summary>
        List<SectorMovementGridRowDto> GetSectorMovementsGridInformation(Guid idSectors, string departmentIdInClause, Guid? filterEmployeeId, bool showMovementsDone, bool showTasksDone);
        bool CheckIfTaskHasOpenMovements(Guid idSectors, Guid idTaskManagement);
        string FinishTaskManagementSectors(Guid idTaskManagement, Guid idSectors);
        /// <summary>
        /// Closes one movement, recording who ended it, when, and whether it ended on a break.
        /// CloseTaskManagementMovementForDashboard also takes the employee, task, sector and
        /// approval.
        /// </summary>
        string UpdateTaskManagementEmployeesOrMachinesMovementsDone(Guid idTaskManagementEmployeesOrMachinesMovements, Guid idEmployeesThatFinished, DateTime endDate, bool onBreak);
        List<TaskManagementMovementRawDto> GetTaskManagementMovements(List<Guid> idEmployeesList, DateTime startDate, DateTime endDate);
        List<TaskManagementWorkCodeMovementGridRowDto> GetEmployeeWorkCodeMovementsFromInterval(Guid idEmployee, DateTime startDate, DateTime endDate);
        List<SectorTimeSummaryRowDto> GetSectorTimeSummary(string sectorIdInClause, DateTime startDate, DateTime endDate, bool justNotCompleted);
        List<SectorTimeSummaryRowDto> GetTasksInProgressBySectors(string sectorIdInClause);
        List<TaskManagementSectorStatusRowDto> GetTaskManagementSectorStatusRows(string taskIdInClause);
        List<TaskSectorMovementDetailRowDto> GetMovementsBySectorsAndTasks(string sectorIdInClause, string taskIdInClause, DateTime startDate, DateTime endDate, bool onlyOpen);
        List<SectorDto> GetSectorsForTaskMovement(Guid idTaskManagement, Guid idUsers, bool allSectorsAvailable);
        List<MachineDto> GetMachinesBySectorAvailableForMovement(Guid idSectors);
        List<TaskManagementDto> GetTasksInSectorForAddMovements(Guid idSectors);
        /// <summary>
        /// The last parameter defaults to false, so callers may omit it. onlyDataEmployeeId is a
        /// plain Guid, so a value must be passed even when onlyIsData is false.
        /// </summary>
        List<TaskMovementEmployeePickDto> GetEmployeesForSectorMovementAdd(Guid idSectors, string departmentIdInClause, bool isAdmin, bool onlyIsData, Guid onlyDataEmployeeId, bool excludeUsersNotAppearOnSectorsAddMovements = false);
        List<TaskManagementValidationSheetRowDto> GetTaskManagementValidationSheetRows(bool showApproved, bool showAll);
        List<TaskManagementValidationMovementRowDto> GetTaskManagementValidationMovements(Guid idTaskManagement, bool showApproved, bool showAll, DateTime startDate, DateTime endDate);
        List<TaskHoursByTaskAndSectorRowDto> GetTaskHoursByTaskAndSectorRows(string taskIdInClause, DateTime startDate, DateTime endDate);
        List<TaskHoursByTaskAndSectorRowDto> GetEmployeeHoursBySectorRows(string employeeIdInClause, DateTime startDate, DateTime endDate);
        List<TaskHoursByTaskAndSectorRowDto> GetMachineHoursBySectorRows(string machineIdInClause, DateTime startDate, DateTime endDate);
        List<TaskManagementSheetMovementRowDto> GetSheetMovementsForTasks(string taskIdInClause, DateTime startDate, DateTime endDate);
        int UpdateTaskManagementMovementNormalHours(Guid idMovement, DateTime normalHours);
        /// <summary>
        /// Hour amounts are typed DateTime, not TimeSpan. endDate is nullable, so the end may be
        /// passed as null.
        /// </summary>
        int UpdateTaskManagementMovementValidation(Guid idMovement, DateTime startDate, DateTime? endDate, DateTime normalHours, DateTime extraHours, DateTime breakHours, DateTime driveHours, string observations, bool approved);
        /// <summary>
        /// idEmployees and idMachines are both nullable, while idEmployeesThatStarted is required.
        /// InsertOpenTaskManagementMovementWithObservations takes the same values plus
        /// observations.
        /// </summary>
        int InsertOpenTaskManagementMovement(Guid idTaskManagement, Guid idSectors, Guid? idEmployees, Guid? idMachines, Guid idEmployeesThatStarted, DateTime startDate, bool approved);
        string GetDeviceSerialNumber(Guid idDevice);
        List<TaskManagementChildSyncRowDto> GetTaskManagementChildrenForSync(Guid idParent);
        List<SectorDashboardMovementRowDto> GetSectorsTasksAndMovementsDashboardRows(string sectorIdInClause, bool showAllTasks, Guid idEmployees);
        /// <summary>
        /// This check and the next share a shape, one for an employee and one for a machine, each
        /// scoped to a single task and sector.
        /// </summary>
        bool HasOpenEmployeeMovementForTaskSector(Guid idEmployees, Guid idTaskManagement, Guid idSectors);
        bool HasOpenMachineMovementForTaskSector(Guid idMachines, Guid idTaskManagement, Guid idSectors);
        List<MachineOnBreakRowDto> GetMachinesOnBreakByEmployee(Guid idEmployees, Guid idTaskManagement, Guid idSectors);
        List<TaskManagementEmployeeOrMachineMovementDto> GetMachinesStartedByEmployee(Guid idEmployees, Guid idTaskManagement, Guid idSectors);
        int InsertOpenTaskManagementMovementWithObservations(Guid idTaskManagement, Guid idSectors, Guid? idEmployees, Guid? idMachines, Guid idEmployeesThatStarted, DateTime startDate, bool approved, string observations);
        string CloseTaskManagementMovementForDashboard(Guid idTaskManagementEmployeesOrMachinesMovements, Guid? idEmployees, Guid idTaskManagement, Guid idSectors, Guid idEmployeesThatFinished, DateTime endDate, bool onBreak, bool approved);
        int UpdateTaskManagementMovementOnBreak(Guid idMovement, bool onBreak);
    }
}

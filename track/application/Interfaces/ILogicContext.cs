/*
 * Exposes the CRUD service, employee details and task management repository through one interface.
 */
using track.application.Logic;

namespace track.application.Interfaces
{
    public interface ILogicContext
    {
        CrudService CrudService { get; }

        EmployeeDetails EmployeeDetails { get; }

        ITaskManagementRepository TaskManagementRepository { get; }
    }
}

/*
 * Builds each service once per context and exposes them through read-only properties.
 */
using track.application.Interfaces;
using track.infrastructure.data.Repositories;

namespace track.application.Logic
{
    /// <summary>The application's services, all on one repository of the caller's database.</summary>
    public class LogicContext : ILogicContext
    {
        public LogicContext(GenericRepository repository)
        {
            CrudService = new CrudService(repository);
            // Built after CrudService because EmployeeDetails reads through that instance.
            EmployeeDetails = new EmployeeDetails(CrudService);
            TaskManagementRepository = new TaskManagementRepository(repository);
        }

        public CrudService CrudService { get; }

        public EmployeeDetails EmployeeDetails { get; }

        public ITaskManagementRepository TaskManagementRepository { get; }
    }
}

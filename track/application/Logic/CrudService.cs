/*
 * Lists an entity type's rows by taking its table name from the type's [Table] attribute,
 * bracketing it into a SELECT that the injected repository runs, and copying the result into a
 * list.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using track.infrastructure.data.Repositories;

namespace track.application.Logic
{
    public class CrudService
    {
        private readonly GenericRepository _repository;

        public CrudService(GenericRepository repository)
        {
            _repository = repository;
        }

        /// <summary>The rows of T's table, named by its [Table] attribute, that are not deleted.</summary>
        public List<T> GetAll<T>()
        {
            // A type with no [Table] attribute gets null here, so reading Name throws
            // NullReferenceException; callers must use annotated types.
            var table = typeof(T).GetCustomAttribute<TableAttribute>().Name;
            return _repository.QueryCustom<T>("SELECT * FROM [" + table + "] WHERE deletedAt IS NULL").ToList();
        }
    }
}

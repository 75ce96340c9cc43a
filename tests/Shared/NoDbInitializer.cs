using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure.DependencyResolution;

namespace DbUpdates.Tests
{
    /// <summary>
    /// Null initializers for every EF context: the schema comes from Core/sql. EF's check of an existing
    /// database (the default initializer) looks for a migrations configuration among all types of Core.dll,
    /// and under Mono its WPF-typed ones do not load. Linked by the test projects that reach Core's models.
    /// </summary>
    class NoDbInitializer : IDbDependencyResolver
    {
        public static void Use()
        {
            DbConfiguration.Loaded += (sender, e) => e.AddDependencyResolver(new NoDbInitializer(), true);
        }

        public object GetService(Type type, object key)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDatabaseInitializer<>)
                ? Activator.CreateInstance(typeof(NullDatabaseInitializer<>).MakeGenericType(type.GetGenericArguments()))
                : null;
        }

        public IEnumerable<object> GetServices(Type type, object key)
        {
            object service = GetService(type, key);
            return service == null ? new object[0] : new[] { service };
        }
    }
}

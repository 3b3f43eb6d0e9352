/*
 * Scoped try-add that skips registration when a descriptor with the same service type and the same
 * lifetime is already present. It uses an equality comparer that ignores the implementation type.
 * TreeExtensions declares only an empty constructor.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANDANIX.Module.Dashboard.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection TryAddScoped<TService, TImplementation>(this IServiceCollection services)
            where TService : class
            where TImplementation : class, TService
        {
            // Builds a probe descriptor and searches the collection with the comparer. For
            // example, an existing scoped IDashboardRepository mapped to any class matches a probe
            // for DefaultDashboardRepository, so nothing is added. A singleton registration of the
            // same service type has a different lifetime, so it does not match.
            var result = services.Contains(ServiceDescriptor.Scoped(typeof(TService)
                                                                   , typeof(TImplementation)),new ServiceDescriptorContainCompare());
            if (!result)
            {
                return services.AddScoped<TService, TImplementation>();
            }
            else
            {
                return services;
            }
        }
    }

    public class ServiceDescriptorContainCompare : IEqualityComparer<ServiceDescriptor>
    {
        public bool Equals(ServiceDescriptor? x, ServiceDescriptor? y)
        {
            if (x.ServiceType.Equals(y.ServiceType))
            {
                //比较的时候，只看服务的类型和生命周期是否相同，相同则相等
                return x.Lifetime.Equals(y.Lifetime);
            }
            return false;
        }
        public int GetHashCode(ServiceDescriptor obj)
        {
            // Hashes the same two fields that Equals compares, which keeps hashing and equality
            // consistent.
            return HashCode.Combine(obj.ServiceType, obj.Lifetime);
        }
    }

    public class TreeExtensions
    {
        public TreeExtensions()
        {

        }


    }
}

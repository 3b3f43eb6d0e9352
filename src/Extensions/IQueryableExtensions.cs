/*
 * Async IQueryable helpers that work only when the queryable itself also implements
 * IAsyncEnumerable.
 */
using System.Diagnostics.CodeAnalysis;

namespace LANDANIX.Module.Dashboard.Extensions
{
    public static class IQueryableExtensions
    {
        /// <inheritdoc cref="Enumerable.ToList{TSource}(IEnumerable{TSource})"/>
        public static async Task<List<TSource>> ToListAsync<TSource>(
            [NotNull] this IQueryable<TSource> source,
            CancellationToken cancellationToken = default)
        {
            var list = new List<TSource>();
            // Enumerates asynchronously, passes the token to each step and buffers every element;
            // a source that is not async throws from AsAsyncEnumerable before anything is read.
            await foreach (var element in source.AsAsyncEnumerable().WithCancellation(cancellationToken))
                list.Add(element);

            return list;
        }



        public static IAsyncEnumerable<TSource> AsAsyncEnumerable<TSource>(
            [NotNull] this IQueryable<TSource> source)
        {
            if (source is IAsyncEnumerable<TSource> enumerable)
                return enumerable;

            // A plain in-memory queryable, such as one made by AsQueryable on a List, does not
            // implement IAsyncEnumerable and ends up here.
            throw new InvalidOperationException($"IQueryableNotAsync {typeof(TSource)}");
        }
    }

}

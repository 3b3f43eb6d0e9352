/*
 * Checks dashboard helpers directly, without a web host. The helpers are the keyed lock provider,
 * the SQL write check, text rewriting in MySqlDataQuery, the ToTree extension,
 * DefaultQueryDataConvert and the AddReportDashboard registrations. Each test builds its object by
 * hand and asserts on worked inputs.
 */
using LANDANIX.Module.Dashboard.Example;
using LANDANIX.Module.Dashboard.Exceptions;
using LANDANIX.Module.Dashboard.Extensions;
using LANDANIX.Module.Dashboard.Helper;
using LANDANIX.Module.Dashboard.Model;
using LANDANIX.Module.Dashboard.Model.Common;
using LANDANIX.Module.Dashboard.Model.Enums;
using LANDANIX.Module.Dashboard.Provider;
using LANDANIX.Module.Dashboard.Provider.MySql;
using LANDANIX.Module.Dashboard.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace LANDANIX.Module.Dashboard.Tests
{
    public class RulesTests
    {
        [Fact]
        public async Task LockProviderHoldsAKeyUntilItIsReleased()
        {
            // Keys compare by value: a fresh key with the same type and "A" is blocked while the
            // first is held, and "B" is independent.
            var provider = new DashboardLockProvider<DashboardLockKey>();
            var key = new DashboardLockKey(DashboardLockType.DASHBOARD_ITEM, "A");
            Assert.True(await provider.WaitAsync(key, 1000));
            Assert.False(await provider.WaitAsync(new DashboardLockKey(DashboardLockType.DASHBOARD_ITEM, "A"), 100));
            Assert.True(provider.Wait(new DashboardLockKey(DashboardLockType.DASHBOARD_ITEM, "B"), 100));

            // A wait on a held key stays pending until Release. Release hands the key to that
            // waiter, so the key is held again and needs a second Release before Wait succeeds.
            var waiter = provider.WaitAsync(key, 5000);
            Assert.False(waiter.IsCompleted);
            provider.Release(key);
            Assert.True(await waiter);
            provider.Release(key);
            Assert.True(provider.Wait(key, 100));
        }

        [Fact]
        public void CheckSafeSqlRefusesWritesAndAllowsQueries()
        {
            // Writes are caught at the start, after a semicolon in any letter case, and inside
            // parentheses. DDL and exec are caught as well. Each throws DashboardHandleException
            // with code 50040.
            foreach (var sql in new[] { "delete from t", "select 1; UPDATE t set a = 1", "insert into t values (1)", "drop table t",
                "select 1;delete from t", "select * from t where id in (delete from t)", "alter table t add x int", "exec sp_clear" })
            {
                Assert.Equal(50040, Assert.Throws<DashboardHandleException>(() => Check.CheckSafeSql(sql)).Code);
            }
            // "updated_at" contains "update" inside a word and still passes, so only whole
            // keywords count.
            Check.CheckSafeSql("select updated_at from t where name = @name");
            // Inserts, updates, deletes and drops aimed only at #tmp temporary tables are
            // accepted.
            Assert.True("insert into #tmp select 1; update #tmp set a = 2; delete from #tmp; drop table #tmp".IsSafeSql());
        }

        [Fact]
        public void DataQueryBaseReplacesMarksAndFiltersParameters()
        {
            // Only text and dictionaries are rewritten here; no query is run.
            var query = new MySqlDataQuery("Server=localhost");
            var parameters = new Dictionary<string, object> { ["grp"] = "t.region as r", ["ids"] = "1,2'3", ["name"] = "x" };

            // Within the select list, $grp keeps "t.region as r". After group by, the alias is
            // dropped to "t.region". The unknown mark $other is left untouched.
            Assert.Equal("select t.region as r, count(*) from t group by t.region",
                query.ReplaceGroupMark("select $grp, count(*) from t group by $grp", parameters));
            Assert.Equal("select a from t group by a, $other", query.ReplaceGroupMark("select a from t group by a, $other", parameters));
            // "1,2'3" becomes ('1','2''3'): each item is quoted and an embedded quote is doubled.
            // @none has no value, so it stays as written unless the third argument is true, which
            // turns it into ('').
            Assert.Equal("select * from t where id in ('1','2''3') and k in @none",
                query.ReplaceArrayMark("select * from t where id in @ids and k in @none", parameters));
            Assert.Equal("select * from t where k in ('')", query.ReplaceArrayMark("select * from t where k in @none", parameters, true));
            // Only parameters both named in the SQL and present in the dictionary survive, so
            // "name" stays while "grp", "ids" and the absent @other drop out. A null dictionary
            // gives null.
            Assert.Equal(new[] { "name" }, query.FilterParameters("select @name, @other", parameters).Keys);
            Assert.Null(query.FilterParameters("select 1", null!));
            // Aliases are stripped with or without "as": "a as x" gives "a", "b.c y" gives "b.c",
            // and "sum(x) as total" gives "sum(x)". The space after a comma is kept.
            Assert.Equal("a,b.c, d,sum(x)", query.GetGroupbyString("a as x,b.c y, d,sum(x) as total"));
        }

        [Fact]
        public void ToTreeNestsRowsUnderTheirParents()
        {
            var rows = new[] { new Row("1", null, "root"), new Row("2", "1", "child"), new Row("3", "2", "leaf"), new Row("4", null, "other") };
            // Rows with a null parent become roots in input order. The callback runs per row and
            // node, and it marks only row 3 as a leaf.
            var tree = rows.ToTree<Row, TreeNode>(m => m.Id, m => m.Parent!, m => m.Name, (row, node) => node.IsLeaf = row.Id == "3");

            Assert.Equal(new[] { "root", "other" }, tree.Select(m => m.Name));
            var child = Assert.Single(tree[0].Children);
            Assert.Equal("2", child.ID);
            Assert.True(Assert.Single(child.Children).IsLeaf);
            // A node without children keeps Children as null, not as an empty list.
            Assert.Null(tree[1].Children);
        }

        private record Row(string Id, string? Parent, string Name);

        [Fact]
        public void QueryDataConvertFormatsSqlServerDates()
        {
            var convert = new DefaultQueryDataConvert();
            var time = new DateTime(2024, 3, 1, 13, 4, 5);
            // For SqlServer, date becomes "yyyy-MM-dd" text and datetime becomes "yyyy-MM-dd
            // HH:mm:ss" text. MySql values and non-date types pass through unchanged, and DBNull
            // becomes null.
            Assert.Equal("2024-03-01", convert.Convert(DBServerType.SqlServer, "date", time));
            Assert.Equal("2024-03-01 13:04:05", convert.Convert(DBServerType.SqlServer, "datetime", time));
            Assert.Equal(time, convert.Convert(DBServerType.MySql, "datetime", time));
            Assert.Equal(7L, convert.Convert(DBServerType.SqlServer, "bigint", 7L));
            Assert.Null(convert.Convert(DBServerType.SqlServer, "date", DBNull.Value));
        }

        [Fact]
        public void AddReportDashboardKeepsTheCallersRegistrations()
        {
            var services = new ServiceCollection();
            // The callback's repository registration survives, leaving exactly one
            // IDashboardRepository. The default parameter repository is still added once.
            services.AddReportDashboard(b => b.RegisterDashboardRepository<MemoryDashboardRepository>());

            Assert.Equal(typeof(MemoryDashboardRepository), services.Single(m => m.ServiceType == typeof(IDashboardRepository)).ImplementationType);
            Assert.Equal(typeof(DefaultDashboardParameterRepository), services.Single(m => m.ServiceType == typeof(IDashboardParameterRepository)).ImplementationType);
        }
    }
}

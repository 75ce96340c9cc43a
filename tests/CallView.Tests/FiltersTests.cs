/*
 * Runs Filters.ApplyFilter over small report tables built in memory and compares the ids of the
 * rows that survive, in table order. The tests cover the domain filter, the call-result filter,
 * both applied together, the agent-and-group filter and the lost-in-group filter on a groupCalls
 * table.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace CallView.Tests
{
    public class FiltersTests
    {
        /// <summary>
        /// A lost-calls report table with the columns the filters read; id names each row.
        /// </summary>
        static DataTable Report()
        {
            DataTable dt = new DataTable("lostCalls");
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("direction", typeof(string));
            dt.Columns.Add("answeredstate", typeof(bool));
            dt.Columns.Add("forwardstate", typeof(int));
            dt.Columns.Add("localstate", typeof(string));
            // In localstate, each group is written as "group:members", with members separated by
            // ',' and groups separated by ';'. Row 3 lists 2010 in 601 and 201 only in 602.
            dt.Rows.Add(1, "INC_LOCAL", true, 0, "601:201,202");
            dt.Rows.Add(2, "INC_PUBLIC", true, 120, "601:203");
            dt.Rows.Add(3, "INC_PUBLIC", false, 0, "601:2010;602:201");
            dt.Rows.Add(4, "INC_LOCAL", false, 0, "602:301;601:201");
            // Rows 5 and 6 are answered but carry forwardstate 550 and 650 and no member list
            // (null and empty). The result filter puts them under notServed, while answered rows 1
            // and 2, with 0 and 120, fall under answered.
            dt.Rows.Add(5, "INC_PUBLIC", true, 550, null);
            dt.Rows.Add(6, "INC_LOCAL", true, 650, "");
            return dt;
        }

        static int[] Filter(CallDomainFilterTypes domain, CallResultFilterTypes result, string group = "", string agent = "")
        {
            DataTable dt = Report();
            FilterArguments fa = new FilterArguments { CallDomainFilterType = domain, CallStateFilterType = result, group = group, agent = agent };
            // The filter runs with FilterSection.CallState, and the ids come back in the order of
            // the rows that remain.
            return new Filters(dt, fa).ApplyFilter(dt, FilterSection.CallState).AsEnumerable().Select(r => r.Field<int>("id")).ToArray();
        }

        [Theory]
        [InlineData(CallDomainFilterTypes.onlyLocal, new[] { 1, 4, 6 })]
        [InlineData(CallDomainFilterTypes.onlyPublic, new[] { 2, 3, 5 })]
        public void DomainFilterReadsDirection(CallDomainFilterTypes domain, int[] ids)
        {
            Assert.Equal(ids, Filter(domain, CallResultFilterTypes.allCalls));
        }

        [Theory]
        [InlineData(CallResultFilterTypes.lost, new[] { 3, 4 })]
        [InlineData(CallResultFilterTypes.answered, new[] { 1, 2 })]
        [InlineData(CallResultFilterTypes.notServed, new[] { 5, 6 })]
        [InlineData(CallResultFilterTypes.outAnswered, new[] { 1, 2, 5, 6 })]
        [InlineData(CallResultFilterTypes.outNotAnswered, new[] { 3, 4 })]
        public void ResultFilterReadsAnsweredAndForwardState(CallResultFilterTypes result, int[] ids)
        {
            Assert.Equal(ids, Filter(CallDomainFilterTypes.allCalls, result));
        }

        [Fact]
        public void ResultFilterSeesOnlyRowsOfTheChosenDomain()
        {
            // Lost rows are 3 and 4, and public rows are 2, 3 and 5. Only row 3 is in both, which
            // shows the result filter works on the rows the domain filter has left.
            Assert.Equal(new[] { 3 }, Filter(CallDomainFilterTypes.onlyPublic, CallResultFilterTypes.lost));
        }

        [Fact]
        public void OnlyMyCallsKeepsUnansweredCallsThatRangTheAgentInThisGroup()
        {
            // Row 3 rang 2010 in 601 and 201 only in 602; row 1 rang 201 but was answered.
            Assert.Equal(new[] { 4 }, Filter(CallDomainFilterTypes.allCalls, CallResultFilterTypes.onlyMyCalls, "601", "201"));
        }

        [Fact]
        public void LeftBeforeAnswerKeepsOnlyLocalCallsInBothRanges()
        {
            // This table has other columns than the lost-calls report. Rows 1 and 2 differ only in
            // forwardState (1050000 and 5500000) and both stay. Row 3 differs from row 2 only by a
            // set cdl, and row 4 only by its MonCrossID, and each of them is dropped.
            DataTable dt = new DataTable("groupCalls");
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("cdl", typeof(string));
            dt.Columns.Add("MonCrossID", typeof(string));
            dt.Columns.Add("forwardState", typeof(int));
            dt.Rows.Add(1, null, "1 49 7", 1050000);
            dt.Rows.Add(2, null, "1 49 8", 5500000);
            dt.Rows.Add(3, "201", "1 49 9", 5500000);
            dt.Rows.Add(4, null, "2 11 3", 5500000);
            FilterArguments fa = new FilterArguments { LostCallFilterType = LostInGroupFilterTypes.callsLeftBeforeAnswer };
            // Here ApplyFilter is called without a section argument, unlike in the helper above.
            Assert.Equal(new[] { 1, 2 }, new Filters(dt, fa).ApplyFilter(dt).AsEnumerable().Select(r => r.Field<int>("id")).ToArray());
        }
    }
}

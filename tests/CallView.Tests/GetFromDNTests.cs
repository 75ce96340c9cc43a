/*
 * Fills the shared DSS parameter list with two group rows and checks the members GetGroupMembers
 * reads from them.
 */
using System.Collections.Generic;
using Xunit;

namespace CallView.Tests
{
    public class GetFromDNTests
    {
        [Fact]
        public void GroupWithEmptyMemberFieldHasNoMembers()
        {
            // This list is static and shared, so it is cleared before the rows are added and again
            // in finally, so no other test sees these rows.
            List<string[]> list = global::Core.Core.pbx_dss_parms_list;
            list.Clear();
            list.Add(new[] { null, "600", "group", null, "Sales", null, "7", null, null, "" });
            // Index 1 holds the DN, index 2 the type and index 9 the members. As the assertion
            // shows, "i201:i202" yields 201 and 202, while an empty field yields none.
            list.Add(new[] { null, "601", "group", null, "Support", null, "8", null, null, "i201:i202" });
            try
            {
                Assert.Empty(GetFromDN.GetGroupMembers("600", "group"));
                Assert.Equal(new[] { "201", "202" }, GetFromDN.GetGroupMembers("601", "group"));
            }
            finally
            {
                list.Clear();
            }
        }
    }
}

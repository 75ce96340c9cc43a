/*
 * Checks how XmlToDynamic.Parse turns an XElement tree into ExpandoObject members. Leaf elements
 * and attributes become trimmed strings, and nested elements become nested objects. Repeated
 * children become a List<dynamic>. The top element itself shows up as a member of the root passed
 * in.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Xml.Linq;
using CallView.FORMS.CustomerCard;
using Xunit;

namespace CallView.Tests
{
    public class XmlToDynamicTests
    {
        static dynamic Parse(string xml)
        {
            // Parse fills the root it is given rather than returning one, so the helper creates
            // the ExpandoObject and hands it back as dynamic.
            dynamic root = new ExpandoObject();
            XmlToDynamic.Parse(root, XElement.Parse(xml));
            return root;
        }

        [Fact]
        public void WebServiceReplyBecomesNestedObjects()
        {
            // The shape FieldsMapper reads: ResultStatus, one object per table, one string per column.
            dynamic root = Parse("<ResultStatus><Client id=' 7 '><FirstName> Ann </FirstName><LastName>Lee</LastName></Client></ResultStatus>");

            Assert.Equal("Ann", root.ResultStatus.Client.FirstName);
            Assert.Equal("Lee", root.ResultStatus.Client.LastName);
            Assert.Equal("7", root.ResultStatus.Client.id);
        }

        [Fact]
        public void RepeatedFirstChildGathersAllChildrenInOneUnwrappedList()
        {
            // The first child, Item, repeats, so the test expects every child of R to land in one
            // list under Item, including Other. The attribute n is expected to be dropped, which
            // leaves Item as the only key.
            dynamic root = Parse("<R n='1'><Item>a</Item><Item><V>b</V></Item><Other>c</Other></R>");

            IDictionary<string, object> r = root.R;
            Assert.Equal(new[] { "Item" }, r.Keys);
            List<dynamic> items = root.R.Item;
            Assert.Equal(3, items.Count);
            Assert.Equal("a", items[0]);
            Assert.Equal("b", items[1].V);
            Assert.Equal("c", items[2]);
        }

        [Fact]
        public void RepeatedLaterChildrenGatherIntoOneListUnderTheirName()
        {
            // Here the first child is unique, so Id stays a plain string and only the two Phone
            // elements share a list. A leaf Phone is a string and a nested one is an object.
            dynamic root = Parse("<R><Id>1</Id><Phone>a</Phone><Phone><V>b</V></Phone></R>");

            Assert.Equal("1", root.R.Id);
            List<dynamic> phones = root.R.Phone;
            Assert.Equal(2, phones.Count);
            Assert.Equal("a", phones[0]);
            Assert.Equal("b", phones[1].V);
        }
    }
}

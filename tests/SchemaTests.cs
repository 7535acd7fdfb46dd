/*
 * Loads sample dumps of two formats through TestData.Load and checks the model they produce. Other
 * tests cover refusal of files that are not supported dumps, merging of a tag's full usage, XPath
 * rendering, and the lazily filled tree of MainWindow.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using SchemaExplorer;
using SchemaExplorer.Model;
using Xunit;

namespace SolvoTro.Tests
{
    public class SchemaTests
    {
        private static string[] ContentIds(TagUsage usage)
        {
            ArrayList ids = new ArrayList();
            foreach (TagContent content in usage.Contents)
                ids.Add(content.ID);
            // Returns a typed array so Assert.Equal compares it element by element against a
            // string[] in the order of Contents.
            return (string[])ids.ToArray(typeof(string));
        }

        private static string[] Texts(TreeNodeCollection nodes)
        {
            string[] texts = new string[nodes.Count];
            for (int i = 0; i < nodes.Count; i++)
                texts[i] = nodes[i].Text;
            return texts;
        }

        [Fact]
        public void Dump12LoadsWithTheParserItsSystemIdNames()
        {
            StatusRecorder listener = new StatusRecorder();
            AcordSchema schema = TestData.Load(TestData.DataFile("dump-1.2.xml"), listener);

            // StatusRecorder keeps each call as "kind: message" in call order.
            Assert.Contains("update: Reading specification file", listener.Calls);
            // The load must end with a stopped call.
            Assert.Equal("stopped: Completed XML load", listener.Calls[listener.Calls.Count - 1]);
            Assert.Equal("TXLife", schema.RootTag.Name);
            Assert.Equal(4, schema.DataTypes.Count);

            DataType state = schema.GetDataType("OLI_LU_STATE");
            Assert.Equal("C20", state.BaseType);
            // The enumeration is the same object as the code list of the same name, not a copy.
            Assert.Same(state.Enumeration, schema.GetCodeList("OLI_LU_STATE"));
            // Codes keep the order they were first added.
            Assert.Equal(new string[] { "1", "2", "3" }, new ArrayList(state.Enumeration.Codes).ToArray());
            // Markup inside a description is kept as text.
            Assert.Equal("Arizona, the <b>Grand Canyon</b> state", state.Enumeration["3"]);
            Assert.Equal(new string[] { "Line1", "State" }, ContentIds(schema.GetDataType("Address_Type").Usage));

            // A tag's DataType is kept in its bracketed form, C[20], unlike the data type's
            // BaseType C20.
            Assert.Equal("C[20]", schema.GetTag("PolNumber").DataType);
            Assert.Equal("MailAddress_Type", schema.GetTag("Address").DataTypeName);
            Assert.True(schema.GetTag("OldPolNumber").Deprecated);
            // A tag without a description gives null rather than an empty string.
            Assert.Null(schema.GetTag("Zip").Description);
            TagUsage policy = schema.GetUsage("Policy");
            Assert.True(policy.GetContent("PolNumber").Required);
            Assert.Equal("Unique for the carrier.", policy.GetContent("PolNumber").Description);
            Assert.True(policy.GetContent("OldPolNumber").Deprecated);
            Assert.True(schema.GetUsage("Holding").IsAttributeRequired("id"));
            Assert.True(schema.GetAttributeInfo("DataRep").Deprecated);
            Assert.Equal("Identifies the object.", schema.GetAttributeInfo("id").Description);
        }

        [Fact]
        public void Dump113LoadsWithTheParserItsVersionNames()
        {
            AcordSchema schema = TestData.Load(TestData.DataFile("dump-1.13.xml"), null);

            Assert.Equal("ACORD", schema.RootTag.Name);
            // The 1.13 dump produces no data types. Its tags point to code lists through
            // CodeListName instead.
            Assert.Empty(schema.DataTypes);
            AcordTag lob = schema.GetTag("LOBCd");
            Assert.Equal("C[5]", lob.DataType);
            Assert.Equal("LineOfBusiness", lob.CodeListName);
            Assert.Equal("Insurance", schema.GetTag("InsuranceSvcRq").Service);
            Assert.Null(schema.GetTag("RqUID").Description);
            TagUsage request = schema.GetUsage("InsuranceSvcRq");
            // Contents keep dump order, and the deprecated OldCd is still included.
            Assert.Equal(new string[] { "RqUID", "LOBCd", "OldCd" }, ContentIds(request));
            Assert.True(request.IsAttributeRequired("id"));
            Assert.True(request.GetContent("OldCd").Deprecated);
            Assert.Equal("Identifies the aggregate.", schema.GetAttributeInfo("id").Description);
            CodeList list = schema.GetCodeList("LineOfBusiness");
            Assert.Equal("Line of business", list.Name);
            Assert.Equal(new string[] { "AUTOP", "HOME", "FLOOD" }, new ArrayList(list.Codes).ToArray());
            Assert.Equal("Homeowners", list["HOME"]);
        }

        [Theory]
        [InlineData("<notes/>", "None ACORD-XML dump file.")]
        [InlineData("<!DOCTYPE ACORD-XML-DOC [ <!ELEMENT ACORD-XML-DOC ANY> ]><ACORD-XML-DOC version='9.9'/>", "DumpFile parser does not support system: 9.9")]
        public void FileThatIsNotASupportedDumpIsRefused(string text, string message)
        {
            string path = Path.Combine(TestData.NewFolder(), "file.xml");
            File.WriteAllText(path, text);
            // The first case has the wrong root element. The second has the right root with an
            // unknown version, and its message names that version.
            XmlException e = Assert.Throws<XmlException>(() => TestData.Load(path, null));
            Assert.Equal(message, e.Message);
        }

        [Fact]
        public void FullUsageMergesTheTagsUsageWithItsDataTypeChain()
        {
            AcordSchema schema = TestData.Load(TestData.DataFile("dump-1.2.xml"), null);

            // The result merges the Address tag's own usage with the usages along its data type
            // chain.
            TagUsage usage = schema.GetFullUsage("Address");

            string[] ids = ContentIds(usage);
            // Only membership is checked, so the ids are sorted first.
            Array.Sort(ids);
            Assert.Equal(new string[] { "AddressTypeCode", "Line1", "State", "Zip" }, ids);
            Assert.True(usage.IsAttributeRequired("id"));
            Assert.True(usage.IsAttributeDeprecated("DataRep"));
            // Zip has no usage at all, so the result is null. FullName still gets the required id
            // attribute through merging.
            Assert.Null(schema.GetFullUsage("Zip"));
            Assert.True(schema.GetFullUsage("FullName").IsAttributeRequired("id"));
        }

        [Fact]
        public void XPathDefinitionRendersAttributeThenElementFilters()
        {
            AcordSchema schema = TestData.Load(TestData.DataFile("dump-1.2.xml"), null);
            XPathAxis axis = new XPathAxis();
            axis.SetAttributeValue("id", "H1");
            axis.SetElementValue("Policy/PolNumber", schema.GetTag("PolNumber"), "123");
            // An attribute with a null value adds no filter to the rendered path.
            axis.SetAttributeValue("skipped", null);
            XPathDefinition path = new XPathDefinition();
            path.Add(new XPathElement(schema.GetTag("TXLife")));
            path.Add(new XPathElement(schema.GetTag("Holding"), axis));
            path.Add(new XPathElement(schema.GetTag("Policy"), new XPathAxis()));

            // Attribute filters come before element filters, joined by " and ". An empty axis, as
            // on Policy, adds no brackets.
            Assert.Equal("/TXLife/Holding[id='H1' and Policy/PolNumber='123']/Policy", path.ToString());
            Assert.Equal("123", axis.GetPathValue("Policy/PolNumber"));
            // A path that was never set gives null.
            Assert.Null(axis.GetPathValue("Policy/Other"));
        }

        [Fact]
        public void MainWindowShowsTheTreeFromTheRootTag()
        {
            AcordSchema schema = TestData.Load(TestData.DataFile("dump-1.2.xml"), null);
            using (MainWindow window = new MainWindow(schema, "dump-1.2.xml"))
            {
                // The tree is a private field, so the test reaches it through TestData.Field.
                TreeView tree = TestData.Field<TreeView>(window, "_treeSchema");
                TreeNode root = tree.Nodes[0];
                Assert.Equal("TXLife", root.Text);
                Assert.Equal(new string[] { "Holding", "Party" }, Texts(root.Nodes));

                root.Nodes[1].Expand();
                TreeNode entity = root.Nodes[1].Nodes[0];
                // PartyEntity is an Entity tag: it appears in the tree but adds no segment to a
                // path.
                Assert.Equal("PartyEntity", entity.Text);
                entity.Expand();
                TreeNode address = entity.Nodes[1];
                Assert.Equal(new string[] { "FullName", "Address" }, Texts(entity.Nodes));
                address.Expand();
                // Address's children come from its full usage, in the order that usage lists its
                // contents.
                Assert.Equal(new string[] { "AddressTypeCode", "Line1", "State", "Zip" }, Texts(address.Nodes));
                Assert.Empty(address.Nodes[0].Nodes);
            }
        }
    }
}

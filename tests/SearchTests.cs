/*
 * Tests the search window by loading two dump files once and driving the window's private methods
 * through the reflection helpers in TestData. Each check then reads the result paths back from the
 * window's results list. Most tests build a SearchContext with a search text and option flags,
 * search either the specification tag tree or the code lists, and compare the rows with the
 * expected paths in order. The remaining tests show the windows and pump messages to exercise the
 * search button and its worker threads, opening a result in the main window, and the search
 * history kept in MainWindow.RegConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SchemaExplorer;
using SchemaExplorer.Model;
using Xunit;

namespace SolvoTro.Tests
{
    public class SearchTests
    {
        /// <summary>
        /// Each schema is parsed once, with no status listener, and every test in the class uses
        /// the same instance; code-list tests use Dump113 and most specification tests use Dump12.
        /// </summary>
        private static AcordSchema Dump12 = TestData.Load(TestData.DataFile("dump-1.2.xml"), null);
        private static AcordSchema Dump113 = TestData.Load(TestData.DataFile("dump-1.13.xml"), null);

        /// <summary>
        /// Sets only the search text; tests set the option flags on the returned context before
        /// searching.
        /// </summary>
        private static SearchWindow.SearchContext Context(string text)
        {
            SearchWindow.SearchContext ctx = new SearchWindow.SearchContext();
            ctx.searchText = text;
            return ctx;
        }

        /// <summary>
        /// Takes the first column of each row in list order, so assertions check the order of
        /// results as well as their content.
        /// </summary>
        private static List<string> Results(SearchWindow window)
        {
            List<string> paths = new List<string>();
            foreach (ListViewItem item in TestData.Field<ListView>(window, "_lvResults").Items)
                paths.Add(item.SubItems[0].Text);
            return paths;
        }

        /// <summary>Searches the specification from the root tag, as DoSearchProc does.</summary>
        private static List<string> SearchSpec(SearchWindow.SearchContext ctx)
        {
            using (SearchWindow window = new SearchWindow(Dump12, MainWindow.RegConfig))
            {
                // A null second argument, an empty path prefix, the source label "Specification"
                // and a final 0 start the walk at the root with nothing above it; the window is
                // disposed after its rows are read.
                TestData.Call(window, "SearchTag", Dump12.RootTag, null, "", "Specification", ctx, 0);
                return Results(window);
            }
        }

        [Fact]
        public void DefaultSearchMatchesCaseAndExactly()
        {
            // With no flags, matching ignores case and accepts a substring, so "polnumber" finds
            // both PolNumber and OldPolNumber.
            Assert.Equal(new[] { "/TXLife/Holding/Policy/PolNumber", "/TXLife/Holding/Policy/OldPolNumber" }, SearchSpec(Context("polnumber")));
            SearchWindow.SearchContext exact = Context("polnumber");
            // Exact matching requires the whole name, which drops OldPolNumber.
            exact.bMatchExact = true;
            Assert.Equal(new[] { "/TXLife/Holding/Policy/PolNumber" }, SearchSpec(exact));
            // Case matching on top of exact matching finds nothing, because the text is lower case
            // and the tag is PolNumber.
            exact.bMatchCase = true;
            Assert.Empty(SearchSpec(exact));
            SearchWindow.SearchContext matchCase = Context("Number");
            matchCase.bMatchCase = true;
            // "Number" with matching case is a substring of both PolNumber and OldPolNumber,
            // giving two results.
            Assert.Equal(2, SearchSpec(matchCase).Count);
        }

        [Fact]
        public void RegexSearch()
        {
            SearchWindow.SearchContext ctx = Context("^(Zip|Line[0-9])$");
            ctx.bRegex = true;
            // Line1 is expected before Zip, although Zip comes first in the alternation.
            Assert.Equal(new[] { "/TXLife/Party/Address/Line1", "/TXLife/Party/Address/Zip" }, SearchSpec(ctx));
        }

        /// <summary>
        /// A * matches any run, including an empty one, so "Policy*" matches "Policy". A ? needs
        /// exactly one character, so "Policy?" fails on "Policy". The pattern need not reach the
        /// end of the text, so "Pol?cy" matches "PolicyNumber".
        /// </summary>
        [Theory]
        [InlineData("Pol*cy", "Policy", true)]
        [InlineData("Policy*", "Policy", true)]
        [InlineData("Pol?cy", "PolicyNumber", true)]
        [InlineData("*Number", "PolNumber", true)]
        [InlineData("Pol*z", "Policy", false)]
        [InlineData("Policy?", "Policy", false)]
        public void WildcardSearch(string pattern, string text, bool match)
        {
            SearchWindow.SearchContext ctx = Context(pattern);
            ctx.bWildcard = true;
            // MatchQueryToText uses only the text and the context, so a window built without a
            // schema is enough.
            using (SearchWindow window = new SearchWindow())
                Assert.Equal(match, (bool)TestData.Call(window, "MatchQueryToText", text, ctx));
        }

        [Fact]
        public void AnnotationTextIsSearchedWhenChecked()
        {
            using (SearchWindow window = new SearchWindow(Dump12, MainWindow.RegConfig))
            {
                SearchWindow.SearchContext ctx = Context("carrier");
                TestData.Call(window, "SearchTag", Dump12.RootTag, null, "", "Specification", ctx, 0);
                // "carrier" matches no tag name in Dump12 and only matches once annotation text is
                // included, which then yields PolNumber.
                Assert.Empty(Results(window));
                ctx.bCheckAnnotation = true;
                TestData.Call(window, "SearchTag", Dump12.RootTag, null, "", "Specification", ctx, 0);
                Assert.Equal(new[] { "/TXLife/Holding/Policy/PolNumber" }, Results(window));
            }
        }

        [Fact]
        public void RequiredAndDeprecatedFilters()
        {
            SearchWindow.SearchContext required = Context("Number");
            required.bCheckRequired = true;
            // Of the two tags that contain "Number", only PolNumber passes the required filter and
            // only OldPolNumber passes the deprecated filter.
            Assert.Equal(new[] { "/TXLife/Holding/Policy/PolNumber" }, SearchSpec(required));
            SearchWindow.SearchContext deprecated = Context("Number");
            deprecated.bCheckDeprecated = true;
            Assert.Equal(new[] { "/TXLife/Holding/Policy/OldPolNumber" }, SearchSpec(deprecated));
        }

        /// <summary>
        /// A list-name match is reported as the list name alone. A value match is reported as
        /// list/value. A match on the lower-case description "flood policy" is reported as the path
        /// of its value, FLOOD.
        /// </summary>
        [Theory]
        [InlineData("LineOfBusiness", "LineOfBusiness")]
        [InlineData("HOME", "LineOfBusiness/HOME")]
        [InlineData("flood policy", "LineOfBusiness/FLOOD")]
        public void CodeListsAreSearchedByListValueAndDescription(string text, string path)
        {
            using (SearchWindow window = new SearchWindow(Dump113, MainWindow.RegConfig))
            {
                TestData.Call(window, "SearchCodeLists", "Code Lists", Context(text));
                Assert.Equal(new[] { path }, Results(window));
            }
        }

        [Fact]
        public void MaxResultsHoldsAcrossBothSources()
        {
            using (SearchWindow window = new SearchWindow(Dump113, MainWindow.RegConfig))
            {
                // The limit is read from the text box rather than from the context. With 2, the
                // specification search fills both rows, /ACORD and LOBCd, and the code-list search
                // adds none. The limit therefore counts rows already in the list, whichever source
                // put them there.
                TestData.Field<TextBox>(window, "_textMaxResultCount").Text = "2";
                SearchWindow.SearchContext spec = Context("o"), codes = Context("o");
                TestData.Call(window, "SearchTag", Dump113.RootTag, null, "", "Specification", spec, 0);
                TestData.Call(window, "SearchCodeLists", "Code Lists", codes);

                Assert.Equal(new[] { "/ACORD", "/ACORD/InsuranceSvcRq/LOBCd" }, Results(window));
                // Each context records separately that the limit stopped it.
                Assert.True(spec.maxReached);
                Assert.True(codes.maxReached);
            }
        }

        [Fact]
        public void LastSearchThreadReportsTheEndWithTheListUnlocked()
        {
            using (SearchWindow window = new SearchWindow(Dump113, MainWindow.RegConfig))
            {
                window.Show();
                // Only code lists are searched, and "none such" is meant to find nothing, so the
                // search ends quickly.
                TestData.Field<CheckBox>(window, "_checkSpecification").Checked = false;
                TestData.Field<CheckBox>(window, "_checkCodeLists").Checked = true;
                TestData.Field<ComboBox>(window, "_cboSearch").Text = "none such";
                Button button = TestData.Field<Button>(window, "_btnSearch");
                // Search_Click starts the search thread and stores it in _SearchThreads, whose
                // lock the handler below tests.
                TestData.Call(window, "Search_Click", button, EventArgs.Empty);
                List<Thread> threads = TestData.Field<List<Thread>>(window, "_SearchThreads");
                Thread worker = threads[0];
                bool? unlocked = null;
                // Closing the window takes the lock on this thread, which the end's report waits for.
                button.TextChanged += delegate
                {
                    // The handler records whether the thread list's lock is free at the moment the
                    // end changes the button text. The lock is released again at once if it was
                    // taken.
                    unlocked = Monitor.TryEnter(threads);
                    if (unlocked.Value)
                        Monitor.Exit(threads);
                    // The worker is aborted once the check is recorded, so it does not outlive the
                    // test.
                    worker.Abort();
                };
                // DoEvents keeps the UI thread processing messages until the handler has set the
                // flag.
                while (unlocked == null)
                    Application.DoEvents();
                Assert.True(unlocked.Value);
            }
        }

        [Fact]
        public void SearchFromTheSelectedTagStartsAtItsParentPath()
        {
            using (MainWindow main = new MainWindow(Dump12, "dump-1.2.xml"))
            {
                main.Show();
                TestData.Call(main, "SelectPath", "/TXLife/Party/Address");
                TreeNode address = TestData.Field<TreeView>(main, "_treeSchema").SelectedNode;
                string parentPath = (string)TestData.Call(main, "GetParentPath", address);
                // The parent path excludes the selected tag's own name.
                Assert.Equal("/TXLife/Party", parentPath);

                // Passing the selected tag and its parent path lets a search start from that tag
                // and not from the root.
                using (SearchWindow window = new SearchWindow(Dump12, (AcordTag)address.Tag, parentPath, MainWindow.RegConfig))
                {
                    TestData.Call(window, "SearchTag", TestData.Field<AcordTag>(window, "_SelectedTag"), null,
                        TestData.Field<string>(window, "_SelectedPath"), "Specification", Context("e"), 0);
                    // Results include Address itself, since it contains "e", followed by its
                    // children that contain "e"; Zip has no "e" and is left out.
                    Assert.Equal(new[] { "/TXLife/Party/Address", "/TXLife/Party/Address/Line1", "/TXLife/Party/Address/State",
                        "/TXLife/Party/Address/AddressTypeCode" }, Results(window));
                }
            }
        }

        [Fact]
        public void OpenedResultSelectsItsPathInTheMainWindow()
        {
            using (MainWindow main = new MainWindow(Dump12, "dump-1.2.xml"))
            using (SearchWindow window = new SearchWindow(Dump12, MainWindow.RegConfig))
            {
                main.Show();
                window.Show();
                SearchResultClickEventArgs opened = null;
                window.OnSearchResultClick += delegate (object source, SearchResultClickEventArgs args) { opened = args; };
                ListView results = TestData.Field<ListView>(window, "_lvResults");
                // Rows are added by hand, so no search is needed. The second column names the
                // source that Result_Click maps to a location.
                results.Items.Add(new ListViewItem(new[] { "LineOfBusiness/HOME", "Code Lists" }));
                results.Items.Add(new ListViewItem(new[] { "/TXLife/Party/Address/Zip", "Specification" }));

                results.Items[0].Selected = true;
                TestData.Call(window, "Result_Click", results, EventArgs.Empty);
                // A row labelled "Code Lists" opens as CodeList, and "Specification" opens as
                // Specification.
                Assert.Equal(SearchResultClickEventArgs.PathLocation.CodeList, opened.Location);
                // The first row is deselected so that only the specification row is selected when
                // Result_Click reads the selection.
                results.Items[0].Selected = false;
                results.Items[1].Selected = true;
                TestData.Call(window, "Result_Click", results, EventArgs.Empty);
                Assert.Equal(SearchResultClickEventArgs.PathLocation.Specification, opened.Location);

                TestData.Call(main, "SearchResult_Click", window, opened);
                TreeNode node = TestData.Field<TreeView>(main, "_treeSchema").SelectedNode;
                // The tree's full path uses backslashes and contains a PartyEntity node that the
                // search path /TXLife/Party/Address/Zip does not.
                Assert.Equal(@"TXLife\Party\PartyEntity\Address\Zip", node.FullPath);
            }
        }

        [Fact]
        public void SearchedTextsAreKeptForTheNextWindow()
        {
            // A fresh GUID makes the text absent from any history saved by earlier runs.
            string text = "kept " + Guid.NewGuid().ToString("N");
            using (SearchWindow first = new SearchWindow(Dump12, MainWindow.RegConfig))
            {
                // The windows are never shown, so Window_Load and Window_Closing are called
                // directly to load and save the history.
                TestData.Call(first, "Window_Load", first, EventArgs.Empty);
                TestData.Field<CheckBox>(first, "_checkSpecification").Checked = false;
                ComboBox search = TestData.Field<ComboBox>(first, "_cboSearch");
                Button button = TestData.Field<Button>(first, "_btnSearch");
                search.Text = text;
                TestData.Call(first, "Search_Click", button, EventArgs.Empty);
                // The first click starts a search and relabels the button Stop; the second click
                // stops it and restores Search.
                Assert.Equal("Stop", button.Text);
                TestData.Call(first, "Search_Click", button, EventArgs.Empty);
                Assert.Equal("Search", button.Text);
                // A third click starts the search again, so a search is running when
                // Window_Closing saves the history.
                TestData.Call(first, "Search_Click", button, EventArgs.Empty);
                TestData.Call(first, "Window_Closing", first, new System.ComponentModel.CancelEventArgs());
            }
            using (SearchWindow second = new SearchWindow(Dump12, MainWindow.RegConfig))
            {
                TestData.Call(second, "Window_Load", second, EventArgs.Empty);
                ComboBox.ObjectCollection items = TestData.Field<ComboBox>(second, "_cboSearch").Items;
                // The saved comma-separated history holds exactly one entry more than the new
                // window's combo box shows.
                Assert.Equal(1, ((string)MainWindow.RegConfig["LastSearches"]).Split(',').Length - items.Count);
                Assert.Contains(text, items.Cast<string>());
            }
        }
    }
}

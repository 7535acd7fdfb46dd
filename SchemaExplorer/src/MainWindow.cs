using System;
using System.Collections;
using System.Windows.Forms;
using SchemaExplorer.ACORD;
using SchemaExplorer.Model;

namespace SchemaExplorer
{
	/// <summary>
	/// The program's main window: the loaded schema as a tree from its root tag.
	/// </summary>
	public class MainWindow : System.Windows.Forms.Form
	{
		/// <summary>
		/// The program's settings.
		/// </summary>
		public static RegistryConfig RegConfig = new RegistryConfig();

		// CONTROLS
		private System.Windows.Forms.TreeView _treeSchema;
		private System.Windows.Forms.Button _btnSearch;

		// MEMBERS
		private AcordSchema _schema;

		public MainWindow(AcordSchema schema, string fileName)
		{
			InitializeComponent();
			_schema = schema;
			Text = "Schema Explorer - " + fileName;
			AddTagNode(_treeSchema.Nodes, _schema.RootTag).Expand();
		}

		private void InitializeComponent()
		{
			this._treeSchema = new System.Windows.Forms.TreeView();
			this._btnSearch = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _treeSchema
			// 
			this._treeSchema.Dock = System.Windows.Forms.DockStyle.Fill;
			this._treeSchema.HideSelection = false;
			this._treeSchema.Name = "_treeSchema";
			this._treeSchema.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.Tree_BeforeExpand);
			// 
			// _btnSearch
			// 
			this._btnSearch.Dock = System.Windows.Forms.DockStyle.Top;
			this._btnSearch.Name = "_btnSearch";
			this._btnSearch.Text = "Search...";
			this._btnSearch.Click += new System.EventHandler(this.Search_Click);
			// 
			// MainWindow
			// 
			this.ClientSize = new System.Drawing.Size(480, 560);
			this.Controls.Add(this._treeSchema);
			this.Controls.Add(this._btnSearch);
			this.Name = "MainWindow";
			this.Text = "Schema Explorer";
			this.ResumeLayout(false);
		}

		#region Schema Tree
		/// <summary>
		/// The tags shown below a tag: its children, then the contents of its data type's full
		/// usage, as SearchWindow walks them.
		/// </summary>
		private ArrayList GetChildTags(AcordTag tag)
		{
			ArrayList list = new ArrayList();
			IEnumerator children = tag.Children;
			while(children.MoveNext())
				list.Add(children.Current);

			TagUsage usage = _schema.GetFullUsage(_schema.GetDataType(tag.DataTypeName));
			if(usage != null)
			{
				foreach(TagContent content in usage.Contents)
				{
					AcordTag child = _schema.GetTag(content.ID);
					if(child != null)
						list.Add(child);
				}
			}
			return list;
		}

		/// <summary>
		/// A node's children are added when it is first expanded; until then a node holding their
		/// list stands in for them.
		/// </summary>
		private TreeNode AddTagNode(TreeNodeCollection nodes, AcordTag tag)
		{
			TreeNode node = new TreeNode(tag.Name);
			node.Tag = tag;
			ArrayList children = GetChildTags(tag);
			if(children.Count > 0)
			{
				TreeNode standIn = new TreeNode();
				standIn.Tag = children;
				node.Nodes.Add(standIn);
			}
			nodes.Add(node);
			return node;
		}

		private void FillNode(TreeNode node)
		{
			ArrayList children = node.Nodes.Count == 1 ? node.Nodes[0].Tag as ArrayList : null;
			if(children == null)
				return;
			node.Nodes.Clear();
			foreach(AcordTag child in children)
				AddTagNode(node.Nodes, child);
		}

		private void Tree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			FillNode(e.Node);
		}

		/// <summary>
		/// The path of the node's parent, built as SearchWindow.SearchTag builds paths: "/A/B",
		/// Entity tags adding no segment, and "" for the root.
		/// </summary>
		private static string GetParentPath(TreeNode node)
		{
			string path = "";
			for(TreeNode parent = node.Parent; parent != null; parent = parent.Parent)
			{
				AcordTag tag = (AcordTag)parent.Tag;
				if(tag.TagType != "Entity")
					path = "/" + tag.Name + path;
			}
			return path;
		}

		/// <summary>
		/// The node of the named tag among the nodes, looking through Entity nodes, which have no
		/// segment of their own in a path.
		/// </summary>
		private TreeNode FindNode(TreeNodeCollection nodes, string name)
		{
			foreach(TreeNode node in nodes)
			{
				AcordTag tag = (AcordTag)node.Tag;
				if(tag.TagType == "Entity")
				{
					FillNode(node);
					TreeNode found = FindNode(node.Nodes, name);
					if(found != null)
						return found;
				}
				else if(tag.Name == name)
					return node;
			}
			return null;
		}

		/// <summary>
		/// Selects the node at a path such as "/A/B", expanding the nodes on the way.
		/// </summary>
		private void SelectPath(string path)
		{
			TreeNodeCollection nodes = _treeSchema.Nodes;
			TreeNode node = null;
			foreach(string name in path.Substring(1).Split('/'))
			{
				node = FindNode(nodes, name);
				if(node == null)
					return;
				FillNode(node);
				nodes = node.Nodes;
			}
			_treeSchema.SelectedNode = node;
			node.EnsureVisible();
		}
		#endregion

		#region Search
		/// <summary>
		/// Opens the search window from the selected tag, or from the root when none is selected.
		/// </summary>
		private void Search_Click(object sender, EventArgs e)
		{
			SearchWindow search;
			TreeNode node = _treeSchema.SelectedNode;
			if(node != null)
				search = new SearchWindow(_schema, (AcordTag)node.Tag, GetParentPath(node), RegConfig);
			else
				search = new SearchWindow(_schema, RegConfig);
			search.OnSearchResultClick += new SearchWindow.SearchResultHandler(SearchResult_Click);
			search.Show(this);
		}

		/// <summary>
		/// A specification result selects its node; a code list result, "listId" or
		/// "listId/value", shows the list's name and the value with its description.
		/// </summary>
		private void SearchResult_Click(object source, SearchResultClickEventArgs args)
		{
			if(args.Location == SearchResultClickEventArgs.PathLocation.Specification)
			{
				SelectPath(args.Path);
				return;
			}
			string[] parts = args.Path.Split(new char[] { '/' }, 2);
			CodeList list = _schema.GetCodeList(parts[0]);
			string text = "Code list: " + list.Name;
			if(parts.Length > 1)
				text += "\n" + parts[1] + ": " + list[parts[1]];
			MessageBox.Show(this, text, "Code List");
		}
		#endregion

		/// <summary>
		/// Parses the dump file while a status window shows the progress. A file that cannot be
		/// loaded shows its message and gives null.
		/// </summary>
		private static AcordSchema LoadSchema(string fileName)
		{
			StatusWindow status = new StatusWindow();
			status.Show();
			try
			{
				DumpFileParser parser = new DumpFileParser();
				parser.FileName = fileName;
				parser.StatusListener = status;
				parser.Parse();
				return parser.Schema;
			}
			catch(Exception e)
			{
				status.Hide();
				MessageBox.Show(e.Message, "Schema Explorer", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return null;
			}
			finally
			{
				status.Close();
			}
		}

		/// <summary>
		/// Opens the dump file named by the first argument, or one chosen in a dialog.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();

			string fileName = args.Length > 0 ? args[0] : null;
			if(fileName == null)
			{
				OpenFileDialog dialog = new OpenFileDialog();
				dialog.Title = "Open an ACORD XML dump file";
				dialog.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
				if(dialog.ShowDialog() != DialogResult.OK)
					return;
				fileName = dialog.FileName;
			}

			AcordSchema schema = LoadSchema(fileName);
			if(schema != null)
				Application.Run(new MainWindow(schema, fileName));
		}
	}
}

/*
 * Runs a Windows Forms search over a schema's tag tree and code lists on background threads, and
 * lists each match's path with the place it was found. Search_Click reads the option controls into
 * one SearchContext per thread and starts DoSearchProc on each. DoSearchProc walks tags with
 * SearchTag and code lists with SearchCodeLists. Both test text with MatchQueryToText and hand
 * matches to AddSearchResult, which moves to the UI thread and enforces the result cap. Threads
 * share the locked _SearchThreads list, and the last to leave it resets the button and reports the
 * count. Activating a result raises OnSearchResultClick, and past search texts are kept in
 * MainWindow.RegConfig["LastSearches"].
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using SchemaExplorer.Model;

namespace SchemaExplorer
{
	/// <summary>
	/// Searches the schema's specification and code lists for a text, and raises
	/// OnSearchResultClick when a result is opened.
	/// </summary>
	public class SearchWindow : System.Windows.Forms.Form
	{
		/// <summary>
		/// Signature of OnSearchResultClick, which Result_Click raises with the activated row's
		/// path and where it was found.
		/// </summary>
		public delegate void SearchResultHandler ( object source, SearchResultClickEventArgs args );

		/// <summary>
		/// These three delegates let worker threads re-enter the matching helper on the UI thread
		/// through Invoke.
		/// </summary>
		private delegate void AddSearchResultDelegate ( ListViewItem item, SearchContext ctx );
		private delegate void SearchButtonTextDelegate ( string text );
		private delegate void UpdateStatusDelegate ( string msg );
		// EVENTS
		public event SearchResultHandler OnSearchResultClick = null;


		/// <summary>
		/// Snapshot of the option controls taken on the UI thread, so worker threads never read
		/// controls; each search thread gets its own instance.
		/// </summary>
		internal class SearchContext
		{
			/// <summary>
			/// Set on the UI thread inside AddSearchResult and polled by the worker's SearchTag and
			/// SearchCodeLists, which return as soon as it is true.
			/// </summary>
			public bool    maxReached;
			public bool    bCheckCodeLists;
			public bool    bCheckSpec;
			public bool    bCheckAnnotation;
			public bool    bCheckRequired;
			public bool    bCheckDeprecated;
			public bool    bMatchCase;
			public bool    bMatchExact;
			/// <summary>
			/// True only when the search-from-selected box is both checked and enabled.
			/// </summary>
			public bool    bSearchSelected;
			public bool    bRegex;
			public bool    bWildcard;
			public string  searchText;
		};

		// CONTROLS
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox _checkCodeLists;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.CheckBox _checkSpecification;
		private System.Windows.Forms.CheckBox _checkAnnotation;
		private System.Windows.Forms.ListView _lvResults;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.RadioButton _radioTypeRegex;
		private System.Windows.Forms.RadioButton _radioTypeWildcard;
		private System.Windows.Forms.RadioButton _radioTypeDefault;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button _btnSearch;
		private System.Windows.Forms.ComboBox _cboSearch;
		private System.Windows.Forms.ColumnHeader _colPath;
		private System.Windows.Forms.ColumnHeader _colLocation;
		private IContainer components;
		private CheckBox _checkRequired;
		private CheckBox _checkDeprecated;
		private ImageList imageList1;
		private CheckBox _checkSearchSelected;

		// MEMBERS
		private AcordSchema     _schema;
		/// <summary>
		/// Start tag and path for a search from the selected tag; DoSearchProc falls back to the
		/// root tag and an empty path when these are null.
		/// </summary>
		private AcordTag        _SelectedTag;
		private string          _SelectedPath;
		/// <summary>
		/// Supplies MaxSearchDepth, the depth limit SearchTag enforces.
		/// </summary>
		private RegistryConfig	_Config	= null;	// the configuration object
        private Splitter splitter1;
        private StatusWindow    _Status          = new StatusWindow();
        /// <summary>
        /// Worker threads still running; the list is also the lock object shared by Search_Click,
        /// DoSearchProc and StopSearchThreads.
        /// </summary>
        private List<Thread>    _SearchThreads   = new List<Thread>();
        private GroupBox groupBox4;
        private CheckBox _checkMatchCase;
        private CheckBox _checkExactMatch;
        private Label label3;
        private TextBox _textMaxResultCount;
        private StatusBar statusBar1;
        private StatusBarPanel _statusMessage;
        private StatusBarPanel _statusProgress;
        private ProgressBar _searchProgress;
		// PUBLIC

		public SearchWindow ( AcordSchema schema, AcordTag startTag, string startPath, RegistryConfig config ) : this (schema, config)
		{
			// Search-from-selected is offered only when both a tag and its path were given;
			// otherwise the box stays disabled as the designer set it.
			_SelectedTag = startTag;
			_SelectedPath = startPath;
			if ( startTag != null && startPath != null )
				_checkSearchSelected.Enabled = true;
		}
		
		/// <summary>
		/// Chains to the parameterless constructor first, so the controls exist before the search
		/// button is touched here.
		/// </summary>
		public SearchWindow ( AcordSchema schema, RegistryConfig config ) : this()
		{
			_schema = schema;
			_Config = config;
			// The search routines read _schema directly, so searching is blocked when there is no
			// schema.
			if ( _schema == null )
				_btnSearch.Enabled = false;
		}
		
		// PRIVATE
		
		public SearchWindow()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only on an explicit dispose are the designer components, such as the tooltip and
			// image list, released.
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Designer layout. It wires Search_Click, Result_Click (on ItemActivate), Window_Load,
		/// Window_Closing and the Default radio's CheckedChanged. Specification and Default start
		/// checked, and search-from-selected starts disabled.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SearchWindow));
            this._lvResults = new System.Windows.Forms.ListView();
            this._colPath = new System.Windows.Forms.ColumnHeader();
            this._colLocation = new System.Windows.Forms.ColumnHeader();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this._checkCodeLists = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this._checkDeprecated = new System.Windows.Forms.CheckBox();
            this._checkRequired = new System.Windows.Forms.CheckBox();
            this._checkAnnotation = new System.Windows.Forms.CheckBox();
            this._checkSpecification = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this._radioTypeRegex = new System.Windows.Forms.RadioButton();
            this._radioTypeWildcard = new System.Windows.Forms.RadioButton();
            this._radioTypeDefault = new System.Windows.Forms.RadioButton();
            this._btnSearch = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this._cboSearch = new System.Windows.Forms.ComboBox();
            this._checkSearchSelected = new System.Windows.Forms.CheckBox();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this._checkExactMatch = new System.Windows.Forms.CheckBox();
            this._checkMatchCase = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this._textMaxResultCount = new System.Windows.Forms.TextBox();
            this.statusBar1 = new System.Windows.Forms.StatusBar();
            this._statusMessage = new System.Windows.Forms.StatusBarPanel();
            this._statusProgress = new System.Windows.Forms.StatusBarPanel();
            this._searchProgress = new System.Windows.Forms.ProgressBar();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._statusMessage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._statusProgress)).BeginInit();
            this.SuspendLayout();
            // 
            // _lvResults
            // 
            this._lvResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._lvResults.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._colPath,
            this._colLocation});
            this._lvResults.FullRowSelect = true;
            this._lvResults.Location = new System.Drawing.Point(8, 16);
            this._lvResults.MultiSelect = false;
            this._lvResults.Name = "_lvResults";
            this._lvResults.Size = new System.Drawing.Size(538, 151);
            this._lvResults.TabIndex = 0;
            this._lvResults.View = System.Windows.Forms.View.Details;
            this._lvResults.ItemActivate += new System.EventHandler(this.Result_Click);
            // 
            // _colPath
            // 
            this._colPath.Text = "Path";
            this._colPath.Width = 407;
            // 
            // _colLocation
            // 
            this._colLocation.Text = "Location";
            this._colLocation.Width = 108;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this._lvResults);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Location = new System.Drawing.Point(8, 264);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(554, 175);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Search Results";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label1.Location = new System.Drawing.Point(8, 74);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(65, 16);
            this.label1.TabIndex = 3;
            this.label1.Text = "Search Text";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _checkCodeLists
            // 
            this._checkCodeLists.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._checkCodeLists.Location = new System.Drawing.Point(8, 24);
            this._checkCodeLists.Name = "_checkCodeLists";
            this._checkCodeLists.Size = new System.Drawing.Size(72, 24);
            this._checkCodeLists.TabIndex = 4;
            this._checkCodeLists.Text = "Code Lists";
            this.toolTip1.SetToolTip(this._checkCodeLists, "Check to search in the code lists");
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this._checkDeprecated);
            this.groupBox2.Controls.Add(this._checkRequired);
            this.groupBox2.Controls.Add(this._checkAnnotation);
            this.groupBox2.Controls.Add(this._checkSpecification);
            this.groupBox2.Controls.Add(this._checkCodeLists);
            this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox2.Location = new System.Drawing.Point(8, 104);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(304, 88);
            this.groupBox2.TabIndex = 5;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Search Options";
            // 
            // _checkDeprecated
            // 
            this._checkDeprecated.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._checkDeprecated.Location = new System.Drawing.Point(112, 56);
            this._checkDeprecated.Name = "_checkDeprecated";
            this._checkDeprecated.Size = new System.Drawing.Size(88, 24);
            this._checkDeprecated.TabIndex = 8;
            this._checkDeprecated.Text = "Deprecated";
            this.toolTip1.SetToolTip(this._checkDeprecated, "Check to only search for deprecated elements");
            // 
            // _checkRequired
            // 
            this._checkRequired.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._checkRequired.Location = new System.Drawing.Point(8, 56);
            this._checkRequired.Name = "_checkRequired";
            this._checkRequired.Size = new System.Drawing.Size(72, 24);
            this._checkRequired.TabIndex = 7;
            this._checkRequired.Text = "Required";
            this.toolTip1.SetToolTip(this._checkRequired, "Check to only search for required elements");
            // 
            // _checkAnnotation
            // 
            this._checkAnnotation.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._checkAnnotation.Location = new System.Drawing.Point(216, 24);
            this._checkAnnotation.Name = "_checkAnnotation";
            this._checkAnnotation.Size = new System.Drawing.Size(80, 24);
            this._checkAnnotation.TabIndex = 6;
            this._checkAnnotation.Text = "Annotation";
            this.toolTip1.SetToolTip(this._checkAnnotation, "Check to search the contents of element annotation");
            // 
            // _checkSpecification
            // 
            this._checkSpecification.Checked = true;
            this._checkSpecification.CheckState = System.Windows.Forms.CheckState.Checked;
            this._checkSpecification.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._checkSpecification.Location = new System.Drawing.Point(112, 24);
            this._checkSpecification.Name = "_checkSpecification";
            this._checkSpecification.Size = new System.Drawing.Size(88, 24);
            this._checkSpecification.TabIndex = 5;
            this._checkSpecification.Text = "Specification";
            this.toolTip1.SetToolTip(this._checkSpecification, "Check to search for elements in the specification");
            // 
            // _radioTypeRegex
            // 
            this._radioTypeRegex.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._radioTypeRegex.Location = new System.Drawing.Point(8, 24);
            this._radioTypeRegex.Name = "_radioTypeRegex";
            this._radioTypeRegex.Size = new System.Drawing.Size(56, 24);
            this._radioTypeRegex.TabIndex = 0;
            this._radioTypeRegex.Text = "Regex";
            this.toolTip1.SetToolTip(this._radioTypeRegex, "Select to perform a regular expression search against the specification.");
            // 
            // _radioTypeWildcard
            // 
            this._radioTypeWildcard.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._radioTypeWildcard.Location = new System.Drawing.Point(72, 24);
            this._radioTypeWildcard.Name = "_radioTypeWildcard";
            this._radioTypeWildcard.Size = new System.Drawing.Size(72, 24);
            this._radioTypeWildcard.TabIndex = 1;
            this._radioTypeWildcard.Text = "Wildcard";
            this.toolTip1.SetToolTip(this._radioTypeWildcard, "Select to do a wildcard search against the specification.");
            // 
            // _radioTypeDefault
            // 
            this._radioTypeDefault.Checked = true;
            this._radioTypeDefault.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._radioTypeDefault.Location = new System.Drawing.Point(152, 24);
            this._radioTypeDefault.Name = "_radioTypeDefault";
            this._radioTypeDefault.Size = new System.Drawing.Size(64, 24);
            this._radioTypeDefault.TabIndex = 2;
            this._radioTypeDefault.TabStop = true;
            this._radioTypeDefault.Text = "Default";
            this.toolTip1.SetToolTip(this._radioTypeDefault, "Select to match the search text explicitly against text in the specification.");
            this._radioTypeDefault.CheckedChanged += new System.EventHandler(this._radioTypeDefault_CheckedChanged);
            // 
            // _btnSearch
            // 
            this._btnSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnSearch.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._btnSearch.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._btnSearch.ImageIndex = 0;
            this._btnSearch.ImageList = this.imageList1;
            this._btnSearch.Location = new System.Drawing.Point(482, 72);
            this._btnSearch.Name = "_btnSearch";
            this._btnSearch.TabIndex = 8;
            this._btnSearch.Text = "Search";
            this.toolTip1.SetToolTip(this._btnSearch, "Start the search.");
            this._btnSearch.Click += new System.EventHandler(this.Search_Click);
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth4Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this._radioTypeDefault);
            this.groupBox3.Controls.Add(this._radioTypeWildcard);
            this.groupBox3.Controls.Add(this._radioTypeRegex);
            this.groupBox3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox3.Location = new System.Drawing.Point(320, 104);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(224, 56);
            this.groupBox3.TabIndex = 6;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Search Type";
            // 
            // label2
            // 
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(8, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(528, 56);
            this.label2.TabIndex = 7;
            this.label2.Text = "Enter the search text in the provided text field.  Results will appear in the lis" +
                "t marked as such.  To refine your search, use the Search Options and Search Type" +
                " controls.  Use the \'/\' character to separate elements in a search path.";
            // 
            // _cboSearch
            // 
            this._cboSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._cboSearch.Location = new System.Drawing.Point(88, 72);
            this._cboSearch.Name = "_cboSearch";
            this._cboSearch.Size = new System.Drawing.Size(386, 21);
            this._cboSearch.TabIndex = 9;
            // 
            // _checkSearchSelected
            // 
            this._checkSearchSelected.Enabled = false;
            this._checkSearchSelected.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._checkSearchSelected.Location = new System.Drawing.Point(10, 200);
            this._checkSearchSelected.Name = "_checkSearchSelected";
            this._checkSearchSelected.Size = new System.Drawing.Size(224, 24);
            this._checkSearchSelected.TabIndex = 10;
            this._checkSearchSelected.Text = "Search From Selected Tag";
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(0, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 462);
            this.splitter1.TabIndex = 11;
            this.splitter1.TabStop = false;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this._checkExactMatch);
            this.groupBox4.Controls.Add(this._checkMatchCase);
            this.groupBox4.Location = new System.Drawing.Point(320, 168);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(224, 56);
            this.groupBox4.TabIndex = 12;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Default Options";
            // 
            // _checkExactMatch
            // 
            this._checkExactMatch.Location = new System.Drawing.Point(112, 24);
            this._checkExactMatch.Name = "_checkExactMatch";
            this._checkExactMatch.TabIndex = 1;
            this._checkExactMatch.Text = "Match Exactly";
            // 
            // _checkMatchCase
            // 
            this._checkMatchCase.Location = new System.Drawing.Point(8, 24);
            this._checkMatchCase.Name = "_checkMatchCase";
            this._checkMatchCase.TabIndex = 0;
            this._checkMatchCase.Text = "Match Case";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 234);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(122, 16);
            this.label3.TabIndex = 13;
            this.label3.Text = "Max Number of Results";
            // 
            // _textMaxResultCount
            // 
            this._textMaxResultCount.Location = new System.Drawing.Point(136, 232);
            this._textMaxResultCount.Name = "_textMaxResultCount";
            this._textMaxResultCount.Size = new System.Drawing.Size(176, 20);
            this._textMaxResultCount.TabIndex = 14;
            this._textMaxResultCount.Text = "";
            // 
            // statusBar1
            // 
            this.statusBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.statusBar1.Dock = System.Windows.Forms.DockStyle.None;
            this.statusBar1.Location = new System.Drawing.Point(3, 440);
            this.statusBar1.Name = "statusBar1";
            this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this._statusMessage,
            this._statusProgress});
            this.statusBar1.ShowPanels = true;
            this.statusBar1.Size = new System.Drawing.Size(567, 22);
            this.statusBar1.TabIndex = 15;
            // 
            // _statusMessage
            // 
            this._statusMessage.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this._statusMessage.Text = "Ready";
            this._statusMessage.Width = 451;
            // 
            // _searchProgress
            // 
            this._searchProgress.Location = new System.Drawing.Point(0, 0);
            this._searchProgress.Name = "_searchProgress";
            this._searchProgress.TabIndex = 0;
            // 
            // SearchWindow
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(570, 462);
            this.Controls.Add(this.statusBar1);
            this.Controls.Add(this._textMaxResultCount);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this._checkSearchSelected);
            this.Controls.Add(this._cboSearch);
            this.Controls.Add(this._btnSearch);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SearchWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Search For Elements";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Window_Closing);
            this.Load += new System.EventHandler(this.Window_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._statusMessage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._statusProgress)).EndInit();
            this.ResumeLayout(false);

		}

		#region Search Routines
		// SEARCH ENGINE

		bool MatchQueryToText ( string text, SearchContext ctx )
		{
			// Descriptions may be null; a null text never matches.
			if ( text == null )
				return false;

			// Regex and wildcard modes take precedence, so Match Case and Match Exactly apply only
			// to the default mode. A regex is case-sensitive here, and an invalid pattern throws,
			// which DoSearchProc reports in an error box.
			if ( ctx.bRegex )
				return Regex.IsMatch ( text, ctx.searchText );
			else if ( ctx.bWildcard )
			{
                #region Hack To Support Wildcard Search
				// Wildcard matching is anchored at the start of the text, but text left over after
				// the pattern ends still matches. For example, "Pol?cy" matches "PolicyNumber".
				// Each '*' jumps past the first following occurrence of the next pattern character,
				// with no backtracking to later occurrences.
				int i, j;

				// loop through text (TT) and query string (SS)
				for ( i=0, j=0; j<ctx.searchText.Length; j++ )
				{
					// A '?' consumes any one character; any other character must equal the text at
					// the same position.
					char c = ctx.searchText[j];

					// Only a '*' may match at the end of the text, so "Policy*" matches "Policy".
					if ( i >= text.Length && c != '*' )
						return false;

					// Trace "P*cy" on "Policy": 'P' matches index 0, then '*' scans from index 1
					// for 'c' and finds it at index 4. Pattern and text then skip to 'y' and index
					// 5, which match, and the pattern ends, so the result is true.
					if ( c == '*' )
					{
						// if they did a * at the very end, then everything after that is a wildcard
						if ( j+1 == ctx.searchText.Length )
							return true;

						// grab a c from the next loc
						c = ctx.searchText[j+1];

						// loop until i == length || ( i < length && TT == c )
						for ( ; i<text.Length && text[i] != c; i++ )
							continue;

						// this will also happen if a match was not found b/c of the next test
						if ( i == text.Length )
							return false;

						// skip past the * and the character it found, in both pattern and text
						j++;
						i++;
					}
					else if ( c == '?' )
						i++;	// skip 1
					else if ( c != text[i++] )
						return false;
				}

				return true;
				#endregion
			}
			else if ( ctx.bMatchExact )
			{
				// Exact match compares the whole text, ordinally, with or without case.
				if ( ctx.bMatchCase )
					return text.Equals ( ctx.searchText );
				else
					return text.Equals ( ctx.searchText, StringComparison.OrdinalIgnoreCase );
			}
			else if ( ctx.bMatchCase )
				return text.IndexOf ( ctx.searchText, 0 ) > -1;
			else
				return text.ToLower().IndexOf ( ctx.searchText.ToLower(), 0 ) > -1;
		}

		/// <summary>
		/// Invoke blocks the worker until the UI thread has added the row, so the cap check below
		/// sees the row just added.
		/// </summary>
		private void AddSearchResult ( ListViewItem item, SearchContext ctx )
		{
			// ensure thread-safety
			if ( InvokeRequired )
			{
				AddSearchResultDelegate del = new AddSearchResultDelegate ( AddSearchResult );
				this.Invoke ( del, new object[] { item, ctx } );
				return;
			}
			_lvResults.Items.Add ( item );
			if ( _textMaxResultCount.Text != null && _textMaxResultCount.Text.Length > 0 )
			{
				try
				{
					// With max 5, a sixth add raises the count to 6, so that row is removed; the
					// count is back to 5, which equals max and sets maxReached.
					int max = int.Parse ( _textMaxResultCount.Text );
					// The shared list holds no more than max, whichever context adds: an add past it
					// is taken back, and each context that meets a full list is flagged. A zero or
					// negative max, or a value that fails to parse, sets no cap.
					if ( max > 0 && _lvResults.Items.Count > max )
						_lvResults.Items.Remove ( item );
					if ( _lvResults.Items.Count == max )
						ctx.maxReached = true;
				}
				catch ( Exception )
				{
					// not a number: no cap
				}
			}
		}

		/// <summary>
		/// Reads the schema's code-list table, keyed by list name.
		/// </summary>
		private void SearchCodeLists ( string context, SearchContext ctx )
		{
			// loop over the hashtable
			string desc = null;
			CodeList list;
            foreach (string key in _schema.CodeLists.Keys)
            {
				if ( ctx.maxReached )
					return;

				list = (CodeList)_schema.CodeLists[key];
				bool bMatch = MatchQueryToText ( key, ctx );

				// A matching list name yields one row with the bare name, and its values are not
				// examined.
				if ( ! bMatch ) // it didn't match the code name
                {
					// loop over all the code values
                    foreach (string val in list.Codes)
                    {
						if ( ctx.maxReached )
							return;

						bMatch = MatchQueryToText(val, ctx);
						if (!bMatch) // and still no match, ignore the value and search obj desc
                        {
							// The list's indexer gives the description for a code value, which is
							// tried only when the value itself does not match.
							desc = list[val];
							bMatch = MatchQueryToText ( desc, ctx );
						}
  
						// match found in code val or code desc, add to results
						if ( bMatch )
						{
							// Rows are "list/value", e.g. "States/NY", and the Location column
							// "Code Lists" is how Result_Click recognises them.
							ListViewItem item = new ListViewItem ( new string[] { String.Format("{0}/{1}", key, val), context } );
							AddSearchResult ( item, ctx );
						}
					}
				}
				else	// the key matched the query, add it without further ado
				{
					ListViewItem item = new ListViewItem ( new string[] { key, context } );
					AddSearchResult ( item, ctx );
				}
			} // foreach code list
		}

		/// <summary>
		/// Visits a tag, filters and matches it, then recurses through its data type's contents and
		/// its own children with depth + 1. Filters only decide whether this tag is listed, and
		/// recursion goes on even when the tag is filtered out.
		/// </summary>
		private void SearchTag ( AcordTag tag, AcordTag parent, string path, string context, SearchContext ctx, int depth )
		{
			// Depth starts at 0 and stops only when it exceeds the limit, so a limit of 3 searches
			// levels 0 to 3.
			if ( depth > _Config.MaxSearchDepth )
				return;

			if ( ctx.maxReached )
				return;

			if ( null == tag	)
				return;

			// Entity tags add no segment, so paths list only non-entity names, each after '/',
			// e.g. "" becomes "/Policy".
			if ( tag.TagType != "Entity" )
				path += '/' + tag.Name;

			bool bMatch = true;
			TagUsage usage		= null;
			TagContent content	= null;

			// Usage-specific content comes from the parent; the start tag has no parent, so it has
			// no content.
			if ( parent != null )
				usage = _schema.GetFullUsage(parent.ID);
			if ( usage != null )
				content = usage.GetContent(tag.ID);

            // Kept when the tag itself is deprecated, or when its usage under this parent is;
            // without content only the tag's own flag counts.
            if (ctx.bCheckDeprecated)
            {
                if (!tag.Deprecated && content != null && !content.Deprecated)
                    bMatch = false;
                else if (!tag.Deprecated && content == null)
                    bMatch = false;
            }

			// Without content the Required filter lets the tag through.
			if ( ctx.bCheckRequired && content != null && !content.Required )
				bMatch = false;

			if ( bMatch )
			{
                #region Search Applicable Tag Text For Matches
				// The name is always tested; descriptions, both the tag's and its usage's, only
				// when annotation searching is on.
				bMatch = MatchQueryToText ( tag.Name, ctx );
				if ( ! bMatch && ctx.bCheckAnnotation )
				{
					bMatch = MatchQueryToText ( tag.Description, ctx );
					if ( ! bMatch && content != null )
						bMatch = MatchQueryToText ( content.Description, ctx );
				}
				if ( bMatch )
				{
					ListViewItem item = new ListViewItem ( new string[] { path, context } );
					AddSearchResult ( item, ctx );
				}
                #endregion
			}

            #region Recursively Search The Tag Data Type If Present
            // recursively search the tag's data type
            DataType datatype = _schema.GetDataType(tag.DataTypeName);
            // A tag with a known data type searches that type's content list, with this tag passed
            // as the parent so each child's usage can be found.
            if (datatype != null)
            {
                // if this datatype has a content list, recursively search it. 
                usage = _schema.GetFullUsage(datatype);
                if (usage != null)
                {
                    foreach (TagContent child in usage.Contents)
                    {
                        try
                        {
                            SearchTag(_schema.GetTag(child.ID), tag, path, context, ctx, depth + 1);
                        }
                        catch (StackOverflowException)
                        {
                            // this really shouldn't ever happen, but whatever
                        }
                    }
                }
            }
            #endregion

            #region Recursively Search The Tag Children If Present
            // search the children also if there were any
            IEnumerator children = tag.Children;
            // Children are yielded as objects; a non-tag item becomes null and SearchTag returns
            // at once.
            while (children.MoveNext())
            {
                try
                {
                    AcordTag child = children.Current as AcordTag;
                    SearchTag(child, tag, path, context, ctx, depth + 1);
                }
                catch (StackOverflowException)
                {
                    // noop
                }
            }
            #endregion
		}
		#endregion

		#region Non-safe UI Thread Helpers
		/// <summary>
		/// Lets the worker that finishes last restore the button label from its own thread.
		/// </summary>
		private void SetSearchButtonText ( string text )
		{
			// ensure thread-safety in updating the window text
			if ( this.InvokeRequired ) // then we're on a non-ui thread; re-direct to the ui thread
			{
				SearchButtonTextDelegate del = new SearchButtonTextDelegate ( SetSearchButtonText );
				this.Invoke ( del, new object[] { text } );
				return;
			}
			_btnSearch.Text = text;
		}

		private void UpdateStatus ( string msg )
		{
			// ensure thread-safety in updating the window text
			if ( this.InvokeRequired ) // then we're on a non-ui thread; re-direct to the ui thread
			{
				UpdateStatusDelegate del = new UpdateStatusDelegate ( UpdateStatus );
				this.Invoke ( del, new object[] { msg } );
				return;
			}
			_statusMessage.Text = msg;
		}

        /// <summary>
        /// Hides the status window on the UI thread.
        /// </summary>
        private void HideStatus()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(HideStatus));
                return;
            }
            _Status.Hide();
        }

        private void ShowSearchError(string msg)
        {
            if (InvokeRequired)
            {
                // Reuses the status delegate, since it has the same single-string signature.
                Invoke(new UpdateStatusDelegate(ShowSearchError), new object[] { msg });
                return;
            }
            MessageBox.Show(this, "An error occured while searching:\n" + msg);
        }
        #endregion

		/// <summary>
		/// Thread body. One context may ask for the specification, code lists or both, and the
		/// phases run in that order.
		/// </summary>
		private void DoSearchProc ( object obj )
		{
			SearchContext ctx = (SearchContext)obj;

			try
			{
				UpdateStatus("Searching ACORD specification.\nThis may take several minutes.");
				if ( ctx.bCheckSpec )
				{
					// Unlike other searches, a search from the selected tag starts at that tag
					// with its path, so result paths stay complete.
					if ( ctx.bSearchSelected )
						SearchTag ( _SelectedTag != null ? _SelectedTag : _schema.RootTag,
							null,
							_SelectedPath != null ? _SelectedPath : "",
							"Specification",
							ctx, 0 );
					else
						SearchTag ( _schema.RootTag,
							null,
							"",
							"Specification",
							ctx, 0 );
				}

				if ( ctx.bCheckCodeLists )
				{
					// On several processors the code-list thread runs alongside the specification
					// thread, and the status line is left as it is.
					if ( Environment.ProcessorCount == 1 )
                        UpdateStatus("Searching code lists.");
					if ( _schema.CodeLists != null && _schema.CodeLists.Count > 0 )
						SearchCodeLists ( "Code Lists", ctx );
				}

                HideStatus();
			}
			catch ( ThreadAbortException )
			{
				// noop
			}
			catch ( Exception e )
			{
				HideStatus();
				ShowSearchError ( e.Message );
			}

			// An aborted thread never gets here, because the runtime re-raises
			// ThreadAbortException at the end of its catch block. Only a thread that finishes or
			// fails removes itself, and the last one to do so resets the button and reports the
			// count. It does so after leaving the lock, which closing the window takes on the UI
			// thread that these calls wait for.
			bool bLast;
			lock ( _SearchThreads )
			{
				_SearchThreads.Remove ( Thread.CurrentThread );
				bLast = _SearchThreads.Count == 0;
			}
			// Button reset, result count box and final status happen once per search, from
			// whichever worker empties the list.
			if ( bLast )
			{
				SetSearchButtonText ( "Search" );
				ShowSearchResult ();
                UpdateStatus("Searching completed.");
			}
		}

		/// <summary>
		/// Reports how many rows the list holds, after any capping.
		/// </summary>
		private void ShowSearchResult ()
		{
			// the message box is shown on the UI thread, as the other helpers do
			if ( InvokeRequired )
			{
				this.Invoke ( new MethodInvoker(ShowSearchResult) );
				return;
			}
			MessageBox.Show ( this, "Your search returned " + _lvResults.Items.Count + " results." );
		}

		/// <summary>
		/// Abort raises ThreadAbortException in each worker, which DoSearchProc catches without
		/// reporting an error.
		/// </summary>
		private void StopSearchThreads ()
		{
			if ( _SearchThreads == null )
				return;

			lock ( _SearchThreads )
			{
				if ( _SearchThreads.Count > 0 )
				{
					// this is here b/c when a thread gets aborted, it calls this funct from its exception handler, ad inf
					List<Thread> threads = _SearchThreads;
					// Later searches register their threads in this fresh list, not in the one
					// being aborted.
					_SearchThreads = new List<Thread>();

					foreach ( Thread thread in threads )
						thread.Abort();
				}
			}
		}

		/// <summary>
		/// The button's label doubles as the running state: "Stop" means a search is under way.
		/// </summary>
		private void Search_Click(object sender, System.EventArgs e)
		{
			if ( _btnSearch.Text.Equals ( "Stop" ) )
			{
				StopSearchThreads ();
				_btnSearch.Text = "Search";
				return;
			}

			// Blank or whitespace-only text is refused before any thread starts.
			if ( null == _cboSearch.Text || _cboSearch.Text.Trim().Length == 0 )
			{
				MessageBox.Show ( this, "Please enter or select some search text." );
				_cboSearch.Focus ();
				return;
			}

			// Kept once among the last searches, which Window_Closing saves.
			if ( ! _cboSearch.Items.Contains ( _cboSearch.Text ) )
				_cboSearch.Items.Add ( _cboSearch.Text );

			// DoEvents lets the cleared list repaint before the workers begin adding rows.
			_lvResults.Items.Clear();
            Application.DoEvents();

			// On several processors, code lists and the specification each get their own thread
			// and their own context. Each context sets only one of bCheckCodeLists or bCheckSpec,
			// so each DoSearchProc runs a single phase. The list stays locked until every thread
			// is in it, so none can find it empty and report the end early.
			Monitor.Enter ( _SearchThreads );
			// With both sources checked this starts two threads, with one only it starts one.
			if ( Environment.ProcessorCount > 1 )
			{
                // create a thread for codelists
				if ( _checkCodeLists.Checked )
				{
					SearchContext ctx = new SearchContext();
					ctx.searchText      = _cboSearch.Text;
					ctx.bCheckCodeLists = _checkCodeLists.Checked;
					ctx.bCheckAnnotation= _checkAnnotation.Checked;
					ctx.bCheckDeprecated= _checkDeprecated.Checked;
					ctx.bCheckRequired  = _checkRequired.Checked;
					ctx.bSearchSelected = _checkSearchSelected.Checked && _checkSearchSelected.Enabled;
					ctx.bMatchCase      = _checkMatchCase.Checked;
					ctx.bMatchExact     = _checkExactMatch.Checked;
					ctx.bRegex          = _radioTypeRegex.Checked;
					ctx.bWildcard       = _radioTypeWildcard.Checked;

					Thread thread = new Thread( new ParameterizedThreadStart ( DoSearchProc ) );
					thread.IsBackground = true;
					thread.Start ( ctx );
					_SearchThreads.Add ( thread );
				}

                // create a thread for tags
				if ( _checkSpecification.Checked )
				{
					SearchContext ctx = new SearchContext();
					ctx.searchText      = _cboSearch.Text;
					ctx.bCheckSpec      = _checkSpecification.Checked;
					ctx.bCheckAnnotation= _checkAnnotation.Checked;
					ctx.bCheckDeprecated= _checkDeprecated.Checked;
					ctx.bCheckRequired  = _checkRequired.Checked;
					ctx.bSearchSelected = _checkSearchSelected.Checked && _checkSearchSelected.Enabled;
					ctx.bMatchCase      = _checkMatchCase.Checked;
					ctx.bMatchExact     = _checkExactMatch.Checked;
					ctx.bRegex          = _radioTypeRegex.Checked;
					ctx.bWildcard       = _radioTypeWildcard.Checked;

					Thread thread = new Thread( new ParameterizedThreadStart ( DoSearchProc ) );
					thread.IsBackground = true;
					thread.Start ( ctx );
					_SearchThreads.Add ( thread );
				}
			}
			else
			{
				// On one processor a single context carries both phase flags, and DoSearchProc
				// runs them one after the other.
				SearchContext ctx = new SearchContext();
				ctx.searchText      = _cboSearch.Text;
                ctx.bCheckAnnotation= _checkAnnotation.Checked;
                ctx.bCheckCodeLists = _checkCodeLists.Checked;
                ctx.bCheckDeprecated= _checkDeprecated.Checked;
                ctx.bCheckRequired  = _checkRequired.Checked;
                ctx.bCheckSpec      = _checkSpecification.Checked;
                ctx.bSearchSelected = _checkSearchSelected.Checked && _checkSearchSelected.Enabled;
                ctx.bMatchCase      = _checkMatchCase.Checked;
                ctx.bMatchExact     = _checkExactMatch.Checked;
                ctx.bRegex          = _radioTypeRegex.Checked;
				ctx.bWildcard       = _radioTypeWildcard.Checked;

				Thread thread = new Thread( new ParameterizedThreadStart ( DoSearchProc ) );
				thread.IsBackground = true;
				thread.Start ( ctx );
				_SearchThreads.Add ( thread );
			}
			Monitor.Exit ( _SearchThreads );
			// The label is set after the threads are registered; the last worker to finish sets it
			// back to "Search".
			_btnSearch.Text = "Stop";
		}

		/// <summary>
		/// Raised on ItemActivate, e.g. a double-click; with no selection nothing is raised.
		/// </summary>
		private void Result_Click(object sender, System.EventArgs e)
		{
			if ( _lvResults.SelectedItems.Count == 0 )
				return;
			string path = _lvResults.SelectedItems[0].SubItems[0].Text;
			string location =_lvResults.SelectedItems[0].SubItems[1].Text;

			// Anything whose location is not "Code Lists" is treated as a specification path.
			SearchResultClickEventArgs.PathLocation pl = SearchResultClickEventArgs.PathLocation.Specification;
			if ( location == "Code Lists" )
				pl = SearchResultClickEventArgs.PathLocation.CodeList;

			SearchResultClickEventArgs args = new SearchResultClickEventArgs ( path, pl );
			OnSearchResultClick ( sender, args );
		}

		/// <summary>
		/// Restores past search texts into the combo box's drop-down list.
		/// </summary>
		private void Window_Load(object sender, System.EventArgs e)
		{
			string key = (string)MainWindow.RegConfig["LastSearches"];
			if ( key != null )
			{
				// Closing writes a trailing comma, so "Policy,Claim," splits into "Policy",
				// "Claim" and an empty piece, and the empty piece is skipped.
				string[] keys = key.Split(',');
				for ( int i=0; i<keys.Length; i++ )
					if ( keys[i].Length > 0 )
						_cboSearch.Items.Add ( keys[i] );
			}
		}

		// HANDLERS
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Workers are stopped before the window goes away, since they call back into its
			// controls through Invoke.
			StopSearchThreads ();

			// Every combo entry is followed by a comma, including the last.
			StringBuilder builder = new StringBuilder();
			foreach ( string key in _cboSearch.Items )
			{
				builder.Append ( key );
				builder.Append ( ',' );
			}
			MainWindow.RegConfig["LastSearches"] = builder.ToString();
		}

		/// <summary>
		/// Match Case and Match Exactly affect only the default mode, so they are enabled only
		/// while Default is checked.
		/// </summary>
		private void _radioTypeDefault_CheckedChanged(object sender, System.EventArgs e)
		{
			_checkExactMatch.Enabled = _radioTypeDefault.Checked;
			_checkMatchCase.Enabled = _radioTypeDefault.Checked;
		}
	}
}

/*
 * Loads one or two numeric series from files, plots them in pbTS, and on Show Tree turns each
 * sliding window into a symbol word via SuffixTree.BuildMatrix, inserts the words into a Tree and
 * draws it in pbTree as a full grid whose branch widths and colors come from node counts. Clicking
 * a node redraws its subtree in pbZoomIn, and clicking a branch plots its subsequences in pbSubseq
 * and highlights them in pbTS. Fields carry all shared state: view range and scale, the zoomed
 * path, the redraw flags and the ranked surprising paths. A file must be opened and Show Tree run
 * before tree clicks act, since the mouse handlers return while t is null.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace TORLENIA.TimeSeries
{
    /// <summary>
    /// All state lives in instance fields that the event handlers read and write, so each handler's
    /// result depends on which handlers the user has already triggered.
    /// </summary>
    public class VizTree : System.Windows.Forms.Form
    {
        #region Constant Variables and Objects

        /// <summary>
        /// Printed by menuPrint_Click; its PrintPage event is wired in the constructor to
        /// printDoc_PrintPage.
        /// </summary>
        private System.Drawing.Printing.PrintDocument printDoc=new System.Drawing.Printing.PrintDocument();
        /// <summary>
        /// Caps the length of the ranked surprising list in InsertSurprise, and also serves as the
        /// starting root_pos, the x pixel of the root node in DrawTree and GetNodeIndex.
        /// </summary>
        private const int MAX_SURPRISE=10;
       
        /// <summary>
        /// Set by the KeyDown handlers and read by the KeyPress that follows the same key; both
        /// text boxes share this one flag.
        /// </summary>
        private bool nonNumberEntered=false;
        private double default_scale;
        /// <summary>
        /// Step in samples for the scroll buttons and the tick spacing on the x axis; file loads
        /// set it back to 100 and the zoom buttons set it to a quarter of the visible sample count.
        /// </summary>
        private int SCROLL_INCREMENT=100;
        /// <summary>
        /// Weight of the branch last shown in pbSubseq; passed with curOffset to Plot so scrolling
        /// and zooming keep the same highlights and the same split between the two series.
        /// </summary>
        private int curWeight=0;
        /// <summary>
        /// Its NR_OPT and NORM are copied into NR_option and NORM each time Show Tree is clicked,
        /// so changes take effect only on the next build.
        /// </summary>
        private Options Op=new Options(3,true);

        private bool bMouseMoved=false;

        #endregion

        #region Timeseries Data and Suffix Tree/Tree

        /// <summary>
        /// Stays null until Show Tree; both tree mouse handlers return immediately while it is
        /// null.
        /// </summary>
        private Tree t=null;
        /// <summary>
        /// Replaced by each Open; BuildMatrix is called on it for the first series with the current
        /// window length.
        /// </summary>
        private SuffixTree s;
        /// <summary>
        /// Created only when a second file is loaded; Show Tree uses it only when added_second is
        /// set and alData2 has values.
        /// </summary>
        private SuffixTree s2;

        /// <summary>
        /// Number of symbol words from the first series; DrawTree uses it as the denominator for
        /// branch widths.
        /// </summary>
        private int	total_weight;
        /// <summary>
        /// Number of symbol words from the second series, used the same way when the second or
        /// difference view is drawn.
        /// </summary>
        private int total_weight2;

        /// <summary>
        /// Values of the first series as boxed doubles; every reader casts each element with
        /// (double).
        /// </summary>
        private ArrayList alData=new ArrayList();
        private ArrayList alData2 = new ArrayList();

        /// <summary>
        /// Sliding window length in samples; also the number of points each highlighted or overlaid
        /// subsequence spans.
        /// </summary>
        private int window_len;
        /// <summary>
        /// Number of symbols per word, which is also the depth of the deepest tree level drawn.
        /// </summary>
        private int num_seg;
        private byte alphabet_size;
        private byte NR_option;
        private bool NORM;

        /// <summary>
        /// Paths (byte arrays of 1-based symbols) of at most MAX_SURPRISE leaves, kept in the same
        /// order as the parallel scores list, highest score first.
        /// </summary>
        private ArrayList surprising=new ArrayList();
        private ArrayList scores=new ArrayList();
        #endregion

        /// <summary>
        /// Root is drawn at this x pixel; GetNodeIndex measures root clicks against the same value.
        /// </summary>
        private int root_pos=MAX_SURPRISE;
        /// <summary>
        /// Pixels per sample in pbTS; Plot compares it with the whole-series scale to decide
        /// whether the view is zoomed.
        /// </summary>
        private double plot_scale;

        /// <summary>
        /// Size of the screen working area; the constructor lays out every panel as fractions of
        /// these two values.
        /// </summary>
        private int w=SystemInformation.WorkingArea.Width;
        private int h=SystemInformation.WorkingArea.Height;

        /// <summary>
        /// First sample index drawn in pbTS; moved by the scroll buttons in steps of
        /// SCROLL_INCREMENT.
        /// </summary>
        private int start_pos=0;
        /// <summary>
        /// Last sample index drawn; recomputed by Plot and by the zoom buttons from start_pos, the
        /// panel width and plot_scale.
        /// </summary>
        private int end_pos=0;
        /// <summary>
        /// Net count of zoom-ins; Zoom Out disables itself when this returns to 0.
        /// </summary>
        private int zoom_level=0;
        /// <summary>
        /// Net count of right scroll steps; Plot enables the left button whenever it is above 0.
        /// </summary>
        private int scroll=0;

        /// <summary>
        /// Length of the longer loaded series; whole-view scale and right-edge clamping use it.
        /// </summary>
        private int max_len=0;
        /// <summary>
        /// Start offsets of the windows under the branch last shown in pbSubseq; used as highlight
        /// positions on every replot.
        /// </summary>
        private ArrayList curOffset=new ArrayList();
        /// <summary>
        /// Absolute path of symbols from the root to the node last clicked; a single 0 as first
        /// element marks the root, which is the state Initialize sets.
        /// </summary>
        private byte[] pathZoomedIn=new byte[1];

        /// <summary>
        /// Set once a second file is loaded; Plot draws alData2 and Show Tree builds from it only
        /// when this is true.
        /// </summary>
        private bool added_second=false;

        
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuOpen;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.OpenFileDialog dlgOpenFile;
        private System.Windows.Forms.Label labelFilename;
        private System.Windows.Forms.PictureBox pbTree;
        private System.Windows.Forms.PictureBox pbTS;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox groupBoxParam;
        private System.Windows.Forms.TextBox txtWindowLen;
        private System.Windows.Forms.TextBox txtNumSeg;
        private System.Windows.Forms.ComboBox comboAlphabet;
        private System.Windows.Forms.Button buttonShowTree;
        private System.Windows.Forms.PictureBox pbZoomIn;
        private System.Windows.Forms.PictureBox pbSubseq;
        private System.Windows.Forms.Button buttonOption;
        private System.Windows.Forms.MenuItem menuAdd;
        private System.Windows.Forms.Button buttonAddData;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton radioViewFirst;
        private System.Windows.Forms.RadioButton radioViewSecond;
        private System.Windows.Forms.RadioButton radioViewDiff;
        private System.Windows.Forms.MenuItem menuPrint;
        private System.Windows.Forms.Label labelFilename2;
        private System.Windows.Forms.Button buttonLeft;
        private System.Windows.Forms.Button buttonRight;
        private System.Windows.Forms.Button buttonZoomOut;
        private System.Windows.Forms.Button buttonZoomIn;
        private System.Windows.Forms.Button buttonReset;

        #region Helper Variable

        /// <summary>
        /// False when DrawTree runs from Show Tree, so node x,y and the surprise ranking are
        /// stored; set true by pbTree clicks so later drawings into pbZoomIn only update
        /// x_tmp,y_tmp and keep the ranking.
        /// </summary>
        private bool REDRAW;
        /// <summary>
        /// True for clicks in pbTree and false for clicks in pbZoomIn; selects which stored
        /// coordinates GetClosestBranch uses, the hit tolerance in GetNodeIndex, and whether paths
        /// are taken relative to pathZoomedIn.
        /// </summary>
        private bool ZOOM_IN_ORIGINAL;

        #endregion
        /// <summary>
        /// Overrides the designer layout with positions computed from the working area: file names
        /// on top, pbTS with the navigation buttons above it, parameters to its right, pbTree
        /// below, and pbZoomIn over pbSubseq on the right.
        /// </summary>
        public VizTree()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // User defined initialization code
            ClientSize = new System.Drawing.Size(w, h);
            // Labels sit 1.5% of the width from the left, at 1% and 3% of the height from the top.
            labelFilename.Location = new System.Drawing.Point((int)(w*0.015), (int)(h*0.01));
            labelFilename2.Location= new System.Drawing.Point((int)(w*0.015), (int)(h*0.03));
            labelFilename.ForeColor=Color.Blue;
            labelFilename2.ForeColor=Color.DarkGreen;

            // top is the first free row under the second file name; pbTS and the parameter box
            // both start there.
            int top=(int)(h*0.03)+labelFilename2.Size.Height;
            int next_top=top;

            this.pbTS.Location = new System.Drawing.Point((int)(w*0.015), next_top);
            // pbTS keeps a fixed 196 px height, and next_top advances by the same amount so pbTree
            // starts just below it.
            this.pbTS.Size = new System.Drawing.Size((int)(w*0.6), 196);
            next_top=next_top+196;
            
            
            this.groupBoxParam.Location = new System.Drawing.Point((int)(w*0.63), top);

            int buttonWidth=buttonLeft.Width;
            int buttonHeight=buttonLeft.Height;

            pbTree.Location = new System.Drawing.Point((int)(w*0.015), (next_top+ (int)(h*0.015)));
            // Buttons are right-aligned to pbTS, each placed left of the previous one, and raised
            // above pbTS by their height plus 0.5% of the screen height.
            buttonLeft.Location= new System.Drawing.Point( pbTS.Right - (2*buttonWidth),(int)(pbTS.Top-buttonHeight-(h*0.005)));
            buttonRight.Location= new System.Drawing.Point( pbTS.Right - buttonWidth,(int)(pbTS.Top-buttonHeight-(h*0.005)));
            buttonZoomOut.Location=new System.Drawing.Point( buttonLeft.Left - buttonZoomOut.Width, (int)(pbTS.Top-buttonHeight-(h*0.005)) );
            buttonZoomIn.Location=new System.Drawing.Point( buttonZoomOut.Left - buttonZoomIn.Width, (int)(pbTS.Top-buttonHeight-(h*0.005)) );
            buttonReset.Location=new System.Drawing.Point(groupBoxParam.Left, buttonLeft.Top);

            // pbTree gets the height left below pbTS minus 10% of the screen, leaving room for the
            // menu and borders.
            int tree_gb_size=h-next_top -(int)(h*0.1);
            pbTree.Size = new System.Drawing.Size((int)(w*0.6), tree_gb_size);
            
            // for zoom in tree and subsequences
            this.pbZoomIn.Location = new System.Drawing.Point((int)(w*0.63), (next_top+(int)(h*0.015)));
            // pbZoomIn takes half of the height left under pbTS, and pbSubseq is placed under it
            // with most of the rest.
            int tree_zm_height=(int)((h-next_top-(int)(h*0.015))*0.5);
            this.pbZoomIn.Size = new System.Drawing.Size((int)(w*0.35), tree_zm_height);
            // Mouse handlers for the two tree panels are attached here rather than in
            // InitializeComponent.
            pbZoomIn.MouseUp+= new MouseEventHandler(pbZoomIn_MouseUp);

            this.pbSubseq.Location = new System.Drawing.Point((int)(w*0.63), (next_top+(int)(h*0.03)+tree_zm_height));
            this.pbSubseq.Size = new System.Drawing.Size((int)(w*0.35), h-next_top-tree_zm_height-(int)(h*0.115));

            pbTree.MouseUp+=new MouseEventHandler(pbTree_MouseUp);
            printDoc.PrintPage+=new System.Drawing.Printing.PrintPageEventHandler(printDoc_PrintPage);

            // The layout above already fits the screen, so it is not scaled again for the font.
            AutoScale=false;

            // end user defined initialization

            Initialize();
        }

        /// <summary>
        /// Returns the form to its no-data state: parameters back to 32, 4 and alphabet 4, only the
        /// first-series view enabled, navigation and parameter controls disabled, and all selection
        /// lists emptied; called by the constructor and by Reset.
        /// </summary>
        public void Initialize()
        {
            NR_option=3;
            NORM=true;
            // A one-element array holds 0, the marker GetNode and the zoom handler read as the
            // root.
            pathZoomedIn=new byte[1];
            root_pos=MAX_SURPRISE;
            radioViewSecond.Enabled=false;
            radioViewDiff.Enabled=false;
            this.radioViewFirst.Checked=true;
            
            buttonLeft.Enabled=false;
            buttonRight.Enabled=false;
            buttonZoomIn.Enabled=false;
            buttonZoomOut.Enabled=false;
            buttonReset.Enabled=false;

            labelFilename.Text="";
            labelFilename2.Text="";

            groupBoxParam.Enabled=false;
            menuAdd.Enabled=false;
            scroll=0;
            start_pos=0;
            zoom_level=0;
            curWeight=0;
            t=null;

            // Index 2 in the list 2..10 selects an alphabet size of 4.
            comboAlphabet.SelectedIndex=2;
            txtNumSeg.Text="4";
            txtWindowLen.Text="32";

            Op.NR_OPT=3;
            Op.NORM=true;

            // Lists are cleared in place, so other fields that refer to the same list objects see
            // them empty as well.
            alData.Clear();
            alData2.Clear();
            curOffset.Clear();
            surprising.Clear();
            scores.Clear();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pbTree = new System.Windows.Forms.PictureBox();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuOpen = new System.Windows.Forms.MenuItem();
            this.menuAdd = new System.Windows.Forms.MenuItem();
            this.menuPrint = new System.Windows.Forms.MenuItem();
            this.dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
            this.pbTS = new System.Windows.Forms.PictureBox();
            this.labelFilename = new System.Windows.Forms.Label();
            this.groupBoxParam = new System.Windows.Forms.GroupBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioViewDiff = new System.Windows.Forms.RadioButton();
            this.radioViewSecond = new System.Windows.Forms.RadioButton();
            this.radioViewFirst = new System.Windows.Forms.RadioButton();
            this.buttonAddData = new System.Windows.Forms.Button();
            this.buttonOption = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.txtWindowLen = new System.Windows.Forms.TextBox();
            this.txtNumSeg = new System.Windows.Forms.TextBox();
            this.comboAlphabet = new System.Windows.Forms.ComboBox();
            this.buttonShowTree = new System.Windows.Forms.Button();
            this.pbZoomIn = new System.Windows.Forms.PictureBox();
            this.pbSubseq = new System.Windows.Forms.PictureBox();
            this.labelFilename2 = new System.Windows.Forms.Label();
            this.buttonLeft = new System.Windows.Forms.Button();
            this.buttonRight = new System.Windows.Forms.Button();
            this.buttonZoomOut = new System.Windows.Forms.Button();
            this.buttonZoomIn = new System.Windows.Forms.Button();
            this.buttonReset = new System.Windows.Forms.Button();
            this.groupBoxParam.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pbTree
            // 
            this.pbTree.BackColor = System.Drawing.Color.White;
            this.pbTree.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbTree.Location = new System.Drawing.Point(16, 248);
            this.pbTree.Name = "pbTree";
            this.pbTree.Size = new System.Drawing.Size(536, 416);
            this.pbTree.TabIndex = 0;
            this.pbTree.TabStop = false;
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1});
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuOpen,
            this.menuAdd,
            this.menuPrint});
            this.menuItem1.Text = "File";
            // 
            // menuOpen
            // 
            this.menuOpen.Index = 0;
            this.menuOpen.Text = "Open...";
            this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
            // 
            // menuAdd
            // 
            this.menuAdd.Enabled = false;
            this.menuAdd.Index = 1;
            this.menuAdd.Text = "Add...";
            this.menuAdd.Click += new System.EventHandler(this.menuAdd_Click);
            // 
            // menuPrint
            // 
            this.menuPrint.Index = 2;
            this.menuPrint.Text = "Print";
            this.menuPrint.Click += new System.EventHandler(this.menuPrint_Click);
            // 
            // dlgOpenFile
            // 
            this.dlgOpenFile.Filter = "Text Documents (*.txt)|*.txt|Data Files (*.dat)|*.dat|All Files|*.*";
            this.dlgOpenFile.FilterIndex = 2;
            // 
            // pbTS
            // 
            this.pbTS.BackColor = System.Drawing.Color.White;
            this.pbTS.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbTS.Location = new System.Drawing.Point(16, 40);
            this.pbTS.Name = "pbTS";
            this.pbTS.Size = new System.Drawing.Size(536, 192);
            this.pbTS.TabIndex = 1;
            this.pbTS.TabStop = false;
            // 
            // labelFilename
            // 
            this.labelFilename.Location = new System.Drawing.Point(24, 8);
            this.labelFilename.Name = "labelFilename";
            this.labelFilename.Size = new System.Drawing.Size(776, 24);
            this.labelFilename.TabIndex = 2;
            // 
            // groupBoxParam
            // 
            this.groupBoxParam.Controls.Add(this.groupBox1);
            this.groupBoxParam.Controls.Add(this.buttonAddData);
            this.groupBoxParam.Controls.Add(this.buttonOption);
            this.groupBoxParam.Controls.Add(this.label3);
            this.groupBoxParam.Controls.Add(this.label2);
            this.groupBoxParam.Controls.Add(this.label1);
            this.groupBoxParam.Controls.Add(this.txtWindowLen);
            this.groupBoxParam.Controls.Add(this.txtNumSeg);
            this.groupBoxParam.Controls.Add(this.comboAlphabet);
            this.groupBoxParam.Controls.Add(this.buttonShowTree);
            this.groupBoxParam.Enabled = false;
            this.groupBoxParam.Location = new System.Drawing.Point(568, 36);
            this.groupBoxParam.Name = "groupBoxParam";
            this.groupBoxParam.Size = new System.Drawing.Size(312, 196);
            this.groupBoxParam.TabIndex = 3;
            this.groupBoxParam.TabStop = false;
            this.groupBoxParam.Text = "SAX Parameters";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioViewDiff);
            this.groupBox1.Controls.Add(this.radioViewSecond);
            this.groupBox1.Controls.Add(this.radioViewFirst);
            this.groupBox1.Location = new System.Drawing.Point(24, 96);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(176, 88);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Tree View";
            // 
            // radioViewDiff
            // 
            this.radioViewDiff.Location = new System.Drawing.Point(24, 60);
            this.radioViewDiff.Name = "radioViewDiff";
            this.radioViewDiff.TabIndex = 2;
            this.radioViewDiff.Text = "Difference Tree";
            // 
            // radioViewSecond
            // 
            this.radioViewSecond.Location = new System.Drawing.Point(24, 38);
            this.radioViewSecond.Name = "radioViewSecond";
            this.radioViewSecond.Size = new System.Drawing.Size(128, 24);
            this.radioViewSecond.TabIndex = 1;
            this.radioViewSecond.Text = "Second Time Series";
            // 
            // radioViewFirst
            // 
            this.radioViewFirst.Checked = true;
            this.radioViewFirst.Location = new System.Drawing.Point(24, 16);
            this.radioViewFirst.Name = "radioViewFirst";
            this.radioViewFirst.Size = new System.Drawing.Size(144, 24);
            this.radioViewFirst.TabIndex = 0;
            this.radioViewFirst.TabStop = true;
            this.radioViewFirst.Text = "First Time Series";
            // 
            // buttonAddData
            // 
            this.buttonAddData.Location = new System.Drawing.Point(216, 108);
            this.buttonAddData.Name = "buttonAddData";
            this.buttonAddData.TabIndex = 7;
            this.buttonAddData.Text = "Add Data";
            this.buttonAddData.Click += new System.EventHandler(this.buttonAddData_Click);
            // 
            // buttonOption
            // 
            this.buttonOption.Location = new System.Drawing.Point(216, 132);
            this.buttonOption.Name = "buttonOption";
            this.buttonOption.TabIndex = 6;
            this.buttonOption.Text = "Advanced";
            this.buttonOption.Click += new System.EventHandler(this.buttonOption_Click);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(25, 72);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(96, 16);
            this.label3.TabIndex = 2;
            this.label3.Text = "Alphabet Size";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(24, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(144, 24);
            this.label2.TabIndex = 1;
            this.label2.Text = "# of Symbols per Window";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(24, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(120, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "Sliding Window Length";
            // 
            // txtWindowLen
            // 
            this.txtWindowLen.Location = new System.Drawing.Point(224, 22);
            this.txtWindowLen.MaxLength = 3;
            this.txtWindowLen.Name = "txtWindowLen";
            this.txtWindowLen.Size = new System.Drawing.Size(64, 20);
            this.txtWindowLen.TabIndex = 0;
            this.txtWindowLen.Text = "32";
            this.txtWindowLen.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtWindowLen_KeyDown);
            this.txtWindowLen.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtWindowLen_KeyPress);
            // 
            // txtNumSeg
            // 
            this.txtNumSeg.Location = new System.Drawing.Point(224, 44);
            this.txtNumSeg.MaxLength = 2;
            this.txtNumSeg.Name = "txtNumSeg";
            this.txtNumSeg.Size = new System.Drawing.Size(64, 20);
            this.txtNumSeg.TabIndex = 1;
            this.txtNumSeg.Text = "4";
            this.txtNumSeg.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtNumSeg_KeyDown);
            this.txtNumSeg.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtNumSeg_KeyPress);
            // 
            // comboAlphabet
            // 
            this.comboAlphabet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboAlphabet.Items.AddRange(new object[] {
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10"});
            this.comboAlphabet.Location = new System.Drawing.Point(224, 67);
            this.comboAlphabet.Name = "comboAlphabet";
            this.comboAlphabet.Size = new System.Drawing.Size(64, 21);
            this.comboAlphabet.TabIndex = 2;
            // 
            // buttonShowTree
            // 
            this.buttonShowTree.Enabled = false;
            this.buttonShowTree.Location = new System.Drawing.Point(216, 156);
            this.buttonShowTree.Name = "buttonShowTree";
            this.buttonShowTree.TabIndex = 4;
            this.buttonShowTree.Text = "Show Tree";
            this.buttonShowTree.Click += new System.EventHandler(this.buttonShowTree_Click);
            // 
            // pbZoomIn
            // 
            this.pbZoomIn.BackColor = System.Drawing.Color.White;
            this.pbZoomIn.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbZoomIn.Location = new System.Drawing.Point(568, 248);
            this.pbZoomIn.Name = "pbZoomIn";
            this.pbZoomIn.Size = new System.Drawing.Size(280, 176);
            this.pbZoomIn.TabIndex = 5;
            this.pbZoomIn.TabStop = false;
            // 
            // pbSubseq
            // 
            this.pbSubseq.BackColor = System.Drawing.Color.White;
            this.pbSubseq.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbSubseq.Location = new System.Drawing.Point(568, 440);
            this.pbSubseq.Name = "pbSubseq";
            this.pbSubseq.Size = new System.Drawing.Size(280, 224);
            this.pbSubseq.TabIndex = 6;
            this.pbSubseq.TabStop = false;
            // 
            // labelFilename2
            // 
            this.labelFilename2.Location = new System.Drawing.Point(16, 16);
            this.labelFilename2.Name = "labelFilename2";
            this.labelFilename2.Size = new System.Drawing.Size(776, 23);
            this.labelFilename2.TabIndex = 7;
            // 
            // buttonLeft
            // 
            this.buttonLeft.Location = new System.Drawing.Point(472, 8);
            this.buttonLeft.Name = "buttonLeft";
            this.buttonLeft.Size = new System.Drawing.Size(40, 32);
            this.buttonLeft.TabIndex = 8;
            this.buttonLeft.Text = "<--";
            this.buttonLeft.Click += new System.EventHandler(this.buttonLeft_Click);
            // 
            // buttonRight
            // 
            this.buttonRight.Location = new System.Drawing.Point(512, 8);
            this.buttonRight.Name = "buttonRight";
            this.buttonRight.Size = new System.Drawing.Size(40, 32);
            this.buttonRight.TabIndex = 9;
            this.buttonRight.Text = "-->";
            this.buttonRight.Click += new System.EventHandler(this.buttonRight_Click);
            // 
            // buttonZoomOut
            // 
            this.buttonZoomOut.Location = new System.Drawing.Point(424, 8);
            this.buttonZoomOut.Name = "buttonZoomOut";
            this.buttonZoomOut.Size = new System.Drawing.Size(40, 32);
            this.buttonZoomOut.TabIndex = 10;
            this.buttonZoomOut.Text = "Zoom Out";
            this.buttonZoomOut.Click += new System.EventHandler(this.buttonZoomOut_Click);
            // 
            // buttonZoomIn
            // 
            this.buttonZoomIn.Location = new System.Drawing.Point(384, 8);
            this.buttonZoomIn.Name = "buttonZoomIn";
            this.buttonZoomIn.Size = new System.Drawing.Size(40, 32);
            this.buttonZoomIn.TabIndex = 11;
            this.buttonZoomIn.Text = "Zoom   In";
            this.buttonZoomIn.Click += new System.EventHandler(this.buttonZoomIn_Click);
            // 
            // buttonReset
            // 
            this.buttonReset.Location = new System.Drawing.Point(568, 8);
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.TabIndex = 12;
            this.buttonReset.Text = "Reset";
            this.buttonReset.Click += new System.EventHandler(this.buttonReset_Click);
            // 
            // VizTree
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(968, 676);
            this.Controls.Add(this.buttonReset);
            this.Controls.Add(this.buttonZoomIn);
            this.Controls.Add(this.buttonZoomOut);
            this.Controls.Add(this.buttonRight);
            this.Controls.Add(this.buttonLeft);
            this.Controls.Add(this.labelFilename2);
            this.Controls.Add(this.pbSubseq);
            this.Controls.Add(this.pbZoomIn);
            this.Controls.Add(this.labelFilename);
            this.Controls.Add(this.pbTS);
            this.Controls.Add(this.pbTree);
            this.Controls.Add(this.groupBoxParam);
            this.Menu = this.mainMenu1;
            this.Name = "VizTree";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "VizTree";
            this.groupBoxParam.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region Data Input, Plot, Build Tree, and Display Tree

        /// <summary>
        /// Loads the first series and resets the view to show it all: scale fits the longer loaded
        /// series, scrolling starts at 0, controls are enabled, the tree and its panels are
        /// blanked, and the series is plotted with no highlight.
        /// </summary>
        private void menuOpen_Click(object sender, System.EventArgs e)
        {
            if(dlgOpenFile.ShowDialog()==DialogResult.OK)
            {
                String strFilename;
                strFilename=dlgOpenFile.FileName;

                s=new SuffixTree();
                // Only alData is replaced; any second series stays loaded, which is why max_len is
                // taken over both lengths.
                alData=s.LoadFile(strFilename);

                max_len=alData.Count>alData2.Count? alData.Count:alData2.Count;

                buttonLeft.Enabled=false;
                SCROLL_INCREMENT=100;
                scroll=0;
                start_pos=0;
                // Fits max_len samples into 98% of the panel width; for example 600 px and 1000
                // samples give 0.588 px per sample.
                plot_scale=(pbTS.Width*0.98)/max_len;
                labelFilename.Text=strFilename;
                ArrayList highlight = new System.Collections.ArrayList();
                
                buttonRight.Enabled=true;
                buttonZoomIn.Enabled=true;
                buttonZoomOut.Enabled=true;
                buttonReset.Enabled=true;
                groupBoxParam.Enabled=true;
                buttonShowTree.Enabled=true;
                menuAdd.Enabled = true;

                // Dropping the tree makes both tree click handlers ignore input until Show Tree
                // builds a new one.
                t=null;
                // This Refresh is the PictureBox overload below, which swaps in a blank white
                // bitmap.
                Refresh(pbTree);
                Refresh(pbZoomIn);
                Refresh(pbSubseq);
                // Old selection and ranking belong to the dropped tree, so they are cleared before
                // the replot.
                curOffset.Clear();
                surprising.Clear();
                scores.Clear();
                Plot(highlight,0);
            }
        }

        /// <summary>
        /// Redraws pbTS from scratch: clamps end_pos for the current start_pos and scale, updates
        /// the scroll and zoom buttons, draws a labelled x axis, then draws each series with
        /// highlight holding the start offsets of windows to draw thick, split by weight between
        /// the two series in the difference view.
        /// </summary>
        private void Plot(ArrayList highlight, int weight)
        {
            pbTS.Image=new Bitmap(pbTS.Width,pbTS.Height);
            if(pbTS.Width<=0|pbTS.Height<=0)  // can't draw
                return;

            Image myImage=pbTS.Image;

            double width=pbTS.Width;
            double height=pbTS.Height*0.9;


            Graphics gfx=Graphics.FromImage(pbTS.Image);
            gfx.SmoothingMode=SmoothingMode.AntiAlias;
            int i;
            Pen blackpen=new Pen(Color.Blue,1);
            int range;

            if(alData2.Count==0) //single time series
                range = alData.Count;
            else if(alData.Count<alData2.Count)  //two time series, first is shorter
                range=alData.Count;
            else //second is shorter
                range=alData2.Count;
            
            // Scale at which max_len samples exactly fill the panel; a larger plot_scale means the
            // view is zoomed in.
            double max_plot_scale=(width*0.98)/max_len;
            
            if (scroll>0) //start_pos>0
                buttonLeft.Enabled=true;

            // With one series, end_pos is the last sample visible at this scale, clamped to the
            // series end, which also disables the right button.
            if(alData2.Count==0)  // only one time series
            {
                if(plot_scale>max_plot_scale) // not whole thing
                {
                    // Visible samples are width / plot_scale; for example 600 px at 1.2 px per
                    // sample shows 500, so start 100 gives end 601.
                    end_pos=(int)(start_pos+width/plot_scale+1);
                    buttonRight.Enabled=true;
                    if (end_pos>=alData.Count) 
                    {
                        end_pos=alData.Count-1;
                        buttonRight.Enabled=false;
                    }
                }
                else
                {
                    // Whole series fits: nothing to scroll to and nothing to zoom out to.
                    end_pos=alData.Count-1; // == range -1
                    buttonRight.Enabled=false;
                    buttonZoomOut.Enabled=false;
                }
            }
            else // two time series
            {
                // With two series the right edge is clamped against max_len; PlotTimeSeries then
                // clamps again to the length of each series.
                end_pos=(int)(start_pos+width/plot_scale-1);
              
                if (end_pos>=max_len)
                {
                    end_pos=max_len-1;
                    buttonRight.Enabled=false;
                }
                else
                {
                    buttonRight.Enabled=true;
                    buttonZoomOut.Enabled=true;
                }
            }

            // draw X-axis
            Pen blackXpen=new Pen(Color.Black,1);

            // each section
            int c_scale=0;
            // On an unscrolled view ticks fall every quarter of the visible range if that is wider
            // than SCROLL_INCREMENT; for example 1000 visible samples and an increment of 100 give
            // ticks every 250.
            if(scroll==0 && SCROLL_INCREMENT<((end_pos-start_pos+1)/4))
                c_scale=(end_pos-start_pos+1)/4;
            else
                c_scale=SCROLL_INCREMENT;

            gfx.DrawLine(blackXpen, new PointF(0,(float)height), new PointF((float)width, (float)height));
            for(i=start_pos;i<=end_pos;i++)
            {
                // Ticks and labels go at each c_scale step from start_pos and at end_pos; the
                // first label is drawn flush left without a tick.
                if((i-start_pos)%c_scale==0 || i==end_pos)
                {
                    if (i-start_pos!=0)
                    {
                        // An interior tick within half a step of end_pos is skipped so its label
                        // does not collide with the end label.
                        if (i==end_pos || end_pos-i>c_scale/2)
                        {
                            gfx.DrawLine(blackXpen, new PointF((float)((i-start_pos)*plot_scale), (float)(height-5)), new PointF((float)((i-start_pos)*plot_scale), (float)(height+5)));
                            gfx.DrawString(Convert.ToString(i), Font, Brushes.Black, (float)((i-start_pos)*plot_scale)-10,(float)(height+5));		
                        }
                    }
                    else // i-start_pos==0
                        gfx.DrawString(Convert.ToString(i), Font, Brushes.Black, 0,(float)(height+5));		
                }
            }

            // plot the time series
            if(radioViewDiff.Checked) // difference tree
            {
                // Highlight offsets are split the same way PlotSubsequences splits them: with 10
                // offsets and weight 2, next_pos is 4 and mid_pos 6, so the first 6 mark alData
                // and the last 4 mark alData2.
                int next_pos=(highlight.Count-weight)/2;
                int mid_pos=highlight.Count-next_pos;
                ArrayList h1=new ArrayList();
                ArrayList h2=new ArrayList();
                int j;
                for(j=0;j<mid_pos;j++) 
                    h1.Add(highlight[j]);
                for(j=mid_pos;j<highlight.Count;j++)
                    h2.Add(highlight[j]);

                Pen greenpen=new Pen(Color.Green,1);

                
                    PlotTimeSeries(alData, h1, width, height, gfx, blackpen, 1, start_pos, end_pos);
                    PlotTimeSeries(alData2,h2, width, height, gfx, greenpen,2, start_pos, end_pos);
            }
            else 
            {
                // Highlights are drawn only on the series whose tree is selected; the other series
                // is drawn with an empty list.
                if(radioViewFirst.Checked)
                    PlotTimeSeries(alData, highlight, width, height, gfx, blackpen, 1,start_pos, end_pos);
                else
                    PlotTimeSeries(alData, new System.Collections.ArrayList(), width, height, gfx, blackpen, 1,start_pos, end_pos);

                if(added_second)
                {
                    Pen greenpen=new Pen(Color.Green,1);
                    if(radioViewSecond.Checked)
                        PlotTimeSeries(alData2, highlight, width, height, gfx, greenpen, 2, start_pos, end_pos);
                    else
                        PlotTimeSeries(alData2, new System.Collections.ArrayList(), width, height, gfx, greenpen, 2, start_pos, end_pos);
                }
            }
        }

        /// <summary>
        /// Draws data[start_pos..end_pos] scaled between a padded min and max taken over the whole
        /// series, so the vertical scale stays fixed while scrolling; x uses the plot_scale field.
        /// Afterwards each highlighted window that starts in view is drawn over it with a 5 px pen,
        /// whose color in the difference view depends on index.
        /// </summary>
        private void PlotTimeSeries(ArrayList data, ArrayList highlight, double width, double height, System.Drawing.Graphics g,
            System.Drawing.Pen p, int index, int start_pos, int end_pos)
        {
            // A series shorter than start_pos has nothing in view.
            if(start_pos>=data.Count)
                return;
            if(end_pos>=data.Count)
                end_pos=data.Count-1;
            
            double old_val=0;

            double max=GetMax(data);

            // Pads the range by 5% of the extremes so the line does not touch the border. Math.Abs
            // and the sign check move max upward and min downward whether they are positive or negative.
            max+=Math.Abs(max)*0.05;
            double min=GetMin(data);

            if(min>0)
                min-=(min*0.05);
            else
                min+=(min*0.05);

            // Example: values from -10 to 20 pad to -10.5 and 21, so range is 31.5.
            double range=max-min;

            double cur_val=0;
            // Maps min to y = height and max to y = 0; height is 90% of the panel, leaving the
            // lower strip for axis labels.
            old_val=height-(((double)data[start_pos]-min)/(range))*((double)height);

            int j=0;

            // The pen passed in is disposed when this block ends; highlights use their own pen p1.
            using(p)
            {
                // Segment j joins sample j-1 to sample j, at x positions (j-start_pos-1) and
                // (j-start_pos) times plot_scale.
                for(j=start_pos+1;j<=end_pos;j++)
                {
                    cur_val=height-(((double)data[j]-min)/(max-min))*((double)height);
                    g.DrawLine(p, new PointF((float)((j-start_pos-1)*plot_scale),(float)old_val), new PointF((float)((j-start_pos)*plot_scale), (float)cur_val));
                    old_val=cur_val;
                }
            }
            
            if(highlight.Count>0)
            {
                j=0;

                Pen p1;
                // In the difference view the first series is highlighted red and the second brown;
                // otherwise red.
                if(radioViewDiff.Checked)
                {
                    if(index==1)
                        p1=new Pen(Color.Red,5);
                    else
                        p1=new Pen(Color.Brown,5);
                }
                else
                    p1=new Pen(Color.Red, 5);

                for(int i=0;i<highlight.Count;i++)
                {
                    j=(int)highlight[i];
                    // Only windows whose start lies in the visible range are drawn, each as
                    // window_len-1 segments from offset j.
                    if(j>=start_pos && j<=end_pos)
                    {
                        old_val=height-(((double)data[j]-min)/(range))*((double)height);
                        for(int k=1;k<window_len;k++)
                        {
                            cur_val=height-(((double)data[j+k]-min)/(max-min))*((double)height);
                            g.DrawLine(p1, new PointF((float)((j+k-start_pos-1)*plot_scale),(float)old_val), new PointF((float)((j+k-start_pos)*plot_scale), (float)cur_val));
                            old_val=cur_val;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan seeded with data[0], so the list must hold at least one value.
        /// </summary>
        private double GetMax(ArrayList data)
        {
            double Max=(double)data[0];
            for(int i = 1; i < data.Count; i++) //i=1
            {
                if((double)data[i]>Max)
                    Max=(double)data[i];
            }

            return Max;

        }
        private double GetMin(ArrayList data)
        {
            double Min=(double)data[0];
            for(int i = 1; i < data.Count; i++) //i=1
            {
                if((double)data[i]<Min)
                    Min=(double)data[i];
            }

            return Min;
        }

        /// <summary>
        /// Overloads for the normalized window arrays built in PlotSubsequences; they also need at
        /// least one element.
        /// </summary>
        private double GetMax(double[] data)
        {
            double Max=data[0];

            for(int i=1;i<data.Length;i++)
            {
                if(data[i]>Max)
                    Max=data[i];
            }

            return Max;
        }
        private double GetMin(double[] data)
        {
            double Min=data[0];

            for(int i=1;i<data.Length;i++)
            {
                if(data[i]<Min)
                    Min=data[i];
            }

            return Min;
        }
        /// <summary>
        /// Accepts top-row digits (key values 48 to 57), numeric keypad digits (96 to 105) and
        /// Backspace; any other key returns false.
        /// </summary>
        private bool CheckNumeric(System.Windows.Forms.KeyEventArgs e)
        {
            bool tmp=true;

            if(e.KeyValue<48 || e.KeyValue>57)
                if(e.KeyValue<96 || e.KeyValue>105)
                    if(e.KeyCode!=System.Windows.Forms.Keys.Back)
                        tmp=false;
            return tmp;
        }

        /// <summary>
        /// KeyDown records whether the key was acceptable; the KeyPress that follows swallows the
        /// character when it was not.
        /// </summary>
        private void txtWindowLen_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if(! CheckNumeric(e))
                nonNumberEntered=true;
            else
                nonNumberEntered=false;
        }

        /// <summary>
        /// Marking the event handled stops the character from reaching the text box.
        /// </summary>
        private void txtWindowLen_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if(nonNumberEntered == true) 
            {
                e.Handled=true;
            }
        }

        private void txtNumSeg_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if(! CheckNumeric(e))
                nonNumberEntered=true;
            else
                nonNumberEntered=false;
        }

        private void txtNumSeg_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if(nonNumberEntered == true) 
                e.Handled=true;
        }

        /// <summary>
        /// Reads and checks the parameters, converts the first series (and the second when loaded)
        /// into symbol words and offsets, builds the tree for the chosen view, clears the ranking
        /// and draws the tree in pbTree.
        /// </summary>
        private void buttonShowTree_Click(object sender, System.EventArgs e)
        {
            this.Cursor=Cursors.WaitCursor;
            short len, seg;
            // TryParse rejects empty or non-numeric text; MaxLength limits the fields to 3 and 2
            // digits.
            if(!Int16.TryParse(txtWindowLen.Text, out len) || !Int16.TryParse(txtNumSeg.Text, out seg))
            {
                MessageBox.Show("Sliding window length and number of symbols must be whole numbers","My Application",MessageBoxButtons.OK,MessageBoxIcon.Information);
                this.Cursor=Cursors.Default;
                return;
            }
            window_len=len;

            // A window longer than the first series is refused before any words are built.
            if(window_len>alData.Count)
            {
                MessageBox.Show("Sliding window length cannot exceed the length of the time series","My Application",MessageBoxButtons.OK,MessageBoxIcon.Information);
                this.Cursor=Cursors.Default;
                return;
            }
            num_seg=seg;

            // DrawTree with REDRAW false stores node positions and fills the surprise ranking
            // afresh.
            REDRAW=false;

            // Values set in the Advanced dialog are picked up here, at build time.
            NR_option=Op.NR_OPT;
            NORM=Op.NORM;

            // Items are the strings "2" to "10", so the selected text converts directly to the
            // alphabet size.
            alphabet_size=Convert.ToByte(comboAlphabet.GetItemText(this.comboAlphabet.SelectedItem));

            s.WindowLen=window_len;
            // BuildMatrix fills offsets through ref; offsets[i] belongs to the word at
            // alSymbol[i], and BuildTree relies on that pairing.
            int[] offsets=new int[0];

            ArrayList alSymbol=s.BuildMatrix(alData, ref offsets, alphabet_size, num_seg, NORM, NR_option);

            total_weight=alSymbol.Count;

            //-------------One Time Series---------------
            // only first one is checked
            if(radioViewFirst.Checked)
            {
                BuildTree(alSymbol,offsets);
            }
            //-----------Two Time Series ------------------
            else if(added_second && alData2.Count>0)
            {
                
                s2.WindowLen=window_len;
                int[] offsets2=new int[0];
                ArrayList alSymbol2=s2.BuildMatrix(alData2, ref offsets2, alphabet_size,num_seg, NORM, NR_option);
                total_weight2=alSymbol2.Count;

                if(radioViewSecond.Checked)
                {
                    BuildTree(alSymbol2, offsets2);
                }
                else if(radioViewDiff.Checked)
                {
                    BuildTree(alSymbol, alSymbol2, offsets, offsets2);
                }
            }
            
            // Cleared before DrawTree because DrawTree refills both lists in the difference view
            // while REDRAW is false.
            surprising.Clear();
            scores.Clear();
            DrawTree(t.Root, pbTree);
		
            this.Cursor=Cursors.Default;
        }

        /// <summary>
        /// Makes a new Tree sized by alphabet_size and num_seg and inserts each word with the
        /// offset at the same index.
        /// </summary>
        public void BuildTree(ArrayList alSymbol, int[] arOffset)
        {
            t=new Tree(alphabet_size, num_seg);
            for(int i=0;i<alSymbol.Count;i++)
            {
                byte[] arSymbolicVals=(byte[])alSymbol[i];
                t.Insert(arSymbolicVals, arOffset[i]);
            }
        }

        /// <summary>
        /// Builds the difference tree: first-series words go in with Insert, t.Predict receives
        /// both word counts, then second-series words go in with InsertDiff; Predict must run
        /// between the two loops.
        /// </summary>
        public void BuildTree(ArrayList alSymbol, ArrayList alSymbol2, int[] arOffset, int[] arOffset2)
        {
            t=new Tree(alphabet_size, num_seg);
            Console.WriteLine("Build first tree");
            for(int i=0;i<alSymbol.Count;i++)
            {
                byte[] arSymbolicVals=(byte[])alSymbol[i];
                t.Insert(arSymbolicVals,arOffset[i]);
            }
            Console.WriteLine("Build second tree");
            t.Predict(alSymbol.Count, alSymbol2.Count);
            for(int i=0;i<alSymbol2.Count;i++)
            {
                byte[] arSymbolicVals=(byte[])alSymbol2[i];
                t.InsertDiff(arSymbolicVals, arOffset2[i]);
            }
        }

        /// <summary>
        /// Plots every window stored under branch child_index of n, each z-normalized with
        /// Normalize and drawn over the others in pbSubseq against a shared min and max, then makes
        /// that branch the current selection and replots pbTS with its windows highlighted. In the
        /// difference view first-series windows go in the upper half in blue and second-series
        /// windows in the lower half in green, each half with its own range.
        /// </summary>
        private void PlotSubsequences(Node n, int child_index, ArrayList data)
        {
            pbSubseq.Image=new Bitmap(pbSubseq.Width,pbSubseq.Height);
            if(pbSubseq.Width<=0|pbSubseq.Height<=0)  // can't draw
                return;

            Image myImage=pbSubseq.Image;

            double width=(pbSubseq.Width)*0.98;
            double height=pbSubseq.Height*0.9;

            Graphics gfx=Graphics.FromImage(pbSubseq.Image);
            
            // Horizontal pixels per point, so one window fills 98% of the panel.
            double scale=width/window_len;

            double cur_val;
            double old_val;
            double max=0;
            double min=0;
            double range=0;
            double max2=0;
            double min2=0;
            double temp_max=0;
            double temp_min=0;

            int p=0;
            double[] temp_data;

            // temp is reused as a copy buffer; Normalize returns a new array, so each entry added
            // to ar is separate.
            double[] temp = new double[window_len];
            ArrayList ar=new ArrayList();
            int count1=0;
            int count2=0;
            Pen greenpen=new Pen(Color.Green, 1);
            Pen blackpen=new Pen(Color.Blue,1);
            
            if(radioViewDiff.Checked)
            {
                // Same split as Plot: count2 = (offset count - weight) / 2 offsets at the end come
                // from alData2 and the other count1 from data.
                count2=(n.children[child_index].offset.Count-n.children[child_index].weight)/2;
                count1=n.children[child_index].offset.Count-count2;
                
                for(int i=0;i<count1;i++)
                {
                    p=(int)n.children[child_index].offset[i];
                    Console.WriteLine(Convert.ToString(p));
                    // Copies window_len values starting at offset p into temp.
                    data.CopyTo(p,temp,0,window_len);

                    temp_data=Normalize(temp);
                    ar.Add(temp_data);
                    if(i==0)
                    {
                        max=GetMax(temp_data);
                        min=GetMin(temp_data);
                    }
                    else
                    {
                        if((temp_max=GetMax(temp_data))>max)
                            max=temp_max;
                        if((temp_min=GetMin(temp_data))<min)
                            min=temp_min;
                    }
                }
                range=max-min;

                // A range near zero (all windows flat) becomes 1 so the scaling below does not
                // divide by zero.
                if(range<0.0000000001)
                    range=1;

                for(int i=0;i<count2;i++)
                {
                    p=(int)n.children[child_index].offset[i+count1];
                    Console.WriteLine(Convert.ToString(p));

                    alData2.CopyTo(p, temp, 0,window_len);

                    temp_data=Normalize(temp);
                    ar.Add(temp_data);
                    if(i==0)
                    {
                        max2=GetMax(temp_data);
                        min2=GetMin(temp_data);
                    }
                    else
                    {
                        if((temp_max=GetMax(temp_data))>max2)
                            max2=temp_max;
                        if((temp_min=GetMin(temp_data))<min2)
                            min2=temp_min;
                    }
                }
            }
            else
            {
                // Outside the difference view the first weight offsets are read, all from data.
                for(int i=0;i<n.children[child_index].weight;i++)
                {
                    p=(int)n.children[child_index].offset[i];
                    Console.WriteLine(Convert.ToString(p));
                    data.CopyTo(p,temp,0,window_len);

                    temp_data=Normalize(temp);
                    ar.Add(temp_data);
                    if(i==0)
                    {
                        max=GetMax(temp_data);
                        min=GetMin(temp_data);
                    }
                    else
                    {
                        if((temp_max=GetMax(temp_data))>max)
                            max=temp_max;
                        if((temp_min=GetMin(temp_data))<min)
                            min=temp_min;
                    }
                }
                // Min is padded with the same rule as PlotTimeSeries; max grows by 5% of its own
                // value.
                if(min>0)
                    min-=min*0.05;
                else
                    min+=min*0.05;
                max+=max*0.05;

                range=max-min;

                if(range<0.0000000001)
                    range=1;
            }

            // Second pass draws the stored windows in the order they were added, so index i
            // matches ar.
            for(int i=0;i<n.children[child_index].offset.Count;i++)
            {
                temp=(double[])ar[i];
                if(radioViewDiff.Checked)
                {
                    if(i>=count1) // plot the second time series
                    {
                        double tmpRange=max2-min2;
                        if(tmpRange < 0.00000000001)
                            tmpRange=1;
                        // Maps min2 to y = height and max2 to height/2, the lower half of the
                        // plot.
                        old_val=height/2-((double)(temp[0]-min2)/tmpRange)*(height/2)+height/2;
                        for(int k=1;k<window_len;k++)
                        {
                            cur_val=height/2-((double)(temp[k]-min2)/tmpRange)*(height/2)+height/2;
                            gfx.DrawLine(greenpen, new PointF((float)((k-1)*scale),(float)old_val), new PointF((float)(k*scale), (float)cur_val));
                            old_val=cur_val;
                        }
                    }
                    else
                    {
                        range=max-min;
                        if(range<0.0000000001)
                            range=1;
                        // Maps min to y = height/2 and max to 0, the upper half of the plot.
                        old_val=height/2-((double)(temp[0]-min)/range)*(height/2);
                        for(int k=1;k<window_len;k++)
                        {
                            cur_val=height/2-((double)(temp[k]-min)/range)*(height/2);
                            gfx.DrawLine(blackpen, new PointF((float)((k-1)*scale),(float)old_val), new PointF((float)(k*scale), (float)cur_val));
                            old_val=cur_val;
                        }
                    }
                }
                else
                {
                    // Full-height mapping: min at the bottom, max at the top.
                    old_val=height-((double)(temp[0]-min)/(range))*((double)height);
                    for(int k=1;k<window_len;k++)
                    {
                        cur_val=height-((double)(temp[k]-min)/(range))*((double)height);
                        gfx.DrawLine(blackpen, new PointF((float)((k-1)*scale),(float)old_val), new PointF((float)(k*scale), (float)cur_val));
                        old_val=cur_val;
                    }
                }
            }	

            // The chosen branch becomes the selection that scrolling and zooming replot with.
            curOffset=n.children[child_index].offset;
            curWeight=n.children[child_index].weight;
            Plot(curOffset, curWeight);
        }

        /// <summary>
        /// Replaces the panel image with a new bitmap cleared to white; each panel is blanked this
        /// way.
        /// </summary>
        private void Refresh(PictureBox myPB)
        {
            myPB.Image=new Bitmap(myPB.Width,myPB.Height);
            Image myImage=myPB.Image;
            Graphics gfx=Graphics.FromImage(myPB.Image);
            gfx.Clear(Color.White);
        }

        /// <summary>
        /// Draws the subtree under r into myPB breadth-first with ALQueue. Each level is a column
        /// at vert_spacing times its depth below r, and every level has alphabet_size^level evenly
        /// spaced slots; missing children get placeholder nodes that are queued too, so the grid is
        /// complete to num_seg and column order matches GetPath(depth, index). Real branches are
        /// drawn with a width and color from their counts; in the difference view leaf scores feed
        /// the ranking and ranked paths are traced in red.
        /// </summary>
        private void DrawTree(Node r, PictureBox myPB)
        {
            double width=myPB.Width;
            double height=myPB.Height;
            int weight_scale=8;

            int[] max_weight=t.MaxWeight;
            double node_weight;
            int max_depth=r.depth;

            if(width<=0|height<=0)  // can't draw
                return;
            
            myPB.Image=new Bitmap((int)width,(int)height);
            // Columns use 90% of the width; GetDepth and GetNodeIndex apply the same 0.9 factor so
            // clicks map back to these positions.
            width=width*0.9;

            Image myImage=myPB.Image;
            Graphics gfx=Graphics.FromImage(myPB.Image);
            gfx.SmoothingMode=SmoothingMode.AntiAlias;
            Node n;
            ArrayList ALQueue=new ArrayList();
            
            // Root sits at x = root_pos, halfway down.
            r.x_tmp=root_pos; 
            r.y_tmp =(double)height/2;
            // drawing legend before drawing root node
            if(radioViewDiff.Checked)
            {
                // Legend for the difference view: blue and green branch colors and the red ranked
                // paths.
                gfx.DrawLine(new Pen(Brushes.Blue,2), 5, 10, 20, 10);
                gfx.DrawString("| B |", Font, Brushes.Blue, 25, 5);
                gfx.DrawString(" >", Font, Brushes.Black,45, 5);
                gfx.DrawString(" | G |", Font, Brushes.Green, 55, 5);

                gfx.DrawLine(new Pen(Brushes.Green,2), 5, 25, 20, 25);
                gfx.DrawString("| G |", Font, Brushes.Green, 25, 20);
                gfx.DrawString(" >", Font, Brushes.Black, 45, 20);
                gfx.DrawString(" | B |", Font, Brushes.Blue, 55, 20);

                gfx.DrawLine(new Pen(Brushes.Red,2), 5,40,20,40);
                gfx.DrawString("Ranked Surprising Patterns", Font, Brushes.Red, 25, 35);
            }

            // widget is the word count of the series shown, or the larger of the two in the
            // difference view; branch widths and colors divide by it.
            int widget;
            if(radioViewFirst.Checked)
                widget=total_weight;
            else if(radioViewSecond.Checked)
                widget=total_weight2;
            else
            {
                if(total_weight>total_weight2)
                    widget=total_weight;
                else
                    widget=total_weight2;
            }

            double p0=1.0/widget;
            int num_node=0;
            int count=0;
            double node_ave,node_sd;
            double distance=0;
            int max_expect=0;
            double weight;
            double p1;
            double K=0-System.Math.Log(p0);
            
            // x,y keep the layout of the first full drawing, used for pbTree clicks; x_tmp,y_tmp
            // hold the latest layout in either panel.
            if(!REDRAW)
            {
                r.x=r.x_tmp;
                r.y=r.y_tmp;
            }

            // Queue is processed from the front and children are appended at the end, giving
            // level-by-level order.
            ALQueue.Insert(0, r);
            int num=1;
            int cur_col=1;	
            int height_index=1;
            int cur_level=-1;
            // Example: a 600 px panel gives width 540; with num_seg 4 from the root, columns sit
            // 135 px apart at 135, 270, 405 and 540.
            double vert_spacing=(double)width/(num_seg-r.depth);
            double cur_vert=0;
            
            double cur_height=0;

            int min_w=0;
            int max_w=0;
            int max_minw=0;

            byte[] path=new byte[num_seg];

            while(ALQueue.Count>0)
            {
                n=(Node)ALQueue[0];

                // Slot i stands for symbol i+1, matching the path[k]-1 lookup used when tracing
                // ranked paths.
                for(byte i=0;i<alphabet_size;i++)
                {
                    if(n.children[i]==null) 
                    {
                        // No placeholder is made below the last symbol level.
                        if(n.depth - r.depth >= num_seg - r.depth)
                            continue; // leaf node

                        Node tmp=new Node(alphabet_size, (byte)(i+1), (byte)(n.depth+1));
                        // First node of a new level resets the slot counter, divides the height
                        // into alphabet_size^level + 1 gaps and draws the gray column line.
                        // Example: alphabet 3 at level 2 gives 9 slots; a 400 px height spaces
                        // them 40 px apart, from y 40 to 360.
                        if(n.depth-r.depth+1!=cur_level)
                        {
                            cur_col=1;
                            height_index=(int)System.Math.Pow((double)alphabet_size,(double)(n.depth-r.depth+1));
                            cur_level=n.depth+1-r.depth;
                            cur_height=(double)height/(height_index+1);
                            tmp.x_tmp = vert_spacing*(n.depth+1-r.depth);
                            tmp.y_tmp =cur_col*cur_height;
                            gfx.DrawLine(new Pen(Brushes.Gray, (float)0.5), (float)tmp.x_tmp,0,(float)tmp.x_tmp, (float)height);
                        }
                        else
                        {
                            tmp.x_tmp = vert_spacing*(n.depth+1-r.depth);
                            tmp.y_tmp =cur_col*cur_height;
                        }

                        tmp.x=tmp.x_tmp;
                        tmp.y=tmp.y_tmp;

                        // An empty branch is drawn as a gray hairline and its placeholder is
                        // queued so its slots below stay in place.
                        gfx.DrawLine(new Pen(Brushes.Gray, (float)0.1), (float)n.x_tmp, (float)n.y_tmp,(float)tmp.x_tmp, (float)tmp.y_tmp);
                        ALQueue.Insert(ALQueue.Count, tmp);
                        cur_col+=1;
                    }
                    else
                    {
                        // Real children are laid out with the same level and slot rules as
                        // placeholders.
                        if(n.children[i].depth-r.depth!=cur_level)
                        {
                            cur_col=1;
                            cur_level=n.children[i].depth-r.depth;
                            height_index=(int)System.Math.Pow((double)alphabet_size,(double)(n.depth-r.depth+1));
                            cur_height=(double)height/(height_index+1);
                            n.children[i].x_tmp = vert_spacing*(n.children[i].depth-r.depth);
                            n.children[i].y_tmp =cur_col*cur_height;
                            gfx.DrawLine(new Pen(Brushes.Gray, (float)0.5), (float)n.children[i].x_tmp,0,(float)n.children[i].x_tmp, (float)height);
                        }
                        else
                        {
                            n.children[i].x_tmp = vert_spacing*(n.children[i].depth-r.depth);
                            n.children[i].y_tmp =cur_col*cur_height;
                        }
                        
                        // Stored positions are updated only on the first full drawing; redraws
                        // into pbZoomIn leave them for pbTree hit-testing.
                        if(!REDRAW)
                        {
                            n.children[i].x=n.children[i].x_tmp;
                            n.children[i].y=n.children[i].y_tmp;
                        }

                        // Difference view widths come from expected, weight and offset count
                        // below; in the other views the width is weight / widget times 20, so 50
                        // of 1000 words gives 1 px.
                        if(radioViewDiff.Checked) // for difference tree
                        {
                            if(n.children[i].expected<0) // not considered to be frequently-visited node
                            {
                                // Example: expected -6, weight 2 and 4 offsets give count 4 over
                                // the larger of 6 and 4, so weight 0.667 and width about 5.3.
                                count=Math.Abs(n.children[i].expected)-Math.Abs(n.children[i].weight);
                                min_w=Math.Abs(n.children[i].expected);
                                max_w=n.children[i].offset.Count;

                                if(max_w>min_w)
                                    max_minw=max_w;
                                else
                                    max_minw=min_w;

                                weight=(double)count/max_minw;
                                node_weight=weight*weight_scale;
                            }
                            else if(n.children[i].expected==0 && n.children[i].weight!=0)
                                // un-predicted pattern; infrequent in both TSes but frequent in TS2
                                {
                                    // Example: weight 4 gives (0.01 - 4) / 4 = -0.9975, width
                                    // about -7.98.
                                    weight=(0.01-Math.Abs(n.children[i].weight))/Math.Abs(n.children[i].weight);
                                    node_weight=weight*weight_scale;
                                }
                            else
                            {
                                // Offsets are split as in Plot; with 10 offsets and weight 2,
                                // max_w is 4 and min_w 6, so the larger 6 is the divisor and the
                                // width is 2/6 times 8, about 2.7.
                                max_w=(n.children[i].offset.Count-n.children[i].weight)/2;
                                min_w=n.children[i].offset.Count-max_w;
                                if(max_w>min_w)
                                    max_minw=max_w;
                                else
                                    max_minw=min_w;

                                if(n.children[i].weight!=0)
                                {
                                    weight=(double)n.children[i].weight/max_minw;
                                    node_weight=weight*weight_scale;
                                }
                                else
                                {
                                    // With weight 0 the width is half the offset count over widget
                                    // times 20.
                                    weight=(double)n.children[i].offset.Count/2/widget;
                                    node_weight=weight*20;
                                }
                            }

                            if(!REDRAW)
                            {
                                // Only full-depth leaves with nonzero weight are ranked, scored by
                                // the absolute value of weight computed above.
                                if(n.children[i].depth==num_seg && n.children[i].weight!=0)
                                {
                                    distance=System.Math.Abs(weight);
                                    path=GetPath(n.children[i]);
                                    InsertSurprise(distance,ref scores,ref surprising,path);
                                }
                            }
                        }
                        else
                            node_weight=((double)(n.children[i].weight)/widget)*20;
                        
                        
                        // Real children are queued as well, so the traversal reaches every level.
                        ALQueue.Insert(ALQueue.Count, n.children[i]);
                        num+=1;
                        cur_col+=1;
                        
                        if(n.children[i].weight<0) // blue; part of the generated time sereis
                        {
                            // Color shifts from green toward blue as the share of words grows: p1
                            // = |weight| / widget * 255, color (0, |255 - p1|, p1); the pen takes
                            // the absolute width.
                            p1=(double)System.Math.Abs(n.children[i].weight)/widget*255;
                            Color tmp_color=Color.FromArgb(0,System.Math.Abs(255-(int)p1),System.Math.Abs((int)p1));
                            Pen tmp_pen;
                            if(node_weight<0)
                                tmp_pen=new Pen(tmp_color, (float)(0-node_weight));
                            else
                                tmp_pen=new Pen(tmp_color, (float)node_weight);

                            gfx.DrawLine(tmp_pen, (float)n.x_tmp, (float)n.y_tmp,(float)n.children[i].x_tmp, (float)n.children[i].y_tmp);
                        }
                        else if(n.children[i].weight>0)
                        {
                            // Positive weights draw red outside the difference view and blue
                            // inside it.
                            if(!radioViewDiff.Checked) // red; part of the reference
                            {	
                                p1=(double)Math.Sqrt(Math.Abs(n.children[i].weight)/(double)widget)*255;
                                Color tmp_color=Color.FromArgb(0, Math.Abs((int)p1), Math.Abs(255-(int)p1));
                                Pen tmp_pen=new Pen(Brushes.Red, (float)node_weight);
                                gfx.DrawLine(tmp_pen, (float)n.x_tmp, (float)n.y_tmp,(float)n.children[i].x_tmp, (float)n.children[i].y_tmp);
                            }
                            else 
                            {
                                Pen tmp_pen=new Pen(Brushes.Blue, (float)node_weight);
                                gfx.DrawLine(tmp_pen, (float)n.x_tmp, (float)n.y_tmp,(float)n.children[i].x_tmp, (float)n.children[i].y_tmp);
                            }
                        }
                        else //weight=0
                        {
                            // A branch with no offsets is drawn as a gray hairline; otherwise a
                            // fixed teal with the computed width.
                            if(n.children[i].offset.Count==0)
                            {
                                Pen tmp_pen=new Pen(Brushes.Gray, (float)0.1);
                                gfx.DrawLine(tmp_pen, (float)n.x_tmp, (float)n.y_tmp,(float)n.children[i].x_tmp, (float)n.children[i].y_tmp);
                            }
                            else
                            {
                                Color tmp_color=Color.FromArgb(50,122,122);
                                Pen tmp_pen=new Pen(tmp_color, (float)node_weight);
                                gfx.DrawLine(tmp_pen, (float)n.x_tmp, (float)n.y_tmp,(float)n.children[i].x_tmp, (float)n.children[i].y_tmp);
                            }
                        }
                    }
                }//end for
              
                // Node is removed only after all its slots are queued, so the front of the queue
                // stays on the current level.
                ALQueue.RemoveAt(0);
            }//end while
            
            Pen redpen=new Pen(Brushes.Red, (float)0.5);
            Node dest;

            bool leaf=false;

            // Each ranked path is traced in red from r to its leaf, with its 1-based rank written
            // at the leaf.
            if(radioViewDiff.Checked)
            {
                for(int i=0;i<surprising.Count;i++)
                {
                    leaf=false;
                    path=(byte[])surprising[i];
                    n=r;
                    // In a redraw, r's symbol and those of its ancestors are compared with the
                    // path prefix; any mismatch means the path is not under r and it is skipped.
                    if(REDRAW)
                    {
                        Node tmp=r;
                        for(int k=r.depth;k>0;k--)
                        {
                            if(tmp.data!=path[k-1])
                            {
                                leaf=true;
                                break;
                            }
                            else
                                tmp=tmp.parent;

                        }
                    }
                    if(!REDRAW || leaf==false)
                    {
                        // Walks from r's depth down to num_seg, following 1-based symbols as
                        // 0-based child slots.
                        for(int k=r.depth;k<num_seg;k++)
                        {
                            dest=n.children[path[k]-1];
                            gfx.DrawLine(redpen, (float)n.x_tmp, (float)n.y_tmp, (float)dest.x_tmp, (float)dest.y_tmp);
                            if(k==num_seg-1)
                                gfx.DrawString(Convert.ToString(i+1), new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold), Brushes.Black, (float)dest.x_tmp, (float)dest.y_tmp);
                            n=dest;
                        }
				
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the symbols from the root to curNode by walking parent links, filling the array
        /// from the end; the root's own symbol is not included. Example: a node at depth 3 reached
        /// by symbols 2, 1, 3 gives [2,1,3].
        /// </summary>
        private byte[] GetPath(Node curNode)
        {
            byte[] path=new byte[curNode.depth];
            for(int i=curNode.depth-1;i>=0;i--)
            {
                path[i]=curNode.data;
                curNode=curNode.parent;
            }

            return path;
        }
        /// <summary>
        /// Keeps score in descending order with surprising as its parallel list, at most
        /// MAX_SURPRISE entries. k starts at 0, so a score at or above the first goes to the front;
        /// below the last it is appended if there is room and dropped otherwise; in between it goes
        /// before the first entry it matches or beats. Example: [5,3,1] with 2 becomes [5,3,2,1].
        /// </summary>
        private void InsertSurprise(double cur_score, ref ArrayList score, ref ArrayList surprising,byte[] path)
        {
            int k=0;

            if(score.Count>0)
            {
                if (cur_score < (double)score[score.Count-1])
                {
                    if (score.Count < MAX_SURPRISE)
                        k = score.Count;
                    else
                        return;
                }
            
                // When no stored score is at or below cur_score the loop leaves k at the end
                // position chosen above.
                if(cur_score < (double)score[0])
                {
                    for (int i = 0; i < surprising.Count; i++)
                    {
                        if (cur_score >= (double)score[i])
                        {
                            k = i;
                            break;
                        }
                    }
                }
            }
            
            // A full list drops its lowest entry before inserting, keeping the length at
            // MAX_SURPRISE.
            if (score.Count >= MAX_SURPRISE)
            {
                surprising.RemoveAt(score.Count - 1);
                score.RemoveAt(score.Count - 1);

            }

            surprising.Insert(k, path);
            score.Insert(k,cur_score);
        }
        /// <summary>
        /// Maps a click x to a tree level: columns sit at multiples of 0.9 * width / max_depth.
        /// Within 2% of a column returns that depth, between two columns returns the negative of
        /// the left depth, and x under 20, left of the first column or past the last returns 0.
        /// Example: width 600 and max_depth 4 put columns 135 px apart; x 270 gives 2, x 200 gives
        /// -1.
        /// </summary>
        private int GetDepth(int x, int width, int max_depth)
        {
            int w=(int)(width*0.9);

            double tmpWidth=(double)w/(double)max_depth;
            int cur_depth=0;
            if(x<20)
                cur_depth=0;
            else
            {
                double gap=0;
                double gap_tmp=0;
                gap=tmpWidth;
                for(int i=1;i<max_depth;i++)
                {
                    gap_tmp=gap+tmpWidth;
                    // Checks the span from column i to i+1 with 2% slack on both ends before
                    // moving to the next span.
                    if(x>gap*0.98 && x<gap_tmp*(1.02))
                    {
                        if(x>gap*0.98 && x<gap*(1.02))
                        {
                            cur_depth=i;
                            break;
                        }
                        else if(x>gap_tmp*(0.98) && x<gap_tmp*(1.02))
                        {
                            cur_depth=i+1;
                            break;
                        }
                        else
                        {
                            cur_depth=-i;
                            break;
                        }
                    }
                    else
                        gap=gap_tmp;
                }
            }
            
            return cur_depth;
        }

        /// <summary>
        /// Rounds y to the nearest slot of the level at cur_depth, giving a 1-based index, or -1
        /// when the click is farther than the tolerance from that slot or from the column. Example:
        /// alphabet 3 at depth 1 and height 400 give slots 100 px apart; y 205 gives index 2, 5%
        /// off.
        /// </summary>
        private int GetNodeIndex(int cur_depth, int x, int y, int width, int height, int max_depth)
        {
            int height_index=(int)System.Math.Pow((double)alphabet_size,cur_depth);
            int col_index=0;
            double distance_trace=0;
            double col_height=(double)height/(double)(height_index+1);
            double distance_col=(double)(width*0.9)/(max_depth);
            col_index=(int)(Math.Round((double)y/col_height));

            double diff_x;
            if(cur_depth>0)
                diff_x=System.Math.Abs(x-cur_depth*distance_col);
            else
                diff_x=System.Math.Abs(x-root_pos);
            double diff_y=System.Math.Abs(y-col_index*col_height);

            // Tolerance is 5% of the spacing in pbTree and 2% in pbZoomIn.
            double diff_ratio=0.05;
            if(!ZOOM_IN_ORIGINAL)
                diff_ratio=0.02;

            if(diff_y/col_height > diff_ratio || diff_x/distance_col >diff_ratio) // out of the range
            {
                col_index=-1;
            }

            return col_index;
        }
        /// <summary>
        /// For a click between the columns of depth and depth+1, finds the node at depth whose
        /// children's slots contain y. Node i's children end at slot alphabet_size*(i+1), so with
        /// alphabet 3, depth 1 and height 400 the bands end at y 120, 240 and 360, and y 150 picks
        /// node 2; y past the last band leaves index 0.
        /// </summary>
        private Node GetParent(int depth, int y, int height)
        {	
            int w_index=(int)System.Math.Pow((double)alphabet_size, (double)(depth+1));
            double w_base=(double)height/(double)(w_index+1);

            int col_index=0;
            double distance=0;
            int i;

            for(i=0;i<System.Math.Pow((double)alphabet_size, (double)depth);i++)
            {
                distance=(double)alphabet_size*(i+1)*w_base;

                if(y<=(int)(Math.Ceiling(distance)))
                {
                    col_index=i+1;
                    break;
                }
            }

            // find the node
            byte[] path=GetPath(depth, col_index);
            
            // In pbZoomIn the relative path is prefixed with the zoomed node's path unless that is
            // the root; pathZoomedIn itself is not changed here.
            if(pathZoomedIn.Length>0 && !ZOOM_IN_ORIGINAL)
            {
                byte[] tmpPath=new byte[pathZoomedIn.Length+path.Length];
                if(pathZoomedIn[0] >0) // not root
                {
                    for(i=0;i<pathZoomedIn.Length;i++)
                        tmpPath[i]=pathZoomedIn[i];
                    for(i=0;i<path.Length;i++)
                        tmpPath[i+pathZoomedIn.Length]=path[i];
                    path=tmpPath;
                }
            }

            return t.GetNode(path);
        }
        /// <summary>
        /// Returns the slot of the existing child whose branch line is nearest the click, using
        /// first-drawing positions for pbTree and latest positions for pbZoomIn; 0 when parentNode
        /// has no children.
        /// </summary>
        private int GetClosestBranch(Node parentNode, int x, int y)
        {
            double min=0;
            double distance=0;
            int index=0;

            bool first=true;
            for(int i=0;i<alphabet_size;i++)
            {
                if(parentNode.children[i]!=null)
                {
                    if(ZOOM_IN_ORIGINAL)
                        distance=GetPerpDistance(parentNode.x, parentNode.y,
                            parentNode.children[i].x, parentNode.children[i].y, x, y);
                    else
                        distance=GetPerpDistance(parentNode.x_tmp, parentNode.y_tmp,
                            parentNode.children[i].x_tmp, parentNode.children[i].y_tmp, x, y);
                    if(first)
                    {
                        min=distance;
                        index=i;
                        first=false;
                    }
                    else
                    {
                        if(distance < min)
                        {
                            min=distance;
                            index=i;
                        }
				
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Turns a 1-based slot index within a level into 1-based symbols, one per level, as
        /// base-alphabet_size digits where a 0 digit becomes alphabet_size and carries one less.
        /// Example: alphabet 3, depth 2, index 5 gives [2,2] and index 6 gives [2,3], matching the
        /// slot order DrawTree uses.
        /// </summary>
        private byte[] GetPath(int depth, int node_index)
        {
            byte[] path=new byte[depth];

            if(depth==1)
                path[0]=(byte)node_index;
            else
            {
                for(byte i=(byte)depth;i>0;i--)
                {
                    path[i-1]=(byte)(node_index%alphabet_size);
                    if(path[i-1]==0)
                    {
                        path[i-1]=alphabet_size;
                        node_index/=alphabet_size;
                    }
                    else
                        node_index=node_index/alphabet_size+1;
                }
            }

            return path;
        }

        /// <summary>
        /// Resolves a click at a known depth to a tree node and records its absolute path in
        /// pathZoomedIn; a click off every slot returns a freshly built Node(0,0,0) and leaves
        /// pathZoomedIn as it was.
        /// </summary>
        private Node GetNode(int depth, int x, int y, int width, int height, int max_depth)
        {
            int col_index=GetNodeIndex(depth, x, y, width, height, max_depth);
            
            if(col_index<0) // wrong node
                return new Node(0, 0, 0);
            // A root click in pbTree resets pathZoomedIn to the root marker; in pbZoomIn it
            // returns the root only when the zoomed node is already the root.
            if(depth==0)
            {
                if(ZOOM_IN_ORIGINAL)
                {
                    pathZoomedIn[0]=0;
                    return t.Root;
                }
                else if(!ZOOM_IN_ORIGINAL && pathZoomedIn[0]==0)
                {
                    return t.Root;
                }
            }

            byte[] path=GetPath(depth, col_index);
            // In pbZoomIn the clicked path is appended to the zoomed prefix, so later clicks stay
            // relative to the node now shown; pbTree clicks replace it outright.
            if(pathZoomedIn.Length>0 && !ZOOM_IN_ORIGINAL)
            {
                byte[] tmp=new byte[pathZoomedIn.Length+path.Length];
                if(pathZoomedIn[0] > 0) // not root
                {
                    for(int i=0;i<pathZoomedIn.Length;i++)
                        tmp[i]=pathZoomedIn[i];
                    for(int i=0;i<path.Length;i++)
                        tmp[i+pathZoomedIn.Length]=path[i];

                    pathZoomedIn=tmp;
                }
                else
                    pathZoomedIn=path;
            }
            else
                pathZoomedIn=path;
            
            return t.GetNode(pathZoomedIn);
        }

        /// <summary>
        /// Handles a click on the full tree: a node click redraws its subtree in pbZoomIn, a click
        /// between columns plots the nearest branch's subsequences.
        /// </summary>
        private void pbTree_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {	
            if(t==null)
                return;

            // Set before any drawing so pbZoomIn redraws keep pbTree's stored positions and
            // ranking.
            REDRAW=true;

            Point p1=new Point(e.X, e.Y);
            int depth=GetDepth(e.X, pbTree.Width, num_seg);
            ZOOM_IN_ORIGINAL=true;
            if(depth>=0)
            {
                Node n=GetNode(depth, e.X, e.Y, pbTree.Width,pbTree.Height, num_seg);
                // A node with children is drawn in pbZoomIn; otherwise the nearest branch of the
                // root is plotted.
                if(n.children.Length>0) // not leaf node
                    DrawTree(n, pbZoomIn);
                else
                {
                    int child_index=0;
                    child_index=GetClosestBranch(t.Root, e.X, e.Y); 
                    if(radioViewFirst.Checked || radioViewDiff.Checked)
                        PlotSubsequences(t.Root, child_index, alData);
                    else if(radioViewSecond.Checked)
                        PlotSubsequences(t.Root, child_index, alData2);
                }
            }
            else if(depth<0) // middle, no info in the node
            {
                // Negative depth is the column left of the click; its node owns the branch
                // clicked.
                depth=-depth;
                Node parentNode=GetParent(depth, e.Y, pbTree.Height);
                // A parent whose data is 0 is ignored unless it is at depth 1.
                if(parentNode.data==0 && depth!=1)
                    return;

                int child_index=0;
                child_index=GetClosestBranch(parentNode, e.X, e.Y);

                if(radioViewFirst.Checked || radioViewDiff.Checked)
                        PlotSubsequences(parentNode, child_index, alData);
                else if(radioViewSecond.Checked)
                        PlotSubsequences(parentNode, child_index, alData2);
            }
        }

        /// <summary>
        /// Handles a click in pbZoomIn, where levels are measured from the zoomed node, so depth
        /// and slot are relative and GetNode and GetParent add pathZoomedIn to them.
        /// </summary>
        private void pbZoomIn_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if(t==null)
                return;
            
            Point p1=new Point(e.X, e.Y);
            int num_seg_cur=0;
            // Levels shown equal num_seg when zoomed at the root, else num_seg minus the zoomed
            // path length; num_seg 4 zoomed at [2] shows 3.
            if(pathZoomedIn.Length==0)
                num_seg_cur=num_seg;
            else if(pathZoomedIn[0]==0)
                num_seg_cur = num_seg;
            else
                num_seg_cur=num_seg-pathZoomedIn.Length;

            int depth=GetDepth(e.X, pbZoomIn.Width, num_seg_cur);
            ZOOM_IN_ORIGINAL=false;
            if(depth>=0)
            {
                Node n=GetNode(depth, e.X, e.Y, pbZoomIn.Width,pbZoomIn.Height, num_seg_cur);
                if(n.children.Length>0) // not leaf node
                    DrawTree(n, pbZoomIn);
                else
                {
                    int child_index=0;
                    // When the zoom panel shows the whole tree, the branch is taken from the root;
                    // otherwise the parent is found from the click's y first.
                    if(num_seg_cur==num_seg)
                    {
                        child_index=GetClosestBranch(t.Root, e.X, e.Y);
                        if(radioViewFirst.Checked)
                            PlotSubsequences(t.Root, child_index, alData);
                        else if(radioViewSecond.Checked)
                            PlotSubsequences(t.Root, child_index, alData2);
                        else	
                            PlotSubsequences(t.Root, child_index, alData);
                    }
                    else
                    {
                        Node parentNode=GetParent(depth, e.Y, pbZoomIn.Height);
                        child_index=GetClosestBranch(parentNode, e.X, e.Y);
                        if(radioViewFirst.Checked)
                            PlotSubsequences(parentNode, child_index, alData);
                        else if(radioViewSecond.Checked)
                            PlotSubsequences(parentNode, child_index, alData2);
                        else	
                            PlotSubsequences(parentNode, child_index, alData);
                    }
                }
            }
            else if(depth<0) // no info in the node
            {
                depth=-depth;
                Node parentNode=GetParent(depth, e.Y, pbZoomIn.Height);
                if(parentNode.data==0 && depth!=1)
                    return;

                int child_index=0;
                child_index=GetClosestBranch(parentNode, e.X, e.Y);

                if(radioViewFirst.Checked)
                    PlotSubsequences(parentNode, child_index, alData);
                else if(radioViewSecond.Checked)
                    PlotSubsequences(parentNode, child_index, alData2);
                else	
                    PlotSubsequences(parentNode, child_index, alData);
            }
        }

        /// <summary>
        /// Distance from point C to the line through A and B, from the angle at A by the law of
        /// cosines times |AC|. Example: A (0,0), B (10,0), C (5,3) give cos 0.857, sin 0.514,
        /// distance 3.
        /// </summary>
        private double GetPerpDistance(double ax, double ay, double bx, double by, double cx, double cy)
        {
            double AsquareC=Math.Pow(ax-cx, 2) + Math.Pow(ay-cy, 2);
            double AsquareB=Math.Pow(ax-bx, 2) + Math.Pow(ay-by, 2);
            double BsquareC=Math.Pow(bx-cx, 2) + Math.Pow(by-cy, 2);
            
            double angle=Math.Acos((AsquareC+AsquareB-BsquareC)/ (2*Math.Sqrt(AsquareC)*Math.Sqrt(AsquareB)));
            
            return Math.Sqrt(AsquareC) * Math.Sin(angle);
        }
        #endregion

        /// <summary>
        /// Opens a new options window seeded with the current values; Show does not block, so
        /// choices apply at the next Show Tree.
        /// </summary>
        private void buttonOption_Click(object sender, System.EventArgs e)
        {
            Op=new Options(Op.NR_OPT,Op.NORM);
            Op.Show();
        }

        /// <summary>
        /// Loads the second series, refits the scale to the longer series, replots from the start,
        /// enables and selects the difference view, blanks the tree panels and clears the current
        /// selection and ranking.
        /// </summary>
        private void menuAdd_Click(object sender, System.EventArgs e)
        {
            if(dlgOpenFile.ShowDialog()==DialogResult.OK)
            {
                String strFilename;
                strFilename=dlgOpenFile.FileName;

                s2=new SuffixTree();
                alData2=s2.LoadFile(strFilename);

                max_len=alData.Count>alData2.Count? alData.Count:alData2.Count;

                labelFilename2.Text=strFilename;
                ArrayList highlight=new System.Collections.ArrayList();
                
                // Must be set before Plot so the new series is drawn.
                added_second=true;
                buttonLeft.Enabled=false;
                SCROLL_INCREMENT=100;
                scroll=0;
                start_pos=0;
                plot_scale=(pbTS.Width*0.98)/max_len;
                Plot(highlight,0);
                
                radioViewSecond.Enabled=true;
                radioViewDiff.Enabled=true;
                this.radioViewDiff.Checked=true;
                Refresh(pbTree);
                Refresh(pbZoomIn);
                Refresh(pbSubseq);

                curOffset.Clear();
                surprising.Clear();
                scores.Clear();

            }
        }

        /// <summary>
        /// Same steps as File &gt; Add, started from the Add Data button.
        /// </summary>
        private void buttonAddData_Click(object sender, System.EventArgs e)
        {
            if(dlgOpenFile.ShowDialog()==DialogResult.OK)
            {
                String strFilename;
                strFilename=dlgOpenFile.FileName;

                s2=new SuffixTree();
                alData2=s2.LoadFile(strFilename);

                max_len=alData.Count>alData2.Count? alData.Count:alData2.Count;

                labelFilename2.Text=strFilename;
                ArrayList highlight=new System.Collections.ArrayList();
                
                added_second=true;
                buttonLeft.Enabled=false;
                SCROLL_INCREMENT=100;
                scroll=0;
                start_pos=0;
                plot_scale=(pbTS.Width*0.98)/max_len;
                Plot(highlight,0);

                radioViewSecond.Enabled=true;
                radioViewDiff.Enabled=true;
                radioViewDiff.Checked=true;
                Refresh(pbTree);
                Refresh(pbZoomIn);
                Refresh(pbSubseq);
				
                curOffset.Clear();
                surprising.Clear();
                scores.Clear();
            }
        }

        /// <summary>
        /// Shows the print dialog bound to printDoc; Print raises PrintPage once for the page.
        /// </summary>
        private void menuPrint_Click(object sender, System.EventArgs e)
        {
            PrintDialog printDialog1=new PrintDialog();
            printDialog1.Document=printDoc;
            if(printDialog1.ShowDialog()==DialogResult.OK)
                printDoc.Print();
        }

        private void printDoc_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            // The file names and the four panels keep their places in the window, scaled to fit the margins.
            Rectangle m=e.MarginBounds;
            // One factor for both axes keeps the window's proportions; margins 650 by 900 and a
            // 1280 by 1000 window give min(0.508, 0.9) = 0.508.
            float scale=Math.Min((float)m.Width/ClientSize.Width, (float)m.Height/ClientSize.Height);
            e.Graphics.TranslateTransform(m.Left, m.Top);
            e.Graphics.ScaleTransform(scale, scale);
            e.Graphics.DrawString(labelFilename.Text, Font, Brushes.Blue, labelFilename.Location);
            e.Graphics.DrawString(labelFilename2.Text, Font, Brushes.DarkGreen, labelFilename2.Location);
            foreach(PictureBox pb in new PictureBox[]{pbTS, pbTree, pbZoomIn, pbSubseq})
            {
                if(pb.Image!=null)
                    e.Graphics.DrawImage(pb.Image, pb.Bounds);
            }
        }

        /// <summary>
        /// Z-normalizes: subtracts the mean and divides by the standard deviation, so [1,2,3]
        /// becomes [-1,0,1]; a deviation of exactly 0 is replaced by 0.0001.
        /// </summary>
        public double[] Normalize(double[] time_series)
        {
            double m=Mean(time_series);
            double s=StdDev(time_series);
			
            if (s==0.0d)
                s=0.0001;
			
            double[] y=new double[time_series.Length];
			
            for (int t=0;t<time_series.Length;t++)
                y[t]=(time_series[t]-m)/s;

            return y;
        }

        /// <summary>
        /// Sample standard deviation, dividing the squared differences by length minus 1; [1,2,3]
        /// gives 2 / 2, so 1.
        /// </summary>
        public double StdDev(double[] time_series)
        {
            double m=Mean(time_series);
            double sd=0.0d;
			
            for (int t=0; t<time_series.Length; t++)
                sd+=Math.Pow(time_series[t]-m,2);

            sd/=(double)(time_series.Length-1);
			
            return Math.Sqrt(sd);
        }

        /// <summary>
        /// Mean over the whole array; an empty array fails the index check and throws.
        /// </summary>
        public double Mean(double[] time_series)
        { 
            return Mean(time_series,0,time_series.Length-1);
        }

        /// <summary>
        /// Inclusive mean of data[index1..index2]; reversed indices are swapped and any index
        /// outside the array throws.
        /// </summary>
        public double Mean (double[] data, int index1, int index2)
        {
            if (index1<0 || index2<0 || index1>=data.Length || index2 >=data.Length)
                throw new Exception("Invalid index!");
			
            int temp;
			
            if (index1>index2)
            {
                temp=index2;
                index2=index1;
                index1=temp;
            }
			
            double sum=0.0d;
			
            for (int i=index1; i<=index2;i++)
            {
                sum+=data[i];
            }
			
            return sum/(double)(index2-index1+1);
        }

        /// <summary>
        /// Blanks all four panels, then Initialize resets fields and controls.
        /// </summary>
        private void buttonReset_Click(object sender, System.EventArgs e)
        {
            Refresh(pbTS);
            Refresh(pbTree);
            Refresh(pbSubseq);
            Refresh(pbZoomIn);
            Initialize();
        }

        /// <summary>
        /// Widens the view by dividing plot_scale by 1.5, clamps the end to max_len, sets the
        /// scroll step to a quarter of the visible samples and replots with the current highlights.
        /// Example: 600 px at 1.2 becomes 0.8, showing 750 samples.
        /// </summary>
        private void buttonZoomOut_Click(object sender, System.EventArgs e)
        {
            plot_scale/=1.5;	
            end_pos=(int)(start_pos+pbTS.Width/plot_scale +1);
            if(end_pos>=max_len)
                end_pos=max_len-1;
            
            buttonZoomIn.Enabled=true;
            // Fewer than 4 visible samples give 0; the step becomes 1 and zooming in stops.
            int range=(end_pos-start_pos+1)/4;
            
            if(range==0)
                { // too small to distinguish
                    range=1;
                    buttonZoomIn.Enabled=false;
                }

            SCROLL_INCREMENT=range;
            Plot(curOffset, curWeight);

            // Zoom Out is disabled once the view returns to the level it had before any zoom-in.
            zoom_level--; // from zoom in
            if (zoom_level==0)
                buttonZoomOut.Enabled=false;
        }

        /// <summary>
        /// Narrows the view by multiplying plot_scale by 1.5 and sets the scroll step to a quarter
        /// of the visible samples. Example: 600 px at 1.2 becomes 1.8, end_pos becomes start + 334,
        /// and the step 83.
        /// </summary>
        private void buttonZoomIn_Click(object sender, System.EventArgs e)
        {
            plot_scale*=1.5;
            buttonZoomOut.Enabled=true;

            end_pos=(int)(start_pos+pbTS.Width/plot_scale +1);
            
            int range=(end_pos-start_pos+1)/4;

            if(range==0)
            { // too small to distinguish
                range=1;
                buttonZoomIn.Enabled=false;
            }
            SCROLL_INCREMENT=range; 
            Plot(curOffset, curWeight);

            zoom_level++;
        }

        /// <summary>
        /// Steps back by SCROLL_INCREMENT; going below 0 clamps to the start and disables the left
        /// button.
        /// </summary>
        private void buttonLeft_Click(object sender, System.EventArgs e)
        {
            scroll--;
            buttonRight.Enabled=true;
            start_pos=start_pos-SCROLL_INCREMENT;

            if(start_pos<0)
            {
                start_pos=0;
                scroll=0;
                buttonLeft.Enabled=false;
            }

            Plot(curOffset,curWeight);
        }

        /// <summary>
        /// Steps forward by SCROLL_INCREMENT and replots; Plot clamps the end itself.
        /// </summary>
        private void buttonRight_Click(object sender, System.EventArgs e)
        {
            scroll++;
            start_pos=start_pos+SCROLL_INCREMENT;
            buttonLeft.Enabled=true;

            Plot(curOffset, curWeight);

            // Example: max_len 1000, step 100, start 950 gives 1050, so right scrolling stops.
            if ((start_pos+SCROLL_INCREMENT)>max_len)
                buttonRight.Enabled=false;
        }

        /// <summary>
        /// Windows Forms needs the single-threaded apartment for common dialogs such as the file
        /// and print dialogs used here.
        /// </summary>
        [STAThread]
        static void Main() 
        {
            Application.Run(new VizTree());
        }
    }
}

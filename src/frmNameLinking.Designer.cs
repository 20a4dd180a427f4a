namespace QBNeedles
{
    partial class frmNameLinking
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.cboSearchBy = new System.Windows.Forms.ComboBox();
            this.txtNameSearch = new System.Windows.Forms.TextBox();
            this.btnNameSearch = new System.Windows.Forms.Button();
            this.lvNames = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colLinkType = new System.Windows.Forms.ColumnHeader();
            this.colLinkListId = new System.Windows.Forms.ColumnHeader();
            this.cboQBType = new System.Windows.Forms.ComboBox();
            this.txtQBSearch = new System.Windows.Forms.TextBox();
            this.btnQBSearch = new System.Windows.Forms.Button();
            this.lvQBRecords = new System.Windows.Forms.ListView();
            this.colQBName = new System.Windows.Forms.ColumnHeader();
            this.colQBListId = new System.Windows.Forms.ColumnHeader();
            this.btnLink = new System.Windows.Forms.Button();
            this.btnUnlink = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // cboSearchBy
            this.cboSearchBy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboSearchBy.Items.AddRange(new object[] { "Name", "Case number" });
            this.cboSearchBy.Location = new System.Drawing.Point(12, 12);
            this.cboSearchBy.Size = new System.Drawing.Size(110, 21);
            // txtNameSearch
            this.txtNameSearch.Location = new System.Drawing.Point(128, 12);
            this.txtNameSearch.Size = new System.Drawing.Size(320, 20);
            this.txtNameSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtNameSearch_KeyDown);
            // btnNameSearch
            this.btnNameSearch.Location = new System.Drawing.Point(454, 10);
            this.btnNameSearch.Size = new System.Drawing.Size(90, 24);
            this.btnNameSearch.Text = "Search names";
            this.btnNameSearch.Click += new System.EventHandler(this.btnNameSearch_Click);
            // lvNames
            this.lvNames.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.colName, this.colLinkType, this.colLinkListId });
            this.lvNames.FullRowSelect = true;
            this.lvNames.HideSelection = false;
            this.lvNames.Location = new System.Drawing.Point(12, 42);
            this.lvNames.MultiSelect = false;
            this.lvNames.Size = new System.Drawing.Size(532, 180);
            this.lvNames.View = System.Windows.Forms.View.Details;
            // colName
            this.colName.Text = "Name";
            this.colName.Width = 250;
            // colLinkType
            this.colLinkType.Text = "Linked to";
            this.colLinkType.Width = 90;
            // colLinkListId
            this.colLinkListId.Text = "QuickBooks ListID";
            this.colLinkListId.Width = 170;
            // cboQBType
            this.cboQBType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboQBType.Items.AddRange(new object[] { "Vendor", "Customer" });
            this.cboQBType.Location = new System.Drawing.Point(12, 234);
            this.cboQBType.Size = new System.Drawing.Size(110, 21);
            // txtQBSearch
            this.txtQBSearch.Location = new System.Drawing.Point(128, 234);
            this.txtQBSearch.Size = new System.Drawing.Size(320, 20);
            this.txtQBSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtQBSearch_KeyDown);
            // btnQBSearch
            this.btnQBSearch.Location = new System.Drawing.Point(454, 232);
            this.btnQBSearch.Size = new System.Drawing.Size(90, 24);
            this.btnQBSearch.Text = "Search QB";
            this.btnQBSearch.Click += new System.EventHandler(this.btnQBSearch_Click);
            // lvQBRecords
            this.lvQBRecords.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.colQBName, this.colQBListId });
            this.lvQBRecords.FullRowSelect = true;
            this.lvQBRecords.HideSelection = false;
            this.lvQBRecords.Location = new System.Drawing.Point(12, 264);
            this.lvQBRecords.MultiSelect = false;
            this.lvQBRecords.Size = new System.Drawing.Size(532, 180);
            this.lvQBRecords.View = System.Windows.Forms.View.Details;
            // colQBName
            this.colQBName.Text = "QuickBooks name";
            this.colQBName.Width = 330;
            // colQBListId
            this.colQBListId.Text = "ListID";
            this.colQBListId.Width = 180;
            // btnLink
            this.btnLink.Location = new System.Drawing.Point(307, 454);
            this.btnLink.Size = new System.Drawing.Size(75, 25);
            this.btnLink.Text = "Link";
            this.btnLink.Click += new System.EventHandler(this.btnLink_Click);
            // btnUnlink
            this.btnUnlink.Location = new System.Drawing.Point(388, 454);
            this.btnUnlink.Size = new System.Drawing.Size(75, 25);
            this.btnUnlink.Text = "Unlink";
            this.btnUnlink.Click += new System.EventHandler(this.btnUnlink_Click);
            // btnClose
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(469, 454);
            this.btnClose.Size = new System.Drawing.Size(75, 25);
            this.btnClose.Text = "Close";
            // frmNameLinking
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(556, 491);
            this.Controls.Add(this.cboSearchBy);
            this.Controls.Add(this.txtNameSearch);
            this.Controls.Add(this.btnNameSearch);
            this.Controls.Add(this.lvNames);
            this.Controls.Add(this.cboQBType);
            this.Controls.Add(this.txtQBSearch);
            this.Controls.Add(this.btnQBSearch);
            this.Controls.Add(this.lvQBRecords);
            this.Controls.Add(this.btnLink);
            this.Controls.Add(this.btnUnlink);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmNameLinking";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Link names to QuickBooks";
            this.Load += new System.EventHandler(this.frmNameLinking_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ComboBox cboSearchBy;
        private System.Windows.Forms.TextBox txtNameSearch;
        private System.Windows.Forms.Button btnNameSearch;
        private System.Windows.Forms.ListView lvNames;
        private System.Windows.Forms.ColumnHeader colName;
        private System.Windows.Forms.ColumnHeader colLinkType;
        private System.Windows.Forms.ColumnHeader colLinkListId;
        private System.Windows.Forms.ComboBox cboQBType;
        private System.Windows.Forms.TextBox txtQBSearch;
        private System.Windows.Forms.Button btnQBSearch;
        private System.Windows.Forms.ListView lvQBRecords;
        private System.Windows.Forms.ColumnHeader colQBName;
        private System.Windows.Forms.ColumnHeader colQBListId;
        private System.Windows.Forms.Button btnLink;
        private System.Windows.Forms.Button btnUnlink;
        private System.Windows.Forms.Button btnClose;
    }
}

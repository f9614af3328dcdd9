/*
 * Base forms for querying the server. FrmList stacks a toolbar, a title strip holding a label
 * named QueryCondition, and a read-only result grid. A subclass sets
 * ServerQueryOperationObjectCode and QueryCondition, and QueryOperation then binds the named
 * result table to the grid. FrmQueryConditionInput builds inputs from a style and turns the
 * filled, editable ones into a QueryCondition table plus caption text for the title strip.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.UserControl.GridQuery;
using ZENLEREX.Win.UserControl.XPButton;

namespace ZENLEREX.Win.Frm
{
	/// <summary>
	/// 列表窗体：工具栏、查询条件标题栏与查询结果表格。
	/// </summary>
	public class FrmList : Form
	{
		protected ToolBar toolBarBase = new ToolBar();
		protected ImageList imageListBase = new ImageList();
		protected Panel TitleBar = new Panel();
		protected GridQuery gridQuery1 = new GridQuery();
		/// <summary>
		/// Starts empty with Name and Value columns; UpdateBrowseRowQueryCondition refills it with
		/// at most one row.
		/// </summary>
		protected DataTable BrowseRowQueryCondition = AccessDataSet.Condition();
		public DataTable QueryCondition;
		public DataTable QueryReturnTable;
		public string BrowseQueryConditionColmnsCode = "";
		/// <summary>
		/// Name of the table taken from the server result; the default matches the name that
		/// Reference reads.
		/// </summary>
		public string QueryReturnTableName = "ReturnTable";
		public string ServerQueryOperationObjectCode = "";

		public FrmList()
		{
			Label label = new Label();
			label.Name = "QueryCondition";
			label.Dock = DockStyle.Fill;
			label.TextAlign = ContentAlignment.MiddleLeft;
			this.TitleBar.Controls.Add(label);
			this.TitleBar.Height = 24;
			this.TitleBar.Dock = DockStyle.Top;
			this.gridQuery1.Dock = DockStyle.Fill;
			this.toolBarBase.ImageList = this.imageListBase;
			this.toolBarBase.TextAlign = ToolBarTextAlign.Right;
			// Order matters for docking: the control added last docks first. The toolbar therefore
			// takes the top edge, the title bar sits below it, and the grid fills the rest.
			this.Controls.Add(this.gridQuery1);
			this.Controls.Add(this.TitleBar);
			this.Controls.Add(this.toolBarBase);
			this.KeyPreview = true;
		}

		public string InputControlsStylesCode
		{
			// The throwaway Panel only receives the header inputs; only the Column entries of the
			// style reach the grid.
			set { new InputStyles(value, new Panel(), 1).CreateColumns(this.gridQuery1); }
		}

		/// <summary>
		/// 按 QueryCondition 查询，结果显示到表格。
		/// </summary>
		public void QueryOperation()
		{
			DataSet OutDataSet;
			// QueryCondition must be set beforehand. On failure the grid keeps its previous data.
			if (AccessDataSet.Execute(this.ServerQueryOperationObjectCode, this.QueryCondition, out OutDataSet))
			{
				this.QueryReturnTable = OutDataSet.Tables[this.QueryReturnTableName];
				this.gridQuery1.DataSource = this.QueryReturnTable;
			}
			else
				MessageWindow.Show(OutDataSet.Tables["Exception"].Rows[0]["Message"].ToString(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// 以当前行的 BrowseQueryConditionColmnsCode 列生成浏览条件。
		/// </summary>
		public void UpdateBrowseRowQueryCondition()
		{
			this.BrowseRowQueryCondition.Rows.Clear();
			// With no current cell, Row is below Fixed, so the condition stays empty. Otherwise it
			// gets one row: the configured column name and that column's value in the current row.
			if (this.gridQuery1.Row >= this.gridQuery1.Rows.Fixed)
				this.BrowseRowQueryCondition.Rows.Add(this.BrowseQueryConditionColmnsCode, this.gridQuery1[this.gridQuery1.Row, this.BrowseQueryConditionColmnsCode]);
		}
	}

	/// <summary>
	/// 查询条件输入对话框：按样式生成输入，确定时生成 QueryCondition 与 TitleCondition。
	/// </summary>
	public class FrmQueryConditionInput : Form
	{
		protected XPButton OkButton = new XPButton();
		protected XPButton DefaultButton = new XPButton();
		public DataTable QueryCondition;
		public string TitleCondition = "";
		private InputStyles inputs;

		public FrmQueryConditionInput()
		{
			this.ClientSize = new Size(346, 229);
			this.OkButton.Text = "确定";
			this.OkButton.SetBounds(170, 190, 75, 25);
			this.DefaultButton.Text = "默认";
			this.DefaultButton.SetBounds(255, 190, 75, 25);
			// Anchored to the bottom-right so both buttons follow that corner.
			this.OkButton.Anchor = this.DefaultButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.AcceptButton = this.OkButton;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterParent;
			this.MaximizeBox = this.MinimizeBox = false;
			this.Text = "查询条件";
		}

		public string InputControlsStylesCode
		{
			// Inputs are placed directly on the dialog, one per row.
			set { this.inputs = new InputStyles(value, this, 1); }
		}

		public void InputControlResume()
		{
			this.inputs.Resume();
		}

		public bool CreateQueryConditionString()
		{
			// A missing required value or an unknown reference code stops here and leaves the
			// previous QueryCondition and TitleCondition as they were.
			if (!this.inputs.Validity())
				return false;
			DataTable dt = AccessDataSet.Condition();
			this.TitleCondition = "";
			foreach (Control control in this.inputs.Inputs)
				if (InputStyles.Style(control, "ReadOnly") != "1" && InputStyles.Value(control) != "")
				{
					dt.Rows.Add(control.Name, InputStyles.Value(control));
					this.TitleCondition += InputStyles.Style(control, "Caption") + "：" + InputStyles.Value(control) + "  ";
				}
			this.QueryCondition = dt;
			return true;
		}
	}
}

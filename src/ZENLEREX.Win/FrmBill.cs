/*
 * Builds a bill form from a style code, with head inputs in a top panel, a detail grid with a sum
 * grid, and toolbar printing, and moves bill data between these controls and service operations as
 * a DataSet of BillMainDataTable and BillSubDataTable. InputTextStylesCode must be set first,
 * because OperationState, BillBrowseData, GetBillData and printing all use the inputs it creates.
 * QueryData holds the listed bills, and QueryCondition picks the current one through the
 * QueryConditionObjectCode column. Save, delete and the paging methods only rewrite
 * QueryCondition, so the caller then runs QueryOperation and BillBrowseData to show that bill.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Xml;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.UserControl.GridInput;
using ZENLEREX.Win.UserControl.InputText;

namespace ZENLEREX.Win.Frm
{
	/// <summary>
	/// 单据窗体：按样式生成单据头输入与单据体表格，提供浏览、保存、删除、审核、翻页、打印等操作。
	/// OperationState：0 新增，1 修改，2 浏览。
	/// </summary>
	public class FrmBill : Form
	{
		protected ToolBar toolBarBase = new ToolBar();
		protected ImageList imageListBase = new ImageList();
		/// <summary>
		/// toolBarBase_ButtonClick tells these two buttons apart by reference, and it does nothing
		/// for any other button on the toolbar.
		/// </summary>
		protected ToolBarButton PrintButton = new ToolBarButton("打印");
		protected ToolBarButton PrintViewButton = new ToolBarButton("预览");
		public string BillCodeObjectCode = "";
		public string BillIdNumberCode = "";
		public string BillIDObjectCode = "";
		public string CheckObjectCode = "";
		/// <summary>
		/// Names both the head control whose text identifies a saved bill and the QueryData column
		/// used for paging. SaveOperation looks the control up by this name, so the control must
		/// exist when saving.
		/// </summary>
		public string QueryConditionObjectCode = "";
		public string ServerQueryOperationObjectCode = "";
		public string ServerInsertOperationObjectCode = "";
		public string ServerUpdateOperationObjectCode = "";
		public string ServerDelOperationObjectCode = "";
		public string ServerCheckOperationObjectCode = "";
		public string ServerAbandonCheckOperationObjectCode = "";
		/// <summary>
		/// When true, entering state 0 keeps the inputs already shown instead of clearing them, and
		/// BillBrowseData leaves inputs styled NoCopy untouched.
		/// </summary>
		public bool Copy = false;
		/// <summary>
		/// PageIndex reads the current bill's key from column Value of the first row. Null or empty
		/// means there is no current bill.
		/// </summary>
		public DataTable QueryCondition;
		/// <summary>
		/// Every row needs a column named by QueryConditionObjectCode. Null turns paging off.
		/// </summary>
		public DataTable QueryData;
		public event EventHandler OperationStateChange;
		public event EventHandler InputTextTextChangedLeave;
		public event RowChangeEventHandler InputGridCellEditChange;
		/// <summary>
		/// Starts in browse state, but only the setter applies read-only flags and the title, so
		/// nothing is locked until OperationState is assigned.
		/// </summary>
		private int iOperationState = 2;
		private InputStyles inputs;
		private Panel panelHead = new Panel();
		private GridInput gridInput = new GridInput();
		private string sPrintName = "";
		/// <summary>
		/// First detail row of the next printed page. It is set back to 0 after the last page so
		/// the next print starts at the top.
		/// </summary>
		private int iPrintRow;
		/// <summary>
		/// Static, so settings chosen in one form are reused by every FrmBill with the same print
		/// name until the process exits.
		/// </summary>
		private static Dictionary<string, PageSettings> PageSetups = new Dictionary<string, PageSettings>();

		public FrmBill()
		{
			this.gridInput.Name = "GridInput";
			this.gridInput.Dock = DockStyle.Fill;
			this.gridInput.RowChange += new RowChangeEventHandler(this.gridInput_RowChange);
			this.panelHead.Dock = DockStyle.Top;
			this.toolBarBase.ImageList = this.imageListBase;
			this.toolBarBase.TextAlign = ToolBarTextAlign.Right;
			this.toolBarBase.Buttons.AddRange(new ToolBarButton[] { this.PrintButton, this.PrintViewButton });
			this.toolBarBase.ButtonClick += new ToolBarButtonClickEventHandler(this.toolBarBase_ButtonClick);
			// The add order matters. WinForms docks controls in reverse z-order, so the toolbar
			// added last takes the top edge first, the head panel docks below it, and the Fill
			// grid added first gets the space that is left.
			this.Controls.Add(this.gridInput);
			this.Controls.Add(this.gridInput.Sum_FlexGrid);
			this.Controls.Add(this.panelHead);
			this.Controls.Add(this.toolBarBase);
			this.KeyPreview = true;
		}

		protected override void OnLoad(EventArgs e)
		{
			// 工具栏图片为空白占位，按钮按文字定宽
			this.toolBarBase.ButtonSize = Size.Empty;
			base.OnLoad(e);
		}

		public string InputTextStylesCode
		{
			set
			{
				// Head inputs are created inside panelHead, and both grids then get their columns
				// from the same styles.
				this.inputs = new InputStyles(value, this.panelHead, 3);
				this.inputs.CreateColumns(this.gridInput);
				this.inputs.CreateColumns(this.gridInput.Sum_FlexGrid);
				// The panel is sized to 8 pixels below the last input, which is taken to be the
				// lowest one. A style with no inputs throws here on index -1.
				this.panelHead.Height = this.inputs.Inputs[this.inputs.Inputs.Count - 1].Bottom + 8;
				foreach (Control control in this.inputs.Inputs)
					if (control is MyInputText)
						((MyInputText)control).TextChangedLeave += new EventHandler(this.InputText_TextChangedLeave);
				// Leaves the head reset and the grid bound to an empty BillSubDataTable.
				this.BillInputControlResume();
			}
		}

		public string GridInputName
		{
			get { return this.gridInput.Name; }
		}

		public int OperationState
		{
			get { return this.iOperationState; }
			set
			{
				// The value is stored first so OperationStateChange handlers read the new state. A
				// new bill that is not a copy gets cleared inputs and an empty grid.
				this.iOperationState = value;
				if (value == 0 && !this.Copy)
					this.BillInputControlResume();
				this.inputs.ReadOnly(value == 2);
				// Each column's Tag must be its style XmlElement. A column is read-only in browse
				// state or when its style has ReadOnly="1", so style read-only columns stay locked
				// while editing.
				foreach (DataGridViewColumn column in this.gridInput.Columns)
					column.ReadOnly = value == 2 || ((XmlElement)column.Tag).GetAttribute("ReadOnly") == "1";
				// Splitting at the first '-' strips the previous state suffix, so a title ending
				// in ---修改 becomes the base title plus ---浏览 for state 2. A value outside 0 to 2
				// throws here, after the state and the read-only flags have already changed.
				this.Text = this.Text.Split('-')[0] + "---" + new string[] { "新增", "修改", "浏览" }[value];
				if (this.OperationStateChange != null)
					this.OperationStateChange(this, EventArgs.Empty);
			}
		}

		public Control FindControl(string sName)
		{
			// Searches nested children by Name as well, and returns the first match or null.
			Control[] controls = this.Controls.Find(sName, true);
			return controls.Length == 0 ? null : controls[0];
		}

		/// <summary>
		/// 按 QueryCondition 取单据。
		/// </summary>
		public bool QueryOperation(string sOperationCode, out DataSet OutDataSet)
		{
			OutDataSet = null;
			// With no current condition, for example after the last listed bill was deleted, it
			// returns false with OutDataSet null and calls no service.
			if (this.QueryCondition == null || this.QueryCondition.Rows.Count == 0)
				return false;
			return AccessDataSet.Execute(sOperationCode, this.QueryCondition, out OutDataSet);
		}

		/// <summary>
		/// 显示单据：复制时保留新单据的 ID、单号，不取样式标为 NoCopy 的输入（审核信息）。
		/// </summary>
		public void BillBrowseData(DataSet BillDataSet, bool bHeadOnly)
		{
			// Only row 0 is read. An input whose name has no column keeps its value.
			DataRow row = BillDataSet.Tables["BillMainDataTable"].Rows[0];
			foreach (Control control in this.inputs.Inputs)
				if (row.Table.Columns.Contains(control.Name) && !(this.Copy && InputStyles.Style(control, "NoCopy") == "1"))
					InputStyles.SetValue(control, row[control.Name]);
			if (bHeadOnly)
				return;
			this.gridInput.GridDataSource = BillDataSet.Tables["BillSubDataTable"];
			// Sums are recomputed after rebinding so the sum grid matches the new rows.
			this.gridInput.SumOperation();
		}

		public void BillInputControlResume()
		{
			this.inputs.Resume();
			this.gridInput.GridDataSource = this.inputs.CreateTable("BillSubDataTable");
			this.gridInput.SumOperation();
		}

		public bool BillDataValidity()
		{
			// Commits a cell still in edit, so the value being typed reaches the grid before
			// validation.
			this.gridInput.EndEdit();
			return this.inputs.Validity();
		}

		/// <summary>
		/// 单据数据：BillMainDataTable（单据头一行）与 BillSubDataTable（单据体）。
		/// </summary>
		public DataSet GetBillData
		{
			get
			{
				DataSet BillDataSet = new DataSet();
				DataTable dt = BillDataSet.Tables.Add("BillMainDataTable");
				DataRow row = dt.NewRow();
				foreach (Control control in this.inputs.Inputs)
				{
					// One string column per input, so duplicate input names would throw on the
					// second Columns.Add.
					dt.Columns.Add(control.Name);
					row[control.Name] = InputStyles.Value(control);
				}
				dt.Rows.Add(row);
				this.gridInput.EndEdit();
				// AcceptChanges marks the grid's rows Unchanged and drops deleted ones, so the
				// copy holds only current rows. It also clears the grid table's change tracking
				// each time this property is read.
				this.gridInput.GridDataSource.AcceptChanges();
				dt = this.gridInput.GridDataSource.Copy();
				dt.TableName = "BillSubDataTable";
				BillDataSet.Tables.Add(dt);
				return BillDataSet;
			}
		}

		/// <summary>
		/// 保存单据，成功后查询条件指向该单据。
		/// </summary>
		public bool SaveOperation(string sOperationCode, DataSet BillDataSet, out DataSet OutDataSet)
		{
			DataSet InDataSet = new AccessDataSet().CreatInDataSet(sOperationCode);
			InDataSet.Merge(BillDataSet);
			if (!StaticVariable.sZENLEREXWebService.Execute(InDataSet, out OutDataSet))
				return false;
			// Only on success does the condition switch to the key now shown in the
			// QueryConditionObjectCode control, so a following QueryOperation reloads the saved
			// bill.
			this.QueryCondition = AccessDataSet.Condition(this.QueryConditionObjectCode, this.FindControl(this.QueryConditionObjectCode).Text);
			return true;
		}

		/// <summary>
		/// 删除当前单据，并从 QueryData 中移去，查询条件指向下一张（没有时为 null）。
		/// </summary>
		public bool DeleteOperation(string sOperationCode, out DataSet OutDataSet)
		{
			if (!AccessDataSet.Execute(sOperationCode, this.QueryCondition, out OutDataSet))
				return false;
			// The row is located before QueryCondition is cleared, because PageIndex matches on
			// it.
			int index = this.PageIndex();
			this.QueryCondition = null;
			if (index < 0)
				return true;
			this.QueryData.Rows.RemoveAt(index);
			// Moves to the row that took the deleted one's place, or to the new last row. With 3
			// rows, deleting index 2 leaves 2 rows and moves to index 1. Deleting the only row
			// moves to -1, which fails and leaves QueryCondition null.
			this.MovePage(Math.Min(index, this.QueryData.Rows.Count - 1));
			return true;
		}

		public bool CheckOperation(string sOperationCode, DataTable OperationConditionSet, out DataSet OutDataSet)
		{
			return AccessDataSet.Execute(sOperationCode, OperationConditionSet, out OutDataSet);
		}

		/// <summary>
		/// 当前单据在 QueryData 中的行号，不在其中为 -1。
		/// </summary>
		private int PageIndex()
		{
			if (this.QueryData == null || this.QueryCondition == null || this.QueryCondition.Rows.Count == 0)
				return -1;
			// Compares as strings and returns the first match, so duplicate keys resolve to the
			// earliest row.
			for (int i = 0; i < this.QueryData.Rows.Count; i++)
				if (this.QueryData.Rows[i][this.QueryConditionObjectCode].ToString() == this.QueryCondition.Rows[0]["Value"].ToString())
					return i;
			return -1;
		}

		private bool MovePage(int index)
		{
			// An out-of-range index returns false and keeps QueryCondition, so the current bill
			// stays selected.
			if (this.QueryData == null || index < 0 || index >= this.QueryData.Rows.Count)
				return false;
			this.QueryCondition = AccessDataSet.Condition(this.QueryConditionObjectCode, this.QueryData.Rows[index][this.QueryConditionObjectCode].ToString());
			return true;
		}

		public bool HeadPage()
		{
			return this.MovePage(0);
		}

		public bool TopPage()
		{
			int index = this.PageIndex();
			// Returns false at the first row and when the current bill is not in the list.
			return index > 0 && this.MovePage(index - 1);
		}

		public bool DownPage()
		{
			// When the current bill is not listed, -1 + 1 moves to the first row. Past the last
			// row it returns false.
			return this.MovePage(this.PageIndex() + 1);
		}

		public bool EndPage()
		{
			return this.QueryData != null && this.MovePage(this.QueryData.Rows.Count - 1);
		}

		/// <summary>
		/// 取新单据的 ID 与单号。
		/// </summary>
		public bool GetBillIdCode(string sCompanyID, string sNumberCode, string sDeptCode, string sBillDate, bool bShowMessage, out string sBillId, out string sBillCode)
		{
			DataSet OutDataSet;
			// Both outputs are emptied first so that callers get empty strings on failure.
			sBillId = sBillCode = "";
			if (!AccessDataSet.Execute("Sys_GetBillIdCode", AccessDataSet.Condition("CompanyID", sCompanyID, "NumberCode", sNumberCode, "DeptCode", sDeptCode, "BillDate", sBillDate), out OutDataSet))
			{
				// On failure the message comes from the first row of the Exception table.
				if (bShowMessage)
					MessageWindow.Show(OutDataSet.Tables["Exception"].Rows[0]["Message"].ToString(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}
			sBillId = OutDataSet.Tables["ReturnTable"].Rows[0]["BillId"].ToString();
			sBillCode = OutDataSet.Tables["ReturnTable"].Rows[0]["BillCode"].ToString();
			return true;
		}

		private void InputText_TextChangedLeave(object sender, EventArgs e)
		{
			if (this.InputTextTextChangedLeave != null)
				this.InputTextTextChangedLeave(sender, e);
		}

		private void gridInput_RowChange(object sender, RowChangeEventArgs e)
		{
			if (this.InputGridCellEditChange != null)
				this.InputGridCellEditChange(sender, e);
			// Sums run after subscribers, so values they write into the row are totalled too.
			this.gridInput.SumOperation();
		}

		#region 打印
		/// <summary>
		/// 页面设置，按名称保存到程序退出。
		/// </summary>
		public void PrintSetupOperation(string sPrintName)
		{
			// The name stays on the form, and later print and preview documents use the settings
			// saved under it.
			this.sPrintName = sPrintName;
			PageSetupDialog dialog = new PageSetupDialog();
			dialog.Document = this.CreatePrintDocument();
			if (dialog.ShowDialog() != DialogResult.OK)
				return;
			PageSettings settings = dialog.Document.DefaultPageSettings;
			// Mono 打印时不按 Landscape 旋转页面：横向改为宽高对调的纸张
			if (settings.Landscape)
			{
				// PaperSize takes width before height, so passing Height first swaps them. An 827
				// by 1169 sheet becomes 1169 wide by 827 high.
				settings.PaperSize = new PaperSize(settings.PaperSize.PaperName, settings.PaperSize.Height, settings.PaperSize.Width);
				settings.Landscape = false;
			}
			FrmBill.PageSetups[sPrintName] = settings;
		}

		private PrintDocument CreatePrintDocument()
		{
			PrintDocument document = new PrintDocument();
			document.DocumentName = this.Text;
			if (FrmBill.PageSetups.ContainsKey(this.sPrintName))
				document.DefaultPageSettings = (PageSettings)FrmBill.PageSetups[this.sPrintName].Clone();
			document.PrintPage += new PrintPageEventHandler(this.document_PrintPage);
			return document;
		}

		/// <summary>
		/// 打印标题、单据头各项与单据体的可见列。
		/// </summary>
		private void document_PrintPage(object sender, PrintPageEventArgs e)
		{
			// 以磅为单位排版（页边距为 1/100 英寸）
			e.Graphics.PageUnit = GraphicsUnit.Point;
			// Margins are in hundredths of an inch and a point is 1/72 inch, so each value is
			// multiplied by 0.72. A margin of 100 becomes 72 points.
			RectangleF bounds = new RectangleF(e.MarginBounds.X * 0.72f, e.MarginBounds.Y * 0.72f, e.MarginBounds.Width * 0.72f, e.MarginBounds.Height * 0.72f);
			float height = this.Font.GetHeight(e.Graphics) + 6;
			e.Graphics.DrawString(this.Text, new Font(this.Font.FontFamily, 14), Brushes.Black, bounds.Left, bounds.Top);
			for (int i = 0; i < this.inputs.Inputs.Count; i++)
			{
				Control control = this.inputs.Inputs[i];
				e.Graphics.DrawString(InputStyles.Style(control, "Caption") + "：" + control.Text, this.Font, Brushes.Black, bounds.Left + i % 3 * bounds.Width / 3, bounds.Top + (i / 3 + 2) * height);
			}
			float top = bounds.Top + ((this.inputs.Inputs.Count + 2) / 3 + 3) * height;
			List<DataGridViewColumn> columns = new List<DataGridViewColumn>();
			foreach (DataGridViewColumn column in this.gridInput.Columns)
				if (column.Visible)
					columns.Add(column);
			float width = bounds.Width / columns.Count;
			// 本页放不下的行在下一页续打
			int first = this.iPrintRow;
			// Each page takes at least one row even when the head fills it. For example, 500
			// points of space at 20 points per line fits 25 rows.
			int last = Math.Min(this.gridInput.Rows.Count, first + Math.Max(1, (int)((bounds.Bottom - top) / height)));
			for (int row = first; row < last; row++)
				for (int j = 0; j < columns.Count; j++)
					e.Graphics.DrawString(Convert.ToString(this.gridInput.Rows[row][columns[j].Name]), this.Font, Brushes.Black, bounds.Left + j * width, top + (row - first) * height);
			e.HasMorePages = last < this.gridInput.Rows.Count;
			// Set back to 0 on the last page so the next print or preview begins with the first
			// row.
			this.iPrintRow = e.HasMorePages ? last : 0;
		}

		private void toolBarBase_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			// Printing starts without a print dialog. Both paths build a fresh document with the
			// settings saved for the current print name.
			if (e.Button == this.PrintButton)
				this.CreatePrintDocument().Print();
			else if (e.Button == this.PrintViewButton)
			{
				PrintPreviewDialog dialog = new PrintPreviewDialog();
				dialog.Document = this.CreatePrintDocument();
				dialog.ShowDialog();
			}
		}
		#endregion
	}
}

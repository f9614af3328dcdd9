/*
 * Input and grid controls built on WinForms and C1FlexGrid. MyInputText and InputComboBox are
 * created by InputStyles and read their reference table and related control names from the XML
 * element in Tag. The text box resolves codes through CommonFunction.Reference when focus leaves;
 * the combo maps between displayed names and codes. GridQuery shows query results, and GridInput
 * edits detail rows and writes the decimal column totals into a separate one-row grid.
 */
using System;
using System.Data;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using ZENLEREX.Win.Common;

namespace ZENLEREX.Win.UserControl.XPButton
{
	public class XPButton : Button
	{
	}
}

namespace ZENLEREX.Win.UserControl.InputText
{
	/// <summary>
	/// 文本输入。样式有参照表(RefTable)时，离开且内容改变后按编码取名称显示到 NameControl，
	/// 编码不存在时 ValidityValue 为提示信息；之后引发 TextChangedLeave。
	/// </summary>
	public class MyInputText : TextBox
	{
		public string ValidityValue = "";
		public event EventHandler TextChangedLeave;
		private bool bChanged = false;

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			// Changes made while ReadOnly do not count. The flag lets OnLeave run the lookup only
			// once per edit.
			this.bChanged = !this.ReadOnly;
		}

		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave(e);
			if (!this.bChanged)
				return;
			this.bChanged = false;
			string sRefTable = InputStyles.Style(this, "RefTable");
			if (sRefTable != "")
			{
				string sNameControl = InputStyles.Style(this, "NameControl");
				// Blank text skips the server call, clears the error and empties the name control.
				DataTable dt = this.Text.Trim() == "" ? null : CommonFunction.Reference(sRefTable, this.Name, this.Text.Trim());
				bool bFound = dt != null && dt.Rows.Count > 0;
				this.ValidityValue = bFound || this.Text.Trim() == "" ? "" : "\"" + InputStyles.Style(this, "Caption") + "\"不存在！";
				// The name comes from the found row's column named like the name control, and is
				// copied to every control with that name on the form.
				foreach (Control control in this.FindForm().Controls.Find(sNameControl, true))
					control.Text = bFound ? dt.Rows[0][sNameControl].ToString() : "";
			}
			// Raised after every changed leave, whether or not the input has a reference table.
			if (this.TextChangedLeave != null)
				this.TextChangedLeave(this, e);
		}
	}
}

namespace ZENLEREX.Win.UserControl.InputBox
{
	/// <summary>
	/// 下拉输入：列出参照表的名称，Value 为所选行的编码（列名同控件名）。
	/// </summary>
	public class InputComboBox : ComboBox
	{
		private DataTable RefData;

		public InputComboBox()
		{
			this.DropDownStyle = ComboBoxStyle.DropDownList;
		}

		public void Fill(DataTable dt, string sDisplayColumn)
		{
			// Rows must stay in the same order as Items, because SelectedIndex is used as the row
			// index.
			this.RefData = dt;
			foreach (DataRow row in dt.Rows)
				this.Items.Add(row[sDisplayColumn].ToString());
		}

		public object Value
		{
			// Reads the column named like the control, so an input's Name must match the code
			// column of its reference table.
			get { return this.SelectedIndex < 0 ? null : this.RefData.Rows[this.SelectedIndex][this.Name]; }
			set
			{
				// Starts unselected. With duplicate codes the last matching row wins, and a value
				// with no match leaves nothing selected.
				this.SelectedIndex = -1;
				for (int i = 0; i < this.RefData.Rows.Count; i++)
					if (this.RefData.Rows[i][this.Name].ToString() == Convert.ToString(value))
						this.SelectedIndex = i;
			}
		}
	}
}

namespace ZENLEREX.Win.UserControl.GridQuery
{
	/// <summary>
	/// 只读查询表格，整行选择。
	/// </summary>
	public class GridQuery : C1FlexGrid
	{
		public GridQuery()
		{
			this.ReadOnly = true;
			this.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
		}
	}
}

namespace ZENLEREX.Win.UserControl.GridInput
{
	public delegate void RowChangeEventHandler(object sender, RowChangeEventArgs e);

	public class RowChangeEventArgs : EventArgs
	{
		public int Row;

		public RowChangeEventArgs(int iRow)
		{
			this.Row = iRow;
		}
	}

	/// <summary>
	/// 单据体输入表格，Sum_FlexGrid 为其下方的合计行（列同名），单元格编辑后引发 RowChange。
	/// </summary>
	public class GridInput : C1FlexGrid
	{
		public C1FlexGrid Sum_FlexGrid = new C1FlexGrid();
		public event RowChangeEventHandler RowChange;

		public GridInput()
		{
			this.Sum_FlexGrid.ReadOnly = true;
			this.Sum_FlexGrid.ColumnHeadersVisible = false;
			this.Sum_FlexGrid.ScrollBars = ScrollBars.None;
			this.Sum_FlexGrid.Height = 24;
			this.Sum_FlexGrid.Dock = DockStyle.Bottom;
		}

		public DataTable GridDataSource
		{
			get { return (DataTable)this.DataSource; }
			set { this.DataSource = value; }
		}

		/// <summary>
		/// 合计各金额列到 Sum_FlexGrid。
		/// </summary>
		public void SumOperation()
		{
			// Clone copies the columns only, so the totals row sits in a table shaped like the
			// data. Compute over no rows gives DBNull.
			DataTable dt = this.GridDataSource.Clone();
			DataRow row = dt.NewRow();
			foreach (DataColumn column in dt.Columns)
				if (column.DataType == typeof(decimal))
					row[column] = this.GridDataSource.Compute("Sum(" + column.ColumnName + ")", "");
			// The first column holds the label text, so it must accept a string.
			row[0] = "合计";
			dt.Rows.Add(row);
			this.Sum_FlexGrid.DataSource = dt;
		}

		protected override void OnCellEndEdit(DataGridViewCellEventArgs e)
		{
			base.OnCellEndEdit(e);
			if (this.RowChange != null)
				this.RowChange(this, new RowChangeEventArgs(e.RowIndex + this.Rows.Fixed));
		}
	}
}

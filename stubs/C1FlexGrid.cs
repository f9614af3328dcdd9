// 替代品：ComponentOne 的 C1.Win.C1FlexGrid 不可得，此处在 DataGridView 上实现本项目调用的成员。
// 与 C1FlexGrid 的下标一致：第 0 行为固定的标题行，Cols[0] 为固定列（行标题）。
using System;
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
	/// <summary>
	/// Only None exists here, while C1FlexGrid's TreeStyleFlags has further members.
	/// </summary>
	public enum TreeStyleFlags { None }

	public class GridTree
	{
		public TreeStyleFlags Style = TreeStyleFlags.None;
	}

	public class Row
	{
		private C1FlexGrid grid;
		private int index;

		internal Row(C1FlexGrid grid, int index)
		{
			this.grid = grid;
			this.index = index;
		}

		/// <summary>
		/// 固定行为列标题，其余为单元格值。
		/// </summary>
		public object this[string sColumn]
		{
			get { return this.index < this.grid.Rows.Fixed ? this.grid.Columns[sColumn].HeaderText : this.grid[this.index, sColumn]; }
			set
			{
				if (this.index < this.grid.Rows.Fixed)
					this.grid.Columns[sColumn].HeaderText = Convert.ToString(value);
				else
					this.grid[this.index, sColumn] = value;
			}
		}
	}

	public class RowCollection
	{
		private C1FlexGrid grid;

		internal RowCollection(C1FlexGrid grid)
		{
			this.grid = grid;
		}

		public int Fixed
		{
			// Always 1 in this stub; in C1FlexGrid, Rows.Fixed can be set and only defaults to 1.
			get { return 1; }
		}

		public int DefaultSize
		{
			get { return this.grid.RowTemplate.Height; }
			set { this.grid.RowTemplate.Height = value; }
		}

		/// <summary>
		/// 含固定行的行数；未绑定数据且已有列时可设置。
		/// </summary>
		public int Count
		{
			get { return this.grid.RowCount + this.Fixed; }
			set
			{
				if (this.grid.DataSource == null && this.grid.ColumnCount > 0)
					this.grid.RowCount = value - this.Fixed;
			}
		}

		public Row this[int index]
		{
			get { return new Row(this.grid, index); }
		}
	}

	public class ColumnCollection
	{
		private C1FlexGrid grid;

		internal ColumnCollection(C1FlexGrid grid)
		{
			this.grid = grid;
		}

		public int Fixed
		{
			// Also fixed at 1 here, whereas C1FlexGrid lets Cols.Fixed be set.
			get { return 1; }
		}

		public DataGridViewColumn this[int index]
		{
			get { return this.grid.Columns[index - this.Fixed]; }
		}

		public DataGridViewColumn this[string sName]
		{
			get { return this.grid.Columns[sName]; }
		}
	}

	public class C1FlexGrid : DataGridView
	{
		public new RowCollection Rows;
		public ColumnCollection Cols;
		public GridTree Tree = new GridTree();

		public C1FlexGrid()
		{
			this.Rows = new RowCollection(this);
			this.Cols = new ColumnCollection(this);
			this.AllowUserToAddRows = false;
			this.AllowUserToDeleteRows = false;
			// 录入的值不合列类型时拒收，恢复原值
			this.DataError += delegate(object sender, DataGridViewDataErrorEventArgs e) { this.CancelEdit(); };
		}

		/// <summary>
		/// 当前行、列（无当前单元格时为固定行、列之前）。
		/// </summary>
		public int Row
		{
			get { return this.CurrentCellAddress.Y + this.Rows.Fixed; }
		}

		public int Col
		{
			get { return this.CurrentCellAddress.X + this.Cols.Fixed; }
		}

		/// <summary>
		/// 单元格值，空值为 null。
		/// </summary>
		public object this[int row, string sColumn]
		{
			get
			{
				object value = base.Rows[row - this.Rows.Fixed].Cells[sColumn].Value;
				return value is DBNull ? null : value;
			}
			set { base.Rows[row - this.Rows.Fixed].Cells[sColumn].Value = value; }
		}
	}
}

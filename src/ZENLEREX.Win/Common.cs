/*
 * Shared client plumbing. StaticVariable holds the session that login fills in. AccessDataSet
 * sends each request as a DataSet named after the server operation code, carrying a QueryCondition
 * table of name/value rows. CommonFunction builds permission checks and reference lookups on top
 * of that. InputStyles reads one style from InputStyles.xml into labelled input controls and grid
 * columns, and keeps each XML element in the control's or column's Tag so that defaults, captions
 * and flags can be read back from it later.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ZENLEREX.WebService;
using ZENLEREX.Win.UserControl.InputText;
using ZENLEREX.Win.UserControl.InputBox;
using C1.Win.C1FlexGrid;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 登录后全程使用的变量。
	/// </summary>
	public class StaticVariable
	{
		/// <summary>
		/// Assigned by Program.Login and used by AccessDataSet.Execute for every call, so it must
		/// be set before any server request.
		/// </summary>
		public static ZENLEREXWebService sZENLEREXWebService;
		public static string MessageBoxTitle = "ZENLEREX";
		public static string OperationUserCode = "";
		public static string OperationUserName = "";
		public static DateTime NewDateTime = DateTime.Today;
	}

	public class MessageWindow
	{
		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return MessageBox.Show(text, caption, buttons, icon);
		}
	}

	public class CommonFunction
	{
		/// <summary>
		/// 权限检查：操作员没有该权限时提示并返回 false。
		/// </summary>
		public static bool Security(string sOperation)
		{
			DataSet OutDataSet;
			if (AccessDataSet.Execute("Sys_Security", AccessDataSet.Condition("UserCode", StaticVariable.OperationUserCode, "Operation", sOperation), out OutDataSet))
				return true;
			// Execute returns false when the operation is denied or fails; the output DataSet is
			// then expected to hold an Exception table, whose first row's Message is shown.
			MessageWindow.Show(OutDataSet.Tables["Exception"].Rows[0]["Message"].ToString(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
			return false;
		}

		/// <summary>
		/// 参照查询：取参照表中编码列等于 sValue 的行（sColumn 为空时取全部）。
		/// </summary>
		public static DataTable Reference(string sTable, string sColumn, string sValue)
		{
			DataSet OutDataSet;
			// An empty sColumn makes Condition skip that pair, so only the Table row is sent.
			// Failure returns null here and shows no message.
			if (!AccessDataSet.Execute("Sys_Reference", AccessDataSet.Condition("Table", sTable, sColumn, sValue), out OutDataSet))
				return null;
			return OutDataSet.Tables["ReturnTable"];
		}
	}

	public class AccessDataSet
	{
		/// <summary>
		/// 生成以服务器操作代码命名的输入数据集。
		/// </summary>
		public DataSet CreatInDataSet(string sOperationCode)
		{
			return new DataSet(sOperationCode);
		}

		/// <summary>
		/// 由名称、值成对生成 QueryCondition 表（名称为空的跳过）。
		/// </summary>
		public static DataTable Condition(params string[] NameValue)
		{
			// Arguments are read in name/value pairs, so the count must be even.
			// Condition("A","1","","x") yields one row A=1. Condition() yields an empty table with
			// both columns, used as a blank starting condition.
			DataTable QueryCondition = new DataTable("QueryCondition");
			QueryCondition.Columns.Add("Name");
			QueryCondition.Columns.Add("Value");
			for (int i = 0; i < NameValue.Length; i += 2)
				if (NameValue[i] != "")
					QueryCondition.Rows.Add(NameValue[i], NameValue[i + 1]);
			return QueryCondition;
		}

		/// <summary>
		/// 带查询条件执行服务器操作。
		/// </summary>
		public static bool Execute(string sOperationCode, DataTable QueryCondition, out DataSet OutDataSet)
		{
			DataSet InDataSet = new AccessDataSet().CreatInDataSet(sOperationCode);
			// A copy is added because a DataTable can belong to only one DataSet. Renaming the
			// copy also leaves the caller's table untouched.
			DataTable dt = QueryCondition.Copy();
			dt.TableName = "QueryCondition";
			InDataSet.Tables.Add(dt);
			return StaticVariable.sZENLEREXWebService.Execute(InDataSet, out OutDataSet);
		}
	}

	public class CommonProcess
	{
		/// <summary>
		/// 在容器中找到名为 sName 的控件并显示 sValue。
		/// </summary>
		public void BrowseRowData(Control container, string sName, string sValue)
		{
			// Find searches all descendants, so every control with that name is set, and nothing
			// happens when none matches.
			foreach (Control control in container.Controls.Find(sName, true))
				control.Text = sValue;
		}
	}

	/// <summary>
	/// 输入样式：按样式代码从 InputStyles.xml 生成单据头输入控件(Input)与表格列(Column)，
	/// 控件的 Tag 保存其样式节点。
	/// </summary>
	public class InputStyles
	{
		public List<Control> Inputs = new List<Control>();
		private XmlNodeList Columns;

		public InputStyles(string sStylesCode, Control parent, int iPerRow)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InputStyles.xml"));
			// The style code must exist in the file; SelectSingleNode returns null otherwise and
			// the next line throws.
			XmlNode style = doc.SelectSingleNode("/Styles/Style[@Code='" + sStylesCode + "']");
			this.Columns = style.SelectNodes("Column");
			foreach (XmlElement e in style.SelectNodes("Input"))
			{
				// Type Combo gives a drop-down; any other value, or none, gives a text input.
				Control control = e.GetAttribute("Type") == "Combo" ? new InputComboBox() : (Control)new MyInputText();
				control.Name = e.GetAttribute("Name");
				// Style, Resume, Validity and ReadOnly read attributes back from this element, so
				// every input must keep it in Tag.
				control.Tag = e;
				if (control is InputComboBox)
					((InputComboBox)control).Fill(CommonFunction.Reference(e.GetAttribute("RefTable"), "", ""), e.GetAttribute("NameControl"));
				// Grid layout: with iPerRow 2, the third input (Count 2) lands at x 8, y 36. Each
				// cell is 240 wide, holding a 100-wide label and then a 130-wide control, and rows
				// are 28 apart.
				int x = 8 + this.Inputs.Count % iPerRow * 240, y = 8 + this.Inputs.Count / iPerRow * 28;
				Label label = new Label();
				label.Text = e.GetAttribute("Caption");
				label.SetBounds(x, y + 3, 100, 20);
				control.SetBounds(x + 100, y, 130, 20);
				parent.Controls.Add(label);
				parent.Controls.Add(control);
				this.Inputs.Add(control);
			}
			this.Resume();
		}

		public static string Style(Control control, string sAttribute)
		{
			return ((XmlElement)control.Tag).GetAttribute(sAttribute);
		}

		public static string Value(Control control)
		{
			// Convert.ToString(null) is empty, so an unselected combo counts as empty; text is
			// trimmed.
			return control is InputComboBox ? Convert.ToString(((InputComboBox)control).Value) : control.Text.Trim();
		}

		public static void SetValue(Control control, object value)
		{
			if (control is InputComboBox)
				((InputComboBox)control).Value = value;
			else
				control.Text = Convert.ToString(value);
		}

		/// <summary>
		/// 恢复各输入的默认值。
		/// </summary>
		public void Resume()
		{
			foreach (Control control in this.Inputs)
			{
				// A missing Default attribute reads as an empty string. That clears a text box and
				// leaves a combo unselected unless some row's code is empty.
				InputStyles.SetValue(control, InputStyles.Style(control, "Default"));
				if (control is MyInputText)
					((MyInputText)control).ValidityValue = "";
			}
		}

		/// <summary>
		/// 必录项不能为空，参照编码须存在。
		/// </summary>
		public bool Validity()
		{
			foreach (Control control in this.Inputs)
			{
				string message = control is MyInputText ? ((MyInputText)control).ValidityValue : "";
				// The required-field message replaces any reference error on the same input.
				// Inputs are checked in order, and the first failure gets focus and ends the loop.
				if (InputStyles.Style(control, "Required") == "1" && InputStyles.Value(control) == "")
					message = "\"" + InputStyles.Style(control, "Caption") + "\"不能为空！";
				if (message != "")
				{
					MessageWindow.Show(message, StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
					control.Focus();
					return false;
				}
			}
			return true;
		}

		public void ReadOnly(bool bReadOnly)
		{
			foreach (Control control in this.Inputs)
			{
				// ReadOnly=1 in the style keeps an input locked even when bReadOnly is false. Text
				// boxes become ReadOnly so their text stays readable; other inputs are disabled
				// instead.
				bool b = bReadOnly || InputStyles.Style(control, "ReadOnly") == "1";
				if (control is MyInputText)
					((MyInputText)control).ReadOnly = b;
				else
					control.Enabled = !b;
			}
		}

		/// <summary>
		/// 按样式生成表格列，列的 Tag 保存其样式节点。
		/// </summary>
		public void CreateColumns(C1FlexGrid grid)
		{
			grid.AutoGenerateColumns = false;
			foreach (XmlElement e in this.Columns)
			{
				DataGridViewColumn column = e.GetAttribute("Type") == "bool" ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
				// DataPropertyName binds each column to the data column of the same name.
				column.Name = column.DataPropertyName = e.GetAttribute("Name");
				column.HeaderText = e.GetAttribute("Caption");
				// A column is visible unless the attribute is exactly 0, and read-only only when
				// it is exactly 1.
				column.Visible = e.GetAttribute("Visible") != "0";
				column.ReadOnly = e.GetAttribute("ReadOnly") == "1";
				column.Tag = e;
				grid.Columns.Add(column);
			}
		}

		/// <summary>
		/// 按表格列样式生成空表，金额列为 decimal。
		/// </summary>
		public DataTable CreateTable(string sTableName)
		{
			DataTable dt = new DataTable(sTableName);
			foreach (XmlElement e in this.Columns)
				dt.Columns.Add(e.GetAttribute("Name"), e.GetAttribute("Type") == "decimal" ? typeof(decimal) : typeof(string));
			return dt;
		}
	}
}

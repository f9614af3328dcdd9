// 替代品：ZENLEREX 的 Web 服务不可得，此类在本进程内按输入数据集的名称（操作代码）处理请求。
// 数据取自工作副本 DataFile（不存在时由程序目录下的种子 ZENLEREXData.xml 复制），每次修改后写回工作副本。
// 失败时返回 false，输出数据集只有 Exception 表（Message 列）。
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ZENLEREX.WebService
{
	public class ZENLEREXWebService
	{
		private static readonly string[] MoneyColumns = { "PropertyA", "PropertyB", "PropertyC", "PropertyD", "PropertyE", "PropertyF", "PropertyG", "PropertyH", "ChargeMoney", "AddChargeMoney", "BalanceMoney" };
		private DataSet Data = new DataSet();
		private string DataFile;
		private DataTable Condition;

		public ZENLEREXWebService(string sDataFile)
		{
			this.DataFile = sDataFile;
			if (!File.Exists(sDataFile))
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZENLEREXData.xml"), sDataFile);
			this.Data.ReadXml(sDataFile);
		}

		public bool Execute(DataSet InDataSet, out DataSet OutDataSet)
		{
			OutDataSet = new DataSet();
			this.Condition = InDataSet.Tables["QueryCondition"];
			try
			{
				this.Operation(InDataSet, OutDataSet);
				return true;
			}
			catch (Exception e)
			{
				OutDataSet = new DataSet();
				OutDataSet.Tables.Add("Exception").Columns.Add("Message");
				OutDataSet.Tables[0].Rows.Add(e.Message);
				return false;
			}
		}

		private void Operation(DataSet InDataSet, DataSet OutDataSet)
		{
			string sID = this.Cond("FactChargeMainID");
			switch (InDataSet.DataSetName)
			{
				case "Sys_Reference":
					OutDataSet.Tables.Add(this.Copy("ReturnTable", this.Find(this.Cond("Table"), this.Condition.Rows.Cast<DataRow>().Where(r => r["Name"].ToString() != "Table").SelectMany(r => new string[] { r["Name"].ToString(), r["Value"].ToString() }).ToArray())));
					break;
				case "Sys_Security":
					if (this.Find("Rights", "UserCode", this.Cond("UserCode"), "Operation", this.Cond("Operation")).Count == 0)
						throw new Exception("用户\"" + this.Cond("UserCode") + "\"没有\"" + this.Cond("Operation") + "\"的操作权限！");
					break;
				case "Sys_GetBillIdCode":
					int iNo = this.Data.Tables["FactChargeMain"].Rows.Cast<DataRow>().Select(r => int.Parse(r["FactChargeMainID"].ToString())).DefaultIfEmpty(0).Max() + 1;
					DataTable dtID = OutDataSet.Tables.Add("ReturnTable");
					dtID.Columns.Add("BillId");
					dtID.Columns.Add("BillCode");
					dtID.Rows.Add(iNo.ToString(), this.Cond("NumberCode") + this.Cond("CompanyID") + iNo.ToString("0000"));
					break;
				case "Bud_FactCharge_ConditionQuery":
					DataTable dtList = this.Copy("ReturnTable", this.Find("FactChargeMain", this.Condition.Rows.Cast<DataRow>().SelectMany(r => new string[] { r["Name"].ToString(), r["Value"].ToString() }).ToArray()));
					dtList.Columns.Add("Select", typeof(bool)).SetOrdinal(0);
					foreach (DataRow row in dtList.Rows)
						row["Select"] = false;
					OutDataSet.Tables.Add(dtList);
					break;
				case "Bud_FactCharge_QueryOne":
					DataRow main = this.Bill(sID);
					OutDataSet.Tables.Add(this.Copy("BillMainDataTable", new List<DataRow> { main }));
					DataTable dtSub = this.SubTable("BillSubDataTable");
					foreach (DataRow row in this.Find("FactChargeSub", "FactChargeMainID", sID))
						dtSub.Rows.Add(dtSub.Columns.Cast<DataColumn>().Select(c => this.Value(row, c)).ToArray());
					OutDataSet.Tables.Add(dtSub);
					OutDataSet.Tables.Add(this.Assi(main["ChargeScatterCode"].ToString()));
					break;
				case "Bud_FactCharge_Insert":
				case "Bud_FactCharge_Update":
					DataRow bill = InDataSet.Tables["BillMainDataTable"].Rows[0];
					sID = bill["FactChargeMainID"].ToString();
					if (InDataSet.DataSetName == "Bud_FactCharge_Insert")
					{
						if (this.Find("FactChargeMain", "FactChargeMainID", sID).Count + this.Find("FactChargeMain", "FactChargeMainCode", bill["FactChargeMainCode"].ToString()).Count > 0)
							throw new Exception("单据ID或单号已存在！");
						main = this.Data.Tables["FactChargeMain"].Rows.Add();
					}
					else
						main = this.Unchecked(sID, "单据已审核，不能修改！");
					this.Set(main, bill);
					foreach (DataRow row in this.Find("FactChargeSub", "FactChargeMainID", sID))
						row.Delete();
					foreach (DataRow row in InDataSet.Tables["BillSubDataTable"].Rows)
						this.Set(this.Data.Tables["FactChargeSub"].Rows.Add(), row)["FactChargeMainID"] = sID;
					break;
				case "Bud_FactCharge_Delete":
					this.Unchecked(sID, "单据已审核，不能删除！").Delete();
					foreach (DataRow row in this.Find("FactChargeSub", "FactChargeMainID", sID))
						row.Delete();
					break;
				case "Bud_FactCharge_Check":
					this.CheckBill(this.Unchecked(sID, "单据已审核！"), this.Cond("Checker"), this.Cond("CheckDate"));
					break;
				case "Bud_FactCharge_AbandonCheck":
					if (this.Bill(sID)["Checker"].ToString() == "")
						throw new Exception("单据未审核！");
					this.CheckBill(this.Bill(sID), "", "");
					break;
				case "Bud_FactCharge_ListCheck":
				case "Bud_FactCharge_ListAbandonCheck":
					foreach (string sListID in sID.Split(','))
						if (InDataSet.DataSetName.EndsWith("AbandonCheck") || this.Bill(sListID)["Checker"].ToString() == "")
							this.CheckBill(this.Bill(sListID), this.Cond("Checker"), this.Cond("CheckDate"));
					break;
				case "Bud_FactCharge_ReCompute":
					OutDataSet.Tables.Add(this.ReCompute());
					OutDataSet.Tables.Add(this.Assi(this.Cond("ChargeScatterCode")));
					break;
				case "Bud_FactCharge_AdjustTitle":
					OutDataSet.Tables.Add(this.Assi(this.Cond("ChargeScatterCode")));
					break;
				default:
					throw new Exception("未知的操作：" + InDataSet.DataSetName);
			}
			if (this.Data.HasChanges())
			{
				this.Data.AcceptChanges();
				this.Data.WriteXml(this.DataFile);
			}
		}

		/// <summary>
		/// 读入：关系的每个费用项目一行。PropertyA..H 为关系各公式的预算数；ChargeMoney 为同年、期间、部门、关系的
		/// 其他单据的本次费用；AddChargeMoney 修改时(Flag 为 1)为本单据已存的本次费用，否则为 0；余额 = PropertyA - 已发生 - 本次。
		/// </summary>
		private DataTable ReCompute()
		{
			string[] sKey = { "KjYear", this.Cond("Kjyear"), "Period", this.Cond("Period"), "DeptCode", this.Cond("DeptCode") };
			string sScatter = this.Cond("ChargeScatterCode");
			List<DataRow> bills = this.Find("FactChargeMain", sKey.Concat(new string[] { "ChargeScatterCode", sScatter }).ToArray());
			DataTable dt = this.SubTable("ReturnTable");
			foreach (DataRow item in this.Find("ChargeScatterItem", "ChargeScatterCode", sScatter))
			{
				string sItem = item["ChargeItemCode"].ToString();
				DataRow row = dt.Rows.Add(sItem, item["ChargeItemName"]);
				foreach (DataRow assi in this.Find("ChargeScatterAssi", "ChargeScatterCode", sScatter))
					row[assi["Property"].ToString().Replace("Formula", "Property")] = this.Find("Budget", sKey.Concat(new string[] { "ChargeItemCode", sItem, "Formula", assi["Formula"].ToString() }).ToArray()).Sum(r => this.Money(r, "Money"));
				decimal dCharge = 0, dAdd = 0;
				foreach (DataRow bill in bills)
					foreach (DataRow sub in this.Find("FactChargeSub", "FactChargeMainID", bill["FactChargeMainID"].ToString(), "ChargeItemCode", sItem))
						if (bill["FactChargeMainID"].ToString() != this.Cond("FactChargeMainID"))
							dCharge += this.Money(sub, "AddChargeMoney");
						else if (this.Cond("Flag") == "1")
							dAdd += this.Money(sub, "AddChargeMoney");
				row["ChargeMoney"] = dCharge;
				row["AddChargeMoney"] = dAdd;
				row["BalanceMoney"] = (row["PropertyA"] is DBNull ? 0 : (decimal)row["PropertyA"]) - dCharge - dAdd;
			}
			return dt;
		}

		private string Cond(string sName)
		{
			if (this.Condition != null)
				foreach (DataRow row in this.Condition.Rows)
					if (string.Equals(row["Name"].ToString(), sName, StringComparison.OrdinalIgnoreCase))
						return row["Value"].ToString().Trim();
			return "";
		}

		/// <summary>
		/// 表中各列等于对应值的行。
		/// </summary>
		private List<DataRow> Find(string sTable, params string[] NameValue)
		{
			DataTable dt = this.Data.Tables[sTable];
			return dt.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && Enumerable.Range(0, NameValue.Length / 2).All(i =>
				dt.Columns.Contains(NameValue[2 * i]) && r[NameValue[2 * i]].ToString() == NameValue[2 * i + 1])).ToList();
		}

		private DataTable Copy(string sTableName, List<DataRow> rows)
		{
			DataTable dt = rows.Count == 0 ? new DataTable() : rows[0].Table.Clone();
			dt.TableName = sTableName;
			foreach (DataRow row in rows)
				dt.ImportRow(row);
			return dt;
		}

		private DataRow Bill(string sID)
		{
			List<DataRow> rows = this.Find("FactChargeMain", "FactChargeMainID", sID);
			if (rows.Count == 0)
				throw new Exception("单据\"" + sID + "\"不存在！");
			return rows[0];
		}

		private DataRow Unchecked(string sID, string sMessage)
		{
			DataRow row = this.Bill(sID);
			if (row["Checker"].ToString() != "")
				throw new Exception(sMessage);
			return row;
		}

		/// <summary>
		/// 审核（审核人为空时弃审），审核人姓名取自 Users。
		/// </summary>
		private void CheckBill(DataRow row, string sChecker, string sCheckDate)
		{
			List<DataRow> users = this.Find("Users", "UserCode", sChecker);
			row["Checker"] = sChecker;
			row["CheckerName"] = sChecker == "" || users.Count == 0 ? "" : users[0]["UserName"];
			row["CheckDate"] = sCheckDate;
		}

		/// <summary>
		/// 将 source 的各列写入 row（缺少的列先添加），金额以不变区域格式保存。
		/// </summary>
		private DataRow Set(DataRow row, DataRow source)
		{
			foreach (DataColumn column in source.Table.Columns)
			{
				if (!row.Table.Columns.Contains(column.ColumnName))
					row.Table.Columns.Add(column.ColumnName);
				row[column.ColumnName] = Convert.ToString(source[column], CultureInfo.InvariantCulture);
			}
			return row;
		}

		private decimal Money(DataRow row, string sColumn)
		{
			string s = row.Table.Columns.Contains(sColumn) ? row[sColumn].ToString() : "";
			return s == "" ? 0 : decimal.Parse(s, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// 按 column 的类型取值，空金额为 DBNull。
		/// </summary>
		private object Value(DataRow row, DataColumn column)
		{
			if (column.DataType != typeof(decimal))
				return row[column.ColumnName].ToString();
			return row.Table.Columns.Contains(column.ColumnName) && row[column.ColumnName].ToString() != "" ? (object)this.Money(row, column.ColumnName) : DBNull.Value;
		}

		private DataTable SubTable(string sTableName)
		{
			DataTable dt = new DataTable(sTableName);
			dt.Columns.Add("ChargeItemCode");
			dt.Columns.Add("ChargeItemName");
			foreach (string sColumn in ZENLEREXWebService.MoneyColumns)
				dt.Columns.Add(sColumn, typeof(decimal));
			return dt;
		}

		private DataTable Assi(string sScatter)
		{
			DataTable dt = this.Copy("BillSubAssiDataTable", this.Find("ChargeScatterAssi", "ChargeScatterCode", sScatter));
			if (!dt.Columns.Contains("Property"))
			{
				dt.Columns.Add("Property");
				dt.Columns.Add("PropertyName");
			}
			return dt;
		}
	}
}

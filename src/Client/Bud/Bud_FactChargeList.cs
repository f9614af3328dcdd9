/*
 * A list form shows condition-query results in gridQuery1 and opens Bud_FactChargeBill to add,
 * copy or browse a row. It lets the user tick rows in the Select column and send them to the web
 * service for checking or abandoning the check. Toolbar clicks pass SecurityOperation before the
 * switch dispatches them, and the F5 and Ctrl+C keys do the same. The state the operations share
 * is strIDList. Select-all and Select-column clicks build it. Clear-all, each query and a
 * successful check or abandon empty it. The check operations turn it into a comma-separated id
 * list.
 */
using System;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.Frm;
using ZENLEREX.Win.UserControl.XPButton;
using ZENLEREX.Win.UserControl.InputText;
using ZENLEREX.Win.UserControl.InputBox;
using ZENLEREX.Win.UserControl.GridInput;
using ZENLEREX.Win.UserControl.GridQuery;
using System.Data.SqlClient;

namespace ZENLEREX.Client.Bud
{
	public class Bud_FactChargeList : ZENLEREX.Win.Frm.FrmList
	{
		private System.Windows.Forms.ToolBarButton AddButton;
		private System.Windows.Forms.ToolBarButton ExitButton;
		private System.Windows.Forms.ToolBarButton CopyButton;
		private System.Windows.Forms.ToolBarButton RefreshButton;
		private System.Windows.Forms.ToolBarButton SysHelpButton;
		private System.Windows.Forms.ToolBarButton toolBarButton5;
		private System.Windows.Forms.ToolBarButton toolBarButton4;
		private System.Windows.Forms.ToolBarButton BrowseButton;
	    private System.Windows.Forms.ToolBarButton QueryButton;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton SelectButton;
		private System.Windows.Forms.ToolBarButton ClearButton;
		private System.Windows.Forms.ToolBarButton CheckButton;
		private System.Windows.Forms.ToolBarButton AbandonCheckButton;


		///// <summary>
		///// 必需的设计器变量。
		///// </summary>
		private System.ComponentModel.IContainer components = null;

		public Bud_FactChargeList()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
            #region initializtion
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Bud_FactChargeList));
			this.CopyButton = new System.Windows.Forms.ToolBarButton();
			this.AddButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton5 = new System.Windows.Forms.ToolBarButton();
			this.RefreshButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton4 = new System.Windows.Forms.ToolBarButton();
			this.SysHelpButton = new System.Windows.Forms.ToolBarButton();
			this.ExitButton = new System.Windows.Forms.ToolBarButton();
			this.BrowseButton = new System.Windows.Forms.ToolBarButton();
			this.QueryButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.SelectButton = new System.Windows.Forms.ToolBarButton();
			this.ClearButton = new System.Windows.Forms.ToolBarButton();
			this.CheckButton = new System.Windows.Forms.ToolBarButton();
			this.AbandonCheckButton = new System.Windows.Forms.ToolBarButton();
			((System.ComponentModel.ISupportInitialize)(this.BrowseRowQueryCondition)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridQuery1)).BeginInit();
			this.SuspendLayout();
			#endregion
			#region this.gridQuery1
			this.gridQuery1.Name = "gridQuery1";
			this.gridQuery1.Rows.Count = 2;
			this.gridQuery1.Rows.DefaultSize = 18;
			this.gridQuery1.Tree.Style = C1.Win.C1FlexGrid.TreeStyleFlags.None;
			this.gridQuery1.Click += new System.EventHandler(this.gridQuery1_Click);
			this.gridQuery1.DoubleClick += new System.EventHandler(this.gridQuery1_DoubleClick);
			#endregion
			#region this.toolBarBase
			this.toolBarBase.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																							this.BrowseButton,
																							this.CopyButton,
																							this.AddButton,
																							this.toolBarButton5,
																							this.SelectButton,
																							this.ClearButton,
																							this.CheckButton,
																							this.AbandonCheckButton,
																							this.toolBarButton1,
																							this.QueryButton,
																							this.RefreshButton,
																							this.toolBarButton4,
																							this.SysHelpButton,
																							this.ExitButton});
			this.toolBarBase.Name = "toolBarBase";
			this.toolBarBase.Size = new System.Drawing.Size(1176, 43);
			this.toolBarBase.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarBase_ButtonClick);
			#endregion
			#region this.imageListBase
			this.imageListBase.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListBase.ImageStream")));
			#endregion
			#region this.TitleBar
			this.TitleBar.Name = "TitleBar";
			#endregion
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(592, 323);
			this.BrowseQueryConditionColmnsCode = "FactChargeMainID";
			this.InputControlsStylesCode = "Bud_FactChargeList";
			this.Name = "Bud_FactChargeList";
			this.QueryReturnTableName = "ReturnTable";
			this.ServerQueryOperationObjectCode = "Bud_FactCharge_ConditionQuery";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.CopyButton.ImageIndex = 7;
			this.CopyButton.Tag = "CopyButton";
			this.CopyButton.Text = "复制";
			this.CopyButton.ToolTipText = "通过复制当前单据内容来新增一张单据(Ctrl+C)";
			this.AddButton.ImageIndex = 3;
			this.AddButton.Tag = "AddButton";
			this.AddButton.Text = "新增";
			this.AddButton.ToolTipText = "新增一张单据(F5)";
			this.toolBarButton5.Pushed = true;
			this.toolBarButton5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.RefreshButton.ImageIndex = 8;
			this.RefreshButton.Tag = "RefreshButton";
			this.RefreshButton.Text = "刷新";
			this.RefreshButton.ToolTipText = "刷新当前表格内容";
			this.toolBarButton4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.SysHelpButton.ImageIndex = 9;
			this.SysHelpButton.Tag = "SysHelpButton";
			this.SysHelpButton.Text = "帮助";
			this.SysHelpButton.ToolTipText = "系统帮助信息(F1)";
			this.ExitButton.ImageIndex = 10;
			this.ExitButton.Tag = "ExitButton";
			this.ExitButton.Text = "退出";

			this.BrowseButton.ImageIndex = 6;
			this.BrowseButton.Tag = "BrowseButton";
			this.BrowseButton.Text = "浏览";
			this.BrowseButton.ToolTipText = "浏览当前单据详细内容";
			this.QueryButton.ImageIndex = 11;
			this.QueryButton.Tag = "QueryButton";
			this.QueryButton.Text = "查询";
			this.QueryButton.ToolTipText = "查询(Ctrl+F)";
			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.SelectButton.ImageIndex=15;
			this.SelectButton.Tag = "SelectButton";
			this.SelectButton.Text = "全选";
			this.ClearButton.ImageIndex=14;
			this.ClearButton.Tag = "ClearButton";
			this.ClearButton.Text = "全消";
			this.CheckButton.ImageIndex=13;
			this.CheckButton.Tag = "CheckButton";
			this.CheckButton.Text = "全审";
			this.AbandonCheckButton.ImageIndex=12;
			this.AbandonCheckButton.Tag = "AbandonCheckButton";
			this.AbandonCheckButton.Text = "全弃";

			((System.ComponentModel.ISupportInitialize)(this.BrowseRowQueryCondition)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridQuery1)).EndInit();
			this.ResumeLayout(false);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Bud_FactChargeList_KeyDown);

		}
		#endregion


		private void AddRowOperation()
		{
			// Refreshes BrowseRowQueryCondition before it is handed to the bill form together with
			// the current query results.
			base.UpdateBrowseRowQueryCondition();

			Bud_FactChargeBill frmBill = new Bud_FactChargeBill();
			frmBill.QueryCondition = BrowseRowQueryCondition;
			frmBill.QueryData = QueryReturnTable;

			// The callers in this form pass 0 for add, 0 with Copy set for copy, and 2 for browse.
			frmBill.OperationState = 0;
			// Inside an MDI container the bill opens as a non-modal child; otherwise it blocks as
			// a modal dialog.
			if (this.MdiParent != null)
			{
				frmBill.MdiParent = this.MdiParent;
				frmBill.Show();
			}
			else
			{
				frmBill.ShowDialog();
			}
		}

		private void BrowseRowOperation(int iOperationState,bool Copy)
		{
			// Nothing opens when the grid has only fixed rows or the cursor sits on the last fixed
			// (header) row.
			if ((gridQuery1.Rows.Count == gridQuery1.Rows.Fixed) || (gridQuery1.Row == gridQuery1.Rows.Fixed-1) ) return;
			// An empty key column or a key of "0" means the row has no bill to open.
			if ((gridQuery1[gridQuery1.Row,base.BrowseQueryConditionColmnsCode] == null ) || (gridQuery1[gridQuery1.Row,base.BrowseQueryConditionColmnsCode].ToString().Trim() == "0")) return;

			base.UpdateBrowseRowQueryCondition();

			Bud_FactChargeBill frmBill = new Bud_FactChargeBill();
			frmBill.Copy = Copy;
			frmBill.QueryCondition = BrowseRowQueryCondition;
			frmBill.OperationState = iOperationState;
			frmBill.QueryData = QueryReturnTable;
			if (this.MdiParent != null)
			{
				frmBill.MdiParent = this.MdiParent;
				frmBill.Show();
			}
			else
			{
				frmBill.ShowDialog();
			}
		}

		/// <summary>
		/// With bShowDialog true the condition dialog runs first; with false the existing
		/// QueryCondition is rerun, which is how Refresh works.
		/// </summary>
		private void QueryButtonOperation(bool bShowDialog)
		{
			if (bShowDialog)
			{
				Bud_FactChargeQc QcDlg = new Bud_FactChargeQc();
				QcDlg.ShowDialog();

				// If the dialog leaves QueryCondition null, the previous condition and grid stay
				// as they were.
				if (QcDlg.QueryCondition != null)
				{
					base.QueryCondition = QcDlg.QueryCondition;
					CommonProcess cmp = new CommonProcess();
					cmp.BrowseRowData(base.TitleBar,"QueryCondition",QcDlg.TitleCondition);
					if (base.QueryCondition != null)
					{
						base.QueryOperation();
						// Ticks from before the query no longer match the reloaded rows, so the
						// pending id list is dropped.
						strIDList = "";
					}
				}
			}
			else
			{
				if (base.QueryCondition != null)
				{
					base.QueryOperation();
					strIDList = "";
				}
			}
		}
		/// <summary>
		/// Each ticked row adds 'Z' + id + ",". Ids 12 and 40 give "Z12,Z40,". The 'Z' prefix lets
		/// removing "Z12," leave "Z112," untouched.
		/// </summary>
		private string strIDList = "";

		private void gridQuery1_DoubleClick(object sender, System.EventArgs e)
		{
			BrowseRowOperation(2,false);
		}

		private void toolBarBase_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			#region 权限判断
			// Separators have no Tag and are ignored.
			if (e.Button.Tag == null)
				return;
			if (!SecurityOperation(sender,e.Button.Tag.ToString()))
				return;
			#endregion

			#region 过程选择
			switch(e.Button.Tag.ToString())
			{
				case "CopyButton":
					BrowseRowOperation(0,true);
					break;
				case "AddButton":
					AddRowOperation();
					break;
				case "BrowseButton":
					BrowseRowOperation(2,false);
					break;
				case "RefreshButton":
					QueryButtonOperation(false);
					break;
				case "SysHelpButton":
					// Help is raised by sending an F1 keystroke to the active control.
					System.Windows.Forms.SendKeys.Send("{F1}");
					break;
				case "ExitButton":
					this.Close();
					break;			
				case "QueryButton":
					QueryButtonOperation(true);
					break;
				case "CheckButton":
					CheckButtonOperation();
					break;
				case "AbandonCheckButton":
					AbandonCheckButtonOperation();
					break;
				case "SelectButton":
					SelectButtonOperation();
					break;
				case "ClearButton":
					ClearButtonOperation();
					break;
			}
			#endregion
		}

		private void Bud_FactChargeList_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case System.Windows.Forms.Keys.F5:
					if (this.AddButton.Enabled)
					{
						if (!SecurityOperation(sender,this.AddButton.Tag.ToString()))
							return;
						AddRowOperation();
					}
					break;
				case System.Windows.Forms.Keys.F:
					if (((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) == System.Windows.Forms.Keys.Control) && this.BrowseButton.Enabled)
						QueryButtonOperation(true);
					break;
				case System.Windows.Forms.Keys.C:
					if (((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) == System.Windows.Forms.Keys.Control) && this.CopyButton.Enabled)
					{
						if (!SecurityOperation(sender,this.CopyButton.Tag.ToString()))
							return;
						BrowseRowOperation(0,true);
					}
					break;
			}
		}

		private bool SecurityOperation(object sender,String sKeyString)
		{
			#region 权限
			// An empty key needs no right.
			if (sKeyString == "")
			{
				return true;
			}

			String sOperationEdit = "Bud_FactCharge_Edit";
			String sOperationCheck = "Bud_FactCharge_Check";
			// Copy and Add need the edit operation right, Check and AbandonCheck need the check
			// right, and every other button is allowed.
			switch (sKeyString)
			{
				case "CopyButton":
					return  ZENLEREX.Win.Common.CommonFunction.Security(sOperationEdit);
				case "AddButton":         
					return  ZENLEREX.Win.Common.CommonFunction.Security(sOperationEdit);
				case "CheckButton":       
					return  ZENLEREX.Win.Common.CommonFunction.Security(sOperationCheck);
				case "AbandonCheckButton":       
					return  ZENLEREX.Win.Common.CommonFunction.Security(sOperationCheck);
				default:
					return true;
			}
			#endregion
		}

		private void SelectButtonOperation()
		{
			// The list is rebuilt from scratch so that repeated select-all does not duplicate
			// entries.
			strIDList = "";
			for (int i = gridQuery1.Rows.Fixed; i < gridQuery1.Rows.Count; i++)
			{
				// The loop stops at the first row without an id, so rows after it stay unticked.
				if ((gridQuery1.Rows[i]["FactChargeMainID"] == null) 
					|| (gridQuery1.Rows[i]["FactChargeMainID"].ToString().Trim() == ""))
					return;
				gridQuery1.Rows[i]["Select"] = true;
				this.strIDList = strIDList+'Z'+gridQuery1.Rows[i]["FactChargeMainID"].ToString().Trim()+",";
			}
		}

		private void ClearButtonOperation()
		{
			strIDList = "";
            for (int i = gridQuery1.Rows.Fixed; i < gridQuery1.Rows.Count; i++)
			{
				gridQuery1.Rows[i]["Select"]=false;
			}
		}

		private void gridQuery1_Click(object sender, System.EventArgs e)
		{
			// Clicks in the fixed header rows or columns are ignored.
			if (gridQuery1.Row < gridQuery1.Rows.Fixed || gridQuery1.Col < gridQuery1.Cols.Fixed)
				return;
			if (gridQuery1.Cols[gridQuery1.Col].Name == "Select")
			{
				if ((gridQuery1.Rows[gridQuery1.Row]["FactChargeMainID"] == null) 
					|| (gridQuery1.Rows[gridQuery1.Row]["FactChargeMainID"].ToString().Trim() == ""))
					return;
				// A null or "FALSE" value counts as unticked. The click toggles the row and
				// appends or removes its entry in strIDList to match.
				if ((gridQuery1.Rows[gridQuery1.Row]["Select"] == null) 
					|| (gridQuery1.Rows[gridQuery1.Row]["Select"].ToString().ToUpper() == "FALSE"))
				{
					gridQuery1.Rows[gridQuery1.Row]["Select"]=true;
					this.strIDList = strIDList+'Z'+gridQuery1.Rows[gridQuery1.Row]["FactChargeMainID"].ToString().Trim()+",";
				}
				else
				{
					gridQuery1.Rows[gridQuery1.Row]["Select"]=false;
					this.strIDList = this.strIDList.Replace('Z'+gridQuery1.Rows[gridQuery1.Row]["FactChargeMainID"].ToString().Trim()+",","");
				}
			}
		}

		private void CheckButtonOperation()
		{
			// With nothing ticked, only a prompt is shown and no request is sent.
			if (this.strIDList.Trim() == "")
			{
				ZENLEREX.Win.Common.MessageWindow.Show("请选择记录！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
			else
			{
				AccessDataSet ADS = new AccessDataSet();
				DataSet ds = ADS.CreatInDataSet("Bud_FactCharge_ListCheck");

				DataTable dtQueryCondition = new DataTable("QueryCondition");
				dtQueryCondition.Columns.Add("Name");
				dtQueryCondition.Columns.Add("Value");
				DataRow dr  = dtQueryCondition.NewRow();
				dr["Name"]  ="FactChargeMainID";
				// Drops the trailing comma and the markers: "Z12,Z40," becomes "Z12,Z40" and then
				// "12,40".
				dr["Value"] = strIDList.Trim().Remove(strIDList.Length-1,1).Replace("Z","");
				dtQueryCondition.Rows.Add(dr);
				dr  = dtQueryCondition.NewRow();
				dr["Name"]  ="Checker";
				// The check request also carries the current operator code and the current time as
				// the checker and check date.
				dr["Value"]=StaticVariable.OperationUserCode;
				dtQueryCondition.Rows.Add(dr);
				dr  = dtQueryCondition.NewRow();
				dr["Name"]  ="CheckDate";
				dr["Value"]=StaticVariable.NewDateTime.ToString();
				dtQueryCondition.Rows.Add(dr);
				ds.Tables.Add(dtQueryCondition);

				DataSet retdataSet = null;
				// On success every ticked row is unticked and the list emptied. On failure the
				// first message of the returned Exception table is shown and the ticks are kept.
				if (StaticVariable.sZENLEREXWebService.Execute(ds,out retdataSet))
				{
					for (int i = gridQuery1.Rows.Fixed; i < gridQuery1.Rows.Count; i++)
					{
						if ((gridQuery1.Rows[i]["Select"] != null) 
							&& (gridQuery1.Rows[i]["Select"].ToString().ToUpper() == "TRUE"))
							this.gridQuery1.Rows[i]["Select"]=false;
					}
					strIDList = "";
				}
				else
				{
					MessageWindow.Show(retdataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				}

				// The returned set is disposed on both paths once it has been read.
				if (retdataSet != null)
					retdataSet.Dispose();
			}
		}

		/// <summary>
		/// Works like CheckButtonOperation but sends only the id list to the abandon-check
		/// operation.
		/// </summary>
		private void AbandonCheckButtonOperation()
		{
			if (this.strIDList.Trim() == "")
			{
				ZENLEREX.Win.Common.MessageWindow.Show("请选择记录！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
			else
			{
				AccessDataSet ADS = new AccessDataSet();
				DataSet ds = ADS.CreatInDataSet("Bud_FactCharge_ListAbandonCheck");

				DataTable dtQueryCondition = new DataTable("QueryCondition");
				dtQueryCondition.Columns.Add("Name");
				dtQueryCondition.Columns.Add("Value");
				DataRow dr  = dtQueryCondition.NewRow();
				dr["Name"]  ="FactChargeMainID";
				// Same derivation as for checking: "Z12,Z40," becomes "12,40".
				dr["Value"] = strIDList.Trim().Remove(strIDList.Length-1,1).Replace("Z","");
				dtQueryCondition.Rows.Add(dr);
				ds.Tables.Add(dtQueryCondition);

				DataSet retdataSet = null;
				if (StaticVariable.sZENLEREXWebService.Execute(ds,out retdataSet))
				{
					for (int i = gridQuery1.Rows.Fixed; i < gridQuery1.Rows.Count; i++)
					{
						if ((gridQuery1.Rows[i]["Select"] != null) 
							&& (gridQuery1.Rows[i]["Select"].ToString().ToUpper() == "TRUE"))
							this.gridQuery1.Rows[i]["Select"]=false;
					}
					strIDList = "";
				}
				else
				{
					MessageWindow.Show(retdataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				}

				if (retdataSet != null)
					retdataSet.Dispose();
			}
		}
		
	}
}

/*
 * A bill-entry form built on FrmBill that loads, edits, saves, deletes, checks and un-checks one
 * bill at a time against server operations, with a toolbar and keyboard shortcuts driving it.
 * OperationState (0 new, 1 edit, 2 browse) is the shared state: the handler wired to
 * OperationStateChange re-enables buttons through ToolState, fetches a new ID and code in state 0,
 * and narrows the check buttons in state 2. Server requests are either base-class helpers named by
 * the object-code strings set in InitializeComponent, or direct web-service calls built from a
 * Name/Value condition table. Each server reply also carries a table that decides which of the
 * spare grid columns PropertyA to PropertyH are shown and what their headers say. Editing a grid
 * cell recomputes that row's BalanceMoney.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ZENLEREX.Win;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.Frm;
using ZENLEREX.Win.UserControl;
using ZENLEREX.Win.UserControl.GridInput;
using ZENLEREX.Win.UserControl.InputText;
using ZENLEREX.Win.UserControl.InputBox;

namespace ZENLEREX.Client.Bud
{
	/// <summary>
	/// Bud_FactChargeBill 的摘要说明。
	/// </summary>
	
	public class Bud_FactChargeBill : ZENLEREX.Win.Frm.FrmBill
	{
		/// <summary>
		/// Each button's Tag string is the key that toolBarBase_ButtonClick dispatches on and that
		/// SecurityOperation checks permissions against, so a Tag and its switch cases must change
		/// together.
		/// </summary>
		private System.Windows.Forms.ToolBarButton AddButton;
		private System.Windows.Forms.ToolBarButton UpdateButton;
		private System.Windows.Forms.ToolBarButton DelButton;
		private System.Windows.Forms.ToolBarButton SaveButton;
		private System.Windows.Forms.ToolBarButton QuitButton;
		/// <summary>
		/// toolBarButton1, 2 and 3 are separators with no Tag, so the click handler returns at once
		/// for them.
		/// </summary>
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton HeadRowButton;
		private System.Windows.Forms.ToolBarButton TopRowButton;
		private System.Windows.Forms.ToolBarButton DownRowButton;
		private System.Windows.Forms.ToolBarButton EndRowButton;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.Windows.Forms.ToolBarButton ExitButton;
		private System.Windows.Forms.ToolBarButton toolBarButton3;
		private System.Windows.Forms.ToolBarButton AbandonCheckButton;
		private System.Windows.Forms.ToolBarButton CheckButton;
		private System.Windows.Forms.ToolBarButton SysHelpButton;
		private System.Windows.Forms.ToolBarButton QuoteButton;
		private System.Windows.Forms.ToolBarButton PrintSetupButton;
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Only builds the controls; data is loaded in the Load handler, which reads OperationState
		/// and Copy as they stand when the form is shown.
		/// </summary>
		public Bud_FactChargeBill()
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
			// Managed components are released only when called with disposing true; base.Dispose
			// runs in both cases.
			if( disposing )
			{
				if (components != null) 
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Bud_FactChargeBill));
			this.AddButton = new System.Windows.Forms.ToolBarButton();
			this.UpdateButton = new System.Windows.Forms.ToolBarButton();
			this.DelButton = new System.Windows.Forms.ToolBarButton();
			this.SaveButton = new System.Windows.Forms.ToolBarButton();
			this.QuitButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.HeadRowButton = new System.Windows.Forms.ToolBarButton();
			this.TopRowButton = new System.Windows.Forms.ToolBarButton();
			this.DownRowButton = new System.Windows.Forms.ToolBarButton();
			this.EndRowButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
			this.ExitButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
			this.AbandonCheckButton = new System.Windows.Forms.ToolBarButton();
			this.CheckButton = new System.Windows.Forms.ToolBarButton();
			this.SysHelpButton = new System.Windows.Forms.ToolBarButton();
			this.QuoteButton = new System.Windows.Forms.ToolBarButton();
			this.PrintSetupButton = new System.Windows.Forms.ToolBarButton();
			// 
			// imageListBase
			// 
			this.imageListBase.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListBase.ImageStream")));
			// 
			// toolBarBase
			// 
			this.toolBarBase.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						   this.PrintSetupButton,
																						   this.AddButton,
																						   this.UpdateButton,
																						   this.QuoteButton,
																						   this.DelButton,
																						   this.SaveButton,
																						   this.QuitButton,
																						   this.toolBarButton3,
																						   this.CheckButton,
																						   this.AbandonCheckButton,
																						   this.toolBarButton1,
																						   this.HeadRowButton,
																						   this.TopRowButton,
																						   this.DownRowButton,
																						   this.EndRowButton,
																						   this.toolBarButton2,
																						   this.SysHelpButton,
																						   this.ExitButton});
			this.toolBarBase.ButtonSize = new System.Drawing.Size(27, 26);
			this.toolBarBase.Location = new System.Drawing.Point(8, 2);
			this.toolBarBase.Name = "toolBarBase";
			this.toolBarBase.Size = new System.Drawing.Size(678, 43);
			this.toolBarBase.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarBase_ButtonClick);
			// 
			// PrintButton
			// 
			this.PrintButton.ImageIndex = 0;
			// 
			// PrintViewButton
			// 
			this.PrintViewButton.ImageIndex = 2;
			// 
			// AddButton
			// 
			this.AddButton.ImageIndex = 3;
			this.AddButton.Tag = "AddButton";
			this.AddButton.Text = "新增";
			this.AddButton.ToolTipText = "新增一张单据(F5)";
			// 
			// UpdateButton
			// 
			this.UpdateButton.ImageIndex = 4;
			this.UpdateButton.Tag = "UpdateButton";
			this.UpdateButton.Text = "修改";
			this.UpdateButton.ToolTipText = "修改当前单据(F3)";
			// 
			// DelButton
			// 
			this.DelButton.ImageIndex = 5;
			this.DelButton.Tag = "DelButton";
			this.DelButton.Text = "删除";
			// 
			// SaveButton
			// 
			this.SaveButton.ImageIndex = 13;
			this.SaveButton.Tag = "SaveButton";
			this.SaveButton.Text = "保存";
			this.SaveButton.ToolTipText = "保存单据(F6)";
			// 
			// QuitButton
			// 
			this.QuitButton.ImageIndex = 16;
			this.QuitButton.Tag = "QuitButton";
			this.QuitButton.Text = "放弃";
			// 
			// toolBarButton1
			// 
			this.toolBarButton1.Pushed = true;
			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// HeadRowButton
			// 
			this.HeadRowButton.ImageIndex = 20;
			this.HeadRowButton.Tag = "HeadRowButton";
			this.HeadRowButton.Text = "首张";
			this.HeadRowButton.ToolTipText = "定位首张单据(Ctrl+Home)";
			// 
			// TopRowButton
			// 
			this.TopRowButton.ImageIndex = 18;
			this.TopRowButton.Tag = "TopRowButton";
			this.TopRowButton.Text = "上张";
			this.TopRowButton.ToolTipText = "定位上张单据(Ctrl+PageUp)";
			// 
			// DownRowButton
			// 
			this.DownRowButton.ImageIndex = 19;
			this.DownRowButton.Tag = "DownRowButton";
			this.DownRowButton.Text = "下张";
			this.DownRowButton.ToolTipText = "定位下张单据(Ctrl+PageDown)";
			// 
			// EndRowButton
			// 
			this.EndRowButton.ImageIndex = 21;
			this.EndRowButton.Tag = "EndRowButton";
			this.EndRowButton.Text = "末张";
			this.EndRowButton.ToolTipText = "定位末张单据(Ctrl+End)";
			// 
			// toolBarButton2
			// 
			this.toolBarButton2.Pushed = true;
			this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// ExitButton
			// 
			this.ExitButton.ImageIndex = 10;
			this.ExitButton.Tag = "ExitButton";
			this.ExitButton.Text = "退出";
			// 
			// toolBarButton3
			// 
			this.toolBarButton3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// AbandonCheckButton
			// 
			this.AbandonCheckButton.ImageIndex = 14;
			this.AbandonCheckButton.Tag = "AbandonCheckButton";
			this.AbandonCheckButton.Text = "弃审";
			// 
			// CheckButton
			// 
			this.CheckButton.ImageIndex = 15;
			this.CheckButton.Tag = "CheckButton";
			this.CheckButton.Text = "审核";
			// 
			// SysHelpButton
			// 
			this.SysHelpButton.ImageIndex = 9;
			this.SysHelpButton.Tag = "SysHelpButton";
			this.SysHelpButton.Text = "帮助";
			this.SysHelpButton.ToolTipText = "系统帮助信息(F1)";
			// 
			// QuoteButton
			// 
			this.QuoteButton.ImageIndex = 17;
			this.QuoteButton.Tag = "QuoteButton";
			this.QuoteButton.Text = "读入";
			// 
			// PrintSetupButton
			// 
			this.PrintSetupButton.ImageIndex = 1;
			this.PrintSetupButton.Tag = "PrintSetupButton";
			this.PrintSetupButton.Text = "设置";
			// 
			// Bud_FactChargeBill
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.BillCodeObjectCode = "FactChargeMainCode";
			this.BillIdNumberCode = "5702";
			this.BillIDObjectCode = "FactChargeMainID";
			this.CheckObjectCode = "Checker";
			this.ClientSize = new System.Drawing.Size(680, 403);
			this.InputTextStylesCode = "Bud_FactChargeBill";
			this.Name = "Bud_FactChargeBill";
			this.QueryConditionObjectCode = "FactChargeMainID";
			this.ServerAbandonCheckOperationObjectCode = "Bud_FactCharge_AbandonCheck";
			this.ServerCheckOperationObjectCode = "Bud_FactCharge_Check";
			this.ServerDelOperationObjectCode = "Bud_FactCharge_Delete";
			this.ServerInsertOperationObjectCode = "Bud_FactCharge_Insert";
			this.ServerQueryOperationObjectCode = "Bud_FactCharge_QueryOne";
			this.ServerUpdateOperationObjectCode = "Bud_FactCharge_Update";
			this.Text = "FrmBill---新增";
			this.InputGridCellEditChange += new ZENLEREX.Win.UserControl.GridInput.RowChangeEventHandler(this.Bud_FactChargeBill_InputGridCellEditChange);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Bud_FactChargeBill_KeyDown);
			this.InputTextTextChangedLeave += new System.EventHandler(this.Bud_FactChargeBill_InputTextTextChangedLeave);
			this.OperationStateChange += new System.EventHandler(this.Bud_FactChargeBill_OperationStateChange);
			this.Load += new System.EventHandler(this.Bud_FactChargeBill_Load);

		}
		#endregion

		/// <summary>
		/// Maps OperationState to button availability: states 0 and 1 give the same set (save, quit
		/// and read-in only) and state 2 gives the reverse. Any other value leaves every button as
		/// it was.
		/// </summary>
		private void ToolState()
		{
			if(this.OperationState == 0)	//新增
			{
				this.AddButton.Enabled			= false;
				this.UpdateButton.Enabled		= false;
				this.DelButton.Enabled			= false;
				this.SaveButton.Enabled			= true;
				this.QuitButton.Enabled			= true;
				this.HeadRowButton.Enabled		= false;
				this.TopRowButton.Enabled		= false;
				this.DownRowButton.Enabled		= false;
				this.EndRowButton.Enabled		= false;
				this.CheckButton.Enabled		= false;
				this.AbandonCheckButton.Enabled = false;
				this.QuoteButton.Enabled        = true;
			}
			else if(this.OperationState == 1)	//修改
			{
				this.AddButton.Enabled			= false;
				this.UpdateButton.Enabled		= false;
				this.DelButton.Enabled			= false;
				this.SaveButton.Enabled			= true;
				this.QuitButton.Enabled			= true;
				this.HeadRowButton.Enabled		= false;
				this.TopRowButton.Enabled		= false;
				this.DownRowButton.Enabled		= false;
				this.EndRowButton.Enabled		= false;
				this.CheckButton.Enabled		= false;
				this.AbandonCheckButton.Enabled = false;
				this.QuoteButton.Enabled        = true;
			}
			else if(this.OperationState == 2)	//浏览
			{
				this.AddButton.Enabled			= true;
				this.UpdateButton.Enabled		= true;
				this.DelButton.Enabled			= true;
				this.SaveButton.Enabled			= false;
				this.QuitButton.Enabled			= false;
				this.HeadRowButton.Enabled		= true;
				this.TopRowButton.Enabled		= true;
				this.DownRowButton.Enabled		= true;
				this.EndRowButton.Enabled		= true;
				// Both check buttons are enabled here; ToolStateData must run afterwards to leave
				// just one of them on, which the state-change handler does for state 2.
				this.CheckButton.Enabled		= true;
				this.AbandonCheckButton.Enabled	= true;
				this.QuoteButton.Enabled        = false;
			}
		}

		/// <summary>
		/// A bill counts as checked when the Checker field, trimmed, is neither empty nor the
		/// literal text "null". For example, Checker "" enables Check and disables AbandonCheck,
		/// while any user code does the opposite. The same test guards UpdateButtonOperation and
		/// DelButtonOperation.
		/// </summary>
		private void ToolStateData()
		{
			if(this.FindControl(this.CheckObjectCode).Text.Trim() != "" && 
				this.FindControl(this.CheckObjectCode).Text.Trim() != "null")//已经审核，不能修改及删除
			{
				this.CheckButton.Enabled		= false;
				this.AbandonCheckButton.Enabled = true;
			}
			else
			{
				this.CheckButton.Enabled		= true;
				this.AbandonCheckButton.Enabled = false;
			}
		}

		#region 键盘和工具栏按钮代码
		/// <summary>
		/// Recomputes the grid from the server: validates the header fields, sends six Name/Value
		/// conditions to Bud_FactCharge_ReCompute, then swaps in the returned ReturnTable, relabels
		/// the property columns from the same reply and re-runs the grid totals.
		/// </summary>
		private void QuoteButtonOperation()
		{
			GridInput   GridInput =	(GridInput)this.FindControl(this.GridInputName);
			GridInput.Focus();
			string KjYear  = this.FindControl("KjYear").Text;
			string Period  = this.FindControl("Period").Text;
			string ChargeScatterCode = this.FindControl("ChargeScatterCode").Text;
			string DeptCode = this.FindControl("DeptCode").Text;
			string FactChargeMainID = this.FindControl("FactChargeMainID").Text;
			
			// The department is tested before the scatter code, so only the first empty field is
			// reported and focused and no request is sent.
			if (DeptCode == "")
			{
				MessageWindow.Show("\"费用部门\"不能为空！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				this.FindControl("DeptCode").Focus();
				return;

			}
			if (ChargeScatterCode == "")
			{
				MessageWindow.Show("\"归集分配关系单号\"不能为空！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);            
				this.FindControl("ChargeScatterCode").Focus();
				return;                
			}

			// The server operation reads its parameters from rows with Name and Value columns; the
			// Name strings, including the spelling "Kjyear", are what it matches on.
			DataTable      QueryCondition = new DataTable("QueryCondition");
			QueryCondition.Columns.Add("Name");
			QueryCondition.Columns.Add("Value");


			DataRow row;
			row = QueryCondition.NewRow();
         
			row["Name"]  = "Kjyear";            
			row["Value"] = KjYear.Trim();
			QueryCondition.Rows.Add(row);

			row = QueryCondition.NewRow();
			row["Name"]  = "Period";
			row["Value"] = Period.Trim();
			QueryCondition.Rows.Add(row);

			row = QueryCondition.NewRow();
			row["Name"]  = "DeptCode";
			row["Value"] = DeptCode.Trim();
			QueryCondition.Rows.Add(row);

            row = QueryCondition.NewRow();
            row["Name"]  = "ChargeScatterCode";
            row["Value"] = ChargeScatterCode.Trim();
            QueryCondition.Rows.Add(row);

			row = QueryCondition.NewRow();
            row["Name"]  = "FactChargeMainID";
            row["Value"] = FactChargeMainID.Trim();
            QueryCondition.Rows.Add(row);

			// Sends the current OperationState as Flag; ToolState enables the read-in button only
			// in states 0 and 1, so from the toolbar this is one of those two values.
			row = QueryCondition.NewRow();
			row["Name"]  = "Flag";
			row["Value"] = this.OperationState;
			QueryCondition.Rows.Add(row);

			DataSet OutDataSet = new DataSet();
			DataSet InDataSet  = new AccessDataSet().CreatInDataSet("Bud_FactCharge_ReCompute");
			InDataSet.Tables.Add(QueryCondition);

			// On success the grid's data source is replaced by ReturnTable, so rows typed before
			// reading in are replaced. AdjustGridTitle reads BillSubAssiDataTable from the same
			// reply, so the server must return both tables.
			if(StaticVariable.sZENLEREXWebService.Execute(InDataSet, out OutDataSet))
			{
				DataTable BrowseDataTable = OutDataSet.Tables["ReturnTable"];
				GridInput.GridDataSource  = BrowseDataTable;
				AdjustGridTitle(OutDataSet);
				GridInput.SumOperation();
			}
			else
			{
				InDataSet.Dispose();
				MessageWindow.Show(OutDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
				return;
			}
		}


		/// <summary>
		/// Same request pattern as QuoteButtonOperation but with only the scatter code and
		/// Bud_FactCharge_AdjustTitle; it relabels and re-sums the grid without replacing its rows.
		/// </summary>
		private void AdjustTitleOperation()
		{
			//调整column的title
			GridInput   GridInput =	(GridInput)this.FindControl(this.GridInputName);
			GridInput.Focus();

			string ChargeScatterCode = this.FindControl("ChargeScatterCode").Text;


			DataTable      QueryCondition	= new DataTable("QueryCondition");
			QueryCondition.Columns.Add("Name");
			QueryCondition.Columns.Add("Value");


			DataRow row;
			row = QueryCondition.NewRow();
			row["Name"]  = "ChargeScatterCode";
			row["Value"] = ChargeScatterCode.Trim();
			QueryCondition.Rows.Add(row);


			DataSet OutDataSet = new DataSet();
			DataSet InDataSet  = new AccessDataSet().CreatInDataSet("Bud_FactCharge_AdjustTitle");
			InDataSet.Tables.Add(QueryCondition);

			if(StaticVariable.sZENLEREXWebService.Execute(InDataSet, out OutDataSet))
			{
				AdjustGridTitle(OutDataSet);
				GridInput.SumOperation();
			}
			else
			{
				InDataSet.Dispose();
				MessageWindow.Show(OutDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
				return;
			}
		}



		/// <summary>
		/// Loads the bill selected by the base query condition, fills the form with BillBrowseData,
		/// then sets column headers from the same reply. ToolStateData is skipped while Copy is
		/// set; Load sets Copy before its first browse and clears it afterwards.
		/// </summary>
		private void BrowseOperation()
		{
			DataSet OutDataSet;

			if(this.QueryOperation(this.ServerQueryOperationObjectCode,out OutDataSet))
			{
				this.BillBrowseData(OutDataSet,false);

				AdjustGridTitle(OutDataSet);
				if(!this.Copy)
					this.ToolStateData();
			}
			else
			{
				// On failure the input controls are reset only in browse state, and a message is
				// shown only when the query returned a data set to read it from.
				if(this.OperationState == 2)
					this.BillInputControlResume();

				if(OutDataSet != null)
					MessageWindow.Show(OutDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
			}
		}


		/// <summary>
		/// Validates, then inserts in state 0 or updates in state 1; success moves the form to
		/// browse (2). In any other state nothing is sent. Failure messages are read from the first
		/// table of the reply rather than by the name Exception.
		/// </summary>
		private void SaveButtonOperation()
		{
			if(!this.BillDataValidity())
				return;

			DataSet OutDataSet;
			DataSet InDataSet = this.GetBillData;

			switch(this.OperationState)
			{
				case 0:
					if(this.SaveOperation(this.ServerInsertOperationObjectCode, InDataSet, out OutDataSet))
						this.OperationState = 2;
					else
						MessageWindow.Show(OutDataSet.Tables[0].Rows[0]["Message"].ToString(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);

					break;
				case 1:
					if(this.SaveOperation(this.ServerUpdateOperationObjectCode, InDataSet, out OutDataSet))
						this.OperationState = 2;
					else
						MessageWindow.Show(OutDataSet.Tables[0].Rows[0]["Message"].ToString(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
	  
					break;
			}
		}


		private void DelButtonOperation()
		{
			DataSet OutDataSet;
		
			// Deletion needs a loaded bill (non-empty ID field) that is not checked; each refusal
			// shows a message and stops.
			if (this.FindControl(this.QueryConditionObjectCode).Text.Trim() == "")
				MessageWindow.Show("当前无可操作的单据！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			else if(this.FindControl(this.CheckObjectCode).Text.Trim() != "" && 
				this.FindControl(this.CheckObjectCode).Text.Trim() != "null")
				MessageWindow.Show("当前单据已审核,不能删除！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			else
			{
				// Without a base query condition the delete returns silently, before the
				// confirmation prompt.
				if(this.QueryCondition == null) 
					return;

				if(MessageWindow.Show("是否删除当前单据？", StaticVariable.MessageBoxTitle, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == DialogResult.No)
					return;

				// After a delete the input controls are reset and, if a query condition still
				// exists, the form browses again to show a bill.
				if(this.DeleteOperation(this.ServerDelOperationObjectCode, out OutDataSet))
				{
					this.BillInputControlResume();

					if(this.QueryCondition != null)
						this.BrowseOperation();
				}
				else
					MessageWindow.Show(OutDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}


		/// <summary>
		/// Applies the same guards as deletion but only switches to edit state; nothing is sent
		/// until Save.
		/// </summary>
		private void UpdateButtonOperation()
		{
			if (this.FindControl(this.QueryConditionObjectCode).Text.Trim() == "")
				MessageWindow.Show("当前无可操作的单据！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);	
			else if(this.FindControl(this.CheckObjectCode).Text.Trim() != "" && 
				this.FindControl(this.CheckObjectCode).Text.Trim() != "null")
				MessageWindow.Show("当前单据已审核,不能修改！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);	
			else
				this.OperationState	= 1;
		}


		/// <summary>
		/// Sets browse state first, so the state-change handler fixes the buttons before the
		/// reload; then hides the property columns and reloads the current bill so the displayed
		/// data drops the unsaved edits.
		/// </summary>
		private void QuitButtonOperation()
		{
			this.OperationState	= 2;
			this.BillInputControlResume();

			this.GridColumnVisible();

			if(this.QueryCondition != null)
				this.BrowseOperation();
		}


		private void CheckButtonOperation()
		{
			if (this.FindControl(this.QueryConditionObjectCode).Text.Trim() == "")
				MessageWindow.Show("当前无可操作的单据！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);	
			else
			{
				DataTable		OperationConditionSet;
				DataSet			OutDataSet;
				DataRow			row;

				// The condition table is copied so the extra Checker and CheckDate rows go only to
				// this request and never into the QueryCondition reused by later browses.
				OperationConditionSet	= this.QueryCondition.Copy();

				row				= OperationConditionSet.NewRow();	
				row["Name"]		= "Checker";
				row["Value"]	=  StaticVariable.OperationUserCode;
				OperationConditionSet.Rows.Add(row);

				row				= OperationConditionSet.NewRow();	
				row["Name"]		= "CheckDate";
				row["Value"]	= StaticVariable.NewDateTime.ToString();
				OperationConditionSet.Rows.Add(row);


				// On success the checker fields are filled locally from the current user instead
				// of reloading the bill, then ToolStateData swaps the check buttons. No
				// already-checked test is made here; the button state covers that.
				if(this.CheckOperation(this.ServerCheckOperationObjectCode,OperationConditionSet,out OutDataSet))
				{
					this.FindControl(this.CheckObjectCode).Text	= StaticVariable.OperationUserCode;
					this.FindControl("CheckerName").Text		= StaticVariable.OperationUserName;
					this.FindControl("CheckDate").Text			= StaticVariable.NewDateTime.ToString();

					this.ToolStateData();
				}
				else
					MessageWindow.Show(OutDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);	
			}
		}


		/// <summary>
		/// Sends an unchanged copy of the query condition; on success clears the three checker
		/// fields, so ToolStateData sees an unchecked bill and re-enables Check.
		/// </summary>
		private void AbandonCheckButtonOperation()
		{
			if (this.FindControl(this.QueryConditionObjectCode).Text.Trim() == "")
				MessageWindow.Show("当前无可操作的单据！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);	
			else
			{
				DataTable  OperationConditionSet;
				DataSet    OutDataSet;

				OperationConditionSet	= this.QueryCondition.Copy();

				if(this.CheckOperation(this.ServerAbandonCheckOperationObjectCode,OperationConditionSet,out OutDataSet))
				{
					this.FindControl(this.CheckObjectCode).Text= "";
					this.FindControl("CheckerName").Text       = "";
					this.FindControl("CheckDate").Text         = "";

					this.ToolStateData();
				}
				else
					MessageWindow.Show(OutDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);	

				// The reply is disposed after both success and failure once the message has been
				// read.
				if(OutDataSet != null)
					OutDataSet.Dispose();
			}
		}


		/// <summary>
		/// The base paging methods return whether they moved; the bill is reloaded only on a move.
		/// </summary>
		private void HeadRowButtonOperation()
		{
			if(this.HeadPage())
				this.BrowseOperation();
		}


		private void EndRowButtonOperation()
		{
			if(this.EndPage())
				this.BrowseOperation(); 
		}


		/// <summary>
		/// If there is no previous bill, falls back to the first one; DownRowButtonOperation falls
		/// back to the last one in the same way.
		/// </summary>
		private void TopRowButtonOperation()
		{
			if(this.TopPage())
				this.BrowseOperation(); 
			else
				if(this.HeadPage())
				this.BrowseOperation(); 
		}

		private void DownRowButtonOperation()
		{
			if(this.DownPage())
				this.BrowseOperation();
			else
				if(this.EndPage())
				this.BrowseOperation();
		}

		#region 获取ID和单据单据头输入设置
		/// <summary>
		/// Asks the base form for a new ID and code, using the selected company and
		/// BillIdNumberCode; on failure both fields keep their current text.
		/// </summary>
		private void GetBillIdCodeOperation()
		{
			string BillId,BillCode;
			string  CompanyId=((InputComboBox)this.FindControl("CompanyID")).Value.ToString();
			if(this.GetBillIdCode(CompanyId,this.BillIdNumberCode,"","",false,out BillId,out BillCode))
			{
				this.FindControl(this.BillCodeObjectCode).Text= BillCode;	
				this.FindControl(this.BillIDObjectCode).Text  = BillId;
			}
		}
		#endregion



		#endregion


		/// <summary>
		/// Untagged buttons are ignored and a refused permission check stops the action. Tags not
		/// listed in the switch do nothing here. AddButton only sets state 0; the state-change
		/// handler does the rest.
		/// </summary>
		private void toolBarBase_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if(e.Button.Tag == null)
				return;
			
			if(!SecurityOperation(sender,e.Button.Tag.ToString()))
				return;   //权限管理
			else
				switch(e.Button.Tag.ToString())
			{
				case "AddButton":
					this.OperationState = 0;
					break;
				case "UpdateButton":
					this.UpdateButtonOperation();
					break;
				case "QuitButton":
					this.QuitButtonOperation();
					break;
				case "SaveButton":
					this.SaveButtonOperation();
					break;
				case "DelButton":
					this.DelButtonOperation();
					break;
				case "CheckButton":
					this.CheckButtonOperation();
					break;
				case "AbandonCheckButton":
					this.AbandonCheckButtonOperation();
					break;
				case "HeadRowButton":
					this.HeadRowButtonOperation();
					break;
				case "EndRowButton":
					this.EndRowButtonOperation();
					break;
				case "TopRowButton":
					this.TopRowButtonOperation();
					break;
				case "DownRowButton":
					this.DownRowButtonOperation();
					break;
				case "SysHelpButton":
					// Sends an F1 keystroke to the application; this form's own KeyDown handler
					// does nothing for F1.
					SendKeys.Send("{F1}");
					break;
				case "ExitButton":
					this.Close();
					break;
                case "QuoteButton":
					this.QuoteButtonOperation();
					break;
                case "PrintSetupButton":
				    this.PrintSetupOperation("Bud_ChargeBill");
					break;
		}
		}

		/// <summary>
		/// ToolState runs first so the buttons match the starting state; a browse is made for state
		/// 2 or a copy, and Copy is cleared afterwards so later browses update the check buttons.
		/// </summary>
		private void Bud_FactChargeBill_Load(object sender, System.EventArgs e)
		{
			this.ToolState();

			if(this.OperationState == 2 || this.Copy) //浏览
			{
				this.BrowseOperation();
				this.Copy  = false;
			}
		}

		/// <summary>
		/// Each shortcut acts only when its toolbar button is enabled, so it follows the same state
		/// rules. F5 and F3 repeat the permission check; F6 skips it, which matches
		/// SecurityOperation allowing SaveButton. The paging keys act only while Ctrl is held.
		/// </summary>
		private void Bud_FactChargeBill_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			//新增
			switch(e.KeyCode)
			{  
				case Keys.F5:
					if(this.AddButton.Enabled)
					{
						if(!SecurityOperation(sender,AddButton.Tag.ToString()))
							return;   //权限管理

						this.OperationState = 0;
					}
				
					break;

					//修改
				case Keys.F3:
					if(this.UpdateButton.Enabled)
					{
						if(!SecurityOperation(sender,UpdateButton.Tag.ToString()))
							return;   //权限管理

						this.UpdateButtonOperation();
					}
				
					break;

					//保存
				case Keys.F6:
					if(this.SaveButton.Enabled)
						this.SaveButtonOperation();
				
					break;
					
					//向下翻页
				case Keys.PageDown:
					if((Control.ModifierKeys & Keys.Control) == Keys.Control)
						if(this.DownRowButton.Enabled) 
							this.DownRowButtonOperation();

					break;

					//向上翻页
				case Keys.PageUp:
					if((Control.ModifierKeys & Keys.Control) == Keys.Control)
						if(this.TopRowButton.Enabled) 
							this.TopRowButtonOperation();

					break;

					//首张
				case Keys.Home:
					if((Control.ModifierKeys & Keys.Control) == Keys.Control)
						if(this.HeadRowButton.Enabled) 
							this.HeadRowButtonOperation();

					break;

					//末张
				case Keys.End:
					if((Control.ModifierKeys & Keys.Control) == Keys.Control)
						if(this.EndRowButton.Enabled) 
							this.EndRowButtonOperation();

					break;
					
					//系统帮助
				case Keys.F1:				
					break;
			}			

		}

		/// <summary>
		/// Add, update and delete need the edit permission and check and abandon-check need the
		/// check permission; an empty key and every other tag (save, quit, paging, read-in, help,
		/// exit) are allowed without a check.
		/// </summary>
		private bool SecurityOperation(object sender, string sKeyString)
		{
			if (sKeyString.Trim() == "")
				return true;

			//权限操作
			string sOperationEdit	= "Bud_FactCharge_Edit";
			string sOperationCheck	= "Bud_FactCharge_Check";


			switch(sKeyString)
			{
					//新增
				case "AddButton":
					//调用权限检察模块
					return ZENLEREX.Win.Common.CommonFunction.Security(sOperationEdit);

					//修改
				case "UpdateButton":
					//调用权限检察模块
					return ZENLEREX.Win.Common.CommonFunction.Security(sOperationEdit);

					//删除
				case "DelButton":
					//调用权限检察模块
					return ZENLEREX.Win.Common.CommonFunction.Security(sOperationEdit);

					//审核
				case "CheckButton":
					//调用权限检察模块
					return ZENLEREX.Win.Common.CommonFunction.Security(sOperationCheck);

					//弃审
				case "AbandonCheckButton":
					//调用权限检察模块
					return ZENLEREX.Win.Common.CommonFunction.Security(sOperationCheck);
			}

			return true;
		}

		/// <summary>
		/// State 0 fetches a new ID and code and hides the property columns; state 2 narrows the
		/// check buttons; state 1 only refreshes the buttons and keeps the columns as loaded.
		/// </summary>
		private void Bud_FactChargeBill_OperationStateChange(object sender, System.EventArgs e)
		{
			this.ToolState();
			if(this.OperationState == 0)
			{
				this.GetBillIdCodeOperation();

				this.GridColumnVisible();
			}
			
			if(this.OperationState == 2)
				this.ToolStateData();

		}

		/// <summary>
		/// Reacts only when the scatter code field is left with an empty ValidityValue, and then
		/// refreshes the column headers for that code.
		/// </summary>
		private void Bud_FactChargeBill_InputTextTextChangedLeave(object sender, System.EventArgs e)
		{
			MyInputText myInputText=(MyInputText)sender;
            if (myInputText.Name == "ChargeScatterCode" && myInputText.ValidityValue == string.Empty)
            {
                //调整column的title
                this.AdjustTitleOperation();
            }

		}

		/// <summary>
		/// Hides all spare columns, then shows one per row of BillSubAssiDataTable. The row's
		/// Property value has "Formula" replaced by "Property" to name the column, e.g. "FormulaB"
		/// becomes "PropertyB", whose header cell in every fixed row gets PropertyName. The column
		/// is shown in both the main grid and the sum grid.
		/// </summary>
		private void AdjustGridTitle(DataSet OutDataSet)
		{
			GridInput   GridInput =	(GridInput)this.FindControl(this.GridInputName);   
			DataTable dt		   = OutDataSet.Tables["BillSubAssiDataTable"];
			string property        = "";
			string propertyname    = "";
		    
			this.GridColumnVisible();

			if (dt.Rows.Count != 0)
			{
				for (int i =0 ;i < dt.Rows.Count;i++)
					if (dt.Rows[i]["PropertyName"]!=null &&dt.Rows[i]["PropertyName"].ToString()!= null)
					{
						property = dt.Rows[i]["Property"].ToString();
						propertyname = dt.Rows[i]["PropertyName"].ToString();
						property = property.Replace("Formula","Property");
						for(int j=0;j<GridInput.Rows.Fixed;j++)
						{
							GridInput.Rows[j][property]     = propertyname;
							GridInput.Cols[property].Visible= true;
							GridInput.Sum_FlexGrid.Cols[property].Visible =true;
						}

					}
            
			}
		}

		/// <summary>
		/// Hides PropertyA to PropertyH in both the main grid and Sum_FlexGrid so the totals row
		/// stays aligned with the columns above it.
		/// </summary>
		private void GridColumnVisible()
		{
			GridInput   GridInput =	(GridInput)this.FindControl(this.GridInputName);   	
			GridInput.Cols["PropertyA"].Visible= false;
			GridInput.Cols["PropertyB"].Visible= false;
			GridInput.Cols["PropertyC"].Visible= false;
			GridInput.Cols["PropertyD"].Visible= false;
			GridInput.Cols["PropertyE"].Visible= false;
			GridInput.Cols["PropertyF"].Visible= false;
			GridInput.Cols["PropertyG"].Visible= false;
			GridInput.Cols["PropertyH"].Visible= false;
			GridInput.Sum_FlexGrid.Cols["PropertyA"].Visible =false;
			GridInput.Sum_FlexGrid.Cols["PropertyB"].Visible =false;
			GridInput.Sum_FlexGrid.Cols["PropertyC"].Visible =false;
			GridInput.Sum_FlexGrid.Cols["PropertyD"].Visible =false;
			GridInput.Sum_FlexGrid.Cols["PropertyE"].Visible =false;
			GridInput.Sum_FlexGrid.Cols["PropertyF"].Visible =false;
			GridInput.Sum_FlexGrid.Cols["PropertyG"].Visible =false;
			GridInput.Sum_FlexGrid.Cols["PropertyH"].Visible =false;

		}

		/// <summary>
		/// Runs on every cell edit and recomputes BalanceMoney for the edited row as PropertyA
		/// minus ChargeMoney minus AddChargeMoney. A null cell stays 0, and a failed TryParse also
		/// yields 0. For example, "1000", "300" and "" give 1000 - 300 - 0, stored as the text
		/// "700".
		/// </summary>
		private void Bud_FactChargeBill_InputGridCellEditChange(object sender, ZENLEREX.Win.UserControl.GridInput.RowChangeEventArgs e)
		{
			GridInput   GridInput =	(GridInput)this.FindControl(this.GridInputName);   	
			decimal AdapterMoney= 0 ;
			decimal ChargeMoney = 0 ;
			decimal AddChargeMoney = 0 ;

			if (GridInput[e.Row,"PropertyA"] != null)
				Decimal.TryParse(GridInput[e.Row,"PropertyA"].ToString(), out AdapterMoney);
			if (GridInput[e.Row,"ChargeMoney"] != null)
				Decimal.TryParse(GridInput[e.Row,"ChargeMoney"].ToString(), out ChargeMoney);
			if (GridInput[e.Row,"AddChargeMoney"] != null)
				Decimal.TryParse(GridInput[e.Row,"AddChargeMoney"].ToString(), out AddChargeMoney);
			GridInput[e.Row,"BalanceMoney"] = (AdapterMoney-ChargeMoney-AddChargeMoney).ToString();
		}
	}
}

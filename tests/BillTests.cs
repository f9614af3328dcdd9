/*
 * Drives the expense bill list and bill forms end to end through a Ui helper. It starts the list,
 * queries, and opens bills by pressing toolbar buttons or clicking rows. It then asserts on input
 * text, grid cells, OperationState and the messages that Ui collects. The private helpers find
 * controls by name through FindControl and enter values the way a user would. Expected IDs, codes
 * and amounts depend on the data present when the list starts.
 */
using System;
using System.Drawing.Printing;
using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client.Bud;
using ZENLEREX.Win.UserControl.GridInput;

public class BillTests
{
	private static string Text(Bud_FactChargeBill bill, string sName)
	{
		return bill.FindControl(sName).Text;
	}

	private static GridInput Grid(Bud_FactChargeBill bill)
	{
		// Cast, since FindControl returns a plain Control.
		return (GridInput)bill.FindControl(bill.GridInputName);
	}

	/// <summary>
	/// 输入后离开该输入。
	/// </summary>
	private static void Leave(Bud_FactChargeBill bill, string sName, string sValue)
	{
		// Text is set before OnLeave is invoked, so leave handlers see the new value. Setting Text
		// alone, as FillHead does for year and period, runs no leave logic.
		bill.FindControl(sName).Text = sValue;
		Ui.Call(bill.FindControl(sName), "OnLeave", EventArgs.Empty);
	}

	private static void FillHead(Bud_FactChargeBill bill, string sDeptCode)
	{
		bill.FindControl("KjYear").Text = "2026";
		bill.FindControl("Period").Text = "11";
		// Department and scatter code go through Leave so their lookups run, for example filling
		// DeptName.
		BillTests.Leave(bill, "DeptCode", sDeptCode);
		BillTests.Leave(bill, "ChargeScatterCode", "CS01");
	}

	/// <summary>
	/// 查询 2026 年，浏览第 iRow 行的单据。
	/// </summary>
	private static void Browse(Bud_FactChargeList list, int iRow, Action<Bud_FactChargeBill> act)
	{
		Ui.Query(list, "2026");
		// The row is selected by a single click so that 浏览 opens it.
		Ui.Click(list, iRow, "OnClick");
		Ui.Open(() => Ui.Press(list, "浏览"), act);
	}

	[Fact]
	public void AddGivesNewIdAndCodeAndSaveStoresTheBill()
	{
		Bud_FactChargeList list = Ui.Start();
		Ui.Open<Bud_FactChargeBill>(() => Ui.Press(list, "新增"), bill =>
		{
			Assert.Equal(0, bill.OperationState);
			// A new bill gets its ID and code before any input is made.
			Assert.Equal("5", BillTests.Text(bill, "FactChargeMainID"));
			Assert.Equal("5702010005", BillTests.Text(bill, "FactChargeMainCode"));
			BillTests.FillHead(bill, "01");
			Assert.Equal("办公室", BillTests.Text(bill, "DeptName"));
			Ui.Press(bill, "读入");
			Ui.Press(bill, "保存");
			// A successful save returns the form to browse state.
			Assert.Equal(2, bill.OperationState);
			Ui.Press(bill, "新增");
			Assert.Equal("6", BillTests.Text(bill, "FactChargeMainID"));
			// A second 新增 gets the following ID and cleared head inputs, because Copy is not set.
			Assert.Equal("", BillTests.Text(bill, "DeptCode"));
		});
		// No error or confirmation was shown during the whole run.
		Assert.Empty(Ui.Messages);
		Ui.Query(list, "2026", "01");
		Assert.Equal("5702010005", Ui.Cell(list, 2, "FactChargeMainCode"));
	}

	[Fact]
	public void DoubleClickBrowsesTheRowReadOnly()
	{
		Bud_FactChargeList list = Ui.Start();
		Ui.Query(list, "2026");
		Ui.Open<Bud_FactChargeBill>(() => Ui.Click(list, 1, "OnDoubleClick"), bill =>
		{
			Assert.Equal(2, bill.OperationState);
			Assert.Equal("5702010002", BillTests.Text(bill, "FactChargeMainCode"));
			Assert.Equal(1, BillTests.Grid(bill).RowCount);
			// Browse state makes the head inputs read-only.
			Assert.True(((TextBox)bill.FindControl("KjYear")).ReadOnly);
		});
	}

	[Fact]
	public void CopyMakesANewBillWithoutCheckFields()
	{
		Bud_FactChargeList list = Ui.Start();
		Ui.Query(list, "2026");
		Ui.Click(list, 2, "OnClick");
		Ui.Open<Bud_FactChargeBill>(() => Ui.Press(list, "复制"), bill =>
		{
			Assert.Equal(0, bill.OperationState);
			// The copy gets a new code but keeps the source's department and detail rows. The
			// check fields stay empty.
			Assert.Equal("5702010005", BillTests.Text(bill, "FactChargeMainCode"));
			Assert.Equal("03", BillTests.Text(bill, "DeptCode"));
			Assert.Equal("", BillTests.Text(bill, "Checker"));
			Assert.Equal(2, BillTests.Grid(bill).RowCount);
			Ui.Press(bill, "保存");
		});
		Ui.Query(list, "2026", "03");
		// Department 03 now lists both the source bill and its copy.
		Assert.Equal(2, Ui.Grid(list).RowCount);
	}

	[Fact]
	public void UpdateSaveStoresTheChange()
	{
		Bud_FactChargeList list = Ui.Start();
		BillTests.Browse(list, 0, bill =>
		{
			Ui.Press(bill, "修改");
			Assert.False(((TextBox)bill.FindControl("Period")).ReadOnly);
			bill.FindControl("Period").Text = "12";
			Ui.Press(bill, "保存");
			Assert.Equal(2, bill.OperationState);
		});
		Ui.Query(list, "2026");
		Assert.Equal("12", Ui.Cell(list, 0, "Period"));
	}

	[Fact]
	public void QuitShowsTheStoredBillAgain()
	{
		Bud_FactChargeList list = Ui.Start();
		BillTests.Browse(list, 0, bill =>
		{
			Ui.Press(bill, "修改");
			bill.FindControl("Period").Text = "12";
			// 放弃 discards the edit and shows the stored period again, in browse state.
			Ui.Press(bill, "放弃");
			Assert.Equal(2, bill.OperationState);
			Assert.Equal("11", BillTests.Text(bill, "Period"));
		});
	}

	[Fact]
	public void DeleteAsksAndShowsTheNextBill()
	{
		Bud_FactChargeList list = Ui.Start();
		BillTests.Browse(list, 0, bill =>
		{
			Ui.Press(bill, "删除");
			// Deleting asks once for confirmation, then shows the bill that took the deleted row's
			// place.
			Assert.Equal(new[] { "是否删除当前单据？" }, Ui.Messages);
			Assert.Equal("2", BillTests.Text(bill, "FactChargeMainID"));
		});
		Ui.Press(list, "刷新");
		Assert.Equal(2, Ui.Grid(list).RowCount);
	}

	[Fact]
	public void CheckFillsCheckerAndAbandonClearsIt()
	{
		Bud_FactChargeList list = Ui.Start();
		BillTests.Browse(list, 0, bill =>
		{
			Ui.Press(bill, "审核");
			Ui.Press(bill, "首张");
			// 首张 reloads the bill so the stored check fields are shown. The check button is
			// disabled while the bill is checked.
			Assert.Equal("管理员", BillTests.Text(bill, "CheckerName"));
			Assert.NotEqual("", BillTests.Text(bill, "CheckDate"));
			Assert.False(((ToolBarButton)Ui.Field(bill, "CheckButton")).Enabled);
			Ui.Press(bill, "弃审");
			Ui.Press(bill, "首张");
			Assert.Equal("", BillTests.Text(bill, "Checker"));
			Assert.True(((ToolBarButton)Ui.Field(bill, "CheckButton")).Enabled);
		});
		Assert.Empty(Ui.Messages);
	}

	[Fact]
	public void PagingWalksTheListRows()
	{
		Bud_FactChargeList list = Ui.Start();
		BillTests.Browse(list, 0, bill =>
		{
			Ui.Press(bill, "下张");
			Assert.Equal("2", BillTests.Text(bill, "FactChargeMainID"));
			Ui.Press(bill, "末张");
			Assert.Equal("3", BillTests.Text(bill, "FactChargeMainID"));
			Ui.Press(bill, "上张");
			Assert.Equal("2", BillTests.Text(bill, "FactChargeMainID"));
			Ui.Press(bill, "首张");
			Assert.Equal("1", BillTests.Text(bill, "FactChargeMainID"));
		});
	}

	[Fact]
	public void CheckedBillEmptyInputAndExistingIdAreRefused()
	{
		Bud_FactChargeList list = Ui.Start();
		BillTests.Browse(list, 2, bill =>
		{
			// Row 2 holds a checked bill, so editing, deleting and checking are each refused. 上张
			// then moves to an unchecked bill, where 弃审 is refused.
			Ui.Press(bill, "修改");
			Ui.Press(bill, "删除");
			Ui.Press(bill, "审核");
			Ui.Press(bill, "上张");
			Ui.Press(bill, "弃审");
			Assert.Equal(2, bill.OperationState);
			Ui.Press(bill, "新增");
			BillTests.FillHead(bill, "");
			// An empty department fails validation.
			Ui.Press(bill, "保存");
			BillTests.Leave(bill, "DeptCode", "01");
			bill.FindControl("FactChargeMainID").Text = "1";
			// Reusing the ID of an existing bill makes the insert fail, and the form stays in
			// state 0.
			Ui.Press(bill, "保存");
			Assert.Equal(0, bill.OperationState);
		});
		// One message is collected for each refused action, in the order the actions were made.
		Assert.Equal(new[] { "当前单据已审核,不能修改！", "当前单据已审核,不能删除！", "单据已审核！", "单据未审核！", "\"费用部门\"不能为空！", "单据ID或单号已存在！" }, Ui.Messages);
		Ui.Press(list, "刷新");
		// None of the refused actions changed the stored bills.
		Assert.Equal(3, Ui.Grid(list).RowCount);
	}

	[Fact]
	public void ReadInFillsBudgetChargedMoneyAndBalance()
	{
		Bud_FactChargeList list = Ui.Start();
		Ui.Open<Bud_FactChargeBill>(() => Ui.Press(list, "新增"), bill =>
		{
			Ui.Press(bill, "读入");
			// 读入 without a department is refused with the validation message.
			Assert.Equal(new[] { "\"费用部门\"不能为空！" }, Ui.Messages);
			BillTests.FillHead(bill, "01");
			Ui.Press(bill, "读入");
			GridInput grid = BillTests.Grid(bill);
			Assert.Equal(2, grid.RowCount);
			// Balance is the budget less the charged amount less this bill's amount: 5000 − 1500 −
			// 0 = 3500.
			Assert.Equal(new object[] { 5000m, 500m, 1500m, 0m, 3500m }, new object[] { grid[1, "PropertyA"], grid[1, "PropertyB"], grid[1, "ChargeMoney"], grid[1, "AddChargeMoney"], grid[1, "BalanceMoney"] });
			// The sum grid totals PropertyA over all the rows read in.
			Assert.Equal(8000m, grid.Sum_FlexGrid[1, "PropertyA"]);
		});
	}

	[Fact]
	public void ReadInCountsOtherBillsAsChargedAndKeepsTheBillsOwn()
	{
		Bud_FactChargeList list = Ui.Start();
		BillTests.Browse(list, 0, bill =>
		{
			Ui.Press(bill, "修改");
			Ui.Press(bill, "读入");
			GridInput grid = BillTests.Grid(bill);
			// In edit state this bill's own stored amount fills AddChargeMoney, while other bills'
			// amounts go to ChargeMoney.
			Assert.Equal(new object[] { 300m, 1200m, 3500m }, new object[] { grid[1, "ChargeMoney"], grid[1, "AddChargeMoney"], grid[1, "BalanceMoney"] });
		});
	}

	[Fact]
	public void ChargeScatterCodeTitlesThePropertyColumns()
	{
		Bud_FactChargeList list = Ui.Start();
		Ui.Open<Bud_FactChargeBill>(() => Ui.Press(list, "新增"), bill =>
		{
			GridInput grid = BillTests.Grid(bill);
			BillTests.Leave(bill, "ChargeScatterCode", "CS99");
			// An unknown scatter code leaves PropertyA hidden.
			Assert.False(grid.Cols["PropertyA"].Visible);
			BillTests.Leave(bill, "ChargeScatterCode", "CS02");
			Assert.Equal("差旅费用归集", BillTests.Text(bill, "ChargeScatterName"));
			// Row 0 carries the titles of the chosen scatter's columns. Only titled columns are
			// shown, in both the grid and the sum grid.
			Assert.Equal("追加预算", grid.Rows[0]["PropertyC"]);
			Assert.True(grid.Cols["PropertyC"].Visible && grid.Sum_FlexGrid.Cols["PropertyC"].Visible);
			Assert.False(grid.Cols["PropertyB"].Visible || grid.Sum_FlexGrid.Cols["PropertyB"].Visible);
		});
	}

	[Fact]
	public void EditingTheAmountRecomputesBalanceAndSums()
	{
		Bud_FactChargeList list = Ui.Start();
		Ui.Open<Bud_FactChargeBill>(() => Ui.Press(list, "新增"), bill =>
		{
			BillTests.FillHead(bill, "01");
			Ui.Press(bill, "读入");
			GridInput grid = BillTests.Grid(bill);
			// A valid amount is entered first and then a non-numeric one, which is expected to
			// leave 1000 in place.
			foreach (string sValue in new[] { "1000", "abc" })
			{
				grid.CurrentCell = ((DataGridView)grid).Rows[0].Cells["AddChargeMoney"];
				grid.BeginEdit(true);
				grid.EditingControl.Text = sValue;
				grid.EndEdit();
			}
			Assert.Equal(1000m, grid[1, "AddChargeMoney"]);
			// The balance drops by the amount entered, 3500 − 1000 = 2500, and the sum grid
			// follows.
			Assert.Equal("2500", grid[1, "BalanceMoney"].ToString());
			Assert.Equal("4700", grid.Sum_FlexGrid[1, "BalanceMoney"].ToString());
		});
	}

	[Fact]
	public void PreviewPrintsTheBrowsedBill()
	{
		Bud_FactChargeList list = Ui.Start();
		BillTests.Browse(list, 0, bill => Ui.Open<PrintPreviewDialog>(() => Ui.Press(bill, "预览"), dialog =>
		{
			PreviewPrintController controller = new PreviewPrintController();
			dialog.Document.PrintController = controller;
			dialog.Document.Print();
			// The browsed bill prints on a single page.
			Assert.Single(controller.GetPreviewPageInfo());
			// 一页放不下的行续打在后页
			for (int i = 0; i < 100; i++)
				BillTests.Grid(bill).GridDataSource.Rows.Add();
			controller = new PreviewPrintController();
			dialog.Document.PrintController = controller;
			dialog.Document.Print();
			Assert.True(controller.GetPreviewPageInfo().Length > 1);
		}));
	}
}

/*
 * Exercises the charge list form end to end through the Ui helpers. Each test calls Ui.Start
 * first, because it resets the open forms, the data and the recorded messages. The tests then
 * drive the query dialog and the toolbar buttons and check grid rows, cell values and the message
 * texts. Year 2026 in this data yields three rows, one of them in department 03.
 */
using System.Data;
using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client.Bud;
using ZENLEREX.Win.Common;

public class ListTests
{
	[Fact]
	public void QueryFillsGridAndTitleAndChecksRequiredInput()
	{
		Bud_FactChargeList list = Ui.Start();
		Ui.Open<Bud_FactChargeQc>(() => Ui.Press(list, "查询"), qc =>
		{
			// Pressing OK with only the period filled must be refused with the year message and
			// must leave the dialog open. The default button then resets the period to empty.
			qc.Controls["Period"].Text = "12";
			((Button)Ui.Field(qc, "OkButton")).PerformClick();
			Assert.Equal(new[] { "\"会计年度\"不能为空！" }, Ui.Messages);
			Assert.True(qc.Visible);
			((Button)Ui.Field(qc, "DefaultButton")).PerformClick();
			Assert.Equal("", qc.Controls["Period"].Text);
			qc.Controls["KjYear"].Text = "2026";
			((Button)Ui.Field(qc, "OkButton")).PerformClick();
		});
		// Year 2026 alone matches three rows, and the title bar's condition text echoes the year.
		Assert.Equal(3, Ui.Grid(list).RowCount);
		Assert.Contains("会计年度：2026", ((Control)Ui.Field(list, "TitleBar")).Controls["QueryCondition"].Text);

		// Adding department 03 narrows the result to one bill.
		Ui.Query(list, "2026", "03");
		Assert.Equal(1, Ui.Grid(list).RowCount);
		Assert.Equal("5702010003", Ui.Cell(list, 0, "FactChargeMainCode"));

		// 关闭对话框而不确定，表格不变
		Ui.Open<Bud_FactChargeQc>(() => Ui.Press(list, "查询"), qc => qc.Close());
		Assert.Equal(1, Ui.Grid(list).RowCount);
	}

	[Fact]
	public void RefreshRunsTheLastQueryAgain()
	{
		Bud_FactChargeList list = Ui.Start();
		Ui.Query(list, "2026");
		DataSet OutDataSet;
		// Bill 2 is deleted directly in the data, bypassing the list. The refresh then showing two
		// rows proves it re-runs the year 2026 query rather than redrawing the old rows.
		Assert.True(AccessDataSet.Execute("Bud_FactCharge_Delete", AccessDataSet.Condition("FactChargeMainID", "2"), out OutDataSet));
		Ui.Press(list, "刷新");
		Assert.Equal(2, Ui.Grid(list).RowCount);
	}

	[Fact]
	public void SelectAllClearAllAndClickTickRows()
	{
		Bud_FactChargeList list = Ui.Start();
		Ui.Query(list, "2026");
		Ui.Press(list, "全选");
		Assert.All(new[] { 0, 1, 2 }, i => Assert.Equal("True", Ui.Cell(list, i, "Select")));
		Ui.Press(list, "全消");
		Assert.All(new[] { 0, 1, 2 }, i => Assert.Equal("False", Ui.Cell(list, i, "Select")));
		// Ui.Click makes row 2's Select cell current before raising OnClick, and each click
		// toggles the tick.
		Ui.Click(list, 2, "OnClick");
		Assert.Equal("True", Ui.Cell(list, 2, "Select"));
		Ui.Click(list, 2, "OnClick");
		Assert.Equal("False", Ui.Cell(list, 2, "Select"));
	}

	[Fact]
	public void CheckAllAndAbandonAllTheTickedBills()
	{
		Bud_FactChargeList list = Ui.Start();
		Ui.Query(list, "2026");
		Ui.Press(list, "全审");
		// With nothing ticked, the check button only reports a message.
		Assert.Equal(new[] { "请选择记录！" }, Ui.Messages);
		Ui.Click(list, 0, "OnClick");
		Ui.Press(list, "全审");
		Ui.Press(list, "刷新");
		// Only the ticked row 0 gets the admin's checker name, and abandoning all ticked rows
		// later clears every checker name.
		Assert.Equal("管理员", Ui.Cell(list, 0, "CheckerName"));
		Assert.Equal("", Ui.Cell(list, 1, "CheckerName"));
		Ui.Press(list, "全选");
		Ui.Press(list, "全弃");
		Ui.Press(list, "刷新");
		Assert.All(new[] { 0, 1, 2 }, i => Assert.Equal("", Ui.Cell(list, i, "CheckerName")));
	}

	[Fact]
	public void UserWithoutCheckRightIsRefused()
	{
		Bud_FactChargeList list = Ui.Start("clerk");
		Ui.Query(list, "2026");
		Ui.Press(list, "全选");
		Ui.Press(list, "全审");
		// The clerk lacks the check right, so the whole check is refused and no row gets a
		// checker.
		Assert.Equal(new[] { "用户\"clerk\"没有\"Bud_FactCharge_Check\"的操作权限！" }, Ui.Messages);
		Ui.Press(list, "刷新");
		Assert.Equal("", Ui.Cell(list, 0, "CheckerName"));
		Ui.Open<Bud_FactChargeBill>(() => Ui.Press(list, "新增"), bill =>
		{
			Ui.Press(bill, "审核");
			// Messages is not cleared within a test, so the count of two is the list's refusal
			// plus one message from the bill's own check button.
			Assert.Equal(2, Ui.Messages.Count);
		});
	}

	[Fact]
	public void ExitClosesTheListAndTheBill()
	{
		Bud_FactChargeList list = Ui.Start();
		Ui.Open<Bud_FactChargeBill>(() => Ui.Press(list, "新增"), bill =>
		{
			Ui.Press(bill, "退出");
			// Exit hides the bill before Open would close it, and the list's exit then hides the
			// list.
			Assert.False(bill.Visible);
		});
		Ui.Press(list, "退出");
		Assert.False(list.Visible);
	}
}

/*
 * Drives the WinForms screens from synchronous tests. A modal dialog blocks the calling code, so
 * dialogs are handled by 20 ms timers whose ticks run inside the dialog's message loop. One timer
 * answers message boxes, and Open hands a typed dialog to the test body. Toolbar buttons, grid
 * events and form fields are reached by reflection on non-public members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client;
using ZENLEREX.Client.Bud;
using ZENLEREX.Win.UserControl.GridQuery;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// 测试辅助：以种子数据的新副本登录并打开列表；按工具栏按钮；处理打开的模态窗体；
/// 消息框记下其文字后以“是”关闭。
/// </summary>
public static class Ui
{
	/// <summary>
	/// Holds the text of every message box answered since the last Start, in order. It is static
	/// and shared, which is why test parallelization is disabled.
	/// </summary>
	public static List<string> Messages = new List<string>();
	private static Timer ModalTimer;

	public static Bud_FactChargeList Start(string sUserCode = "admin")
	{
		foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
			form.Dispose();
		// Deletes the new temp file so that only its unique path, with no file behind it, is
		// passed to Login.
		string sDataFile = Path.GetTempFileName();
		File.Delete(sDataFile);
		Program.Login(sDataFile, sUserCode);
		Ui.Messages.Clear();
		if (Ui.ModalTimer != null)
			Ui.ModalTimer.Dispose();
		// The timer is recreated on each Start so that only one Tick handler is ever attached.
		Ui.ModalTimer = new Timer();
		Ui.ModalTimer.Interval = 20;
		Ui.ModalTimer.Tick += new EventHandler(Ui.ModalTimer_Tick);
		Ui.ModalTimer.Start();
		Bud_FactChargeList list = new Bud_FactChargeList();
		list.Show();
		return list;
	}

	private static void ModalTimer_Tick(object sender, EventArgs e)
	{
		// Iterates over a copy, because answering a box closes it and changes OpenForms.
		foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
		{
			// Message boxes are recognised by a private msgbox_text field. The DialogResult check
			// keeps a box from being recorded twice before it closes.
			FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			if (text != null && form.Visible && form.DialogResult == DialogResult.None)
			{
				Ui.Messages.Add((string)text.GetValue(form));
				form.DialogResult = DialogResult.Yes;
			}
		}
	}

	/// <summary>
	/// 执行 trigger，其打开的 T 类模态窗体交给 act，act 之后关闭该窗体。
	/// </summary>
	public static void Open<T>(Action trigger, Action<T> act) where T : Form
	{
		Exception error = null;
		bool bShown = false;
		Timer timer = new Timer();
		timer.Interval = 20;
		timer.Tick += delegate
		{
			// bShown lets act run only once. The timer is stopped before act because act may pump
			// messages itself and re-enter this tick.
			T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f.Modal);
			if (form == null || bShown)
				return;
			bShown = true;
			timer.Stop();
			// Exceptions are captured instead of escaping from the dialog's message loop, and are
			// rethrown, wrapped, once trigger returns.
			try { act(form); }
			catch (Exception e) { error = e; }
			// act may already have closed the form, for example through its OK button.
			if (form.Visible)
				form.Close();
		};
		timer.Start();
		trigger();
		timer.Dispose();
		if (error != null)
			throw new Exception(typeof(T).Name, error);
		// Fails when trigger returned without a visible modal T ever appearing.
		Assert.True(bShown, typeof(T).Name + " 未打开");
	}

	public static void Press(Form form, string sText)
	{
		ToolBar toolBar = (ToolBar)Ui.Field(form, "toolBarBase");
		// First throws when no button has that text. Invoking OnButtonClick raises the toolbar's
		// click just as a real press would.
		Ui.Call(toolBar, "OnButtonClick", new ToolBarButtonClickEventArgs(toolBar.Buttons.Cast<ToolBarButton>().First(b => b.Text == sText)));
	}

	public static void Query(Bud_FactChargeList list, string sKjYear, string sDeptCode = "")
	{
		Ui.Open<Bud_FactChargeQc>(() => Ui.Press(list, "查询"), qc =>
		{
			qc.Controls["KjYear"].Text = sKjYear;
			// DeptCode is always written, so the default empty string clears a department left
			// from an earlier query.
			qc.Controls["DeptCode"].Text = sDeptCode;
			((Button)Ui.Field(qc, "OkButton")).PerformClick();
		});
	}

	public static GridQuery Grid(Bud_FactChargeList list)
	{
		return (GridQuery)Ui.Field(list, "gridQuery1");
	}

	/// <summary>
	/// 列表第 iRow 行(从 0 起)第 sColumn 列的值。
	/// </summary>
	public static string Cell(Bud_FactChargeList list, int iRow, string sColumn)
	{
		// iRow is zero-based while the GridQuery indexer is addressed one higher, so row 0 reads
		// indexer row 1.
		return Convert.ToString(Ui.Grid(list)[iRow + 1, sColumn]);
	}

	public static void Click(Bud_FactChargeList list, int iRow, string sEvent)
	{
		DataGridView grid = Ui.Grid(list);
		// Unlike Cell, this indexes Rows from 0 directly.
		grid.CurrentCell = grid.Rows[iRow].Cells["Select"];
		Ui.Call(grid, sEvent, EventArgs.Empty);
	}

	public static object Field(object target, string sName)
	{
		// Walks up the base types so that fields declared in a base form class are found too.
		for (Type type = target.GetType(); ; type = type.BaseType)
		{
			FieldInfo field = type.GetField(sName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			if (field != null)
				return field.GetValue(target);
		}
	}

	public static object Call(object target, string sMethod, params object[] args)
	{
		// Picks the first instance method with a matching name and argument count, so overloads
		// with the same number of parameters are not told apart.
		return target.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
			.First(m => m.Name == sMethod && m.GetParameters().Length == args.Length).Invoke(target, args);
	}
}

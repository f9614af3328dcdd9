/*
 * Starts the client: creates the web service from the data file named in App.config, stores the
 * configured user code, that user's name and today's date in StaticVariable, then runs
 * Bud_FactChargeList as the main form.
 */
using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using ZENLEREX.Client.Bud;
using ZENLEREX.WebService;
using ZENLEREX.Win.Common;

namespace ZENLEREX.Client
{
	public class Program
	{
		/// <summary>
		/// 以 App.config 的 UserCode 登录（登录服务的简单替代），打开实际费用单列表。
		/// </summary>
		[STAThread]
		public static void Main()
		{
			Program.Login(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DataFile"]), ConfigurationManager.AppSettings["UserCode"]);
			Application.Run(new Bud_FactChargeList());
		}

		public static void Login(string sDataFile, string sUserCode)
		{
			StaticVariable.sZENLEREXWebService = new ZENLEREXWebService(sDataFile);
			StaticVariable.OperationUserCode = sUserCode;
			// If the server call fails or no user row matches, this line throws, so startup stops
			// before any form opens.
			StaticVariable.OperationUserName = CommonFunction.Reference("Users", "UserCode", sUserCode).Rows[0]["UserName"].ToString();
			StaticVariable.NewDateTime = DateTime.Today;
		}
	}
}

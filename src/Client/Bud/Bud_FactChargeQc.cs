/*
 * A query-condition dialog for the list form, which reads its QueryCondition after ShowDialog
 * returns.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.Frm;
using ZENLEREX.Win.UserControl.InputText;
using ZENLEREX.Win.UserControl.InputBox;
using ZENLEREX.Win.UserControl.GridInput;
using ZENLEREX.Win.UserControl.GridQuery;

namespace ZENLEREX.Client.Bud
{
	public class Bud_FactChargeQc : FrmQueryConditionInput
	{
		///// <summary>
		///// 必需的设计器变量。
		///// </summary>
		private System.ComponentModel.Container components = null;

		public Bud_FactChargeQc()
		{
			// Windows 窗体设计器支持所必需的
			InitializeComponent();
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
			#region initialization
			this.SuspendLayout();

			#region OkButton
			this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
			this.OkButton.Visible = true;
			#endregion

			#region DefaultButton
			this.DefaultButton.Click += new System.EventHandler(this.DefaultButton_Click);
			this.DefaultButton.Visible = true;

			#endregion

			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(346, 229);
			this.Controls.Add(this.OkButton);
			this.Controls.Add(this.DefaultButton);
			this.InputControlsStylesCode = "Bud_FactChargeQc";
			this.Name = "Bud_FactChargeQc";
			#endregion

			this.ResumeLayout(false);
		}
		#endregion


		private void DefaultButton_Click(object sender, System.EventArgs e)
		{
			// Default restores the input controls through the base class.
			base.InputControlResume();
		}

		private void OkButton_Click(object sender, System.EventArgs e)
		{
			// The dialog closes only when the base class manages to build the condition string;
			// otherwise it stays open for correction.
			if (base.CreateQueryConditionString())
				this.Close();
		}

	}
}

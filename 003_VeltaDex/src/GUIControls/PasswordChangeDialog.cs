/*
 * Lets the user replace a password that is stored only as a hash. The constructor receives the
 * current SHA-1 Base64 hash from SecurityUtils. The Okay handler rejects the change if the new
 * entries differ or if the current entry's hash does not match. On success it stores the new hash
 * and closes with DialogResult.OK. The caller reads PasswordHashString and Canceled after the
 * dialog closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace VeltaDex.GUIControls
{
	/// <summary>
	/// Summary description for PasswordChangeDialog.
	/// </summary>
	public class PasswordChangeDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Holds the hash given to the constructor until a change succeeds, then holds the new
		/// password's hash.
		/// </summary>
		string passwordHash;
		/// <summary>
		/// Set to true only by the Cancel button and false only by a successful change; otherwise
		/// it keeps its default of false.
		/// </summary>
		bool   canceled;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox currentPassword_TextBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox newPassword_TextBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox passwordConfirm_TextBox;
		private System.Windows.Forms.Button okay_Button;
		private System.Windows.Forms.Button cancel_Button;

		public PasswordChangeDialog(string passwordHash)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.passwordHash = passwordHash;
		}

		private void okay_Button_Click(object sender, System.EventArgs e)
		{
			string current   = currentPassword_TextBox.Text;
			string newOne    = newPassword_TextBox.Text;
			string confirmed = passwordConfirm_TextBox.Text;
			// The confirmation check runs before the current password is verified. On either
			// failure all three boxes are cleared and the dialog stays open.
			if(newOne != confirmed)
			{
				MessageBox.Show("The passwords entered do not match.", "Password mismatch", MessageBoxButtons.OK);
				currentPassword_TextBox.Clear();
				newPassword_TextBox.Clear();
				passwordConfirm_TextBox.Clear();
				return ;
			}
			// Passwords are compared by hash, so the plain current password is never compared with
			// stored text.
			if(SecurityUtils.GetSHA1Base64HashString(current) != passwordHash)
			{
				MessageBox.Show("Incorrect password entered.", "Incorrect password", MessageBoxButtons.OK);
				currentPassword_TextBox.Clear();
				newPassword_TextBox.Clear();
				passwordConfirm_TextBox.Clear();
				return ;
			}
			// The stored hash changes only after both checks pass.
			passwordHash = SecurityUtils.GetSHA1Base64HashString(newOne);
			MessageBox.Show("The password has been successfully changed.", "", MessageBoxButtons.OK);
			this.DialogResult = DialogResult.OK;
			this.canceled = false;
			this.Close();
		}

		/// <summary>
		/// Returns the original hash unless Okay succeeded.
		/// </summary>
		public string PasswordHashString
		{
			get { return this.passwordHash; }
		}

		public bool Canceled
		{
			get { return this.canceled; }
		}

		/// <summary>
		/// The Escape key also reaches this handler, because the form's CancelButton is this
		/// button.
		/// </summary>
		private void cancel_Button_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.canceled = true;
			this.Close();
		}
	
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.currentPassword_TextBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.newPassword_TextBox = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.passwordConfirm_TextBox = new System.Windows.Forms.TextBox();
			this.okay_Button = new System.Windows.Forms.Button();
			this.cancel_Button = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(137, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Enter the current password:";
			// 
			// currentPassword_TextBox
			// 
			this.currentPassword_TextBox.Location = new System.Drawing.Point(155, 21);
			this.currentPassword_TextBox.Name = "currentPassword_TextBox";
			this.currentPassword_TextBox.PasswordChar = '*';
			this.currentPassword_TextBox.Size = new System.Drawing.Size(214, 20);
			this.currentPassword_TextBox.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(25, 50);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(124, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Enter the new password:";
			// 
			// newPassword_TextBox
			// 
			this.newPassword_TextBox.Location = new System.Drawing.Point(155, 47);
			this.newPassword_TextBox.Name = "newPassword_TextBox";
			this.newPassword_TextBox.PasswordChar = '*';
			this.newPassword_TextBox.Size = new System.Drawing.Size(214, 20);
			this.newPassword_TextBox.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(9, 76);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(140, 13);
			this.label3.TabIndex = 4;
			this.label3.Text = "Re-enter the new password:";
			// 
			// passwordConfirm_TextBox
			// 
			this.passwordConfirm_TextBox.Location = new System.Drawing.Point(155, 73);
			this.passwordConfirm_TextBox.Name = "passwordConfirm_TextBox";
			this.passwordConfirm_TextBox.PasswordChar = '*';
			this.passwordConfirm_TextBox.Size = new System.Drawing.Size(214, 20);
			this.passwordConfirm_TextBox.TabIndex = 5;
			// 
			// okay_Button
			// 
			this.okay_Button.Location = new System.Drawing.Point(119, 121);
			this.okay_Button.Name = "okay_Button";
			this.okay_Button.Size = new System.Drawing.Size(75, 23);
			this.okay_Button.TabIndex = 6;
			this.okay_Button.Text = "Okay";
			this.okay_Button.UseVisualStyleBackColor = true;
			this.okay_Button.Click += new System.EventHandler(this.okay_Button_Click);
			// 
			// cancel_Button
			// 
			this.cancel_Button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel_Button.Location = new System.Drawing.Point(200, 121);
			this.cancel_Button.Name = "cancel_Button";
			this.cancel_Button.Size = new System.Drawing.Size(75, 23);
			this.cancel_Button.TabIndex = 7;
			this.cancel_Button.Text = "Cancel";
			this.cancel_Button.UseVisualStyleBackColor = true;
			this.cancel_Button.Click += new System.EventHandler(this.cancel_Button_Click);
			// 
			// PasswordChangeDialog
			// 
			this.AcceptButton = this.okay_Button;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancel_Button;
			this.ClientSize = new System.Drawing.Size(392, 160);
			this.ControlBox = false;
			this.Controls.Add(this.cancel_Button);
			this.Controls.Add(this.okay_Button);
			this.Controls.Add(this.passwordConfirm_TextBox);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.newPassword_TextBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.currentPassword_TextBox);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "PasswordChangeDialog";
			this.Text = "Change password...";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}

/*
 * Asks for a password and checks it against one or more accepted SHA-1 Base64 hashes produced by
 * SecurityUtils. The static ShowPasswordDialog helpers build the dialog and show it modally. After
 * it closes they turn its two flags into a PasswordResult. A wrong entry shows a message and
 * leaves the dialog open for another try, so it closes only on a match or on Cancel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;

namespace VeltaDex.GUIControls
{
	/// <summary>
	/// Summary description for PasswordEntryDialog.
	/// </summary>
	public class PasswordEntryDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Accepted hashes; a match with any one of them counts as the correct password.
		/// </summary>
		List<string> passwordHashList;
		/// <summary>
		/// Set true only when an entered password's hash is in the list; Cancel sets it false.
		/// </summary>
		bool correctPasswordEntered;
		bool canceled;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox passwordEntry_TextBox;
		private System.Windows.Forms.Button passwordOk_Button;
		private System.Windows.Forms.Button passwordCancel_Button;

		/// <summary>
		/// Single-hash form, wrapped in a one-element list so both constructors share the same
		/// check.
		/// </summary>
		public PasswordEntryDialog(string passwordHash)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.passwordHashList = new List<string>();
			this.passwordHashList.Add(passwordHash);
		}

		public PasswordEntryDialog(List<string> passwordHashList)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The list is copied, so later changes to the caller's list do not affect this dialog.
			this.passwordHashList = new List<string>(passwordHashList);
		}

		private void passwordOk_Button_Click(object sender, System.EventArgs e)
		{
			// The typed text is hashed the same way as the stored values, and the check is exact
			// string membership in the list.
			string enteredPassword = passwordEntry_TextBox.Text;
			string hashOfEnteredPassword;
			hashOfEnteredPassword = SecurityUtils.GetSHA1Base64HashString(enteredPassword);
			//Hash string match.
			if (passwordHashList.Contains(hashOfEnteredPassword)) {
				this.correctPasswordEntered = true;
				this.canceled = false;
				this.Close();
			}
           //Incorrect password has been entered.
			else {
				// The dialog remains open after a mismatch, and the text box is cleared below in
				// both outcomes.
				MessageBox.Show("Incorrect password entered.", "Incorrect password", MessageBoxButtons.OK);
			}
			//Clearing the password box now.
			passwordEntry_TextBox.Clear();
		}

		/// <summary>
		/// ShowDialog blocks until Close. Canceled is checked first, and Failure is returned only
		/// if the dialog closed with neither flag set.
		/// </summary>
		public static PasswordResult ShowPasswordDialog(string passwordHash)
		{
			PasswordEntryDialog ped = new PasswordEntryDialog(passwordHash);
			ped.ShowDialog();
			if(ped.Canceled) return PasswordResult.Canceled;
			if(ped.CorrectPasswordEntered) return PasswordResult.Success;
			return PasswordResult.Failure;
		}

		/// <summary>
		/// List overload with the same result mapping as the single-hash helper.
		/// </summary>
		public static PasswordResult ShowPasswordDialog(List<string> passwordHashList)
		{
			PasswordEntryDialog ped=new PasswordEntryDialog(passwordHashList);
			ped.ShowDialog();
			if(ped.Canceled) return PasswordResult.Canceled;
			if(ped.CorrectPasswordEntered) return PasswordResult.Success;
			return PasswordResult.Failure;			
		}

		public bool CorrectPasswordEntered
		{
			get {return correctPasswordEntered;}
		}

		public bool Canceled
		{
			get { return canceled; }
		}

		private void passwordCancel_Button_Click(object sender, System.EventArgs e)
		{
			// Clearing both flags here makes the helpers return Canceled even if an earlier entry
			// matched.
			correctPasswordEntered = false;
			canceled = true;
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
			this.passwordEntry_TextBox = new System.Windows.Forms.TextBox();
			this.passwordOk_Button = new System.Windows.Forms.Button();
			this.passwordCancel_Button = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(54, 27);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(140, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Please enter your password.";
			// 
			// passwordEntry_TextBox
			// 
			this.passwordEntry_TextBox.Location = new System.Drawing.Point(15, 56);
			this.passwordEntry_TextBox.Name = "passwordEntry_TextBox";
			this.passwordEntry_TextBox.PasswordChar = '*';
			this.passwordEntry_TextBox.Size = new System.Drawing.Size(221, 20);
			this.passwordEntry_TextBox.TabIndex = 1;
			// 
			// passwordOk_Button
			// 
			this.passwordOk_Button.Location = new System.Drawing.Point(49, 96);
			this.passwordOk_Button.Name = "passwordOk_Button";
			this.passwordOk_Button.Size = new System.Drawing.Size(75, 23);
			this.passwordOk_Button.TabIndex = 2;
			this.passwordOk_Button.Text = "Okay";
			this.passwordOk_Button.UseVisualStyleBackColor = true;
			this.passwordOk_Button.Click += new System.EventHandler(this.passwordOk_Button_Click);
			// 
			// passwordCancel_Button
			// 
			this.passwordCancel_Button.Location = new System.Drawing.Point(130, 96);
			this.passwordCancel_Button.Name = "passwordCancel_Button";
			this.passwordCancel_Button.Size = new System.Drawing.Size(75, 23);
			this.passwordCancel_Button.TabIndex = 3;
			this.passwordCancel_Button.Text = "Cancel";
			this.passwordCancel_Button.UseVisualStyleBackColor = true;
			this.passwordCancel_Button.Click += new System.EventHandler(this.passwordCancel_Button_Click);
			// 
			// PasswordEntryDialog
			// 
			this.AcceptButton = this.passwordOk_Button;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.passwordCancel_Button;
			this.ClientSize = new System.Drawing.Size(256, 142);
			this.ControlBox = false;
			this.Controls.Add(this.passwordCancel_Button);
			this.Controls.Add(this.passwordOk_Button);
			this.Controls.Add(this.passwordEntry_TextBox);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "PasswordEntryDialog";
			this.Text = "Enter password";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}

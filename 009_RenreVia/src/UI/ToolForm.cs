/*
 * Keeps a tool window and its owning ToolParentForm showing the same activation state. After
 * default processing, WndProc handles message 0x86. When its WParam is 0, it checks which window
 * is in the foreground: if that is this form or its owner, both are marked active and each is
 * re-sent 0x86 with WParam 1, and otherwise both are marked inactive and re-sent 0x86 with WParam
 * 0. When WParam is 1, both are marked active. Nothing is done while Owner is null.
 */
using System;
using System.Windows.Forms;
using Message = System.Windows.Forms.Message;


namespace RenreVia.UI
{
	public class ToolForm : Form
	{
		/// <summary>
		/// Activation state this form last pushed to itself; ToolParentForm's handler also reads
		/// and writes it.
		/// </summary>
		public bool active;
		public bool _bFirst = true;

		protected ToolForm()
		{
			this.Deactivate += new EventHandler(ControlForm_Deactivate);
			this.MouseEnter += new EventHandler(ControlForm_MouseEnter);
			this.Activated += new EventHandler(ControlForm_Activated);
		}

		/// <summary>
		/// Null when the owner is not a ToolParentForm, in which case only this form's own state is
		/// resent.
		/// </summary>
		private ToolParentForm MyParent
		{
			get { return this.Owner as ToolParentForm; }
		}
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			if (this.Owner == null)
				return;

			if (m.Msg == 0x86)
			{
				if ((int)(IntPtr)m.WParam == 0) 
				{
					IntPtr hTopWindow = NativeMethods.GetForegroundWindow();

					if (hTopWindow == this.Handle || hTopWindow == this.Owner.Handle) 
					{
						if (!this.active) 
						{
							this.active = true;
							// SendMessage runs this WndProc again before returning, so the flag is
							// set first; the nested call then finds it already true and does not
							// send again.
							NativeMethods.SendMessage(this.Handle, 0x86, new IntPtr(1), IntPtr.Zero);
						}

						if (this.MyParent != null && !this.MyParent.active) 
						{
							this.MyParent.active = true; 
							NativeMethods.SendMessage(this.Owner.Handle, 0x86, new IntPtr(1), IntPtr.Zero);
						}
					}
					else {
						if (this.active) 
						{
							this.active = false;
							NativeMethods.SendMessage(this.Handle, 0x86, IntPtr.Zero, IntPtr.Zero);
						}

						if (this.MyParent != null && this.MyParent.active) 
						{
							this.MyParent.active = false;
							NativeMethods.SendMessage(this.Owner.Handle, 0x86, IntPtr.Zero, IntPtr.Zero);
						}
					}
				}
					// App is activating
				else if ((int)(IntPtr)m.WParam == 1) 
				{
					if (!this.active) 
					{
						this.active = true;
						NativeMethods.SendMessage(this.Handle, 0x86, new IntPtr(1), IntPtr.Zero);
					}

					if (this.MyParent != null && !this.MyParent.active) 
					{
						this.MyParent.active = true; 
						NativeMethods.SendMessage(this.Owner.Handle, 0x86, new IntPtr(1), IntPtr.Zero);
					}
				}
			}
		}

		private void ControlForm_Activated(object sender, System.EventArgs e)
		{
			this.active = false;
		}
		private void ControlForm_Deactivate(object sender, System.EventArgs e)
		{
			this.active = true;
		}
		/// <summary>
		/// Hovering gives this form focus without a click.
		/// </summary>
		private void ControlForm_MouseEnter(object sender, System.EventArgs e)
		{
			this.Focus();
		}

	}
}

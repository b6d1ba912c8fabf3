/*
 * Owner form that registers tool windows and mirrors its activation state with each of them.
 * AddToolForm adds a form to the list, and the form is removed again when it closes. DefWndProc
 * runs default handling and then HandleActivationMessage. For message 0x86, that method loops over
 * the registered forms and posts 0x86 with WParam 1 or 0 to this form and to each tool form,
 * depending on which window is in the foreground. With no registered forms, nothing extra happens.
 */
using System;
using System.Collections.Generic;

namespace RenreVia.UI
{
	public class ToolParentForm : System.Windows.Forms.Form
	{
		public List<ToolForm> _toolForms = new List<ToolForm>();

		protected ToolParentForm()
		{
			this.Deactivate += new EventHandler(RenreVia_Deactivate);
			this.Activated += new EventHandler(RenreVia_Activated);
		}

		/// <summary>
		/// Set by Activated and Deactivate, by HandleActivationMessage and by ToolForm's WndProc.
		/// </summary>
		public bool active { get; set; }

		protected void AddToolForm(ToolForm newForm)
		{
			this._toolForms.Add(newForm);
			// Unhooking on close keeps the list limited to open forms, so the loop never posts to
			// a closed window.
			newForm.FormClosed += new System.Windows.Forms.FormClosedEventHandler(newForm_FormClosed);
		}
		

		private void newForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			ToolForm tForm = sender as ToolForm;
			this._toolForms.Remove(tForm);
		}

		private void RenreVia_Activated(object sender, System.EventArgs e)
		{
			this.active = true;
		}

		private void RenreVia_Deactivate(object sender, EventArgs e)
		{
			this.active = false;
		}
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
		protected override void DefWndProc(ref System.Windows.Forms.Message m)
		{
			base.DefWndProc(ref m);
			m = this.HandleActivationMessage(m);
		}
		
		
		private System.Windows.Forms.Message HandleActivationMessage(System.Windows.Forms.Message m)
		{
			foreach (ToolForm controlForm in this._toolForms)
			{
				if (m.Msg == 0x86)
				{
					if ((int) (IntPtr) m.WParam == 0)
					{
						var hTopWindow = NativeMethods.GetForegroundWindow();
						try
						{
							// on deactivation, prevent main form from going to the back.
							if ((hTopWindow == this.Handle) || (hTopWindow == controlForm.Handle))
							{
								if (!this.active)
								{
									this.active = true;
									// PostMessage only queues the message, so this loop is not
									// re-entered. The flag is set before posting so that handling
									// the queued message later finds it already true and posts
									// nothing more.
									NativeMethods.PostMessage(this.Handle, 0x86, new IntPtr(1), IntPtr.Zero);
								}
								if (!controlForm.active)
								{
									controlForm.active = true; 
									NativeMethods.PostMessage(controlForm.Handle, 0x86, new IntPtr(1), IntPtr.Zero);
								}
							}
							else
							{
								if (this.active)
								{
									this.active = false;
									NativeMethods.PostMessage(this.Handle, 0x86, IntPtr.Zero, IntPtr.Zero);
								}
								if (controlForm.active)
								{
									controlForm.active = false;
									NativeMethods.PostMessage(controlForm.Handle, 0x86, IntPtr.Zero, IntPtr.Zero);
								}
							}
						}
						catch (Exception)
						{
						}
					}
					// With WParam 1, both forms are marked active whatever window is in the
					// foreground.
					if ((int)(IntPtr)m.WParam == 1)
					{
						if (!this.active)
						{
							this.active = true;
							NativeMethods.PostMessage(this.Handle, 0x86, new IntPtr(1), IntPtr.Zero);
						}
						if (controlForm != null && !controlForm.active)
						{
							controlForm.active = true;
							NativeMethods.PostMessage(controlForm.Handle, 0x86, new IntPtr(1), IntPtr.Zero);
						}
					}
				}
			}
			return m;
		}
	}
}

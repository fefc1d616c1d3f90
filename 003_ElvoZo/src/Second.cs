/*
 * Shows a view control, passed in, in its own window, with placement stored under the
 * "SecondWindow" key through Helper. The window takes its title from the view at construction. On
 * close it saves its placement, detaches the view and clears the given menu item's image.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ElvoZo.View;
using ElvoZo.Properties;

namespace ElvoZo {
    public class Second : Form {
        private ElvoZo.View.AbstractView view;
        private ToolStripDropDownItem menuitem;
        private System.ComponentModel.IContainer components;
        public Second(ElvoZo.View.AbstractView view, ToolStripDropDownItem menuitem) {
            InitializeComponent();
            Helper.SetupForm("SecondWindow", this);
            view.Padding = new Padding(5);
            this.Controls.Add(view);
            // The title is copied once, so later changes to the view's Text do not reach the
            // window.
            this.Text = view.Text;
            this.view = view;
            this.menuitem = menuitem;
        }

        private void Second_FormClosed(Object sender, FormClosedEventArgs e) {
            Helper.SaveForm("SecondWindow", this);
            if (view != null) {
                // Removing the view from Controls keeps the form's disposal from disposing the
                // view along with it.
                this.Controls.Remove(view);
            }

            if (menuitem != null) {
                // Either argument may be null, so each step checks before touching it.
                menuitem.Image = null;
            }
        }

        private void Second_LogWindowInfo(Object sender, EventArgs e) {
        }

        protected override void Dispose(bool disposing) {
            // The designer container is released only during explicit disposal and only when one
            // was created.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        // This method is required for Windows Forms designer support.
        // Do not change the method contents inside the source code editor. The Forms designer might
        // not be able to load this method if it was changed manually.
        private void InitializeComponent() {
            this.SuspendLayout();
            //
            // Second
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(884, 561);
            this.Icon = Resources.talmelia;
            this.MinimumSize = new System.Drawing.Size(900, 600);
            this.Name = "Second";
            this.Text = "ElvoZo - Second";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Second_FormClosed);
            this.ResumeLayout(false);
        }
    }
}

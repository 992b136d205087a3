using MEFEditor.ExtensionPoints;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Extensions.Interpreting.Editations
{
    /// <summary>
    /// Represents a dialog, that allows to choose a component type from
    /// an assembly by component name.
    /// </summary>
    class ComponentTypeDialog : Form
    {
        /// <summary>
        /// Stays null when "none" is chosen or the dialog closes without a choice.
        /// </summary>
        public IType Result;
        private IContainer components;
        private ListBox compList;
        private Label label1;
        private ToolTip fullnameTip;
        private List<IType> _items = new List<IType>();

        public ComponentTypeDialog(IAssembly assembly)
        {
            InitializeComponent();
            // Clears the designer placeholder items so that index 0 is "none".
            compList.Items.Clear();
            // "none" at index 0 shifts every list entry one ahead of _items.
            compList.Items.Add("none");
            addComponents(assembly, false);
            foreach (var reference in assembly.References)
                addComponents(reference, true);
        }

        private void addComponents(IAssembly assembly, bool isReferenced)
        {
            // An assembly with null Components adds nothing.
            if (assembly.Components != null)
            {
                foreach (var item in assembly.Components)
                {
                    // Private components are listed only for the assembly itself, never for its
                    // references.
                    if (item.Access == Access.Private && isReferenced)
                        continue;
                    addComponent(item);
                }
            }
        }

        private void addComponent(IType comp)
        {
            _items.Add(comp);

            // Only the last dotted segment is shown, so equal short names look alike; the tooltip
            // shows the full name.
            string[] parts = comp.FullName.Split('.');
            string last = parts.Last();
            compList.Items.Add(last);
        }


        private void compList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any selection closes the dialog; "none" maps to -1 and leaves Result unchanged.
            int index = compList.SelectedIndex;
            index--;//substract none component
            if (index >= 0 && index<_items.Count)
                Result = _items[index];
            Close();
        }

        /// <summary>
        /// MinValue never equals a shifted index, whose lowest value is -2, so the first mouse move
        /// always updates the tooltip.
        /// </summary>
        int _lastTooltipIndex = int.MinValue;

        private void compList_MouseMove(object sender, MouseEventArgs e)
        {
            int index = compList.IndexFromPoint(e.X, e.Y);
            index--;//substract none component
            // Skips the update while the pointer stays on the same entry.
            if (index == _lastTooltipIndex)
                return;
            _lastTooltipIndex = index;
            if (index >= 0 && index < _items.Count)
            {
                var item = _items[index];
                string text = String.Format("Fullname: {0}\nAssembly: {1}", item.FullName, item.Assembly.Name);
                fullnameTip.SetToolTip(compList, text);
            }
            else
            {
                // -1 is the "none" entry; -2 means no item under the pointer, since IndexFromPoint
                // returns -1 there.
                if (index == -1)
                    fullnameTip.SetToolTip(compList, "Finish component selection");
                else
                    fullnameTip.Hide(compList);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            compList = new ListBox();
            label1 = new Label();
            fullnameTip = new ToolTip(components);
            SuspendLayout();
            // 
            // compList
            // 
            compList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            compList.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            compList.FormattingEnabled = true;
            compList.ItemHeight = 20;
            compList.Items.AddRange(new object[] {
                "testit1",
                "testit2 dfa",
                "afd",
                "d",
                "fa"});
            compList.Location = new Point(1, 30);
            compList.Name = "compList";
            compList.ScrollAlwaysVisible = true;
            compList.Size = new Size(274, 284);
            compList.TabIndex = 0;
            compList.SelectedIndexChanged += new EventHandler(compList_SelectedIndexChanged);
            compList.MouseMove += new MouseEventHandler(compList_MouseMove);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            label1.Location = new Point(-2, 9);
            label1.Name = "label1";
            label1.Size = new Size(152, 17);
            label1.TabIndex = 1;
            label1.Text = "Select component type";
            // 
            // fullnameTip
            // 
            fullnameTip.AutoPopDelay = 5000;
            fullnameTip.InitialDelay = 100;
            fullnameTip.IsBalloon = true;
            fullnameTip.ReshowDelay = 100;
            // 
            // ComponentTypeDialog
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(276, 311);
            Controls.Add(label1);
            Controls.Add(compList);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "ComponentTypeDialog";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Component type dialog";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}

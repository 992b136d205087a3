/*
 * Windows Forms dialog for choosing a component type from an assembly and its references. The list
 * shows "none" first, then the short names of the components, while _items holds the matching
 * IType objects one position lower. Choosing any entry closes the form and sets Result only when
 * that entry is a component. Hovering shows the full name and assembly in a balloon tooltip.
 */
using MEFEditor.ExtensionPoints;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Extensions.Interpreting.Editations
{
    class ComponentTypeDialog : Form
    {
        public ComponentTypeDialog(IAssembly assembly)
        {
            InitializeComponent();

            // Clears the placeholder entries added by InitializeComponent, so index 0 is always
            // "none".
            compList.Items.Clear();
            compList.Items.Add("none");
            
            addComponents(assembly, false);

            foreach (var reference in assembly.References)
                addComponents(reference, true);
        }

        /// <summary>
        /// Private components are listed for the edited assembly but skipped for referenced ones.
        /// An assembly with null Components adds nothing.
        /// </summary>
        private void addComponents(IAssembly assembly, bool isReferenced)
        {
            if (assembly.Components != null)
            {
                foreach (IType comp in assembly.Components)
                {
                    if (comp.Access == Access.Private && isReferenced)
                        continue;

                    addComponent(comp);
                }
            }
        }
        /// <summary>
        /// Only the last dot-separated segment is shown, so "A.B.Widget" appears as "Widget". Equal
        /// short names from different namespaces can be told apart only by the tooltip.
        /// </summary>
        private void addComponent(IType comp)
        {
            _items.Add(comp);
            string[] sp = comp.FullName.Split('.');

            string nicename = sp.Last();
            compList.Items.Add(nicename);
        }

        public IType Result;
        private List<IType> _items = new List<IType>();

        /// <summary>
        /// Selecting "none" at index 0 gives -1 and leaves Result unchanged; selecting list entry 3
        /// gives _items[2].
        /// </summary>
        private void compList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            int index = compList.SelectedIndex;
            index--;    // None is -1

            if(index >= 0 && index < _items.Count)
                Result = _items[index];
            
            Close();
        }
        /// <summary>
        /// Starts at int.MinValue so the first mouse move always updates the tooltip.
        /// </summary>
        private int _lastTooltipIndex = int.MinValue;
        private void compList_MouseMove(object sender, MouseEventArgs e)
        {
            // IndexFromPoint returns -1 over empty space, which becomes -2 here and hides the
            // tooltip. An index of -1 means the pointer is over "none".
            int index = compList.IndexFromPoint(e.X, e.Y);
            index--;    // Offset NONE

            if (index == _lastTooltipIndex)
                return;

            _lastTooltipIndex = index;

            if (index >= 0 && index < _items.Count)
            {
                IType comp = _items[index];

                string tip = string.Format("Fullname: {0}\nAssembly: {1}",
                    comp.FullName, comp.Assembly.Name);
                fullnameTip.SetToolTip(compList, tip);
            }
            else if (index == -1)
            {
                fullnameTip.SetToolTip(compList, "Finish component selection");
            }
            else fullnameTip.Hide(compList);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.compList = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.fullnameTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // compList
            // 
            this.compList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.compList.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.compList.FormattingEnabled = true;
            this.compList.ItemHeight = 20;
            this.compList.Items.AddRange(new object[] {
            "testit1",
            "testit2 dfa",
            "afd",
            "d",
            "fa"});
            this.compList.Location = new System.Drawing.Point(1, 30);
            this.compList.Name = "compList";
            this.compList.ScrollAlwaysVisible = true;
            this.compList.Size = new System.Drawing.Size(274, 284);
            this.compList.TabIndex = 0;
            this.compList.SelectedIndexChanged += new System.EventHandler(this.compList_SelectedIndexChanged);
            this.compList.MouseMove += new System.Windows.Forms.MouseEventHandler(this.compList_MouseMove);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label1.Location = new System.Drawing.Point(-2, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(152, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "Select component type";
            // 
            // fullnameTip
            // 
            this.fullnameTip.AutoPopDelay = 5000;
            this.fullnameTip.InitialDelay = 100;
            this.fullnameTip.IsBalloon = true;
            this.fullnameTip.ReshowDelay = 100;
            // 
            // ComponentTypeDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(276, 311);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.compList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ComponentTypeDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Component type dialog";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ListBox compList;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolTip fullnameTip;

        #endregion
    }
}

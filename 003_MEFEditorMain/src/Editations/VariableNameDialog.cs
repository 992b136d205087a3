using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.Editations
{
    /// <summary>
    /// Asks for the name of the variable that a created object is stored in. It proposes a name
    /// from the type and accepts only identifiers that the context has not declared yet. Result
    /// stays null when the dialog is cancelled.
    /// </summary>
    class VariableNameDialog : Form
    {
        private HashSet<string> _declared;
        private TextBox _name;
        private Label _error;

        public string Result { get; private set; }

        public VariableNameDialog(IContext context, IType varType)
        {
            _declared = new HashSet<string>(context.DeclaredVariables ?? new string[0]);

            Text = "Variable name";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(300, 100);

            var label = new Label { Text = "Name of the new " + context.GetFriendlyTypeName(varType) + ":", Location = new Point(10, 10), AutoSize = true };
            _name = new TextBox { Text = proposeName(varType), Location = new Point(10, 30), Width = 280 };
            _error = new Label { Location = new Point(10, 55), AutoSize = true, ForeColor = Color.Red };
            var ok = new Button { Text = "OK", Location = new Point(130, 70) };
            var cancel = new Button { Text = "Cancel", Location = new Point(215, 70), DialogResult = DialogResult.Cancel };
            ok.Click += (sender, e) => accept();

            Controls.AddRange(new Control[] { label, _name, _error, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void accept()
        {
            string name = _name.Text.Trim();
            if (!isIdentifier(name))
                _error.Text = "The name is not a valid identifier";
            else if (_declared.Contains(name))
                _error.Text = "A variable of this name is already declared";
            else
            {
                Result = name;
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// The type name without namespace and generic arguments, starting lower-case, with the
        /// first number that makes it unused, e.g. "list", "list1", "list2".
        /// </summary>
        private string proposeName(IType type)
        {
            string name = type.FullName.Split('<')[0].Split('.').Last();
            name = char.ToLowerInvariant(name[0]) + name.Substring(1);
            if (!isIdentifier(name))
                name = "variable";

            string proposed = name;
            for (int i = 1; _declared.Contains(proposed); ++i)
                proposed = name + i;
            return proposed;
        }

        private static bool isIdentifier(string name)
        {
            return name.Length > 0
                && (char.IsLetter(name[0]) || name[0] == '_')
                && name.All(ch => char.IsLetterOrDigit(ch) || ch == '_');
        }
    }
}

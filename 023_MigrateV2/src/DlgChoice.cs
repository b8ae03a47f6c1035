using System.Windows.Forms;

namespace MigrateV2
{
    /// <summary>
    /// Lets the user pick one of the listed objects (OK) or none ("Create new", which closes the
    /// dialog with Cancel).
    /// </summary>
    public class DlgChoice : Form
    {
        public Label lblDescription;
        public ListBox listItems;
        public Button button1;
        public Button button2;

        public DlgChoice()
        {
            lblDescription = new Label { Dock = DockStyle.Top, Height = 48 };
            listItems = new ListBox { Dock = DockStyle.Fill };
            button1 = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            button2 = new Button { Text = "Create new", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.Add(button1);
            buttons.Controls.Add(button2);
            Controls.Add(listItems);
            Controls.Add(buttons);
            Controls.Add(lblDescription);
            AcceptButton = button1;
            CancelButton = button2;
            Text = "Choice";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(400, 260);
        }
    }
}

using System.Drawing;
using System.Windows.Forms;
using APIConnectorInterfaces;
using APIConnectorWeb.Services.Deploy;

namespace APIConnectorWeb.WinForms
{
    /// <summary>
    /// The desktop program's window: where its web server answers. Closing it quits the program.
    /// </summary>
    public class frmDalnebexWebStatus : Form
    {
        public frmDalnebexWebStatus(DeployConfig deploy)
        {
            Text = CONSTS.ProductName;
            ClientSize = new Size(420, 70);
            Controls.Add(new TextBox { Text = DeployHelper.GetBaseUrl(deploy, true), ReadOnly = true, Dock = DockStyle.Top });
            Controls.Add(new Label { Text = $"{CONSTS.ProductName} is running at:", Dock = DockStyle.Top });
        }
    }
}

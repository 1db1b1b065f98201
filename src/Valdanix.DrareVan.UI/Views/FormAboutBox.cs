using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Valdanix.DrareVan.Mui;
using Valdanix.DrareVan.Services.Utils;

namespace Valdanix.DrareVan.UI.Views
{
    /// <summary>
    /// The Dock's About box (ribbon button "About"): product, version and vendor, read from the assembly's attributes.
    /// </summary>
    public class FormAboutBox : Form
    {
        #region Constructors

        public FormAboutBox()
        {
            Text = MuiHelper.TranslateText("buttonAbout", "About") + " " + AssemblyProduct;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 130);

            var okButton = new Button { Text = MuiHelper.TranslateText("buttonOk", "OK"), DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right };
            okButton.Click += (s, e) => Close();
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, Padding = new Padding(10) };
            layout.Controls.Add(new Label { Name = "labelProductName", Text = AssemblyProduct, AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
            layout.Controls.Add(new Label { Name = "labelVersion", Text = MuiHelper.TranslateText("labelVersion", "Version") + " " + AssemblyAttributeUtils.AssemblyVersion, AutoSize = true });
            layout.Controls.Add(new Label { Name = "labelCompanyName", Text = AssemblyCompany, AutoSize = true });
            layout.Controls.Add(okButton);
            Controls.Add(layout);
            AcceptButton = okButton;
        }

        #endregion

        #region Assembly Attribute Accessors

        public string AssemblyProduct => GetAttribute<AssemblyProductAttribute>()?.Product ?? string.Empty;

        public string AssemblyCompany => GetAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty;

        private static T GetAttribute<T>() where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(T));
        }

        #endregion
    }
}

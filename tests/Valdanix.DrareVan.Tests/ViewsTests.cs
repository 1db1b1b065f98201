using System.Collections.Generic;
using System.Windows.Forms;
using Valdanix.DrareVan.UI.Views;
using Xunit;

namespace Valdanix.DrareVan.Tests
{
    /// <summary>
    /// The Dock's views that run here: the Windows Forms About box (J3; needs a display: xvfb-run). The WPF views only compile here.
    /// </summary>
    public class ViewsTests
    {
        #region J3 About box

        [Fact]
        public void AboutBoxShowsProductVersionAndVendorFromTheAssembly()
        {
            using (var about = new FormAboutBox())
            {
                about.Show();
                var texts = Texts(about);
                about.Close();

                Assert.Contains("IXSATO Dock", texts);
                Assert.Contains("IXSATO", texts);
                Assert.Contains(texts, t => t.EndsWith(typeof(FormAboutBox).Assembly.GetName().Version.ToString()));
            }
        }

        private static List<string> Texts(Control control)
        {
            var texts = new List<string>();
            foreach (Control child in control.Controls)
            {
                texts.Add(child.Text);
                texts.AddRange(Texts(child));
            }
            return texts;
        }

        #endregion
    }
}

/*
 * Code-behind for the About page. It only loads the XAML and holds no logic.
 */
using System.Windows.Controls;

namespace FlowHubGUI.Pages {
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Page {
        public About() {
            InitializeComponent();
        }
    }
}

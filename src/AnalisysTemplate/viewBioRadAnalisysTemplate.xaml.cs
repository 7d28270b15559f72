/*
 * WPF code-behind for a user control whose constructor only loads the content defined in its XAML.
 */
using System.Windows.Controls;

namespace BioRadIQ5.AnalisysTemplate
{
    /// <summary>
    /// Interaction logic for viewBioRadAnalisysTemplate.xaml
    /// </summary>
    public partial class viewBioRadAnalisysTemplate : UserControl
    {
        public viewBioRadAnalisysTemplate()
        {
            InitializeComponent();
        }
    }
}

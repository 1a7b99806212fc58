/*
 * Window code-behind that only loads its markup; all behavior comes from data bindings.
 */
using Avalonia.Controls;

namespace Modbus.Infrastructure.Presentation.Views.Dialogs
{
    public partial class TemplateTagsDialogView : Window
    {
        public TemplateTagsDialogView()
        {
            InitializeComponent();
        }
    }
}

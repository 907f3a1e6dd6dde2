/*
 * A list cell whose only content, a standard-size advert banner, comes from its XAML.
 */
using Xamarin.Forms;

namespace Evvonia.TemplatesAppointmentList
{
    public partial class AdvertCellView : ViewCell
    {
        public AdvertCellView()
        {
            InitializeComponent();
        }
    }
}

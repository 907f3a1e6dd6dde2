/*
 * Picks the cell layout for each appointment in a list. Items whose subject is exactly "Werbung"
 * get the advert cell, and every other item gets the layout named by the stored view setting.
 */
using Evvonia.Data;
using Xamarin.Forms;

namespace Evvonia.TemplatesAppointmentList
{
    public class IconAndTextTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate iconAndTextTemplate;
        readonly DataTemplate imageAndTextTemplate;
        readonly DataTemplate textOnlyTemplate;
        readonly DataTemplate advertDataTemplate;

        /// <summary>
        /// The four templates are built once here and returned for every item, not recreated on
        /// each selection.
        /// </summary>
        public IconAndTextTemplateSelector()
        {
            iconAndTextTemplate = new DataTemplate(typeof(IconAndTextView));
            imageAndTextTemplate = new DataTemplate(typeof(ImageAndTextView));
            textOnlyTemplate = new DataTemplate(typeof(TextOnlyView));
            advertDataTemplate = new DataTemplate(typeof(AdvertCellView));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items are expected to be Appointment instances. This check runs before the setting
            // is read, so adverts keep their own cell whatever view is selected.
            if((item as Appointment).Subject == "Werbung")
            {
                return advertDataTemplate;
            }

            switch(Helpers.Settings.SelectedView)
            {
                case "IconAndTextView":
                    return iconAndTextTemplate;
                case "ImageAndTextView":
                    return imageAndTextTemplate;
                case "TextOnlyView":
                    return textOnlyTemplate;
                // Any unrecognised setting value falls back to icon and text.
                default:
                    return iconAndTextTemplate;
            }
        }
    }
}

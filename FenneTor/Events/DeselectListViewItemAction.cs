using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace FenneTor.Events
{
    /// <summary>
    /// Used in an ItemSelected EventTrigger: clears the selection so a tapped row does not stay
    /// highlighted. Typed on VisualElement so it can sit on ListView and SfListView alike.
    /// </summary>
    public class DeselectListViewItemAction : TriggerAction<VisualElement>
    {
        protected override void Invoke(VisualElement sender)
        {
            if (sender is ListView listView)
            {
                listView.SelectedItem = null;
            }
            else if (sender is SfListView sfListView)
            {
                sfListView.SelectedItem = null;
            }
        }
    }
}

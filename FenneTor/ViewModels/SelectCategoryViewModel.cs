/*
 * Holds one selectable subsystem entry, its status model and whether it is selected, with no
 * further logic.
 */
using FenneTor.Model;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenneTor.ViewModels
{
    public class SelectCategoryViewModel
    {
        public SubSystemStatusModel SubSystemStatusModel { get; set; }
        public bool Selected { get; set; }

        public SelectCategoryViewModel()
        {
        }
    }
}

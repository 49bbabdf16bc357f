/*
 * Code-behind that only loads the page's XAML-compiled layout and holds no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenneTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : ContentPage
    {
        public RegisterPage()
        {
            InitializeComponent();
        }
    }
}

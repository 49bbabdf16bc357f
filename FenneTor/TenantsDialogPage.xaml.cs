/*
 * Shows a popup where the user picks a tenant from the app-wide tenant list, then asks the view
 * model to load that tenant's devices. On appearing, the page sets the selection to the current
 * tenant and binds the list. Picking a row records that row's key. OK closes the popup and then
 * requests devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenneTor.Resx;
using FenneTor.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenneTor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TenantsDialogPage : PopupPage
    {
        MainPageViewModel vm;
        public List<string> Tenants { get; set; }
        string SelectedItem;

        ViewCell lastCell;
        public TenantsDialogPage(MainPageViewModel model)
        {
            InitializeComponent();

            vm = model;

            ItemsList.ItemSelected += (s, e) => {
                // The row index is looked up in App.Instance.TenantsList, so it must be the same
                // collection, in the same order, that OnAppearing binds.
                SelectedItem = App.Instance.TenantsList.ElementAt(e.SelectedItemIndex).Key;
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Starting from the current tenant means OK with no new pick reloads that tenant.
            SelectedItem = App.Instance.SelectedTenant;

            HeaderLbl.Text = AppResource.dashboard_AvailableTenants;
            YesBtn.Text = AppResource.OK;
            NoBtn.Text = AppResource.Popup_Cancel;

            ItemsList.ItemsSource = App.Instance.TenantsList;

        }

        async void OnYes(object sender, EventArgs e)
        {
            // The popup closes before the device load is awaited.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            await vm.GetDevicesForTenant(SelectedItem);
        }

        void OnNo(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when its background is tapped.
            return false;
        }

        void ViewCell_Tapped(object sender, EventArgs e)
        {
            // Clears the previous cell's highlight so the new tap shades one cell.
            if (lastCell != null)
                lastCell.View.BackgroundColor = Color.Transparent;
            var viewCell = (ViewCell)sender;
            if (viewCell.View != null)
            {
                viewCell.View.BackgroundColor = Color.FromHex("#dcdcdc");
                lastCell = viewCell;
            }
        }
    }
}

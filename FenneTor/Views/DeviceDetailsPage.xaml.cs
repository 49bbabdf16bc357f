/*
 * Builds the device details page's dynamic parts in code once the XAML is loaded: each KPI row
 * gets a template showing name, value and units, and AccessTypeView is filled with four
 * access-type buttons. Each button shows only when its flag in the inherited binding context is
 * true, and it sends its fixed key to AccessTypeSelectedCommand on the page's BindingContext.
 * FindStyle looks up styles for both, trying page resources before application resources.
 */
using FenneTor.Resx;
using FenneTor.ViewModels;
using Prism.Mvvm;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenneTor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeviceDetailsPage : ContentPage
	{
		public DeviceDetailsPage()
		{
			
			// This must run first, because KpiList and AccessTypeView come from the XAML and are
			// null until it runs.
			InitializeComponent();
			KpiList.ItemTemplate = CreateReadingTemplate();
			// The template is built into a view only once, so the buttons take their binding
			// context from AccessTypeView.
			AccessTypeView.Content = (View)CreateAccessTypeTemplate().CreateContent();
		}

		private DataTemplate CreateAccessTypeTemplate()
		{
			return new DataTemplate(() =>
			{
				var scrollView = new ScrollView
				{
					Orientation = ScrollOrientation.Vertical,
					VerticalOptions = LayoutOptions.CenterAndExpand
				};

				var stackLayout = new StackLayout
				{
					VerticalOptions = LayoutOptions.CenterAndExpand,
					Padding = new Thickness(0, 10, 0, 15)
				};

				stackLayout.Children.Add(CreateAccessTypeButton("ServiceAccess", "IsCustomerServiceAccessCodeEnabled", "Customer Service Password", "serviceAccessCode"));
				stackLayout.Children.Add(CreateAccessTypeButton("FactoryAccess", "IsCustomerFactoryAccessCodeEnabled", "Customer Factory Password", "factoryAccessCode"));
				stackLayout.Children.Add(CreateAccessTypeButton("ServicePassword", "IsServicePasswordEnabled", "Technician Service Password", "servicePassword"));
				stackLayout.Children.Add(CreateAccessTypeButton("FactoryPassword", "IsFactoryPasswordEnabled", "Technician Factory Password", "factoryPassword"));

				scrollView.Content = stackLayout;
				return scrollView;
			});
		}

		private Button CreateAccessTypeButton(string name, string isVisiblePath, string text, string commandParameter)
		{
			var button = new Button { StyleId = name };
			button.SetBinding(VisualElement.IsVisibleProperty, new Binding(isVisiblePath));
			button.Style = FindStyle("buttonBlueTransparent");
			button.Text = text;
			// The page is the binding source, so the command is found through the page's
			// BindingContext, while the visibility binding uses the button's own inherited
			// context.
			button.SetBinding(Button.CommandProperty, new Binding("BindingContext.AccessTypeSelectedCommand", source: this));
			button.CommandParameter = commandParameter;
			return button;
		}

		private DataTemplate CreateReadingTemplate ()
		{
			return new DataTemplate (() =>
			{
				var nameSpan = new Span ();
				nameSpan.SetBinding (Span.TextProperty, "Name");

				// This fixed run of spaces separates the name from the value, while the value and
				// the units have no space between them.
				var gapSpan = new Span { Text = "     " };

				var valueSpan = new Span { Style = FindStyle ("header") };
				valueSpan.SetBinding (Span.TextProperty, "Val");

				var unitsSpan = new Span { Style = FindStyle ("header") };
				unitsSpan.SetBinding (Span.TextProperty, "Units");

				var formatted = new FormattedString ();
				formatted.Spans.Add (nameSpan);
				formatted.Spans.Add (gapSpan);
				formatted.Spans.Add (valueSpan);
				formatted.Spans.Add (unitsSpan);

				var label = new Label
				{
					Style = FindStyle ("label16"),
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.EndAndExpand,
					Margin = new Thickness (10, 0, 25, 0),
					FormattedText = formatted
				};

				var content = new ContentView
				{
					BackgroundColor = Color.White,
					Content = label
				};

				return new ViewCell { View = content };
			});
		}

		/// <summary>
		/// Returns null when neither dictionary holds the key or the entry is not a Style, and a
		/// page entry hides an application entry with the same key.
		/// </summary>
		private Style FindStyle(string key)
		{
			object value;
			if (Resources != null && Resources.TryGetValue(key, out value))
				return value as Style;
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value as Style;
			return null;
		}
	}
}

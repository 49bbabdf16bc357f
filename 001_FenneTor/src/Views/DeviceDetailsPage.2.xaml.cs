using FenneTor.ViewModels;
using Prism.Unity;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenneTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceDetailsPage : ContentPage
	{
		private readonly IHomeViewModel _vm;
		public DeviceDetailsPage ()
		{
			InitializeComponent ();
		}

		private DataTemplate CreateReadingTemplate ()
		{
			// The factory runs once per row, so every reading gets its own spans, label and cell.
			return new DataTemplate (() =>
			{
				var nameSpan = new Span ();
				nameSpan.SetBinding (Span.TextProperty, "Name");

				var gapSpan = new Span { Text = "     " };

				var valueSpan = new Span { Style = FindStyle ("header") };
				valueSpan.SetBinding (Span.TextProperty, "Val");

				// The units follow the value directly, with no separating space.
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
		/// Looks the key up in the page's own resources before the application's, so a page-level
		/// style overrides an app-wide one with the same key. Returns null when the key is absent
		/// or holds something other than a Style.
		/// </summary>
		private Style FindStyle (string key)
		{
			object value;
			if (Resources != null && Resources.TryGetValue (key, out value))
				return value as Style;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue (key, out value))
				return value as Style;
			return null;
		}
	}
}

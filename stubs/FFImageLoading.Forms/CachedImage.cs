// Stand-in for FFImageLoading.Forms.CachedImage: fetches a URL source, retrying, and reports the outcome through its commands.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        static readonly HttpClient _client = new HttpClient();

        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage),
                propertyChanged: (b, o, n) => ((CachedImage)b).Load(n as UriImageSource));

        public static readonly BindableProperty SuccessCommandProperty =
            BindableProperty.Create(nameof(SuccessCommand), typeof(ICommand), typeof(CachedImage));

        public static readonly BindableProperty ErrorCommandProperty =
            BindableProperty.Create(nameof(ErrorCommand), typeof(ICommand), typeof(CachedImage));

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public ICommand SuccessCommand
        {
            get => (ICommand)GetValue(SuccessCommandProperty);
            set => SetValue(SuccessCommandProperty, value);
        }

        public ICommand ErrorCommand
        {
            get => (ICommand)GetValue(ErrorCommandProperty);
            set => SetValue(ErrorCommandProperty, value);
        }

        /// <summary>
        /// Aspect and the downsample settings are plain properties that nothing reads here; in the
        /// library they are bindable and shape the drawn image.
        /// </summary>
        public Aspect Aspect { get; set; }

        public double DownsampleHeight { get; set; }

        public bool DownsampleToViewSize { get; set; }

        public int RetryCount { get; set; } = 3;

        public int RetryDelay { get; set; } = 250;

        async void Load(UriImageSource source)
        {
            if (source == null)
                return;
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    // Only the URL's status is checked here; the library also decodes, caches and
                    // draws the image.
                    using (var response = await _client.GetAsync(source.Uri))
                        response.EnsureSuccessStatusCode();
                    break;
                }
                catch (Exception)
                {
                    if (attempt >= RetryCount)
                    {
                        if (Source == source)
                            ErrorCommand?.Execute(null);
                        return;
                    }
                }
                await Task.Delay(RetryDelay);
            }
            if (Source == source)
                SuccessCommand?.Execute(null);
        }
    }
}

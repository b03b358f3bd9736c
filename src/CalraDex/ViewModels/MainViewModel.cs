/*
 * Exposes a header image for binding. The constructor loads the embedded banner once through
 * ImageService, and the setter raises PropertyChanged so a bound image updates if it is replaced.
 */
using CalraDex.Services.Implementations;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Media.Imaging;

namespace CalraDex.ViewModels
{
    public class MainViewModel : ObservableRecipient
    {
        private BitmapImage _headerImage;

        public BitmapImage HeaderImage
        {
            get => _headerImage;
            set
            {
                _headerImage = value;
                OnPropertyChanged(nameof(HeaderImage));
            }
        }

        public MainViewModel()
        {
            HeaderImage = ImageService.LoadEmbeddedImage("CalraDex.Assets.Daltator-Header-Banner.png");
        }
    }
}

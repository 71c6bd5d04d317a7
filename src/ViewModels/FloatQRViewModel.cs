using System.IO;
using System.Text;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using QRCoder;

namespace Tortabex.ViewModels
{
    /// <summary>
    /// One QR result: the item of qrList in the server's replies, and the view model of its card
    /// in the QR window.
    /// </summary>
    public class FloatQRViewModel : ViewModelBase
    {
        /// <summary>
        /// Task id; acknowledged to the server once the result is shown or saved.
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// JAHIS text of the prescription.
        /// </summary>
        public string qrContent { get; set; }

        /// <summary>
        /// Name of the text file in index mode.
        /// </summary>
        public string filename { get; set; }

        public string patientName { get; set; }

        public string hospitalName { get; set; }

        public string originFileName { get; set; }

        public string completedTimeFormat { get; set; }

        public int endFlag { get; set; } = 1;

        public string detailsLink { get; set; }

        private object qrImgSour;

        /// <summary>
        /// The card's QR image (an ImageSource). Typed object so that this JSON item carries no
        /// WPF type until SetQRImgSour runs.
        /// </summary>
        [JsonIgnore]
        public object QRImgSour
        {
            get => qrImgSour;
            set
            {
                qrImgSour = value;
                RaisePropertyChanged();
            }
        }

        private RelayCommand<object> qrScanCommand;

        /// <summary>
        /// Clicking a card hands the card (the parameter) to FloatViewModel, which copies the code
        /// and removes the card.
        /// </summary>
        [JsonIgnore]
        public RelayCommand<object> QRScanCommand
        {
            get
            {
                if (qrScanCommand == null)
                {
                    qrScanCommand = new RelayCommand<object>(item => Messenger.Default.Send<object>(item, MessengerConfig.kRemoveFloatQRToken));
                }
                return qrScanCommand;
            }
        }

        /// <summary>
        /// Draws qrContent as a QR image for the card.
        /// </summary>
        public void SetQRImgSour()
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(CreateQRPng());
            image.EndInit();
            image.Freeze();
            QRImgSour = image;
        }

        /// <summary>
        /// PNG of the card's QR symbol. It carries the Shift_JIS bytes of qrContent, as JAHIS
        /// symbols do for the pharmacy system that scans the card.
        /// </summary>
        public byte[] CreateQRPng()
        {
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(Encoding.GetEncoding("shift_jis").GetBytes(qrContent ?? ""), QRCodeGenerator.ECCLevel.M))
            {
                return new PngByteQRCode(data).GetGraphic(10);
            }
        }
    }
}

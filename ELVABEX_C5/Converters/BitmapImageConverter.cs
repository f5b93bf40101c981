namespace SelneTra.Converters
{
    using System;
    using System.IO;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;

    using Model;

    /// <summary>
    /// The bitmap image converter.
    /// </summary>
    public class BitmapImageConverter : IValueConverter
    {
        #region Public Methods and Operators

        /// <summary>
        /// The convert.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="culture">
        /// The culture.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Any value that is not a Shop, or a Shop without an AreaImage, falls through to
                // the null return, so no image is shown.
                if (value is Shop && (value as Shop).AreaImage != null)
                {
                    BitmapImage bmImage = new BitmapImage();
                    // The area image is encoded as PNG into memory, so the BitmapImage is decoded
                    // from its own byte buffer.
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create((value as Shop).AreaImage));

                    using (var ms = new MemoryStream())
                    {
                        encoder.Save(ms);
                        bmImage.BeginInit();
                        // StreamSource gets a separate copy of the bytes, which stays readable
                        // after ms is disposed at the end of the using block.
                        bmImage.StreamSource = new MemoryStream(ms.ToArray());
                        bmImage.EndInit();
                    }

                    return bmImage;
                }
            }
            catch (Exception e)
            {
                // Encoding or decoding failures are logged, and null is returned.
                LogHandler.ErrorLog.Instance.Log("BitmapImageConverter" + e, false);
            }

            return null;
        }

        /// <summary>
        /// The convert back.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="culture">
        /// The culture.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        public object ConvertBack(
            object value, 
            Type targetType, 
            object parameter, 
            System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}

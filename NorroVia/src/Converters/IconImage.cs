namespace NorroVia.Converters
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// The icons of the skins are images (ImageSource); as the content of a control each is shown
    /// in an Image of its own. A key the skin lacks gives no icon.
    /// </summary>
    internal static class IconImage
    {
        internal static object Get(string key)
        {
            ImageSource source = Application.Current.TryFindResource(key) as ImageSource;
            if (source == null)
                return null;
            Image image = new Image();
            image.Source = source;
            return image;
        }
    }
}

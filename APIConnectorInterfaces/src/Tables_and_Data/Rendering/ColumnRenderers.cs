using APIConnectorInterfaces.Tables_and_Data.Hosting;

namespace APIConnectorInterfaces.Tables_and_Data.Rendering
{
    /// <summary>
    /// Shows a URL as a link opening in a new window.
    /// </summary>
    public class LinkColumnRenderer : CustomColumnRenderer
    {
        public static readonly LinkColumnRenderer Global = new LinkColumnRenderer();

        public LinkColumnRenderer() : base(url => $"<a href='{url}' target='_blank'>{url}</a>", true)
        {
        }
    }

    /// <summary>
    /// Shows an image's URL as the image.
    /// </summary>
    public class ImageColumnRenderer : CustomColumnRenderer
    {
        public static readonly ImageColumnRenderer Global = new ImageColumnRenderer();

        public ImageColumnRenderer() : base(url => $"<img src='{url}' />", true)
        {
        }
    }
}

// Stand-in for DevExpress.Utils.ImageCollection: keyed images that a TreeList draws at
// ImageSize through the GetStateImage/GetSelectImage indexes.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace DevExpress.Utils
{
    public class ImageCollection
    {
        public ImageCollection()
        {
            Images = new ImageCollectionImages();
        }

        /// <summary>The size images are drawn at.</summary>
        public Size ImageSize { get; set; } = new Size(16, 16);

        public ImageCollectionImages Images { get; }

        public void AddImage(Image image, string key)
        {
            Images.Add(image, key);
        }
    }

    public class ImageCollectionImages
    {
        private readonly List<Image> m_Images = new List<Image>();
        private readonly List<string> m_Keys = new List<string>();

        internal ImageCollectionImages()
        {
            Keys = new ReadOnlyCollection<string>(m_Keys);
        }

        /// <summary>The key of each image, at the image's index.</summary>
        public ReadOnlyCollection<string> Keys { get; }

        public int Count => m_Images.Count;

        public Image this[int index] => m_Images[index];

        internal void Add(Image image, string key)
        {
            m_Images.Add(image);
            m_Keys.Add(key);
        }
    }
}

using System;
using System.Text;
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using Obnetro.Optimizely.DamConnector.Content;

namespace Obnetro.Optimizely.DamConnector.Helpers
{
    public class ObnetroAssetUrlBuilder
    {
        #region class variables
        private readonly ObnetroMediaAsset _asset;
        private int _width;
        private int _height;
        private bool _retinaAdded;
        private bool _cropAdded;
        private bool _cropWithoutBackgroundArea;
        private string _keepArea;
        private string _backgroundColor;
        private int _quality = -1;
        private static Injected<IContentLoader> ContentLoader { get; }
        #endregion

        public ObnetroAssetUrlBuilder(ObnetroMediaAsset asset)
        {
            _asset = asset;
        }

        public ObnetroAssetUrlBuilder(ContentReference contentLink)
        {
            _asset = ContentLoader.Service.Get<ObnetroMediaAsset>(contentLink);
        }

        /// <summary>
        /// Builds a URL using all of the parameters.
        /// </summary>
        public string Build()
        {
            bool widthAdded = _width > 0;
            bool heightAdded = _height > 0;
            var url = new StringBuilder(_asset.BaseUrl.AbsoluteUri);

            if (widthAdded)
            {
                url.Append($"?w={_width}");
            }

            if (heightAdded)
            {
                url.Append(widthAdded ? $"&h={_height}" : $"?h={_height}");
            }

            if (_retinaAdded)
            {
                if (widthAdded && heightAdded)
                {
                    url.Append("&retina=true");
                }
                else
                {
                    throw new Exception("Width and height must be added to use retina");
                }
            }

            if (_cropAdded)
            {
                if (widthAdded && heightAdded)
                {
                    url.Append(_cropWithoutBackgroundArea ? "&crop=yes" : "&crop=no");
                }
                else
                {
                    throw new Exception("Width and height must be added to crop");
                }
            }

            if (!string.IsNullOrEmpty(_keepArea))
            {
                if (!_cropAdded)
                {
                    throw new Exception("Crop must be added to keep an area");
                }

                if (_cropWithoutBackgroundArea)
                {
                    url.Append($"&keep={_keepArea}");
                }
                else
                {
                    throw new Exception("Keep can only work if crop = true, crop = yes, or crop = y");
                }
            }

            if (!string.IsNullOrEmpty(_backgroundColor))
            {
                if (!_cropAdded)
                {
                    throw new Exception("Crop must be added to use background color");
                }

                if (!_cropWithoutBackgroundArea)
                {
                    url.Append($"&color={_backgroundColor}");
                }
                else
                {
                    throw new Exception("Background color can only work if crop = false, crop = no, or crop = n");
                }
            }

            if (_quality > -1)
            {
                url.Append(widthAdded || heightAdded ? $"&quality={_quality}" : $"?quality={_quality}");
            }

            return url.ToString();
        }

        /// <summary>
        /// Adds the width that should be returned.
        /// </summary>
        /// <param name="width">Width to add.</param>
        /// <returns>The original <see cref="ObnetroAssetUrlBuilder" /> instance</returns>
        public ObnetroAssetUrlBuilder AddWidth(int width)
        {
            _width = width;
            return this;
        }

        /// <summary>
        /// Adds the height that should be returned.
        /// </summary>
        /// <param name="height">Height to add.</param>
        /// <returns>The original <see cref="ObnetroAssetUrlBuilder" /> instance</returns>
        public ObnetroAssetUrlBuilder AddHeight(int height)
        {
            _height = height;
            return this;
        }

        /// <summary>
        /// Rather than returning the size of the original asset, the returned image
        /// will have twice the width and twice the height defined by the dimensions specified.
        /// </summary>
        /// <returns>The original <see cref="ObnetroAssetUrlBuilder" /> instance</returns>
        public ObnetroAssetUrlBuilder AddRetina()
        {
            _retinaAdded = true;
            return this;
        }

        /// <summary>
        /// Determines if empty space should neither be added nor left around the asset image.
        /// </summary>
        /// <returns>The original <see cref="ObnetroAssetUrlBuilder" /> instance</returns>
        public ObnetroAssetUrlBuilder CropWithoutBackgroundArea()
        {
            _cropAdded = true;
            _cropWithoutBackgroundArea = true;
            return this;
        }

        /// <summary>
        /// Determines if empty space should be added and left around the asset image.
        /// </summary>
        /// <returns>The original <see cref="ObnetroAssetUrlBuilder" /> instance</returns>
        public ObnetroAssetUrlBuilder CropWithBackgroundArea()
        {
            _cropAdded = true;
            _cropWithoutBackgroundArea = false;
            return this;
        }

        /// <summary>
        /// Specifies an area of space around the asset image that should not be altered
        /// if the asset is cropped.
        /// </summary>
        /// <param name="area">Area to keep.</param>
        /// <returns>The original <see cref="ObnetroAssetUrlBuilder" /> instance</returns>
        public ObnetroAssetUrlBuilder Keep(string area)
        {
            _keepArea = area;
            return this;
        }

        /// <summary>
        /// Determines what color empty space around cropped assets will appear.
        /// </summary>
        /// <param name="color">Color to be displayed as the background.</param>
        /// <returns>The original <see cref="ObnetroAssetUrlBuilder" /> instance</returns>
        public ObnetroAssetUrlBuilder AddBackgroundColor(string color)
        {
            _backgroundColor = color;
            return this;
        }

        /// <summary>
        /// Quality of the JPEG image to generate.
        /// </summary>
        /// <param name="quality">0 - 100</param>
        /// <exception cref="Exception">Quality must be a value between 0 and 100</exception>
        public ObnetroAssetUrlBuilder AddQuality(int quality)
        {
            if (quality is < 0 or > 100)
            {
                throw new Exception("Quality must be a value between 0 and 100");
            }

            _quality = quality;

            return this;
        }
    }
}

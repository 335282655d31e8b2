using System.Collections.Generic;
using System.Text.Json.Serialization;
using Evleria.Galrolix.TextureGenerator.Services.RevitHandlers;

namespace Evleria.Galrolix.TextureGenerator.ExposedFunctions
{
    /// <summary>
    /// A texture as the texture server describes it. Sizes are in millimetres, the rotation in
    /// degrees.
    /// </summary>
    public class Texture
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Version { get; set; }
        public string ImageUrl { get; set; }
        /// <summary>
        /// Where the image was saved; set once it is downloaded.
        /// </summary>
        [JsonIgnore]
        public string ImagePath { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public TextureColor Color { get; set; } = new();
        public double Rotation { get; set; }
        public List<BrickLine> BrickLines { get; set; } = new();
        public List<Article> ArticleMix { get; set; } = new();
    }

    public class TextureColor
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }

    /// <summary>
    /// A product that a texture is made of.
    /// </summary>
    public class Article
    {
        public string ArticleCode { get; set; }
        public string ProductUrl { get; set; }
        public List<TechnicalInfo> TechnicalInfo { get; set; } = new();
    }

    public class TechnicalInfo
    {
        public string Id { get; set; }
        public string Value { get; set; }
    }
}

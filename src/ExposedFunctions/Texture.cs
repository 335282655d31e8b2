using System.Collections.Generic;

namespace Evleria.Galrolix.TextureGenerator.ExposedFunctions
{
    /// <summary>
    /// A texture as the texture server describes it.
    /// </summary>
    public class Texture
    {
        public List<Article> ArticleMix { get; set; } = new();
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

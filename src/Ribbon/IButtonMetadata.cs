/*
 * Ribbon button metadata: it adds label text and two image names to the shared ribbon placement
 * and tooltip fields.
 */
using System.ComponentModel.Composition;

namespace Evleria.Galrolix.TextureGenerator.Ribbon
{
    internal interface IButtonMetaData : IRibbonMetaData
    {
        string Text { get; }
        string Image { get; }
        string LargeImage { get; }
    }
}

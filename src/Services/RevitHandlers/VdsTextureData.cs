/*
 * Pairs a texture's Guid with an area for project data.
 */
using System;

namespace Evleria.Galrolix.TextureGenerator.Services.RevitHandlers
{
    public class VdsTextureData
    {
        public Guid TextureId { get; set; }
        public double Area { get; set; }
    }
}

/*
 * Project-level figures: names, address, total area and volume, integer coordinates, and a list of
 * per-texture areas. Textures stays null until assigned.
 */
using System.Collections.Generic;

namespace Evleria.Galrolix.TextureGenerator.Services.RevitHandlers
{
    public class VdsProjectData
    {
        public string ProjectName { get; set; }
        public string FileName { get; set; }
        public string Address { get; set; }
        public double TotalArea { get; set; }
        public double TotalVolume { get; set; }
        public int Longitude { get; set; }
        public int Latitude { get; set; }

        public List<VdsTextureData> Textures { get; set; }
    }
}

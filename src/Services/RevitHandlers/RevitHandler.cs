using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Evleria.Galrolix.TextureGenerator.ExposedFunctions;
using Evleria.Galrolix.TextureGenerator.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Common;
using System.Net.Http;
using System.Security.Cryptography;
using Autodesk.Revit.UI.Events;
using static System.Net.Mime.MediaTypeNames;
using Evleria.Galrolix.TextureGenerator.Models;
using Evleria.Galrolix.TextureGenerator.Services.WebviewCallbacks;
using Evleria.Galrolix.TextureGenerator.Services.WindowController;
using Evleria.Galrolix.TextureGenerator.Services.WebviewCallbacks.Models;
using System.Windows.Documents;
using Autodesk.Revit.DB.Plumbing;
using System.Security.Policy;
using System.Runtime.CompilerServices;

namespace Evleria.Galrolix.TextureGenerator.Services.RevitHandlers
{
    public class BrickLine
    {
        public double StartX {  get; set; }
        public double StartY { get; set; }
        public double RepeatX { get; set; }
        public double RepeatY { get; set;  }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double DashFactor { get; set; }

        public double StartXFeet
        {
            get
            {
                return Convert(StartX);
            }
        }
        public double StartYFeet
        {
            get
            {
                return Convert(StartY);
            }
        }
        public double RepeatXFeet
        {
            get
            {
                return Convert(RepeatX);
            }
        }
        public double RepeatYFeet
        {
            get
            {
                return Convert(RepeatY);
            }
        }
        public double OffsetXFeet
        {
            get
            {
                return Convert(OffsetX);
            }
        }
        public double OffsetYFeet
        {
            get
            {
                return Convert(OffsetY);
            }
        }
        public double VerticalFill
        {
            get
            {
                return DashFactor * RepeatYFeet;
            }
        }
        public double VerticalUnfill
        {
            get
            {
                return (1.0 - DashFactor) * RepeatYFeet;
            }
        }

        private double Convert(double mm)
        {
            return UnitUtils.ConvertToInternalUnits(mm, UnitTypeId.Millimeters);
        }

    }
    public class InvalidTextures
    {
        public List<string> MaterialsWithRemovedTextures;
        public List<string> TexturesToUpdate;

        public InvalidTextures(List<string> materials, List<string> updateTextures)
        {
            MaterialsWithRemovedTextures = materials;
            TexturesToUpdate = updateTextures;
        }
    }

    public class MaterialWithElements
    {
        public Material? Material { get; set; }
        public double Area { get; set; }
    }
    public class ProjectResponse
    {
        public string ProjectId { get; set; }
    }
}

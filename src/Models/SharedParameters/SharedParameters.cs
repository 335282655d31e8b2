/*
 * Manages the add-in's own shared-parameter file inside Revit's single shared-parameter setting.
 * Each public lookup first runs GetDefinitions, which records the current setting, creates the
 * add-in's file if it is missing, points Revit at that file and opens it. The lookup then ensures
 * a VDS group exists and searches it case-insensitively. A finally block restores the recorded
 * setting, so callers see Revit's setting unchanged afterwards. Reset deletes the add-in's file,
 * so the next lookup starts from an empty one.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.IO;
using System.Linq;

namespace Evleria.Galrolix.TextureGenerator.Models.SharedParameters { 
    public class SharedParameters : ISharedParameters
    {
        /// <summary>
        /// Group name matched case-insensitively, so an existing "vds" group is reused rather than
        /// duplicated.
        /// </summary>
        private const string PARAMETER_GROUP = "VDS";
        private FileInfo physicalSharedParametersFile;
        /// <summary>
        /// Captured fresh on every GetDefinitions call and read by the finally blocks to restore
        /// Revit's setting. It is null when the setting was blank or whitespace.
        /// </summary>
        private FileInfo originalSharedParameterFile;
        private UIControlledApplication application;
        /// <summary>
        /// Creates the target directory up front but not the file; GetDefinitions creates the file
        /// lazily.
        /// </summary>
        public SharedParameters(FileInfo filename, UIControlledApplication application)
        {
            this.application = application;
            if (!filename.Directory.Exists)
            {
                filename.Directory.Create();
            }
            this.physicalSharedParametersFile = filename;
        }
        public void EnsureDefinition(string name, ForgeTypeId type)
        {
            try
            {
                DefinitionFile definitions = this.GetDefinitions();
                DefinitionGroup definitionGroup = this.EnsureParameterGroupSection(definitions);

                // Name comparison ignores case, so asking for "Density" finds an existing
                // "DENSITY" definition and creates nothing.
                Definition def = definitionGroup.Definitions
                    .FirstOrDefault(X => string.Equals(X.Name, name, StringComparison.OrdinalIgnoreCase));
                if (def == null)
                {
                    ExternalDefinitionCreationOptions options = new ExternalDefinitionCreationOptions(name, type);
                    def = definitionGroup.Definitions.Create(options);
                }
            }
            finally
            {
                // Runs even when opening or creating fails. It restores the previous path, or an
                // empty string when GetDefinitions found none.
                this.application.ControlledApplication.SharedParametersFilename = this.originalSharedParameterFile == null ?
                    "" :
                    this.originalSharedParameterFile.FullName;
            }

        }

        public Definition RetrieveParameterDefinition(string name)
        {
            try
            {
                DefinitionFile definitions = this.GetDefinitions();
                DefinitionGroup definitionGroup = this.EnsureParameterGroupSection(definitions);
                // Returns null when no definition matches. As a side effect, it can still create
                // the VDS group in the file.
                return definitionGroup.Definitions
                        .FirstOrDefault(X => string.Equals(X.Name, name, StringComparison.OrdinalIgnoreCase));
            }
            finally
            {
                this.application.ControlledApplication.SharedParametersFilename = this.originalSharedParameterFile == null ?
                    "" :
                    this.originalSharedParameterFile.FullName;

            }
        }
        /// <summary>
        /// Refresh comes first so Exists reflects the disk rather than a cached state. A missing
        /// file is left alone.
        /// </summary>
        public void Reset()
        {
            physicalSharedParametersFile.Refresh();
            if (physicalSharedParametersFile.Exists)
            {
                this.physicalSharedParametersFile.Delete();
            }

        }

        private DefinitionFile GetDefinitions()
        {
            // A blank or whitespace setting is treated as no original file.
            if(string.IsNullOrWhiteSpace(this.application.ControlledApplication.SharedParametersFilename) )
            {
                this.originalSharedParameterFile = null;
            }else
            {
                this.originalSharedParameterFile = new FileInfo(this.application.ControlledApplication.SharedParametersFilename);
            }
            
            this.physicalSharedParametersFile.Refresh();
            if (!this.physicalSharedParametersFile.Exists)
            {
                // Creates an empty file and disposes the stream immediately, so Revit can open it.
                using (this.physicalSharedParametersFile.Create()) { }
            }

            // Overrides the application-wide setting. The callers' finally blocks put it back.
            this.application.ControlledApplication.SharedParametersFilename = this.physicalSharedParametersFile.FullName;
            return this.application.ControlledApplication.OpenSharedParameterFile();
        }

        /// <summary>
        /// Finds the VDS group case-insensitively, creating it when absent, so callers always
        /// receive a non-null group.
        /// </summary>
        private DefinitionGroup EnsureParameterGroupSection(DefinitionFile definitions)
        {
            DefinitionGroup definitionGroup = definitions.Groups
               .ToList()
               .FirstOrDefault(X => string.Equals(X.Name, PARAMETER_GROUP, StringComparison.OrdinalIgnoreCase));
            if (definitionGroup == null)
            {
                definitionGroup = definitions.Groups.Create(PARAMETER_GROUP);
            }

            return definitionGroup;
        }
    }
}

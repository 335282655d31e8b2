/*
 * Checks the shared-parameter helpers against real shared-parameter files. A definition is written
 * once into the add-in's own file under a VDS group, and the file the user had set is put back
 * afterwards. A binding to the materials category takes values in a given display unit, and
 * rebinding a name with another type is refused.
 */
using System.Globalization;
using System.IO;
using Autodesk.Revit.DB;
using Evleria.Galrolix.TextureGenerator.Models.SharedParameters;
using Evleria.Galrolix.TextureGenerator.Services.Mef;
using Xunit;

namespace Evleria.Galrolix.TextureGenerator.Tests;

public class SharedParameterTests
{
    [Fact]
    public void DefinitionIsMadeOnceInTheVdsGroupAndTheUsersFileIsPutBack()
    {
        var userFile = Path.Combine(TestHost.Folder, "user-parameters.txt");
        // An empty user file that must still be empty afterwards shows the definition went
        // elsewhere.
        File.WriteAllText(userFile, "");
        var controlled = TestHost.ControlledApplication.ControlledApplication;
        controlled.SharedParametersFilename = userFile;
        var sharedParameters = MefServiceLocator.Instance.GetInstance<ISharedParameters>();

        sharedParameters.EnsureDefinition("VDS_Made_Once", SpecTypeId.String.Text);
        // The same name in another case; the file check below shows it adds no second definition.
        sharedParameters.EnsureDefinition("vds_made_once", SpecTypeId.String.Text);
        var definition = sharedParameters.RetrieveParameterDefinition("VDS_Made_Once");

        Assert.Equal(userFile, controlled.SharedParametersFilename);
        Assert.Equal(SpecTypeId.String.Text, definition.GetDataType());
        var lines = File.ReadAllLines(Path.Combine(TestHost.Folder, "Galrolix_Revit_Shared_Parameters.txt"));
        // Shared-parameter files are tab-separated; exactly one GROUP line may end in the group
        // name VDS.
        Assert.Single(lines, l => l.StartsWith("GROUP\t") && l.EndsWith("\tVDS"));
        Assert.Single(lines, l => l.Contains("\tVDS_Made_Once\t", StringComparison.OrdinalIgnoreCase));
        Assert.Equal("", File.ReadAllText(userFile));
    }

    [Fact]
    public void BoundParameterIsOnTheCategorysElementsAndTakesValuesInDisplayUnits()
    {
        var document = TestHost.NewDocument();
        Material material = null;
        TestHost.InTransaction(document, () =>
        {
            material = (Material)document.GetElement(Material.Create(document, "Brick"));
            var materials = Category.GetCategory(document, BuiltInCategory.OST_Materials);
            materials.SetParameterTypeBinding("VDS_Joint_Width", SpecTypeId.Length, document);
            // A repeated binding with the same name and type is accepted and adds nothing, as the
            // binding Size of 2 below shows.
            materials.SetParameterTypeBinding("VDS_Joint_Width", SpecTypeId.Length, document);
            materials.SetParameterTypeBinding("VDS_Base_Material", SpecTypeId.Reference.Material, document);

            // "1000" mm is stored in feet as 1000 / 304.8 ≈ 3.2808, and read back in cm it gives
            // 100.
            material.SetParameterValue("VDS_Joint_Width", "1000", "mm");
            // The lower-cased built-in name still reaches ALL_MODEL_DESCRIPTION, as the
            // last-but-one assertion checks.
            material.SetParameterValue("all_model_description", "Red brick");
            material.SetParameterValue("VDS_Base_Material", material.Id);
        });

        Assert.Equal(1000 / 304.8, material.LookupParameter("VDS_Joint_Width").AsDouble(), 9);
        Assert.Equal(100, double.Parse(material.GetParameterValue("VDS_Joint_Width", "cm"), CultureInfo.CurrentCulture), 9);
        // The binding is for materials only, so project information gets no such parameter.
        Assert.Null(document.ProjectInformation.LookupParameter("VDS_Joint_Width"));
        Assert.Equal(material.Id, material.LookupParameter("VDS_Base_Material").AsElementId());
        // With no unit given, an element-id value comes back as the id's text.
        Assert.Equal(material.Id.ToString(), material.GetParameterValue("VDS_Base_Material", null));
        Assert.Equal(2, document.ParameterBindings.Size);
        Assert.Equal("Red brick", material.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).AsString());
        Assert.Throws<ArgumentException>(() => Category.GetCategory(document, BuiltInCategory.OST_Materials)
            .SetParameterTypeBinding("VDS_Joint_Width", SpecTypeId.String.Text, document));
    }
}

/*
 * Checks three parts of the model built from configuration. States are read from INI sections, and
 * a per-state layer map merges INI entries with overrides stored in the drawing. A resolver gives
 * a description field's tag its measure role.
 */
using System.Collections.Generic;
using System.Linq;
using CydaRia.Base;
using CydaRia.Base.Descriptions;
using CydaRia.Base.Model;
using Xunit;

namespace CydaRia.Tests.Base
{
    public class ModelTests
    {
        [Fact]
        public void FromIniKeepsFileOrderAndDefaultsToTheFirst()
        {
            StatesCatalog catalog = StatesCatalog.FromIni(TempIni.Load("[Existing]", "[Designed]"));

            // With no state marked as default, the first section in the file becomes the default.
            Assert.Equal(new[] { "Existing", "Designed" }, catalog.States.Select(s => s.Name));
            Assert.Equal("Existing", catalog.Default.Name);
        }

        [Theory]
        [InlineData("Zone A", SignItem.Line, "FILE_LINE4")]
        [InlineData("Zone A", SignItem.Leader, "DWG_LEADER4")]
        [InlineData("Zone B", SignItem.Line, "DWG_B")]
        public void LayerMapPutsDrawingOverFile(string state, SignItem item, string expected)
        {
            // Section and key names match in any case ('line.type4', 'zone a'). Any drawing entry
            // for a state and item beats the file, so Zone B's plain Line from the drawing wins
            // over the file's Line.Type4.
            StatesCatalog states = StatesCatalog.FromIni(TempIni.Load(
                "[Zone A]", "Line=FILE_LINE", "line.type4=FILE_LINE4", "Leader=FILE_LEADER",
                "[Zone B]", "Line.Type4=B_LINE4"));
            var drawing = new List<string> { "zone a.Leader.Type4=DWG_LEADER4", "Zone B.Line=DWG_B" };

            Assert.Equal(expected, LayerStateMap.Create(states, drawing).Get(state, item, SignKind.Type4));
        }

        [Theory]
        [InlineData(null, "length", AttributeRole.Length)]
        [InlineData("AHorizontalArea", "POW", AttributeRole.Area)]
        [InlineData("AHorizontalArea", "AREA", AttributeRole.None)]
        public void ResolverUsesDefaultTagsUnlessReplaced(string key, string tag, AttributeRole expected)
        {
            // Replacing the area tag with POW makes a POW field an area and leaves AREA with no
            // role; with no overrides, 'length' resolves to Length.
            var overrides = new Dictionary<string, string>();
            if (key != null) overrides[key] = "POW";

            AttributeRoleResolver resolver = AttributeRoleResolver.Horizontal(overrides);

            Assert.Equal(expected, resolver.Resolve(new DescriptionField(tag, "", "")));
        }
    }
}

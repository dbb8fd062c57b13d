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
        [Theory]
        [InlineData("Default=F", "Default=T", "Designed")]
        [InlineData("", "", "Existing")]
        public void FromIniKeepsFileOrderAndFindsDefault(string first, string second, string expected)
        {
            StatesCatalog catalog = StatesCatalog.FromIni(
                TempIni.Load("[Existing]", first, "[Designed]", second));

            Assert.Equal(new[] { "Existing", "Designed" }, catalog.States.Select(s => s.Name));
            Assert.Equal(expected, catalog.Default.Name);
        }

        [Theory]
        [InlineData("Zone A", SignItem.Line, "FILE_LINE4")]
        [InlineData("Zone A", SignItem.Description, "DWG_DESC")]
        [InlineData("Zone A", SignItem.Leader, "DWG_LEADER4")]
        [InlineData("Zone B", SignItem.Line, "DWG_B")]
        [InlineData("Zone B", SignItem.Description, "B_DESC")]
        [InlineData("Zone B", SignItem.Leader, null)]
        public void LayerMapPutsDrawingOverFile(string state, SignItem item, string expected)
        {
            StatesCatalog states = StatesCatalog.FromIni(TempIni.Load(
                "[Zone A]", "Line=FILE_LINE", "line.type4=FILE_LINE4", "Description=FILE_DESC", "Leader=FILE_LEADER",
                "[Zone B]", "Line.Type4=B_LINE4", "Description=B_DESC"));
            var drawing = new List<string>
            {
                "Zone A.Description=DWG_DESC", "zone a.Leader.Type4=DWG_LEADER4", "Zone B.Line=DWG_B",
            };

            Assert.Equal(expected, LayerStateMap.Create(states, drawing).Get(state, item, SignKind.Type4));
        }

        [Theory]
        [InlineData(null, "length", AttributeRole.Length)]
        [InlineData(null, "AREA_RM", AttributeRole.AreaRunMeter)]
        [InlineData("AHorizontalArea", "POW", AttributeRole.Area)]
        [InlineData("AHorizontalArea", "AREA", AttributeRole.None)]
        public void ResolverUsesDefaultTagsUnlessReplaced(string key, string tag, AttributeRole expected)
        {
            var overrides = new Dictionary<string, string>();
            if (key != null) overrides[key] = "POW";

            AttributeRoleResolver resolver = AttributeRoleResolver.Horizontal(overrides);

            Assert.Equal(expected, resolver.Resolve(new DescriptionField(tag, "", "")));
        }
    }
}

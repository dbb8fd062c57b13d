using ZwSoft.ZwCAD.Runtime;
using CydaRia.Marking.Signs;

namespace CydaRia.Marking
{
    /// <summary>The part's start: the overrule that refreshes sign measures runs while it is loaded.</summary>
    public class MarkingApplication : IExtensionApplication
    {
        public void Initialize()
        {
            SignUpdateOverrule.Register();
        }

        public void Terminate()
        {
            SignUpdateOverrule.Unregister();
        }
    }
}

using CydaRia.Marking.Settings;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;

namespace CydaRia.Vertical
{
    /// <summary>The settings of the active drawing, as part 1 reads them.</summary>
    public class CurrentSettings
    {
        /// <summary>The drawing's scale: <see cref="MarkingSettings.DwgScale"/>.</summary>
        public double DWGScale
        {
            get
            {
                Database db = Application.DocumentManager.MdiActiveDocument.Database;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    double scale = MarkingSettings.Load(db, tr).DwgScale;
                    tr.Commit();
                    return scale;
                }
            }
        }
    }
}

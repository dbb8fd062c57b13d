using System.IO;
using CydaRia.Base;
using Library;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Runtime;

namespace CydaRia.Vertical
{
    /// <summary>The base of the part's commands: their texts and the checks before they run.</summary>
    public abstract class CydaRia_Vertical_cmd
    {
        protected ITextProvider texts;

        protected CydaRia_Vertical_cmd(ITextProvider texts)
        {
            this.texts = texts;
        }

        public abstract string cmdname();

        public virtual string helpID()
        {
            return cmdname();
        }

        /// <summary>OK when a drawing is open and the configuration folder exists; else says why.</summary>
        protected ErrorStatus Init()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                return ErrorStatus.NoDocument;
            }
            if (!Directory.Exists(CydaRia_App.ConfigsPath))
            {
                doc.Editor.WriteMessage("\n" + texts.get("IDS_Init_NoConfigs") + " " + CydaRia_App.ConfigsPath);
                return ErrorStatus.FileNotFound;
            }
            return ErrorStatus.OK;
        }
    }
}

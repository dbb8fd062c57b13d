using System;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Runtime;

namespace CydaRia.Vertical.OppositeSign
{
    public class OppositeSign_cmd : CydaRia_Vertical_cmd
    {
        public const String _cmdName = "CydaRia:OppositeSign";

        [CommandMethod("CydaRia:OppositeSign")]
        public static void OppositeSign()
        {
            OppositeSign_cmd command = new OppositeSign_cmd();
            command.Run();
        }

        private OppositeSign_cmd() : base(new VTexts()) { }

        public override string cmdname()
        {
            return _cmdName;
        }

        private void Run()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            PromptEntityOptions peo = new PromptEntityOptions("\n" + texts.get("IDS_OppositeSign_Choice"));
            
            PromptEntityResult per = ed.GetEntity(peo);

            if (per.Status != PromptStatus.OK)
                return;

            // Any exception while creating the opposite sign ends up as a single invalid-selection
            // message instead of an unhandled error.
            try
            {
                CreateOppositeSign.Create(per, texts);
            }
            catch
            {
                ed.WriteMessage("\n" + texts.get("IDS_CopySign_InvalidSelection_error"));
            }
           }
    }
}

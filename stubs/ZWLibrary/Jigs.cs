// A small replacement for the maker's ZWLibrary, which can't be had: the drag jigs that move and
// rotate a block reference on a picked point.
using System;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.GraphicsInterface;

namespace ZWLibrary
{
    public abstract class BlockJig : DrawJig
    {
        protected BlockJig(BlockReference br, string message)
        {
            Reference = br;
            Message = message;
        }

        protected BlockReference Reference { get; }
        private string Message { get; }

        /// <summary>False when the user cancels.</summary>
        public bool Evaluate()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            return ed.Drag(this).Status == PromptStatus.OK;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            var options = new JigPromptPointOptions(Message)
            {
                BasePoint = Reference.Position,
                UseBasePoint = true,
                UserInputControls = UserInputControls.Accept3dCoordinates,
            };
            PromptPointResult result = prompts.AcquirePoint(options);
            if (result.Status != PromptStatus.OK) return SamplerStatus.Cancel;
            Apply(result.Value);
            return SamplerStatus.OK;
        }

        protected abstract void Apply(Point3d point);

        protected override bool WorldDraw(WorldDraw draw)
        {
            return draw.Geometry.Draw(Reference);
        }
    }

    /// <summary>Moves the reference to the picked point.</summary>
    public class JigMover : BlockJig
    {
        public JigMover(BlockReference br) : base(br, "\nSpecify insertion point: ") { }

        protected override void Apply(Point3d point)
        {
            Reference.Position = point;
        }
    }

    /// <summary>Turns the reference towards the picked point.</summary>
    public class JigRotator : BlockJig
    {
        public JigRotator(BlockReference br) : base(br, "\nSpecify rotation angle: ") { }

        protected override void Apply(Point3d point)
        {
            Vector3d direction = point - Reference.Position;
            Reference.Rotation = Math.Atan2(direction.Y, direction.X);
        }
    }
}

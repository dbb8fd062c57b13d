/*
 * Drives interactive placement of a horizontal description in the editor. Place runs a LeaderJig
 * repeatedly to collect leader points, then a RotationJig to pick an angle, and returns a
 * DescriptionPlacement, or null when the first point or the rotation is cancelled. Both jigs draw
 * the same DescriptionPreview, so the block follows the cursor while points and the angle are
 * picked. The points list built in Place is shared by reference with LeaderJig, which reads it for
 * the rubber band and the preview, while only Place appends to it after each accepted drag.
 * CreateLeader turns a list of points into an MLeader in a drawing space, and Readable folds an
 * angle out of (90°, 270°] by subtracting 180°.
 */
using System;
using System.Collections.Generic;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.GraphicsInterface;

namespace CydaRia.Marking.Descriptions
{
    /// <summary>Wynik umieszczenia opisu poziomego: położenie, obrót i punkty odnośnika.</summary>
    public class DescriptionPlacement
    {
        /// <summary>Punkt bazowy bloku opisu: ostatni punkt odnośnika.</summary>
        public Point3d Position { get; set; }

        /// <summary>Kąt obrotu bloku opisu.</summary>
        public double Rotation { get; set; }

        /// <summary>
        /// Holds every picked point in pick order, with the last one equal to Position, but only
        /// when at least two distinct points were picked; a single-point placement leaves it empty.
        /// </summary>
        public List<Point3d> LeaderPoints { get; } = new List<Point3d>();

        /// <summary>
        /// True only when there is a line to draw; a single pick gives an empty list and so false.
        /// </summary>
        public bool HasLeader
        {
            get { return LeaderPoints.Count >= 2; }
        }
    }

    /// <summary>
    /// The texts can be replaced before Place is called; each one becomes the jig message for the
    /// matching step.
    /// </summary>
    public class DescriptionPlacerPrompts
    {
        public string FirstPoint { get; set; } = "\nWskaż położenie opisu: ";
        public string NextPoint { get; set; } = "\nWskaż kolejny punkt odnośnika lub <Enter> – koniec: ";
        public string Rotation { get; set; } = "\nPodaj kąt obrotu opisu <Enter> – bez zmian: ";
    }

    /// <summary>
    /// Interaktywne umieszczenie opisu poziomego: kolejne punkty odnośnika wskazywane
    /// z podglądem opisu, a następnie kąt obrotu. <c>defaultRotation</c> podaje kąt
    /// domyślny dla pierwszego punktu.
    /// </summary>
    public class DescriptionPlacer
    {
        private readonly Editor _ed;
        private readonly DescriptionPreview _preview;
        /// <summary>
        /// Maps the first leader point to the default angle; it is used both for the live preview
        /// and as the rotation taken on Enter.
        /// </summary>
        private readonly Func<Point3d, double> _defaultRotation;

        public DescriptionPlacerPrompts Prompts { get; set; } = new DescriptionPlacerPrompts();

        public DescriptionPlacer(Editor ed, DescriptionPreview preview, Func<Point3d, double> defaultRotation)
        {
            _ed = ed;
            _preview = preview;
            // A null delegate falls back to an angle of zero, so the jigs and Place never have to
            // check for null.
            _defaultRotation = defaultRotation ?? (p => 0.0);
        }

        public DescriptionPlacement Place()
        {
            var points = new List<Point3d>();

            // The jig gets the same list instance, so points appended below are immediately
            // visible to its rubber band and preview.
            var jig = new LeaderJig(_preview, points, _defaultRotation);
            jig.Message = Prompts.FirstPoint;
            // Enter is refused for the first point: a placement needs at least one point, so only
            // a pick or a cancel ends this drag.
            jig.AllowNone = false;
            PromptResult result = _ed.Drag(jig);
            // Cancelling before any point is picked abandons the whole placement.
            if (result.Status != PromptStatus.OK)
            {
                return null;
            }
            // The point comes from jig.Current, the last sampled position, not from the prompt
            // result.
            points.Add(jig.Current);

            while (true)
            {
                jig.Message = Prompts.NextPoint;
                // From here Enter ends the leader; any non-OK status, including a cancel, only
                // stops collecting and keeps the points picked so far.
                jig.AllowNone = true;
                result = _ed.Drag(jig);
                if (result.Status != PromptStatus.OK)
                {
                    break;
                }
                // A pick within 1e-9 of the previous point is dropped, so the leader never gets a
                // zero-length segment; the prompt then simply repeats.
                if (jig.Current.DistanceTo(points[points.Count - 1]) >= 1e-9)
                {
                    points.Add(jig.Current);
                }
            }

            var placement = new DescriptionPlacement
            {
                Position = points[points.Count - 1]
            };
            // With one point there is no leader, only a position. For example, points A, B, C give
            // LeaderPoints A, B, C and Position C.
            if (points.Count >= 2)
            {
                placement.LeaderPoints.AddRange(points);
            }

            // The default angle is taken at the first point, matching what LeaderJig previewed,
            // even though the block sits at the last point.
            double initial = _defaultRotation(points[0]);
            var rotation = new RotationJig(_preview, placement.Position, initial, DeadZone());
            rotation.Message = Prompts.Rotation;
            result = _ed.Drag(rotation);

            // Enter inside the rotation jig is reported through EnterPressed because its sampler
            // returns Cancel; checking it first keeps the default angle instead of treating Enter
            // as a cancel.
            if (rotation.EnterPressed || result.Status == PromptStatus.None)
            {
                placement.Rotation = initial;
                return placement;
            }
            // Any other non-OK result at this step discards the placement, even though points were
            // already picked.
            if (result.Status != PromptStatus.OK)
            {
                return null;
            }
            placement.Rotation = rotation.Angle;
            return placement;
        }

        /// <summary>
        /// Promień strefy wokół punktu bazowego, w której kursor daje kąt domyślny:
        /// 1/40 wysokości widoku.
        /// </summary>
        private static double DeadZone()
        {
            // Any failure reading or converting VIEWSIZE falls through to the tiny fallback
            // radius.
            try
            {
                double viewSize = Convert.ToDouble(
                    ZwSoft.ZwCAD.ApplicationServices.Core.Application.GetSystemVariable("VIEWSIZE"),
                    System.Globalization.CultureInfo.InvariantCulture);
                if (viewSize > 0.0)
                {
                    // For example, a VIEWSIZE of 200 gives a radius of 5 drawing units, within
                    // which the cursor keeps the default angle.
                    return viewSize / 40.0;
                }
            }
            catch (Exception)
            {
            }
            // Fallback for a zero, negative or unreadable view size: practically no dead zone, so
            // nearly any cursor offset sets an explicit angle.
            return 1e-6;
        }

        /// <summary>
        /// Kąt opisu czytelny: w przedziale (90°, 270°] odejmij 180°.
        /// </summary>
        public static double Readable(double angle)
        {
            // The remainder keeps the sign of angle, so negative inputs land in (-2π, 0] and are
            // shifted up next.
            double normalized = angle % (2.0 * Math.PI);
            if (normalized < 0.0)
            {
                normalized += 2.0 * Math.PI;
            }
            // Worked: 3.5 rad lies inside (π/2, 3π/2] and becomes 3.5 − π ≈ 0.358; −1 rad
            // normalises to ≈ 5.283, which is outside the range, and is returned as is. The 1e-9
            // margins make exactly 1.5π fold to π/2 while exactly π/2 stays.
            if (normalized > Math.PI / 2.0 + 1e-9 && normalized <= 1.5 * Math.PI + 1e-9)
            {
                normalized -= Math.PI;
            }
            return normalized;
        }

        /// <summary>
        /// Odnośnik wielokrotny opisu poziomego bez zawartości, półki i załamania,
        /// z jedną linią przez podane punkty.
        /// </summary>
        public static MLeader CreateLeader(
            Transaction tr,
            BlockTableRecord space,
            IList<Point3d> points,
            ObjectId styleId,
            string layer)
        {
            var leader = new MLeader();
            // Database defaults are applied first, so a given style is set on top of them.
            leader.SetDatabaseDefaults(space.Database);
            if (!styleId.IsNull)
            {
                leader.MLeaderStyle = styleId;
            }
            // No text, block content, landing or dogleg: the MLeader carries only the leader line.
            leader.ContentType = ContentType.NoneContent;
            leader.EnableLanding = false;
            leader.EnableDogleg = false;
            leader.Layer = layer;

            int leaderIndex = leader.AddLeader();
            int lineIndex = leader.AddLeaderLine(leaderIndex);
            // Vertices are appended in list order, so the first point starts the line and the last
            // one ends it.
            foreach (Point3d point in points)
            {
                leader.AddLastVertex(lineIndex, point);
            }

            // space must be open for write and tr must be its active transaction; after this the
            // new object belongs to the database.
            space.AppendEntity(leader);
            tr.AddNewlyCreatedDBObject(leader, true);
            return leader;
        }

        /// <summary>
        /// Picks one leader point; the same instance is reused for every point of a placement, with
        /// Message and AllowNone changed between drags, and Current carries over from one drag to
        /// the next.
        /// </summary>
        private class LeaderJig : DrawJig
        {
            private readonly DescriptionPreview _preview;
            private readonly List<Point3d> _points;
            private readonly Func<Point3d, double> _rotation;

            public LeaderJig(DescriptionPreview preview, List<Point3d> points, Func<Point3d, double> rotation)
            {
                _preview = preview;
                _points = points;
                _rotation = rotation;
            }

            public string Message { get; set; }

            public bool AllowNone { get; set; }

            public Point3d Current { get; private set; }

            protected override SamplerStatus Sampler(JigPrompts prompts)
            {
                var options = new JigPromptPointOptions(Message);
                options.UserInputControls = UserInputControls.Accept3dCoordinates
                    | (AllowNone ? UserInputControls.NullResponseAccepted : 0);
                if (_points.Count > 0)
                {
                    // Linia gumowa od ostatniego wskazanego punktu.
                    options.BasePoint = _points[_points.Count - 1];
                    options.UseBasePoint = true;
                }

                PromptPointResult result = prompts.AcquirePoint(options);
                if (result.Status != PromptStatus.OK)
                {
                    // Enter, a cancel or any other non-OK input ends the drag; Place then decides
                    // from the Drag status.
                    return SamplerStatus.Cancel;
                }
                // The comparison is with Current from the previous sample or drag, so an unmoved
                // cursor at the start of a new drag gives NoChange.
                if (result.Value.DistanceTo(Current) < 1e-9)
                {
                    return SamplerStatus.NoChange;
                }
                Current = result.Value;
                return SamplerStatus.OK;
            }

            protected override bool WorldDraw(WorldDraw draw)
            {
                // Draws the picked points plus the cursor as one open polyline with a Z-axis
                // normal.
                if (_points.Count > 0)
                {
                    var live = new Point3dCollection();
                    foreach (Point3d point in _points)
                    {
                        live.Add(point);
                    }
                    live.Add(Current);
                    draw.Geometry.Polyline(live, Vector3d.ZAxis, IntPtr.Zero);
                }

                // The preview angle is the default for the first point, or for the cursor itself
                // before any point exists, so the block turns as the first pick moves.
                Point3d basePoint = _points.Count > 0 ? _points[0] : Current;
                _preview.Draw(draw, Current, _rotation(basePoint));
                return true;
            }
        }

        /// <summary>
        /// Picks a direction from the base point; Angle starts at the default and is what Place
        /// reads after the drag.
        /// </summary>
        private class RotationJig : DrawJig
        {
            private readonly DescriptionPreview _preview;
            private readonly Point3d _base;
            private readonly double _default;
            private readonly double _deadZone;

            public RotationJig(DescriptionPreview preview, Point3d basePoint, double defaultAngle, double deadZone)
            {
                _preview = preview;
                _base = basePoint;
                _default = defaultAngle;
                _deadZone = deadZone;
                Angle = defaultAngle;
            }

            public string Message { get; set; }

            public double Angle { get; private set; }

            public bool EnterPressed { get; private set; }

            protected override SamplerStatus Sampler(JigPrompts prompts)
            {
                var options = new JigPromptPointOptions(Message);
                options.BasePoint = _base;
                options.UseBasePoint = true;
                options.UserInputControls = UserInputControls.Accept3dCoordinates
                    | UserInputControls.NullResponseAccepted;

                PromptPointResult result = prompts.AcquirePoint(options);
                if (result.Status == PromptStatus.None)
                {
                    EnterPressed = true;
                    // Enter still returns Cancel to end the drag, so this flag is the only way
                    // Place can tell it from a real cancel.
                    return SamplerStatus.Cancel;
                }
                if (result.Status != PromptStatus.OK)
                {
                    return SamplerStatus.Cancel;
                }

                Vector3d v = result.Value - _base;
                // Only the XY distance counts: inside the dead zone the default is used, outside
                // it the angle of the cursor vector in (−π, π]. Example: base (0,0), dead zone 5,
                // cursor (0,10) gives π/2, while cursor (1,1) gives the default.
                double angle = Math.Sqrt(v.X * v.X + v.Y * v.Y) < _deadZone
                    ? _default
                    : Math.Atan2(v.Y, v.X);

                // Returning NoChange skips a redraw while the angle stays the same, for example
                // while the cursor moves inside the dead zone.
                if (Math.Abs(angle - Angle) < 1e-9)
                {
                    return SamplerStatus.NoChange;
                }
                Angle = angle;
                return SamplerStatus.OK;
            }

            protected override bool WorldDraw(WorldDraw draw)
            {
                _preview.Draw(draw, _base, Angle);
                return true;
            }
        }
    }
}

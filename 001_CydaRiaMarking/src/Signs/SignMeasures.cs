using System;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.DatabaseServices;
using CydaRia.Base;
using CydaRia.Base.Configuration;
using CydaRia.Base.Descriptions;
using CydaRia.Base.Measures;
using CydaRia.Marking.Settings;

namespace CydaRia.Marking.Signs
{
    /// <summary>The geometric magnitudes of a sign: its length and its area,
    /// derived from the lines that make it.</summary>
    public static class SignMeasures
    {
        /// <summary>Measures an assembled sign from the lines that stand alone
        /// on their own XData marker: each one contributes its length, for the
        /// total length, and its length times the factor it was drawn with,
        /// for the total area.</summary>
        public static SignMeasureResult Compute(IEnumerable<Polyline> lines, double scaleFactor)
        {
            // Materialized: evaluated once, and the list feeds the per-line
            // factor lookup below.
            List<Polyline> boundary = lines.ToList();
            var result          = new SignMeasureResult();
            // A non-positive scale factor returns the zero result here, which keeps the division
            // by the scale below from ever seeing zero or a negative.
            if (boundary.Count == 0 || scaleFactor <= 0) return result;

            ILengthCalculator size = new PolylineLengthCalculator();
            result.Length = size.Length(new MarkingMeasure(
                boundary.Select(l => l.Length),
                null,
                scaleFactor,
                0));

            foreach (Polyline line in boundary)
            {
                // A line whose multiplier tag is missing or unreadable takes the fallback 0 and
                // adds no area, though its length still counts.
                double multiplier = IniValues.ParseDouble(
                    SignXData.Value(SignXData.ReadTags(line), SignXData.AreaMultiplierPrefix), 0);
                // Area is length over scale times multiplier: a 12 long line drawn at scale 2 with
                // multiplier 0.15 adds 12 / 2 * 0.15 = 0.9.
                result.Area += line.Length / scaleFactor * multiplier;
            }
            return result;
        }

        /// <summary>The assembled sign's lines: those that carry an area
        /// multiplier in their per-object XData. A member without one never
        /// enters the measurement.</summary>
        public static List<Polyline> Lines(Transaction tr, IEnumerable<ObjectId> members)
        {
            var result = new List<Polyline>();
            foreach (ObjectId id in members)
            {
                // Erased ids are skipped before opening, because GetObject refuses an erased
                // object unless asked to open it.
                if (id.IsErased) continue;
                if (!(tr.GetObject(id, OpenMode.ForRead) is Polyline line)) continue;
                // This tests whether the tag is present, not its value, so a tag with an empty
                // value still makes the line a measured one.
                if (SignXData.Value(SignXData.ReadTags(line), SignXData.AreaMultiplierPrefix) == null) continue;
                result.Add(line);
            }
            return result;
        }

        /// <summary>The attribute holder of the assembled sign's description,
        /// or null when there is none.</summary>
        public static BlockReference Description(Transaction tr, IEnumerable<ObjectId> members)
        {
            foreach (ObjectId id in members)
            {
                if (id.IsErased) continue;
                // The first block reference in member order is the description; any further one in
                // the same sign is ignored.
                if (tr.GetObject(id, OpenMode.ForRead) is BlockReference b) return b;
            }
            return null;
        }

        /// <summary>Only the measure attributes the template declares: a
        /// separately authored template missing one simply gets nothing
        /// written there.</summary>
        public static Dictionary<string, string> MeasureValues(
            IDescriptionTemplate        template,
            AttributeRoleResolver       resolver,
            MeasureFormatter            formatter,
            SignMeasureResult           measure)
        {
            // Tags are matched without regard to case, so two template fields differing only in
            // case share one entry and the later one wins.
            var values = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
            foreach (DescriptionField field in template.Attributes)
                switch (resolver.Resolve(field))
                {
                    // Roles other than Length and Area add nothing, so those attributes are left
                    // as they are.
                    case AttributeRole.Length: values[field.Tag] = formatter.Length(measure.Length); break;
                    case AttributeRole.Area:   values[field.Tag] = formatter.Area(measure.Area);     break;
                }
            return values;
        }

        /// <summary>Return false when the sign carried no description, no
        /// measured lines or no measure attributes to refresh.</summary>
        public static bool Update(Transaction tr, ObjectId memberId, ISignBinder binder, MarkingSettings settings)
        {
            var    members     = binder.Members(tr, memberId);
            // The description is checked first, so a sign without one returns before any line is
            // opened or measured.
            BlockReference description = Description(tr, members);
            if (description == null) return false;

            List<Polyline> lines = Lines(tr, members);
            if (lines.Count == 0) return false;

            SignMeasureResult measure = Compute(lines, settings.ScaleFactor);
            // The dynamic block record is read rather than the reference's own record, so the
            // template is looked up by the definition's name.
            var block    = (BlockTableRecord)tr.GetObject(description.DynamicBlockTableRecord, OpenMode.ForRead);
            IDescriptionTemplate template = Descriptions.DescriptionBlocks.ReadTemplate(tr, block.ObjectId, block.Name);

            // Which attributes are lengths and which are areas is the
            // horizontal template's business, read off the block rather than
            // assumed. Only them: the code and the text are never overwritten.
            AttributeRoleResolver resolver  = AttributeRoleResolver.Horizontal(settings.AttributeNameDefaults());
            Dictionary<string, string>      values    = MeasureValues(template, resolver, settings.Formatter, measure);
            // False when the template has no length or area attribute; nothing is written in that
            // case.
            if (values.Count == 0) return false;

            Descriptions.DescriptionBlocks.SetValues(tr, description, values);
            return true;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.DatabaseServices;
using CydaRia.Base.Measures;

namespace CydaRia.Marking.Signs
{
    // The per-object XData of the sign lines and members, in one place: the
    // vocabulary every sign producer and every sign consumer reads the same
    // way. Each tag is stored under the application registration, preceded
    // by the marker string:
    //   (1001 . "CYDARIA")          the application registration
    //   (1000 . "CYDARIA_SIGN")     the marker before each tag
    //   (1000 . "SIGN_NAME=")         the plan-symbol code
    //   (1000 . "SignType:HORIZONTAL")
    //   (1000 . "SIGN_AREAMULTIPLAYER=")
    //   (1000 . "SIGN_ISMULTIPLE=+")
    public static class SignXData
    {
        /// <summary>
        /// These strings are matched against data already saved in drawings, so changing any of
        /// them makes existing tags unreadable.
        /// </summary>
        public const string AppName                  = "CYDARIA";
        public const string Marker                   = "CYDARIA_SIGN";
        public const string SignNamePrefix           = "SIGN_NAME=";
        public const string HorizontalType           = "SignType:HORIZONTAL";
        public const string AreaMultiplierPrefix     = "SIGN_AREAMULTIPLAYER=";
        public const string IsMultiple               = "SIGN_ISMULTIPLE=+";

        /// <summary>Registers the application name when the drawing does not
        /// have it yet.</summary>
        public static void EnsureRegApp(Database db, Transaction tr, string appName = AppName)
        {
            var apps = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead);
            if (apps.Has(appName)) return;
            apps.UpgradeOpen();
            var record = new RegAppTableRecord { Name = appName };
            apps.Add(record);
            tr.AddNewlyCreatedDBObject(record, true);
        }

        /// <summary>Replaces the object's marker tags with the given set.</summary>
        public static void Write(DBObject obj, IEnumerable<string> tags)
        {
            // Setting XData replaces only this application's entry. The name must already be
            // registered through EnsureRegApp.
            var args = new List<TypedValue> { new TypedValue(1001, AppName) };
            // Duplicates are written once, but tags differing only in case are both kept.
            foreach (string tag in tags.Distinct())
            {
                args.Add(new TypedValue(1000, Marker));
                args.Add(new TypedValue(1000, tag));
            }
            using (var buffer = new ResultBuffer(args.ToArray()))
                obj.XData = buffer;
        }

        /// <summary>The marker tags of the "CYDARIA" registration.</summary>
        public static List<string> ReadTags(DBObject obj)
        {
            var result = new List<string>();
            using (ResultBuffer buffer = obj.GetXDataForApplication(AppName))
            {
                if (buffer == null) return result;
                TypedValue[] values = buffer.AsArray();
                // Stops one short of the end, so a trailing marker with no tag after it is
                // ignored.
                for (int i = 0; i < values.Length - 1; i++)
                    if (values[i].TypeCode == 1000
                        && string.Equals(values[i].Value as string, Marker, StringComparison.OrdinalIgnoreCase)
                        && values[i + 1].TypeCode == 1000)
                    {
                        // A non-string value after a marker reads as an empty tag.
                        result.Add(values[i + 1].Value as string ?? string.Empty);
                        // Skips the tag just read, so a tag equal to the marker text is never
                        // taken for a marker.
                        i++;
                    }
            }
            return result;
        }

        public static bool IsHorizontal(DBObject obj)
            => ReadTags(obj).Any(t => string.Equals(t, HorizontalType, StringComparison.OrdinalIgnoreCase));

        /// <summary>The value after the prefix in the first matching tag, or
        /// null when there is none.</summary>
        public static string Value(IEnumerable<string> tags, string prefix)
            => tags.FirstOrDefault(t => t.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                ?.Substring(prefix.Length);

        /// <summary>The tags a drawn sign line carries: its plan symbol, its
        /// sign family, the factor the lengths are multiplied by for the
        /// area, and the joined-sides flag.</summary>
        public static IEnumerable<string> HorizontalLineTags(string symbol, double areaMultiplier, bool isMultiple)
        {
            yield return SignNamePrefix + symbol;
            yield return HorizontalType;
            yield return AreaMultiplierPrefix + MeasureFormatter.AreaMultiplier(areaMultiplier);
            // The flag is written only when true; its absence means false.
            if (isMultiple) yield return IsMultiple;
        }

        /// <summary>The tags a stamped member carries: the plan symbol and the
        /// sign family. None of the area magnification: that belongs to
        /// the lines, which is where the measuring query reads it.</summary>
        public static IEnumerable<string> HorizontalMemberTags(string symbol)
        {
            // With no area multiplier tag, a stamped member is excluded by SignMeasures.Lines and
            // never measured.
            yield return SignNamePrefix + symbol;
            yield return HorizontalType;
        }
    }
}

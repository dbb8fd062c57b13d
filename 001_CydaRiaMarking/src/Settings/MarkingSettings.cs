/*
 * Loads and exposes marking settings. Load merges key/value pairs from the defaults file and then
 * from model-space xData, with later entries overwriting earlier keys, and keeps the HORIZONTAL
 * section of the options file apart. The typed properties read either the merged map through Get
 * or that section, and parse with fallbacks, so missing or empty entries yield defaults.
 * ModelSpaceXData supplies the xData strings that ReadDrawingValues turns into pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CydaRia.Base.Configuration;
using CydaRia.Base.Measures;
using CydaRia.Base.Model;
using ZwSoft.ZwCAD.DatabaseServices;

namespace CydaRia.Marking.Settings
{
    /// <summary>
    /// Ustawienia słowników oznakowania. Wartości łączone są w kolejności
    /// niższy priorytet → wyższy: CydaRiaDefaults.ini → xData rysunku;
    /// sekcja HORIZONTAL z Options.ini trzymana jest osobno.
    /// </summary>
    public class MarkingSettings
    {
        /// <summary>AppName xData rysunku z ustawieniami oznakowania.</summary>
        public const string DrawingXDataApp = "Drogi";

        public const string DefaultsFile = "CydaRiaDefaults.ini";
        public const string OptionsFile = "Options.ini";
        public const string StatesFile = "States.ini";

        private readonly Dictionary<string, string> _values;
        private readonly IniSection _horizontal;

        public MarkingSettings(IDictionary<string, string> values, IniSection horizontalOptions)
        {
            // Copied into a case-insensitive map, so "dwg_scale" and "DWG_Scale" hit the same
            // entry and the caller's dictionary is not kept.
            _values = new Dictionary<string, string>(
                values ?? new Dictionary<string, string>(),
                StringComparer.OrdinalIgnoreCase);
            // Missing options give an empty section, so the property getters never need a null
            // check.
            _horizontal = horizontalOptions ?? new IniSection("HORIZONTAL");
        }

        /// <summary>Połączone wartości ustawień (plik domyślny i xData rysunku).</summary>
        public IReadOnlyDictionary<string, string> Values
        {
            get { return _values; }
        }

        /// <summary>Sekcja [HORIZONTAL] z Options.ini (brak pliku → pusta sekcja).</summary>
        public IniSection Horizontal
        {
            get { return _horizontal; }
        }

        /// <summary>
        /// An entry with an empty value counts as missing and yields defaultValue.
        /// </summary>
        public string Get(string key, string defaultValue = "")
        {
            string value;
            return (_values.TryGetValue(key, out value) && !string.IsNullOrEmpty(value))
                ? value : defaultValue;
        }

        /// <summary>DWGScale; domyślnie 0,001.</summary>
        public double DwgScale
        {
            // Text that IniValues cannot parse also falls back to 0.001.
            get { return IniValues.ParseDouble(Get("DWG_Scale", "0.001"), 0.001); }
        }

        /// <summary>Skala opisu: DWGScale po przeliczeniu m → mm; domyślnie 1.</summary>
        public double ScaleFactor
        {
            // Worked: a DWG_Scale of 0.001 gives 1 and 0.002 gives 2; an unset value gives 1.
            get { return DwgScale * 1000.0; }
        }

        public string HorizontalDescriptionBlock
        {
            get { return Get("HorizontalDescName", "P_Opis_Poziome"); }
        }

        public double DescriptionSize
        {
            get
            {
                double raw = IniValues.ParseDouble(Get("Desc_Size", "1"), 1.0);
                // Zero, negative or tiny sizes (≤ 1e-7) are replaced by 1, so callers never get a
                // non-positive size.
                return raw > 1e-7 ? raw : 1.0;
            }
        }

        /// <summary>Grupuj opisy tego samego oznakowania.</summary>
        public bool Group
        {
            get { return IniValues.ParseBool(Get("Group", "T"), true); }
        }

        public string LeaderStyle
        {
            // Read only from the HORIZONTAL section, not from the merged values, so drawing xData
            // cannot override it.
            get { return _horizontal.Get("LeaderStyle", "CydaRia_Horizontal"); }
        }

        public string Arrow
        {
            get { return _horizontal.Get("Arrow", "-"); }
        }

        /// <summary>Maska „0.0" w opisach → liczba miejsc po przecinku.</summary>
        public MeasureFormatter Formatter
        {
            get
            {
                // A new formatter is built on every access from the two masks, with "0.0" and
                // "0.00" as the defaults.
                return new MeasureFormatter(
                    MeasureFormatter.DecimalsFromMask(_horizontal.Get("LengthPrecision", "0.0")),
                    MeasureFormatter.DecimalsFromMask(_horizontal.Get("AreaPrecision", "0.00")));
            }
        }

        /// <summary>Niepuste nazwy atrybutów opisu poziomego zapisane w ustawieniach.</summary>
        public Dictionary<string, string> AttributeNameDefaults()
        {
            // Only the five listed keys are considered, and keys with an empty value are left out,
            // so callers can tell configured names from unset ones.
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string[] keys = { "AHorizontalName", "AHorizontalState",
                              "AHorizontalLength", "AHorizontalArea", "AHorizontalAreaRunMeter" };
            foreach (var key in keys)
            {
                string value = Get(key, "");
                if (!string.IsNullOrEmpty(value))
                {
                    result[key] = value;
                }
            }
            return result;
        }

        /// <summary>Wczytuje ustawienia wspólne i zakresowe dla operacji oznakowania.</summary>
        public static MarkingSettings Load(Database db, Transaction tr)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            string defaultsPath = MarkingPaths.ConfigFile(DefaultsFile);
            if (File.Exists(defaultsPath))
            {
                // Defaults are loaded first, so any key also set in the drawing is overwritten
                // below; a missing file contributes nothing.
                foreach (var pair in KeyValueFile.Load(defaultsPath))
                {
                    values[pair.Key] = pair.Value;
                }
            }

            // Drawing values win on conflict because they are written last.
            foreach (var pair in ReadDrawingValues(db, tr))
            {
                values[pair.Key] = pair.Value;
            }

            IniSection horizontal = null;
            string optionsPath = MarkingPaths.ConfigFile(OptionsFile);
            if (File.Exists(optionsPath))
            {
                // Without the options file, horizontal stays null and the constructor substitutes
                // an empty section.
                horizontal = IniFile.Load(optionsPath).Get("HORIZONTAL");
            }

            return new MarkingSettings(values, horizontal);
        }

        /// <summary>Katalog stanów z pliku States.ini.</summary>
        public static StatesCatalog LoadStates()
        {
            var path = MarkingPaths.ConfigFile(StatesFile);
            if (!File.Exists(path))
            {
                // A missing States.ini gives an empty catalog rather than an error.
                return new StatesCatalog(new State[0]);
            }
            return StatesCatalog.FromIni(IniFile.Load(path));
        }

        /// <summary>Linie "klucz=wartość" w xData rysunku pod AppName "Drogi".</summary>
        private static Dictionary<string, string> ReadDrawingValues(Database db, Transaction tr)
        {
            var lines = new List<string>();
            foreach (var value in ModelSpaceXData.Strings(db, tr, DrawingXDataApp))
            {
                lines.Add(value);
            }
            // Each xData string is handed to KeyValueFile.Parse as one line.
            return KeyValueFile.Parse(lines);
        }
    }

    public static class ModelSpaceXData
    {
        /// <summary>
        /// This is an iterator: nothing is read until it is enumerated, so db and tr must still be
        /// usable while the caller loops. The result buffer is disposed when the loop ends or stops
        /// early.
        /// </summary>
        public static IEnumerable<string> Strings(Database db, Transaction tr, string appName)
        {
            var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            var msRecord = (BlockTableRecord)tr.GetObject(
                bt[BlockTableRecord.ModelSpace], OpenMode.ForRead);

            using (var rb = msRecord.GetXDataForApplication(appName))
            {
                if (rb == null)
                {
                    // No xData for this application yields an empty sequence.
                    yield break;
                }
                foreach (TypedValue typed in rb)
                {
                    // Only ASCII string entries are returned, in their stored order; the
                    // application-name entry and other types are skipped.
                    if (typed.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                    {
                        string text = typed.Value as string;
                        if (text != null)
                        {
                            yield return text;
                        }
                    }
                }
            }
        }
    }
}

/*
 * Keeps per-drawing string settings as Xrecords in a named dictionary under the drawing's named
 * objects dictionary. Get only reads, and returns null when the dictionary, the key or a string
 * value is missing. Set creates the dictionary on first use and replaces a key's data outright.
 * Both work inside the caller's transaction, so Set's change lasts only if that transaction is
 * committed.
 */
using ZwSoft.ZwCAD.DatabaseServices;

namespace CydaRia.Marking.Descriptions
{
    /// <summary>
    /// The job's own settings, kept in the drawing in a named dictionary off
    /// the named objects dictionary, one Xrecord per key.
    /// </summary>
    public static class DrawingSettingsStore
    {
        public const string DictionaryName = "CydaRia_Settings";
        public const string HorizontalDescriptionKey = "HorizontalDescriptionBlock";

        public static string Get(Database db, Transaction tr, string key)
        {
            var named = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
            // A missing dictionary means nothing was ever set, so a read returns null rather than
            // creating it.
            if (!named.Contains(DictionaryName)) return null;
            var ours = (DBDictionary)tr.GetObject(named.GetAt(DictionaryName), OpenMode.ForRead);
            if (!ours.Contains(key)) return null;
            var record = tr.GetObject(ours.GetAt(key), OpenMode.ForRead) as Xrecord;
            if (record?.Data == null) return null;
            // Returns the first string-typed value in the record, so a record holding only
            // non-text values yields null.
            var e = record.Data.GetEnumerator();
            while (e.MoveNext())
            {
                if (e.Current.Value is string text) return text;
            }
            return null;
        }

        public static void Set(Database db, Transaction tr, string key, string value)
        {
            var named = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
            DBDictionary ours;
            if (named.Contains(DictionaryName))
            {
                ours = (DBDictionary)tr.GetObject(named.GetAt(DictionaryName), OpenMode.ForWrite);
            }
            else
            {
                // The named dictionary was opened for read, so it is upgraded before the new entry
                // is added.
                named.UpgradeOpen();
                ours = new DBDictionary();
                named.SetAt(DictionaryName, ours);
                tr.AddNewlyCreatedDBObject(ours, true);
            }

            // A null value is stored as empty text, so a later Get returns an empty string rather
            // than null.
            var data = new ResultBuffer(new TypedValue((int)DxfCode.Text, value ?? string.Empty));
            // For an existing key, assigning Data replaces every earlier value, leaving one text
            // value per key.
            if (ours.Contains(key))
            {
                ((Xrecord)tr.GetObject(ours.GetAt(key), OpenMode.ForWrite)).Data = data;
            }
            else
            {
                var record = new Xrecord { Data = data };
                ours.SetAt(key, record);
                tr.AddNewlyCreatedDBObject(record, true);
            }
        }
    }
}
